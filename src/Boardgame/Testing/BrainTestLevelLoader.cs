using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DataKeys;
using Prototyping;
using UnityEngine;
using UnityEngine.SceneManagement;
using Boardgame.LevelLoading;
using BoardPieceId = DataKeys.BoardPieceId;
using Boardgame.LayerCake;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Networking;
using Photon.Pun;
using Photon.Realtime;
using Utils;

namespace Boardgame.Testing {
	/// <summary>
	/// An adapted and cleaned up version for BrainTests
	/// Important note:
	/// We are coping too much code from multiplayer/level loading from the old system.
	/// So leaching onto the latter soon. This is only just a start.
	/// </summary>
	public class BrainTestLevelLoader : MonoBehaviour {
		/// <summary>
		/// Empty means no level is loaded yet, so the first load skips the unload step.
		/// </summary>
		private string currentlyLoadedScene = string.Empty;
		
		private const string LOG_TAG = "BraintestLevelLoader";
		private LevelSequence levelSequence = default;

		private bool masterServerIsProcessingLevel = default;
		private ProcessingClients clientsProcessing;

		private bool isLoadingLevel = default;

		private LevelSceneReferences currentLevelSceneReferences = default;

		public PieceSpawner pieceSpawner = default;
		public PhotonView pv;
		public GameStateMachine gameStateMachine = default;
		public LevelManager levelManager = default;

		private LayerCake.IPOISpawnHelper poiSpawnSettings = new MockPOISpawnSettings();

		public void BrainTests_StartNewGame(LevelSequence levelSequence, Action onCompleteCallback = null) {
			RG.Log(LOG_TAG, "StartNewGame!");
			
			BrainTest.gameContext.pieceAndTurnController.GameOver = false;
			AssertIsMasterClient();
			this.levelSequence = levelSequence;
			levelSequence.StartSequence();

			currentLevelSceneReferences = new LevelSceneReferences();
            
			// Start first level
			BrainTests_StartNextLevel(onCompleteCallback);
		}

		public void BrainTests_StartNextLevel(Action onCompleteCallback = null) {
			AssertIsMasterClient();

			string sceneName = levelSequence.GetCurrentLevelSceneName();
            
			StartCoroutine(BrainTests_LoadLevelCoroutine(sceneName, onCompleteCallback));
		}

		private class MockPOISpawnSettings : LayerCake.IPOISpawnHelper {
			public BoardPieceId GetEndChest() {
				return BoardPieceId.EndLevelChest;
			}

			public BoardPieceId GetLevelEntrance(bool levelExitIsInvisible) {
				return BoardPieceId.LevelEntrance;
			}

			public BoardPieceId GetLevelExit(bool levelExitIsInvisible) {
				return BoardPieceId.LevelExit;
			}
		}

		private IEnumerator BrainTests_LoadLevelCoroutine(string sceneNameOverride, Action onCompleteCallback) {
			if (!PhotonNetwork.IsMasterClient) {
				throw new Exception("Only master client can load next level");
			}
			// Set before any yield so the flag is up for the whole load, including the wait for
			// other clients.
			masterServerIsProcessingLevel = true;
			// The client set is snapshotted from the current room; it is passed again each frame
			// below so players who leave can be accounted for.
			clientsProcessing = new ProcessingClients(GetClientPlayerIds(), gameStateMachine);

			RG.Log("MasterClient LoadNextLevel " + sceneNameOverride);
            
			// Start loading the level on master client
			yield return BrainTests_LoadSceneCoroutine(sceneNameOverride);

			// Wait until all clients are done loading the level
			while (!clientsProcessing.UpdateAndCheckCompleted(GetClientPlayerIds())) {
				yield return null;
			}

			// A failed load on any client is tolerated here; the result of GetPlayersFailed is not
			// used.
			if (!clientsProcessing.DidAllPlayersSucceed()) {
				clientsProcessing.GetPlayersFailed();
				// More importent to ignore this. As it could be any of a group of zero or more AIs
				// which caused a mismatch. A level load failing isn't a fatal error in BrainTest environment
			}

			// The callback only fires while brain tests run, so outside tests nothing is notified
			// of completion.
			if (MotherbrainGlobalVars.isRunningBrainTests) {
				onCompleteCallback?.Invoke();
			}
		}

