/*
 * Pause menu banner button that is hidden on Awake through the write-only EnableBanner property.
 * Its click handler opens a page through MotherbrainSteamUtils.
 */
using Boardgame.Ui;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class PauseMenuDemoBannerView : MonoBehaviour
    {
        [SerializeField]
        private NonVrButton bannerButton;

        [SerializeField]
        private Transform bannerShowPosition;

        [SerializeField]
        private Transform bannerHidePosition;

        [SerializeField]
        private float animationTime;

        [SerializeField]
        private LeanTweenType animationType;

        private void Awake()
        {
            EnableBanner = false;
        }

        private void OnBannerClick()
        {
            MotherbrainSteamUtils.OpenSteamAppAndShowDemeoPCPage();
        }

        private void OnEnable()
        {

        }

        private void OnDisable()
        {

        }

        /// <summary>
        /// Setter only; it shows or hides the banner button's GameObject.
        /// </summary>
        private bool EnableBanner {
            set
            {
                bannerButton.gameObject.SetActive(value);
            }
        }
    }
}
