/*
 * Shows a pile's card count on a child canvas text. Initiate must be called before SetNumberInPile
 * or Show, which both throw otherwise. Repeated Initiate calls do nothing, and the first one sets
 * the count to 0.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardPileUI : MonoBehaviour {
        private TextMeshProUGUI tf;
        private bool isInitiated;

        public void Initiate() {
            if (isInitiated) return;
            isInitiated = true;
            tf = Find.ComponentOnChild<TextMeshProUGUI>(this, "Canvas/Num");
            SetNumberInPile(0);
        }

        public void SetNumberInPile(int n) {
            if (!isInitiated) {
                throw new Exception("Not initialized");
            }
            tf.text = n.ToString();
        }
        
        public void Show(bool show) {
            if (!isInitiated) {
                throw new Exception("Not initialized");
            }

            gameObject.SetActive(show);
        }
    }
}
