#pragma warning disable IDE0044, IDE0051
// Auto-added by mark_nullable.py
#nullable enable
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Boardgame;
using Boardgame.BoardPiece;
using Boardgame.LevelLoading;
using Boardgame.Rendering;
using Onboarding;
using Boardgame.Haptic;

namespace Boardgame.BoardgameActions
{
    /// <summary>
    /// Starts a new game by fading out, loading the first level of the sequence, placing the local
    /// player and then moving the state machine to team select or playing.
    /// </summary>
    public class BoardGameActionStartNewGame : BoardgameAction
    {
        readonly GameContext gameContext;
        protected readonly LevelSequence levelSequence;
        protected readonly Dictionary<int, int> staticBoardPieceIDs;
        protected readonly List<PieceSpawnSettings> piecesToSpawnOnFirstLevel;
        protected readonly MonoBehaviour coroutineRunner;
        readonly int randomSeed;
        protected readonly LevelManager levelManager;
        protected bool shouldShowCharacterSelect = true;


        /// <summary>
        /// The AI director state is deserialized before anything else so the level load below sees
        /// the same director state on every client.
        /// </summary>
        public BoardGameActionStartNewGame(GameContext gameContext, byte[] aiDirectorBinaryState, 
            LevelSequence levelSequence,
            Dictionary<int, int> staticBoardPieceIDs, List<PieceSpawnSettings> piecesToSpawnOnFirstLevel, MonoBehaviour coroutineRunner, int randomSeed)
        {
            // make sure we deserialize any data here before starting
            gameContext.aiDirector2.DeserializeFrom(aiDirectorBinaryState);

            this.gameContext = gameContext;
            this.levelSequence = levelSequence;
            this.staticBoardPieceIDs = staticBoardPieceIDs;
            this.piecesToSpawnOnFirstLevel = piecesToSpawnOnFirstLevel;
            this.coroutineRunner = coroutineRunner;
            this.randomSeed = randomSeed;
            this.levelManager = gameContext.levelManager;
            // Set before the coroutine starts so a Photon room switch during the load skips the
            // NotEnoughPlayers state lookup.
            gameContext.gameStateMachine.disconnectedInStartNewGame = true;	// this is so that when we switch room in Photon, we don't do any state lookup for the NotEnoughPlayers 
                                                                            // ...(which is why we also NetworkController.SynchronizePlayerHub right after this started) 
            this.AddSequence(new CoroutineSequenceNode(StartNewGame()));
        }


