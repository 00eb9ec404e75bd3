/*
 * Exposes a tutorial selection screen's four chapter buttons, its skip button and its back button
 * through interfaces. It shows or hides the whole screen, or the skip and back buttons alone, by
 * activating or deactivating their GameObjects.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	public class PVPTutorialSelectionView : MonoBehaviour
	{
		[SerializeField]
		private PVPTutorialChaperButton chapter1Button = null;

		[SerializeField]
		private PVPTutorialChaperButton chapter2Button = null;

		[SerializeField]
		private PVPTutorialChaperButton chapter3Button = null;

		[SerializeField]
		private PVPTutorialChaperButton chapter4Button = null;

		[SerializeField]
		private ClickableButton skipTutorialButton = null;

		[SerializeField]
		private ClickableButton backButton = null;

		/// <summary>
		/// Callers reach the buttons through these interface-typed properties and never touch the
		/// serialized concrete components. The fields stay null until they are assigned in the
		/// inspector.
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

		public void Show()
		{
			gameObject.SetActive(true);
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
	}
}
