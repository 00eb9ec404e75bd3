/*
 * Resumes a run from the active save as a coroutine. It waits until the camera is faded out,
 * rebuilds the level sequence and advances it to the saved level, and loads that level with a
 * seeded random source. It then restores the saved game state and enters the shopping state before
 * fading back in. The constructor keeps its own copies of the context and seed for StartNewGame;
 * the level manager, coroutine runner and spawn data come from the base action.
 */
using Boardgame.BoardPiece;
using Boardgame.Rendering;
using Boardgame.SerializableEvents;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions {
	/// <summary>
	/// Action to start a new game continued from a saved game state
	/// </summary>
	public class BoardGameActionContinueSavedGame : BoardGameActionStartNewGame {
		private readonly GameContext gameContext;
		private readonly int randomSeed;

		public BoardGameActionContinueSavedGame(GameContext gameContext, byte[] aiDirectorBinaryState, LevelSequence levelSequence, Dictionary<int, int> staticBoardPieceIDs, List<PieceSpawnSettings> piecesToSpawnOnFirstLevel, MonoBehaviour coroutineRunner, int randomSeed)
		: base(gameContext, aiDirectorBinaryState, levelSequence, staticBoardPieceIDs, piecesToSpawnOnFirstLevel, coroutineRunner, randomSeed) {
			this.gameContext = gameContext;
			this.randomSeed = randomSeed;
		}

		public override IEnumerator StartNewGame() {
			IRnd random = Rnd.Factory(randomSeed);
			// A continued game skips character select; the flag is read again after the level has
			// loaded.
			shouldShowCharacterSelect = false;
			BaseSaveGame save = SaveGameManager.instance.activeSave;
			LevelSequence levelSequence = save.LevelSequence;

			string myPlayerId = PlayerHub.GetAccountIDForPlayer(PlayerHub.MyPlayerID);

			// The flag starts true and is cleared either at once, when already faded out, or by
			// the FadeOut callback; the loop yields one frame at a time until then.
			bool fadingOut = true;
			if (gameContext.cameraFadeController.State == CameraFadeController.FadeState.FadedOut) {
				fadingOut = false;
			} else {
				gameContext.cameraFadeController.FadeOut(() => fadingOut = false);
			}
			while (fadingOut) {
				yield return null;
			}

			var serializableNetworkController = gameContext.networkController;
			var serializableDataController = gameContext.playerDataController;
			PlayerId networkPlayerID = serializableNetworkController.PlayerID;
			string accountID = serializableDataController.GetAccountID();
			int room = PlayerHub.GetSlotForPlayer(networkPlayerID);

			gameContext.pieceAndTurnController.GameOver = false;
			
			levelManager.SetLevelSequence(levelSequence);
			levelSequence.StartSequence();

			// Advancing CurrentLevelIndex times from the start leaves the sequence on the saved
			// level: a saved index of 2 calls MoveNext twice.
			for (int levelIndex = 0; levelIndex < save.CurrentLevelIndex; levelIndex++) {
				levelSequence.MoveNext();
			}
			string levelId = levelSequence.GetCurrentLevelSceneName();
			LevelGrid levelGrid = gameContext.levelRegistry.GetGridByLevelName(levelId);
			// The level load is waited on in full before the controllers are told the level is
			// loaded.
			yield return coroutineRunner.StartCoroutine(levelManager.LoadAndSetupLevel(levelId, levelGrid, staticBoardPieceIDs, piecesToSpawnOnFirstLevel, random, gameContext.gameDataAPI));

			gameContext.pieceAndTurnController.OnLevelLoaded();
			Player.Instance.OnLevelLoaded();
			yield return null; // load one frame to let visuals/particles wake up a little

			gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

			if (shouldShowCharacterSelect) {
				var levelEntry = levelManager.currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(0);
				gameContext.characterSelectController.ShowCharacterSelect(levelEntry.Tile, levelEntry.RotationY, gameContext.dreadModel.DreadModeId, levelManager.currentLevelSceneReferences.LevelSpawnRoot);
			}

			// Saved state is applied only after the level is loaded, the controllers are notified
			// and shaders are warmed.
			save.RestoreGameState(gameContext.levelManager, gameContext.boardModel, gameContext.pieceSpawner, gameContext.reconnectController, gameContext.pieceAndTurnController, gameContext.gameStateMachine, gameContext.gameStateMachine.RoomSession.DemeoAchievements);

			// track it next time we sync game hub
			GameHub.trackAndSaveCheckAfterGameHubSync = true;

			// The shopping state is entered before the fade-in starts.
			gameContext.gameStateMachine.GoToShoppingState();
			gameContext.cameraFadeController.FadeIn();
		}
	}
}
