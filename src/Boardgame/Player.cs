/*
 * Tracks turns for the local player and drives the hand turn indicator and skip-turn input.
 * OnLevelLoaded subscribes to the static new-turn event. Each new turn rebuilds the indicator
 * list, rotated so the active entry comes first. If the turn belongs to this player, a per-tick
 * listener and a turn-ended handler are added, and the turn-ended handler removes them again.
 * Skipping runs as a single coroutine tracked by skipTurnCoroutine. In VR it is started by holding
 * the A button during ticks. On non-VR platforms it is started by an input action, and the
 * isSkipping flag is cleared when the key is released or a third-party overlay opens.
 */
using UnityEngine;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Effects;
using Boardgame.NonVR;
using Boardgame.NonVR.Ui;
using Boardgame.Ui;
using DataKeys;
using Photon.Pun;
using Photon.Realtime;
using Fidelity.Singleton;
using Prototyping;
using Fidelity;

namespace Boardgame
{
    public class Player : StartupSingleInstanceBehaviour<Player>
    {
        /// <summary>
        /// Start position in the rotated indicator list and player piece count from the last
        /// redraw. Both start at -1 so the first turn always redraws, and OnLevelLoaded resets the
        /// position.
        /// </summary>
        private int previousMoveIndex = -1;
        private int previousNumPlayerPieces = -1;
#region Non VR fields
        private ThirdPartyOverlayActivationListener thirdPartyOverlayActivationListener;
        /// <summary>
        /// Non-null while a skip coroutine runs. Its completion callback sets it back to null,
        /// which is what allows the next skip to start.
        /// </summary>
        private Coroutine skipTurnCoroutine;
        private bool isSkipping;
        
#endregion

        public override void Init()
        {
            #region Non VR Init
            
            // Only non-VR platforms bind the skip action and overlay listener. In VR the A button
            // is polled in TickOnMyTurn instead.
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                return;
            
            NonVrInput.Instance.InputSystem.Interactions.skipTurn.performed += HandleNonVrSkipTurnInput;
            thirdPartyOverlayActivationListener = new SteamOverlayActivationListener();
            thirdPartyOverlayActivationListener.ThirdPartyOverlayActivated += OnThirdPartyOverlayActivated;
            
            #endregion
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Static events outlive this instance, so handlers are removed here as well as on
            // level unload.
            PieceAndTurnController.OnNewTurn -= OnNewTurnStarted;
            PieceAndTurnController.OnTurnEnded -= OnMyTurnEnded;

            #region Non VR OnDestroy

            if (thirdPartyOverlayActivationListener != null)
            {
                thirdPartyOverlayActivationListener.ThirdPartyOverlayActivated -= OnThirdPartyOverlayActivated;
                thirdPartyOverlayActivationListener.Dispose();
            }
            
            #endregion
        }

        #region Events

        public void OnLevelLoaded()
        {
            previousMoveIndex=-1;
            RG.Log("Rules", "OnLevelLoaded");
            // Added once per level and removed in OnLevelUnloaded. OnTurnEnded and the tick
            // listener are added only when one of this player's pieces starts a turn.
            PieceAndTurnController.OnNewTurn += OnNewTurnStarted;
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                gameContext.avatarController.UpdateHandVisibilityForAllPlayers();
            }
        }

        public void OnLevelUnloaded()
        {
            PieceAndTurnController.OnNewTurn -= OnNewTurnStarted;
            PieceAndTurnController.OnTurnEnded -= OnMyTurnEnded;
            RG.OnTickListener -= TickOnMyTurn;
        }
        
        #endregion
        
        #region Non VR Functions
        
        private void OnThirdPartyOverlayActivated(bool newActive) => isSkipping = false;

