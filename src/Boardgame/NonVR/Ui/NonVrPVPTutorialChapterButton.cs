/*
 * Tutorial chapter entry for the non-VR menu that exposes its button through the shared
 * chapter-button interface and swaps between two checkbox objects to show completion.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
	public class NonVrPVPTutorialChapterButton : MonoBehaviour, Boardgame.Ui.IPVPTutorialChapterButton
	{
		#region Members
		public IBasicButton Button => button;

		[SerializeField]
		private NonVrButton button;

		[SerializeField]
		private GameObject completedCheckbox;

		[SerializeField]
		private GameObject notCompletedCheckbox;
        #endregion

        #region Code
        /// <summary>
        /// After either call, exactly one of the two checkbox objects is active.
        /// </summary>
        public void ShowAsCompleted()
		{
			completedCheckbox.SetActive(true);
			notCompletedCheckbox.SetActive(false);
		}

		public void ShowAsNotCompleted()
		{
			completedCheckbox.SetActive(false);
			notCompletedCheckbox.SetActive(true);
		}
        #endregion
    }
}
