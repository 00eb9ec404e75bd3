/*
 * Non-VR chapter selection screen for the PVP tutorial. It exposes four chapter buttons plus the
 * skip and back buttons through interfaces. It shows or hides the skip and back buttons by
 * toggling their GameObjects, and Hide deactivates the whole view.
 */
using Boardgame.Ui;
using DataKeys;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class PVPTutorialSelectionViewNonVR : MonoBehaviour
    {
        [SerializeField] private NonVrPVPTutorialChapterButton chapter1Button;
        [SerializeField] private NonVrPVPTutorialChapterButton chapter2Button;
        [SerializeField] private NonVrPVPTutorialChapterButton chapter3Button;
        [SerializeField] private NonVrPVPTutorialChapterButton chapter4Button;
        [SerializeField] private NonVrButton skipTutorialButton;
        [SerializeField] private NonVrButton backButton;

        #region ITutorialPVPChapterSelection

        /// <summary>
        /// These properties return the serialized components as interfaces, so callers work only
        /// through IBasicButton and IPVPTutorialChapterButton.
        /// </summary>
        public IBasicButton SkipTutorialButton => skipTutorialButton;
        public IBasicButton BackButton => backButton;
        public IPVPTutorialChapterButton Chapter1Button => chapter1Button;
        public IPVPTutorialChapterButton Chapter2Button => chapter2Button;
        public IPVPTutorialChapterButton Chapter3Button => chapter3Button;
        public IPVPTutorialChapterButton Chapter4Button => chapter4Button;

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowSkipTutorialButton()
        {
            skipTutorialButton.gameObject.SetActive(true);
        }

        public void HideSkipTutorialButton()
        {
            skipTutorialButton.gameObject.SetActive(false);
        }

        public void ShowBackButton()
        {
            backButton.gameObject.SetActive(true);
        }

        public void HideBackButton()
        {
            backButton.gameObject.SetActive(false);
        }


        #endregion
    }
}
