/*
 * One icon on the card. The array UI matches it by cardIconType, moves it, shows or hides its
 * GameObject and sets its label. The child IconText component is looked up on the first UpdateText
 * call and cached.
 */
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardIconUI : MonoBehaviour {
        private TextMeshPro iconText;
        private bool isInitialized;
        public CardIconType cardIconType;

        public void UpdateText(string iconText) {
            if (!isInitialized) {
                Initialize();
            }
            this.iconText.SetText(iconText);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void Show() {
            gameObject.SetActive(true);
        }

        private void Initialize() {
            iconText = Find.ComponentOnChild<TextMeshPro>(this, "IconText");
            isInitialized = true;
        }
    }
}