		/// <summary>
		/// Loads a level on a client, which may then be used for BrainTests too.
		/// <para>
		/// For use in BrainTests (can also for be used normally too possibly. Ie: the testing manager...?)
		/// BrainTest hijacks / Override's / boardmodel and modelmanager to build its level within.
		/// We PLAN on using another copy of the same prefab instance, but AssembleBoardPiece will parse all our grid tiles. For now, we flat out replace the values on the model and its grid.
		/// We also create a whole game and its objects. But these are bound to the model's position (to work with the hijack)
		/// </para>
		/// </summary>
		private IEnumerator BrainTests_LoadSceneCoroutine(string sceneName, int numberOfPlayerPieces = -1, Action clientCallback = null) {
			isLoadingLevel = true;

			Debug.Log($"=== Level: <color=orange>{sceneName}</color> ===");
			SerializableEventQueue.GetInstance().OnStartLoadNewLevel();

			// The previous level is unloaded before the next loads, so two level scenes are never
			// open at once.
			if (!string.IsNullOrEmpty(currentlyLoadedScene)) {
				RG.Log(LOG_TAG, "Start by unloading existing level " + currentlyLoadedScene);
				yield return StartCoroutine(levelManager.UnloadSceneAsync(currentlyLoadedScene));
			}

			yield return StartCoroutine(levelManager.LoadSceneAsync(sceneName));

			// Recorded before parsing, so even a scene that fails to parse is unloaded on the next
			// call.
			currentlyLoadedScene = sceneName;
			RG.Log(LOG_TAG, "Scene loaded completely");

			// Parsing or board setup that throws still reports a failed load and runs the
			// callback, so the master's wait loop does not hang.
			try {
				currentLevelSceneReferences.ParseFromLevel(sceneName, gameObject);

				levelManager.DEBUG_OverrideSceneReferences(currentLevelSceneReferences);

				SetupBoardModelAndBuildGrid();

				pieceSpawner.SetLevelSpawnRoot(currentLevelSceneReferences.LevelSpawnRoot);
				PrefabRegistry.Instance.DefaultSpawnHolder = currentLevelSceneReferences.LevelSpawnRoot;
			}
			catch (Exception ex) {
				Debug.LogException(ex);
				OnSceneLoaded(false);
				clientCallback?.Invoke();
				yield break;
			}

			// Runs after the board model has been given the new tile set, because it reads the
			// model and the level grid.
			levelManager.InitializeAllNonSerializedData(BrainTest.gameContext.boardModel, currentLevelSceneReferences.levelConfig.levelGrid);

			// Only the master spawns pieces; other clients just drop their placeholders.
			if (PhotonNetwork.IsMasterClient) {
				RG.Log("Let Masterclient setup loaded level for number of players: " + numberOfPlayerPieces);
				BrainTests_MasterClientSetupLoadedLevel(numberOfPlayerPieces);
			} else {
				DestroyAllPlaceholderObjects();
			}

			RG.Log(LOG_TAG, "We are done loading our level " + currentlyLoadedScene);
			OnSceneLoaded(true);
			clientCallback?.Invoke();
			// Called last, after the load status has been reported.
			StartupSingleInstanceBehaviour<Player>.Instance.OnLevelLoaded();
		}

