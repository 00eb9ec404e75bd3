/*
 * Wires the non-VR PvP tutorial selection view to the selection logic. The constructor binds every
 * button once. The back and skip buttons both return the global canvas to the lobby, and each of
 * the four chapter buttons passes its fixed chapter to the logic's StartTutorial. Show only
 * switches the global canvas state.
 */
using Boardgame.Ui;

namespace Boardgame.NonVR.Ui
{
	public class NonVrPVPTutorialSelectionPresenter : Boardgame.Ui.IUIPresenter
	{
		#region Members
		private readonly PVPTutorialSelectionViewNonVR view;
		private readonly PVPTutorialSelectionLogic pvpTutorialSelectionService;
        #endregion

        #region Code
        public NonVrPVPTutorialSelectionPresenter(PVPTutorialSelectionViewNonVR view, Boardgame.Ui.PVPTutorialSelectionLogic pvpTutorialSelectionService)
		{
			this.view = view;
			this.pvpTutorialSelectionService = pvpTutorialSelectionService;

			view.SkipTutorialButton.AssignClickCallback(OnSkipTutorialButtonClicked);
			view.BackButton.AssignClickCallback(OnBackButtonClicked);

			// Each lambda captures a constant chapter, so the first chapter button always starts
			// Chapter1, the second Chapter2, and so on.
			view.Chapter1Button.Button.AssignClickCallback(() =>
			{
				OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter1);
			});

			view.Chapter2Button.Button.AssignClickCallback(() =>
			{
				OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter2);
			});

			view.Chapter3Button.Button.AssignClickCallback(() =>
			{
				OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter3);
			});

			view.Chapter4Button.Button.AssignClickCallback(() =>
			{
				OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter4);
			});
		}

		protected void OnBackButtonClicked()
		{
			GlobalCanvasSystem.SetState(NonVrCanvasState.Lobby);
		}

		protected void OnSkipTutorialButtonClicked()
		{
			GlobalCanvasSystem.SetState(NonVrCanvasState.Lobby);
		}

		protected void OnTutorialChapterButtonClicked(PVPTutorialChapter chapter)
		{
			pvpTutorialSelectionService.StartTutorial(chapter, OnStartTutorialSuccess);
		}

		/// <summary>
		/// The success callback is empty, so a started tutorial changes nothing in this presenter.
		/// </summary>
		private void OnStartTutorialSuccess(string obj)
		{
		}

		public void Show()
		{
			GlobalCanvasSystem.SetState(NonVrCanvasState.PVPTutorialSelection);
		}
        #endregion
    }
}
