/*
 * Drives a CardManaUI by hand in a scene. Releasing the update key pushes the inspector mana
 * level, as does every frame while automatic update is on. The toggle key alternates between
 * showing and hiding the preview with the inspector preview amount. The target comes from the
 * inspector or, if unset, from a child named CardManaUI.
 */
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardManaUITester : MonoBehaviour {
        [SerializeField] private CardManaUI cardManaUI;
        [Range(0f, 1f)] 
        public float manaLevel;
        public bool automaticallyUpdateManaLevel;
        [Range(0f, 1f)] 
        public float manaIncreasePreviewLevel;
        public KeyCode updateManaKey = KeyCode.Alpha1;
        public KeyCode manaIncreasePreviewToggle = KeyCode.Alpha2;
        private bool isShowingManaPreview;

        private void Awake() {
            if (cardManaUI == null) {
                cardManaUI = Find.ComponentOnChild<CardManaUI>(this, "CardManaUI");
            }
        }

        private void Update() {
            if (Input.GetKeyUp(updateManaKey) || automaticallyUpdateManaLevel) {
                cardManaUI.SetManaLevel(manaLevel);
            }

            if (Input.GetKeyUp(manaIncreasePreviewToggle)) {
                if (isShowingManaPreview) {
                    cardManaUI.HideManaPreview();
                }
                else {
                    cardManaUI.ShowManaPreview(manaIncreasePreviewLevel);
                }
                // The preview state is tracked locally, so it stays in step only while the preview
                // is toggled through this component.
                isShowingManaPreview = !isShowingManaPreview;
            }
        }
    }
}