		private void BrainTests_MasterClientSetupLoadedLevel(int numberOfActivePlayers) {
			LevelConfig levelConfig = currentLevelSceneReferences.levelConfig;

			// A configured seed of -1 means none; the fallback mixes the clock's milliseconds with
			// the frame count, so runs are not repeatable unless a seed is set.
			int originalSeed = AlmeTo.Config.Int("levelRandomSeed", -1);
			if (originalSeed == -1) {
				originalSeed = System.DateTime.Now.Millisecond + (Time.frameCount * 7);
			}

			UnityEngine.Random.InitState(originalSeed);
			RG.Log(LOG_TAG, "Initializing level RNG with seed " + originalSeed);

			// First we want to spawn static board pieces
			currentLevelSceneReferences.ForEachStaticBoardPiece((BoardPieceId boardPieceId, AssembleBoardPiece assembleScript, GameObject gameObject) => {
				// The position is shifted by -0.2 on x and z before lookup, so an object sitting
				// exactly on a tile edge maps to the tile below and left.
				IntPoint2D spawnPos = BrainTest.gameContext.boardModel.GetTileCoordinatesAtLocalPos(gameObject.transform.position - new Vector3(0.2f, 0, 0.2f));
				var spawnSettings = new PieceSpawnSettings(boardPieceId, Team.None).SetSpawnTile(spawnPos);
				pieceSpawner.ProcessStaticBoardPiece(spawnSettings, gameObject);
			});

			var placeholders = currentLevelSceneReferences.GetPlaceholderObjects();

			List<LevelPlaceHolderObject> placeholderObjects = new List<LevelPlaceHolderObject>();
			for (int x = 0; x < placeholders.Length; x++) {
				placeholderObjects.Add(new LevelPlaceHolderObject(placeholders[x]));
			}

			// Spawn all the piece description - which will handle setup of required pieces

			Piece levelEntrancePiece = null;
			Piece levelExitPiece = null;
			int playerGoldAmount = 0;
			// Try to disable errors for invalid spawns
			DreadLevelsData dreadLevelsData = ScriptableObject.CreateInstance<DreadLevelsData>();
			TransientBoardState transientBoardState = TransientBoardState.CreateTransientBoardState(BrainTest.gameContext.boardModel, 
				BrainTest.gameContext.pieceAndTurnController, -1);
			List<PieceSpawnSettings> spawnSettings = POISpawner.GeneratePOIsForLevel(
				"", 
				dreadLevelsData, 
				false,
				false, 
				false, 
				placeholderObjects.ToArray(), 
				BrainTest.gameContext.boardModel.tileSet, 
				BrainTest.gameContext.gameDataAPI, 
				playerGoldAmount, 
				ref transientBoardState,
				global::Utils.Rnd.Factory(originalSeed),
				poiSpawnSettings,
				BrainTest.gameContext.sellswordController,
				BrainTest.gameContext.villagerController);
			for (var i = 0; i < spawnSettings.Count; i++) {
				var piece = pieceSpawner.SpawnNewPiece(spawnSettings[i]);
				// Each spawned tile is marked occupied right away, so later zone and placeholder
				// spawns cannot land on it.
				transientBoardState.MarkTileRectAsOccupied(piece.gridPos);

				if (piece.boardPieceId == poiSpawnSettings.GetLevelEntrance(false)) {
					levelEntrancePiece = piece;
				}

				if (piece.boardPieceId == poiSpawnSettings.GetLevelExit(false)) {
					levelExitPiece = piece;
				}
			}

			// With no entrance or exit spawned, TileRect.Invalid is passed in its place.
			BrainTest.gameContext.boardModel.levelHeatMaps.UpdateEntryExitHeatmaps(BrainTest.gameContext.boardModel.tileSet, levelEntrancePiece == null ? TileRect.Invalid : levelEntrancePiece.gridPos, 
				levelExitPiece == null ? TileRect.Invalid : levelExitPiece.gridPos);

			// Uses an unseeded random source, unlike the POI spawn above, so zone objects can
			// differ between runs with the same seed.
			transientBoardState = ZoneSpawner.SpawnZoneObjectsToLevel(levelConfig.GetZoneSet(), pieceSpawner, BrainTest.gameContext.gameDataAPI, 
				transientBoardState, Rnd.NetworkUnsafeRandom(), LevelSequence.GameType.ElvenQueen);

			// Then spawn placeholder objects actually... thinking that there might have been a problem with the order.. 
			for (int i = 0; i < placeholders.Length; i++) {
				PlaceholderObject placeholderObject = placeholders[i];
				// POI placeholders were handled by the generator above; they are only destroyed
				// here.
				if (!placeholderObject.isPOI) {
					var spawnPos = placeholderObject.GetSpawnTile(placeholderObject.replaceWithBoardPiece, BrainTest.gameContext.boardModel, 
						BrainTest.gameContext.gameDataAPI);
					if (placeholderObject.replaceWithBoardPiece == BoardPieceId.None) {
						continue;
					}
					// Tiles already marked occupied by POIs or zones make a manual placement be
					// skipped with a log line.
					if (!transientBoardState.CanSpawn(spawnPos, TransientBoardState.Flag.LevelEntry)) {
						RG.Log("CANNOT SPAWN MANUALLY PLACED OBJECT " + placeholderObject.replaceWithBoardPiece);
						continue;
					}
					BoardPieceId boardPieceId = placeholderObject.replaceWithBoardPiece;
					float originalRotationY = placeholderObject.rotationY;
					// Interactable pieces get no team; every other manual placement joins
					// Team.Two.
					Team teamForPiece = BrainTest.gameContext.gameDataAPI.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig).HasPieceType(PieceType.Interactable)
						? Team.None
						: Team.Two;
					Piece newPiece = pieceSpawner.SpawnNewPiece(new PieceSpawnSettings(boardPieceId, teamForPiece).SetSpawnTile(spawnPos).SetFixedRotation(originalRotationY));
					if (MotherbrainGlobalVars.isRunningBrainTests) {
						TransferTestingTagFromPlaceHolder(placeholderObject, newPiece);
					}
				}
				// Reached for every placeholder, including POIs and those skipped by neither of
				// the continue branches; the skipped ones go in the sweep below.
				UnityEngine.Object.Destroy(placeholderObject.gameObject);
			}
			// Destroy all other placeholder objects that did not spawn (they were not meant to for this setup)
			DestroyAllPlaceholderObjects();

