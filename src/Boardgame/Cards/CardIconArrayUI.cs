/*
 * Lays out up to three card icons in a row and centres them on the card. The icons are pre-placed
 * child objects, each tagged with an icon type. ShowIcons hides them all, moves the icon matching
 * each data entry into the next slot and sets its text. It then shifts the parent CardIconMover
 * left so the used slots sit centred. Slot positions and the mover lookup are set up in Awake, so
 * ShowIcons relies on Awake having run.
 */
using System.Collections.Generic;
using Fidelity.UnityMisc;
using Photon.Pun;
using Prototyping;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardIconArrayUI : MonoBehaviourPun {
        /// <summary>
        /// Local x positions of the slots inside the mover, 2 units apart: 0, 2 and 4.
        /// </summary>
        private readonly Vector3[] iconSlotPositions = new Vector3[iconSlotCount];
        [SerializeField] private CardIconUI[] cardIcons;
        [SerializeField] private CardIconUI fallbackCardIcon;
        private GameObject cardIconMoverGo;
        private Transform cardIconMoverTf;

        private const int iconSlotCount = 3;
        private const float spaceBetweenIcons = 1f;
        private const float halfIconWidth = 1f / 2f;
        private Vector3 cardIconMoverDefaultPos = Vector3.zero;

        private void Awake() {
            Init();
        }

        private void Init() {
            cardIconMoverGo = Find.ChildByName(this, "CardIconMover");
            cardIconMoverTf = cardIconMoverGo.transform;
            cardIconMoverTf.localPosition = cardIconMoverDefaultPos; // set initial, default position
            cardIconMoverGo.SetActive(false);
            InitCardIconSlotPositions();
        }

        private void InitCardIconSlotPositions() {
            for (int i = 0; i < iconSlotCount; i++) {
                iconSlotPositions[i] = new Vector3(i * 2, 0f, 0);
            }
        }

        public void ShowIcons(List<CardIconData> cardIconDataList) {
            int cardIconDataCount = cardIconDataList.Count;
            // The mover stays inactive while the icons are rearranged and is re-enabled once they
            // are positioned.
            cardIconMoverGo.SetActive(false);
            HideAllCardIcons();
            // Entries past the third are not shown, so the data order decides which three appear.
            for (int i = 0; i < iconSlotCount; i++) {
                if (i >= cardIconDataCount) { //To few cards to fill all the slots.
                    break;
                }
                CardIconData cardIconData = cardIconDataList[i];
                // If two entries share a type, the same icon object is reused and ends up in the
                // later slot.
                CardIconUI cardIcon = GetCardIcon(cardIconData.iconType);
                cardIcon.gameObject.transform.localPosition = iconSlotPositions[i];
                cardIcon.UpdateText(cardIconData.text);
                cardIcon.Show();
            }
            float xPos = CalculateIconMoverXPos(cardIconDataCount);
            cardIconMoverTf.localPosition = new Vector3(xPos, cardIconMoverDefaultPos.y, cardIconMoverDefaultPos.z);
            cardIconMoverGo.SetActive(true);
        }

        /// <summary>
        /// Calculates X position of the CardIconMover. The idea is that icons can be placed in slots (slot 0,1,2) and
        /// the CardIconMover moves icons to show only the icons that are used (Not all icons are used, but all slots are).
        /// </summary>
        private float CalculateIconMoverXPos(int dataCount) {
            if (dataCount == 0) {
                return 0f;
            }
            // Slots are 2 apart, so shifting by -(count-1) centres them. Three icons at 0, 2, 4
            // move by -2 to -2, 0, 2. Two icons at 0, 2 move by -1 to -1, 1. One icon stays at 0.
            return (dataCount - 1) * -1 * (spaceBetweenIcons);
        }

        private void HideAllCardIcons() {
            for (int i = 0; i < cardIcons.Length; i++) {
                cardIcons[i].Hide();
            }
        }

        /// <summary>
        /// Returns the first icon with a matching type, or else the fallback icon with a warning.
        /// </summary>
        private CardIconUI GetCardIcon(CardIconType cardIconType) {
            for (int i = 0; i < cardIcons.Length; i++) {
                if (cardIcons[i].cardIconType == cardIconType) {
                    return cardIcons[i];
                }
            }
            RG.LogWarn(nameof(CardIconArrayUI), $"No cardIcon found for CardIconType {cardIconType}. Will use fallback icon instead.");
            return fallbackCardIcon;
        }
    }
}
