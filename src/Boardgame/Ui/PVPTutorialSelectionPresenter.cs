/*
 * PVPTutorialSelectionLogic turns a tutorial chapter into a one-scene LevelSequence and asks the
 * game state machine to create a private game with it. The presenter wires the view's buttons to
 * that logic once, in its constructor, and refreshes the chapter completion marks from player data
 * each time Show is called. Back and skip both close the view and show the lobby. A successful
 * game creation hides the view, while a reported failure throws from its callback.
 */
using System;
using System.Collections.Generic;

namespace Boardgame.Ui
{
	public class PVPTutorialSelectionLogic
	{
		/// <summary>
		/// Each chapter's LevelSequence has its scene name as the only entry.
		/// </summary>
		public const string CHAPTER_1_SCENE_NAME = "Tutorial/OnboardingPVPChapter1";
		public const string CHAPTER_2_SCENE_NAME = "Tutorial/OnboardingPVPChapter2";
		public const string CHAPTER_3_SCENE_NAME = "Tutorial/OnboardingPVPChapter3";
		public const string CHAPTER_4_SCENE_NAME = "Tutorial/OnboardingPVPChapter4";

		PlayerData.PlayerDataController playerDataController;
		public readonly GameStateMachine gameStateMachine;

		public PVPTutorialSelectionLogic(GameStateMachine gameStateMachine, PlayerData.PlayerDataController playerDataController)
		{
			this.gameStateMachine = gameStateMachine;
			this.playerDataController = playerDataController;
		}

		public void StartTutorial(PVPTutorialChapter chapter, Action<string> OnSuccess)
		{
			LevelSequence levelSequence = GetTutorialLevelSequence(chapter);
			// Any failure reported to the failure callback is raised as a plain Exception.
			gameStateMachine.CreateGame(levelSequence, OnSuccess, () => throw new Exception(), Networking.CreateGameMode.Private, false);
		}

		public List<PVPTutorialChapter> GetCompletedTutorialChapters()
		{
			return playerDataController.GetCompletedPVPTutorialChapters();
		}

		private LevelSequence GetTutorialLevelSequence(PVPTutorialChapter chapter)
		{
			switch(chapter)
			{
				// Chapters 1 and 2 use PVPTutorial and chapters 3 and 4 use PVPInGameTutorial; all
				// four use the PVP config and OneHero control.
				case PVPTutorialChapter.Chapter1: return new LevelSequence(new string[]{CHAPTER_1_SCENE_NAME}, LevelSequence.GameType.PVPTutorial, GameConfigType.PVP, LevelSequence.ControlType.OneHero, -1);
				case PVPTutorialChapter.Chapter2: return new LevelSequence(new string[]{CHAPTER_2_SCENE_NAME}, LevelSequence.GameType.PVPTutorial, GameConfigType.PVP, LevelSequence.ControlType.OneHero, -1);
				case PVPTutorialChapter.Chapter3: return new LevelSequence(new string[]{CHAPTER_3_SCENE_NAME}, LevelSequence.GameType.PVPInGameTutorial, GameConfigType.PVP, LevelSequence.ControlType.OneHero, -1);
				case PVPTutorialChapter.Chapter4: return new LevelSequence(new string[]{CHAPTER_4_SCENE_NAME}, LevelSequence.GameType.PVPInGameTutorial, GameConfigType.PVP, LevelSequence.ControlType.OneHero, -1);
			}
			// Reached for any enum value without a case above.
			throw new Exception(string.Format("No level sequence defined for pvp tutorial chaper {0}", chapter));
		}
	}

	public class PVPTutorialSelectionPresenter : IUIPresenter
	{
		private readonly PVPTutorialSelectionView view;
		private readonly PVPTutorialSelectionLogic pvpTutorialSelectionLogic;

		/// <summary>
		/// Each chapter button's lambda captures its own chapter value, so a click starts the
		/// matching chapter.
		/// </summary>
		public PVPTutorialSelectionPresenter(PVPTutorialSelectionView view, PVPTutorialSelectionLogic pvpTutorialSelectionLogic)
		{
			this.view = view;
			this.pvpTutorialSelectionLogic = pvpTutorialSelectionLogic;
			view.SkipTutorialButton.AssignClickCallback(OnSkipTutorialButtonClicked);
			view.BackButton.AssignClickCallback(OnBackButtonClicked);
			view.Chapter1Button.Button.AssignClickCallback(() => OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter1));
			view.Chapter2Button.Button.AssignClickCallback(() => OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter2));
			view.Chapter3Button.Button.AssignClickCallback(() => OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter3));
			view.Chapter4Button.Button.AssignClickCallback(() => OnTutorialChapterButtonClicked(PVPTutorialChapter.Chapter4));
		}

		public void Show()
		{
			view.Show();
			// Runs after view.Show on every open, so the marks follow the current player data.
			UpdateCompletedTutorals();
		}
		
		protected void OnBackButtonClicked()
		{
			// Deactivates the view's GameObject directly, then shows the lobby held by the state
			// machine.
			view.gameObject.SetActive(false);
			pvpTutorialSelectionLogic.gameStateMachine.lobby.Show();
		}

		protected void OnSkipTutorialButtonClicked()
		{
			// Does exactly what the back button does.
			view.gameObject.SetActive(false);
			pvpTutorialSelectionLogic.gameStateMachine.lobby.Show();
		}		

		protected void OnTutorialChapterButtonClicked(PVPTutorialChapter chapter)
		{
			pvpTutorialSelectionLogic.StartTutorial(chapter, OnStartTutorialSuccess);
		}

		/// <summary>
		/// The room name is ignored; success only hides the view.
		/// </summary>
		private void OnStartTutorialSuccess(string roomName)
		{
			view.Hide();
		}
		
		private void UpdateCompletedTutorals()
		{
			List<PVPTutorialChapter> completedChapters = pvpTutorialSelectionLogic.GetCompletedTutorialChapters();
			// All four buttons are reset first, so a chapter missing from the list loses any old
			// completed mark.
			view.Chapter1Button.ShowAsNotCompleted();
			view.Chapter2Button.ShowAsNotCompleted();
			view.Chapter3Button.ShowAsNotCompleted();
			view.Chapter4Button.ShowAsNotCompleted();

			// A chapter listed twice is marked twice with no further effect, and values without a
			// case are skipped.
			foreach (PVPTutorialChapter completedChapter in completedChapters)
			{
				switch(completedChapter)
				{
					case PVPTutorialChapter.Chapter1:{view.Chapter1Button.ShowAsCompleted();} break;
					case PVPTutorialChapter.Chapter2:{view.Chapter2Button.ShowAsCompleted();} break;
					case PVPTutorialChapter.Chapter3:{view.Chapter3Button.ShowAsCompleted();} break;
					case PVPTutorialChapter.Chapter4:{view.Chapter4Button.ShowAsCompleted();} break;
				}
			}
		}
	}
}