			// Done last so level entries see every spawned piece.
			currentLevelSceneReferences.SetupLevelEntries(BrainTest.gameContext.boardModel);
		}

		private void TransferTestingTagFromPlaceHolder(PlaceholderObject placeholder, Piece piece) {
			GameObject pieceGameObject = piece.GameObject;
			// The test tag is copied only when the piece has a game object; its mapping links the
			// tag to the piece's network ID.
			if (piece.GameObject != null) {
				TestTag testTag = Fidelity.UnityMisc.Find.ComponentOrNull<TestTag>(placeholder.gameObject);
				if (testTag != null) {
					testTag.CloneTo(pieceGameObject);
					Impl.TestTagMapping.AddMapping(testTag.tag, piece.networkID);
				}
			}
		}

		/// <summary>
		/// HIGHLY IMPORTANT & COMPLICATED:
		/// NB: Notice savegame-less: Result = LevelGrid.CreateTileSet().
		/// 
		/// Hijack ("replace") <see cref="BoardModel"/>'s Values (Data): <see cref="TileSet"/> (Incloud its cached Grid-Features) & TileBase
		/// 
		/// This goes through <see cref="TerrainParser.ParseTileData{TileType, TileSubType}"/>,
		/// which is where we also validate already spawned objects.
		/// </summary>
		private void SetupBoardModelAndBuildGrid() {
			LevelConfig levelConfig = currentLevelSceneReferences.levelConfig;

			if (levelConfig.generateTilesAtLevelStart) {
				RG.Log(LOG_TAG, "Generating a default TileSet with ray casts");
				levelConfig.GenerateLevelGridForBraintests();
			}

			// Result = Create from our LevelGrid
			TileSet tileSet = levelConfig.levelGrid.CreateTileSet();
			BrainTest.gameContext.boardModel.SetData(tileSet);
		}

		public void SetSingleLevelToLoadNext(string scene) {
			levelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence(scene);
		}

		private void OnSceneLoaded(bool success) {
			isLoadingLevel = false;

			ClientReportSceneLoadedStatusToMaster(success);
		}

		private void DestroyAllPlaceholderObjects() {
			currentLevelSceneReferences.DestroyPlaceholderObjectsAndRoomZones();
		}

		private void AssertIsMasterClient() {
			if (!PhotonNetwork.IsMasterClient) {
				throw new Exception("Operation only valid for master client!");
			}
		}

		/// <summary>
		/// Returns actor numbers of every player except the local one; empty when playing alone.
		/// </summary>
		private List<int> GetClientPlayerIds() {
			Photon.Realtime.Player[] otherPlayers = PhotonNetwork.PlayerListOthers;
			if (otherPlayers.Length == 0) {
				return new List<int>(0);
			}

			List<int> clientPlayers = new List<int>(otherPlayers.Length);
			for (int i = 0; i < otherPlayers.Length; i++) {
				clientPlayers.Add(otherPlayers[i].ActorNumber);
			}

			return clientPlayers;
		}

		/// <summary>
		/// On the master this records its own result directly; on any other client it throws.
		/// </summary>
		private void ClientReportSceneLoadedStatusToMaster(bool success) {
			if (PhotonNetwork.IsMasterClient) {
				clientsProcessing?.OnClientCompleted(PhotonNetwork.LocalPlayer.ActorNumber, success);
			} else {
				throw new Exception("Cannot send rpcs, this script is not attached to a gameObject with a photonView");
			}
		}

		/// <summary>
		/// Invoked by clients via RPC; the sender's actor number identifies whose load finished.
		/// </summary>
		[PunRPC]
		private void MasterClientRecievedSceneLoadedStatus(bool success, PhotonMessageInfo pmi) {
			AssertIsMasterClient();
			clientsProcessing?.OnClientCompleted(pmi.Sender.ActorNumber, success);
		}

		public void MasterClientRequestsShowCharacterSelect(int playerId, int x, int y, float r, int dreadLevel) {
			AssertIsMasterClient();
			pv.RPC("RecievedShowCharacterSelect", FindPhotonPlayer(playerId), x, y, r, dreadLevel);
		}

		/// <summary>
		/// Returns null when no player has that actor number.
		/// </summary>
		private Photon.Realtime.Player FindPhotonPlayer(int actorNumber) {
			for (int i = 0, cached = PhotonNetwork.PlayerList.Length; i < cached; i++) {
				if (PhotonNetwork.PlayerList[i].ActorNumber == actorNumber) {
					return PhotonNetwork.PlayerList[i];
				}
			}
			return null;
		}

		public LevelSequence GetLevelSequence() { return levelSequence; }
	}
}
