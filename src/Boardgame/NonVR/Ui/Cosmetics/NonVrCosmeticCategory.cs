/*
 * A category tile that reports clicks on its button through SelectedCallback, passing itself. It
 * also pushes one highlighted sprite to every image in its array. The click handler is stored in a
 * field in Awake, so the same delegate instance can be removed in OnDestroy. The title is
 * refreshed each time the tile is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui.Cosmetics
{
    public class NonVrCosmeticCategory : NonVrCosmeticTileBase
    {
        [SerializeField]
        private Image[] highlightedImages;

        [SerializeField]
        private NonVrButton button;

        private Action buttonClickedDelegate;

        public ProgressionViewBase.PageType Category { get; set; }

        public Action<NonVrCosmeticCategory> SelectedCallback { get; set; }

        public Sprite HighlightedImageSprite 
        { 
            // Reads only the first image, so the array must hold at least one image for either
            // accessor to work.
            get => highlightedImages[0].sprite;
            set 
            {
                // Compares against the first image only; if that one already matches, no image is
                // reassigned.
                if(value != HighlightedImageSprite)
                {
                    for(int i = 0, length = highlightedImages.Length; i < length; ++i)
                    {
                        highlightedImages[i].sprite = value;
                    }
                }
            }
        }

        void Awake()
        {
            buttonClickedDelegate = OnButtonClicked;
            button.clickCallback += buttonClickedDelegate;
        }

        void OnEnable()
        {
            RefreshTitle();
        }

        void OnDestroy()
        {
            button.clickCallback -= buttonClickedDelegate;
        }

        /// <summary>
        /// Selectability is just the button's interactable flag.
        /// </summary>
        public bool IsSelectable { get => button.interactable; set => button.interactable = value;}

        private void OnButtonClicked()
        {
            SelectedCallback?.Invoke(this);
        }
    }
}