        /// <summary>
        /// A press starts at most one skip coroutine, which continues while isSkipping is set and
        /// it is still our turn. A release clears isSkipping, so the coroutine's condition fails.
        /// Input is ignored during onboarding, outside our turn, or while the non-VR canvas is not
        /// in the Playing state.
        /// </summary>
        private void HandleNonVrSkipTurnInput(bool input)
        {
            if (GameHub.IsOnboarding || !gameContext.pieceAndTurnController.IsMyTurn() || 
                (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && GlobalCanvasSystem.CurrentState != NonVrCanvasState.Playing))
                return;
            
            if (input)
            {
                if (skipTurnCoroutine != null)
                    return;
                
                isSkipping = true;
                skipTurnCoroutine = StartCoroutine(SkipTurnHelper.HandleSkipTurnInputCoroutine(gameContext.endTurnView,
                    gameContext.pieceAndTurnController, gameContext.npcController,
                    () => isSkipping && gameContext.pieceAndTurnController.IsMyTurn(), 
                    () => skipTurnCoroutine = null));
            }
            else
                isSkipping = false;
        }
        
        #endregion

        //TURNS & Rendering of the Ui
        private void OnNewTurnStarted(int pieceId){
            // The list holds one entry per player piece, then one shared entry for non-player
            // Team.One pieces and one for non-player Team.Two pieces, if either kind is in the
            // turn queue.
            List<HandTurnIndicator.TurnSettings> teams = new List<HandTurnIndicator.TurnSettings>();
            bool hasTeamFriend = false;
            bool hasTeamEnemy = false;
            foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue)){
                if (!piece.IsPlayer()){
                    if (piece.Team == Team.One){
                        hasTeamFriend = true;
                    }
                    
                    if (piece.Team == Team.Two){
                        hasTeamEnemy = true;
                    }
                }
            }
            
            List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
            int activePieceIndex = gameContext.pieceAndTurnController.GetCurrentIndexFromTurnQueue();
            int myPieceIndex = -1 ;
            for (int i = 0; i < playerPieces.Count; i++){
                Piece p = playerPieces[i];
                int turnOrder = gameContext.pieceAndTurnController.GetTurnOrderForPiece(p.networkID);
                teams.Add(GetHandTurnSettingsForPiece(p));  
                // The player piece whose turn order equals the queue's current index marks where
                // the display starts.
                if (turnOrder == activePieceIndex){
                    myPieceIndex = i;
                }
            }
            gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece nextPiece, PieceAndTurnController.SearchPiece.All);
            if (hasTeamFriend){
                // When the next piece is a non-player on Team.One, the start becomes the friend
                // entry. Its index is teams.Count before the entry is added.
                if (nextPiece.Team == Team.One && !nextPiece.IsPlayer()){
                    myPieceIndex = teams.Count;
                }
                teams.Add(HandTurnIndicator.GetFriendTurnSettings());
            }
            if (hasTeamEnemy){
                if (nextPiece.Team == Team.Two && !nextPiece.IsPlayer()){
                    myPieceIndex = teams.Count;
                }
                
                teams.Add(HandTurnIndicator.GetEnemyTurnSettings());
            }
            
            // A value of -1 means no player piece or AI team entry matched the active turn, so
            // nothing is drawn.
            if (myPieceIndex == -1){
                Debug.LogError("Incorrect order in Hand Turn Indicator!!");
                return;
            }
            
            // Skips the redraw when the start position and player piece count are the same as on
            // the previous turn.
            if (myPieceIndex == previousMoveIndex && playerPieces.Count == previousNumPlayerPieces){
                return;
            }

            previousMoveIndex = myPieceIndex;
            previousNumPlayerPieces = playerPieces.Count;
            List<HandTurnIndicator.TurnSettings> displayTeams = new List<HandTurnIndicator.TurnSettings>();
            // Rotates the list so the active entry comes first. With teams [P1, P2, Friend, Enemy]
            // and a start of 2, the display is [Friend, Enemy, P1, P2].
            for (var i = 0; i < teams.Count; i++){
                displayTeams.Add(teams[myPieceIndex]);
                myPieceIndex = (myPieceIndex + 1) % teams.Count;
            }
            
            if(!MotherbrainGlobalVars.isRunningBrainTests){
                bool isPlayerTurn = gameContext.pieceAndTurnController.IsMyTurn();
                GameUI.UpdateHandTurnIndicator(displayTeams, isPlayerTurn, nextPiece);
            }

            // Tick polling stays off on onboarding levels. The turn-ended handler is attached
            // regardless, so it can unhook itself and the tick.
            if (gameContext.pieceAndTurnController.PieceBelongsToMe(pieceId)
            ){
                RG.Log("Rules", "MY TURN STARTED!");
                if (!IsOnboarding())
                {
                    RG.OnTickListener += TickOnMyTurn;
                }

                PieceAndTurnController.OnTurnEnded += OnMyTurnEnded;
            }
        }

        /// <summary>
        /// Slot and player index feed the color only outside PVP. In PVP the color comes from the
        /// piece's team.
        /// </summary>
        private HandTurnIndicator.TurnSettings GetHandTurnSettingsForPiece(Piece p)
        {
            gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(p.networkID, out int slot);
            gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(p.networkID, out int playerIndex);
           
            return new HandTurnIndicator.TurnSettings()
            {
                name = Boardgame.BoardPiece.PieceDataUtil.GetPieceName(p, gameContext.pieceAndTurnController),
                color = GameHub.GetGameMode == GameHub.GameMode.PVP ? TeamData.GetColor(p.Team) : CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(slot, playerIndex),
                portrait = gameContext.commonRegistry.cosmeticsArtConfigRegistry.GetPortraitType(p.boardPieceId, CosmeticsArtConfig.PortraitType.Enemy)
            };
        }

        private void OnMyTurnEnded()
        {
            RG.Log("Rules", "MY TURN ENDED!");

            PieceAndTurnController.OnTurnEnded -= OnMyTurnEnded;
            if (!IsOnboarding())
            {
                RG.OnTickListener -= TickOnMyTurn;
            }
        }

        private void TickOnMyTurn(){
            if (gameContext.endTurnView is null){
                return;
            }
            if (gameContext.endTurnView.IsShowing && gameContext.diceRollingController.WaitingForDiceRoll &&
                gameContext.diceRollingController.CreatedByPlayer == PlayerHub.MyPlayerID){
                
                // Fail-safe - if we're running countdown and we trigger a roll, hide it!
                gameContext.endTurnView.HideCountdown();
            }
            
            #region Non VR null check

            // On non-VR platforms skipping goes through the input action instead. While a skip
            // coroutine is active, no second one is started.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform || skipTurnCoroutine != null)
                return;

            #endregion
                
            // In VR, pressing A on our turn with no NPC interaction active starts a skip that
            // lasts only while A stays held.
            if (gameContext.pieceAndTurnController.IsMyTurn() &&
                !gameContext.npcController.InteractionActive && RG.GetButton(Button.A, ButtonPhase.Began))
            {
                #region Non VR Skip Turn Impl
                skipTurnCoroutine = StartCoroutine(SkipTurnHelper.HandleSkipTurnInputCoroutine(gameContext.endTurnView,
                    gameContext.pieceAndTurnController, gameContext.npcController,
                    () => RG.GetButton(Button.A, ButtonPhase.Holding), 
                    () => skipTurnCoroutine = null));
                #endregion
            }
        }
        
        /// <summary>
        /// Returns false when no level scene references or level config are loaded, so a missing
        /// config is treated as a regular level.
        /// </summary>
        private bool IsOnboarding()
        {
            var levelSceneReferences = gameContext.levelManager.currentLevelSceneReferences;
            if (levelSceneReferences == null)
                return false;
            
            var levelConfig = levelSceneReferences.levelConfig;
            if (levelConfig == null)
                return false;

            return levelConfig.levelType == LevelConfig.LevelType.Onboarding;
        }
    }
}