        public virtual IEnumerator StartNewGame()
        {
            // Seeded so every client makes the same random choices while loading and spawning the
            // level.
            IRnd random = Rnd.Factory(randomSeed);

            bool fadingOut = true;
            // Only fades when not already faded out, otherwise the callback that clears fadingOut
            // would never fire and the loop below would spin forever.
            if (gameContext.cameraFadeController.State != CameraFadeController.FadeState.FadedOut)
            {
                gameContext.cameraFadeController.FadeOut(() => fadingOut = false, 0.4f);
            }
            else
            {
                fadingOut = false;
            }
            while (fadingOut)
            {
                yield return null;
            }

            // set up my team for this level and to via new level, so we get to be on slot 0
            var myPlayerID = gameContext.networkController.PlayerID;
            var myAccountID = gameContext.playerDataController.GetAccountID();
            // A slot of -1 means this player has none yet; assigning one and pushing server
            // properties keeps rejoins from taking a second slot.
            if (PlayerHub.GetSlotForPlayer(myPlayerID) == -1)
            {
                PlayerHub.AssignSlotToPlayer(myPlayerID, myAccountID);
                gameContext.gameStateMachine.UpdateServerProperties();
            }

            // should be done in NetworkController.StartRoom, but this is needed in cases where we are re-joining (or going back to the lobby?) etc
            gameContext.pieceAndTurnController.GameOver = false;

            // run on master client should lead to sync of the new fog of war to all clients
            levelManager.SetLevelSequence(levelSequence);

            // start first level in sequence
            levelSequence.StartSequence();

            // spawn level and pieces for level, including initial characters specified by staticBoardPieceIDs
            var levelSceneName = levelSequence.GetCurrentLevelSceneName();
            var grid = gameContext.levelRegistry.GetGridByLevelName(levelSceneName);
            // The level and its pieces must be fully loaded before the level-loaded callbacks and
            // the player placement that follow.
            yield return coroutineRunner.StartCoroutine(levelManager.LoadAndSetupLevel(
                levelSceneName, 
                grid,
                staticBoardPieceIDs, piecesToSpawnOnFirstLevel, 
                random, gameContext.gameDataAPI));

            
            gameContext.pieceAndTurnController.OnLevelLoaded();
            StartupSingleInstanceBehaviour<Player>.Instance.OnLevelLoaded();

            // wait one frame to allow scripts that initialized in OnEnable to start. 
            // This includes TileEffectBehavior which needs a frame before it creates any coins.
            yield return null;

            gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

            // Read after the extra frame, since the level references only exist once the load has
            // finished.
            bool isOnboarding = levelManager.currentLevelSceneReferences.levelConfig.levelType == LevelConfig.LevelType.Onboarding;
            var currentLevelSceneReferences = levelManager.currentLevelSceneReferences;

            bool isPVP = GameHub.GetGameMode == GameHub.GameMode.PVP;
            if (isOnboarding && !isPVP) 
            {
                // The slot has to be set before SpawnOnboardingPiece so the piece gets the entry
                // tile of this player's slot.
                var entries = currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(PlayerHub.GetSlotForPlayer(myPlayerID)); // must be called before spawning the player
                gameContext.pieceAndTurnController.SpawnOnboardingPiece(entries.Tile, entries.RotationY);
                levelManager.onboardingManager = new OnboardingManager(gameContext);

            } 
            else if (GameHub.GameModeSkirmish && gameContext.gameStateMachine.singlePlayerHeroMain != null && gameContext.gameStateMachine.singlePlayerHeroMain.IsBoardPieceSet)
            {
                currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(PlayerHub.GetSlotForPlayer(myPlayerID));
                var pieceId = gameContext.gameStateMachine.singlePlayerHeroMain.BoardPieceId;
                gameContext.pieceAndTurnController.RequestPlacePlayerPiece(PlayerHub.MyPlayerID, pieceId);

            }
            else if (!isPVP && shouldShowCharacterSelect)
            {
                // On non-VR platforms character select is skipped while onboarding; VR platforms
                // always show it here.
                if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform || !GameHub.IsOnboarding)
                {
                    // Character select always uses slot 0, whatever slot the player was assigned
                    // above.
                    var entries = currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(0);
                    gameContext.characterSelectController.ShowCharacterSelect(entries.Tile, entries.RotationY, gameContext.dreadModel.DreadModeId, currentLevelSceneReferences.LevelSpawnRoot, 0);
                }
            }

            gameContext.pieceAndTurnController.CardPowder.Reset(false);

            // With an auto-started tutorial the fade-in is left to that flow, so the screen stays
            // faded out here.
            if (!MotherbrainGlobalVars.HasAutoStartTutorial)
                gameContext.cameraFadeController.FadeIn(0.4f, false);

            // OnboardingPieceAttack needs this
            if (GameHub.GameModeSkirmish)
            {
                gameContext.gameStateMachine.PrepareSinglePlayer(gameContext.gameStateMachine.singlePlayerPieces);
            }
            
            // PVP leaves through team select or the tutorial; every other mode goes straight to
            // playing.
            if (isPVP)
            {
                if (isOnboarding)
                {
                    gameContext.gameStateMachine.RoomSession.PVPInGameTutorialController.StartPVPInGameTutorial();
                }
                else if (GameHub.IsMatchmadeRoom)
                {
                    gameContext.gameStateMachine.GoToState(new TeamSelectGetReadyState());
                }
                else
                {
                    gameContext.gameStateMachine.GoToTeamSelectState();
                }
            }
            else
            {
                gameContext.gameStateMachine.GoToPlayingState();
            }

            GameHub.trackAndSaveCheckAfterGameHubSync = true;
            gameContext.pieceAndTurnController.NotifyNewAdventureFloorLoaded();
        }

    }
}
