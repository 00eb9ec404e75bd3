/*
 * Shows one received card in the popup, together with its owner's name and a card-hand-full label,
 * and exposes alpha setters that the popup's tweens drive.
 */
using Boardgame.BoardEntities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataKeys;

namespace Boardgame.NonVR.Cards
{
    public class PlayerReceivedCardView : MonoBehaviour
    {
        public NonVRCard card;
        public Card2DGUI cardUI;

        public bool Burned
        {
            get => burned;
            set
            {
                burned = value;
                // The card-hand-full label is active only while the card is burned.
                cardHandFull.gameObject.SetActive(value);
            }
        }
        public PlayerId PlayerId { get; set; }
        public int PlayerSlot { get; set; }
        public bool IsMine { get; set; }
        /// <summary>
        /// Whatever the value, the setter zeroes all three alphas, so the card stays invisible
        /// until a tween raises them again.
        /// </summary>
        public bool Enable { set { cardUI.Show(value); canvasGroup.alpha = 0f; userName.alpha = 0f; cardHandFull.alpha = 0f; } }

        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] TMP_Text userName;
        [SerializeField] TMP_Text cardHandFull;

        bool burned;

        

        public void SetGeneralAlpha(float alpha)
        {
            // A burned card is capped at half opacity; for example, 0.8 becomes 0.5.
            if (Burned)
                alpha = Mathf.Clamp(alpha, 0, 0.5f);
            canvasGroup.alpha = alpha;
        }
        public void SetDescriptionTextsAlpha(float alpha)
        {
            userName.alpha = alpha;
            cardHandFull.alpha = alpha;
        }
        public void SetUserName(string name, Color color)
        {
            userName.text = name;
            userName.color = color;
        }
    }
}
