/*
 * Holds the references for one cosmetic card slot on the win screen: the rank objects, text and
 * locked/unlocked images, the XP text, the card, and an empty-slot object. It also exposes the
 * card's cosmetic item.
 */
using Boardgame.NonVR.Ui.Cosmetics;
using Fidelity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrWinScreenCosmeticCard : MonoBehaviour
    {
        public GameObject rankElements;
        public TMP_Text rankText;
        public LocalizedText xpLocalizedText;
        public NonVrCosmeticCard card;
        public GameObject emptySlot;

        public Image lockedRank;
        public Image unlockedRank;

        public NonVrCosmeticItem CosmeticItem => card.CosmeticItem;
    }
}
