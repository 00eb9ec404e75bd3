/*
 * Shows the art, title and description of one cosmetic looked up in a CosmeticsArtConfig, or a
 * no-info panel when nothing is displayed. Clicking the equip button raises EquipRequested with
 * the displayed cosmetic. Initialize must run before a non-null cosmetic is shown, because
 * DisplayInfo reads the config it stores; it also subscribes the button. The equip button is
 * visible only while the displayed cosmetic differs from the equipped one. Each of the two setters
 * recomputes that against the other value.
 */
using System;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui.Cosmetics
{
    public class NonVrCosmeticItemInfo : MonoBehaviour
    {
        public delegate void EquipRequestedDelegate(Enum cosmetic);
        public event EquipRequestedDelegate EquipRequested;
        
        [SerializeField]
        private GameObject infoElements;

        [SerializeField]
        private GameObject noInfoElements;

        [SerializeField]
        private Image image;

        [SerializeField]
        private LocalizedText titleLocalizer;

        [SerializeField]
        private LocalizedText descriptionLocalizer;

        [SerializeField]
        private NonVrButton equipButton;

        private Action equipButtonClickedDelegate;

        private CosmeticsArtConfig cosmeticsArtConfig;

        public void Initialize(CosmeticsArtConfig cosmeticsArtConfig)
        {
            this.cosmeticsArtConfig = cosmeticsArtConfig;
            this.equipButtonClickedDelegate = OnEquipButtonClicked;
            this.equipButton.clickCallback += equipButtonClickedDelegate;
        }

        void OnDestroy()
        {
            this.equipButton.clickCallback -= equipButtonClickedDelegate;
        }

        private Enum displayedCosmetic;
        public Enum DisplayedCosmetic
        {
            get => displayedCosmetic;
            set
            {
                // The static object.Equals accepts null on either side, so assigning the current
                // value again causes no redraw.
                if (!Equals(value, displayedCosmetic))
                {
                    if (value == null)
                    {
                        infoElements.SetActive(false);
                        noInfoElements.SetActive(true);
                    }
                    else
                    {
                        DisplayInfo(value);
                        // For example, if the displayed and equipped cosmetics are the same value,
                        // the button is hidden.
                        equipButton.gameObject.SetActive(!Equals(value, equippedCosmetic));
                    }
                    displayedCosmetic = value;
                }
            }
        }

        private Enum equippedCosmetic;
        public Enum EquippedCosmetic
        {
            get => equippedCosmetic;
            set
            {
                if (!Equals(value, equippedCosmetic))
                {
                    // Compared with the incoming value before it is stored, so the visibility
                    // matches the new equipped cosmetic.
                    equipButton.gameObject.SetActive(!Equals(displayedCosmetic, value));
                    equippedCosmetic = value;
                }
            }
        }

        void OnEnable()
        {
            // Redraws the stored cosmetic from the config each time the panel is enabled; this is
            // skipped when nothing is displayed.
            if(displayedCosmetic != null)
            {
                DisplayInfo(displayedCosmetic);
            }
        }

        private void OnEquipButtonClicked()
        {
            // Sends whatever cosmetic is displayed at click time, which is null if none is shown.
            EquipRequested?.Invoke(displayedCosmetic);
        }

        private void DisplayInfo(Enum id)
        {
            CosmeticsArtConfig.CosmeticsArt cosmeticArt = cosmeticsArtConfig.GetArtForCosmetic(id, false);
            // Shows the info group and hides the no-info group before filling the image and
            // localized texts.
            infoElements.SetActive(true);
            noInfoElements.SetActive(false);
            image.sprite = cosmeticArt.sprite;
            titleLocalizer.ShowString(cosmeticArt.title);
            descriptionLocalizer.ShowString(cosmeticArt.description);
        }
    }
}
