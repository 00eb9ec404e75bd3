using Utils;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Sequence;
using Boardgame.Audio;
using Boardgame.NonVR;
using Boardgame.AIDirector;
using Boardgame.Haptic;

namespace Boardgame.BoardgameActions
{
    /// <summary>
    /// Starts a piece's turn: PVP timer, AI director hooks, haptics, AP and effect ticks, and
    /// local-only highlights and respawns.
    /// </summary>
    public class BoardgameActionStartTurn : BoardgameAction
    {
        readonly GameContext gameContext;

        public BoardgameActionStartTurn(int pieceId, int nextRound, GameContext gameContext, int randomSeed)
        {
            this.gameContext = gameContext;

            // No sequences are added once the game has stopped, so the action finishes with
            // nothing to play.
            if (!gameContext.pieceAndTurnController.GameIsRunning)
                return;

            IRnd random = Rnd.Factory(randomSeed);

            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                // The turn timer only runs in the playing state, or under brain tests; in any
                // other state it is stopped.
                if (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PlayingState || MotherbrainGlobalVars.isRunningBrainTests)
                    gameContext.turnTimerController.StartTimer(PVPGameConfiguration.Instance.TurnDuration);
                else
                    gameContext.turnTimerController.StopTimer(false);
            }

            // Only looks in the turn queue; the checks below only return when the piece is null.
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.TurnQueue))
            {
                if (MotherbrainGlobalVars.isRunningBrainTests)
                    return;
                if (piece == null)
                {
                    // this can happen if we have a piece removed before the turn is run, i.e. in ExecuteTurn of the kingsnake
                    Prototyping.RG.LogWarn("Piece with PieceID: " + pieceId + " has been removed before BoardGameActionStartTurn");
                    return;
                }
            }

            // The turn-order-0 piece starts the round, so the director's new-round hook runs once
            // per round.
            if (gameContext.pieceAndTurnController.GetTurnOrderForPiece(pieceId) == 0 && AIDirector2.IsEnabled)
            {
                gameContext.aiDirector2.OnNewRoundStarted(nextRound, random);
            }

            bool enemyTurnStarted = false;
            if (AIDirector2.IsEnabled && GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                Piece previousPiece = gameContext.pieceAndTurnController.GetPreviousPiece(piece);

                // Enemy turns start at the switch from a Team.One piece to a Team.Two piece, which
                // gates the ambient event sent at the end.
                if (previousPiece != null && previousPiece.Team == Team.One && piece.Team == Team.Two)
                {
                    enemyTurnStarted = true;
                    gameContext.aiDirector2.OnEnemiesTurnStarted(nextRound, random);
                }
            }

            if (gameContext.pieceAndTurnController.PieceBelongsToMe(pieceId))
            {
                HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? 
                    HapticId.AdvancedStartTurn : HapticId.StartTurn;
                
                gameContext.hapticModule?.Play(HapticHand.LeftHand, hapticId);  
                gameContext.hapticModule?.Play(HapticHand.RightHand, hapticId);
            }

            // Filled inside the lambda below, so it is still empty when added and only gets the
            // respawn step on the owning client.
            SequentialSequence spawnSequence = new SequentialSequence();

            AddSequence(new LambdaSequenceNode(() =>
            {
                bool pieceBelongsToPlayer = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out PlayerId playerId);
                string controlledLogMessage = pieceBelongsToPlayer
                    ? $"Controlled by player {PlayerHub.GetUnfilteredPlayerNickName(playerId)} (playerId {playerId})"
                    : "";
                
                Prototyping.RG.Log("General", $" ==== START NEW TURN ====\n  {piece}\n{controlledLogMessage}\nRound {gameContext.pieceAndTurnController.CurrentRound}, Turn: {gameContext.pieceAndTurnController.CurrentTurn}");

                // restore AP for this piece
                piece.RestoreActionPoints();

                // reset counter of tileeffects/traps for this round
                piece.SetStatBaseValue(Stats.Type.TileEffectsAppliedCounter, 0);

                // set CurrentTurnBoardPieceID and CurrentRound
                gameContext.pieceAndTurnController.OnNewTurnStarted(pieceId, nextRound);

                // audio events for start of each turn, also takes care of ranged fx
                MotherbrainAudio.OnStartTurn(piece, randomSeed, gameContext.pieceAndTurnController);

                // tick any effects on this piece that have the StartTurn flag, this must be executed before RestoreReplenishableAbilities
                // -> this must occur before updating status effects on kings snake/dragon, since that can reset AP.
                piece.TickEffects(StatusEffectsConfig.TickWhen.StartTurn);

                // if the piece has this effect, we restore the pieces abilities on every turn start
                piece.RestoreReplenishableAbilities();

                piece.TickEffects(StatusEffectsConfig.TickWhen.DelayedStartTurn);
                
                // ultimately this code actually applies to whoever the currently playing piece is, including any AI. 
                piece.RemoveDisableCooldownFlags();

                // all clients must do this!
                if (pieceBelongsToPlayer)
                {
                    // make sure we get the right orientation of the piece
                    gameContext.cancelMoveController.UpdatePlayerPeiceOrientation(piece);
                }
                // but only the clients the turn belongs to get the rest of the stuff

                if (gameContext.pieceAndTurnController.IsMyTurn() && !piece.IsDead())
                {
                    spawnSequence.AddSequence(new LambdaSequenceNode(() =>
                    {
                        this.WarlockRespawnHelper(piece); // called of the time because it checks if the piece is wizard
                    }));

                    // Something about petting neko changes the state of npc and this distributed before the turn updates. 
                    // This is a hack to push the npc information through again.
                    gameContext.npcController.RefreshNPCInteractionButtons();

                    bool doTileHighLight = true;
                    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                    {
                        // On non-VR platforms, highlights are skipped while the user is picking a
                        // card target so that targeting is not overwritten.
                        doTileHighLight = gameContext.nonVr.settings.CurrentUserAction != UserActionType.UseCard;
                    }

                    if(doTileHighLight)
                    {
                        gameContext.tileHighlightController.UpdatePlayerMoveOutline(piece);
                        gameContext.tileHighlightController.UpdateNPCInteractOutline();
                        gameContext.tileHighlightController.UpdateElvenKingShockwaveHighLight();
                    }
                }
            }));

            AddSequence(spawnSequence);

            AddSequence(new LambdaSequenceNode(() =>
            {
                TrySendAmbientEventSerializableEvent(enemyTurnStarted, random);
            }));

        }

        /// <summary>
        /// Only the master client ticks cooldowns and picks an ambient event, then sends it to
        /// everyone as an event request.
        /// </summary>
        private void TrySendAmbientEventSerializableEvent(bool enemyTurnStarted, IRnd random)
        {
            if (!enemyTurnStarted)
                return;

            if (gameContext.networkController.IsMasterClient)
            {
                var gameType = gameContext.levelManager.GetCurrentGameType();
                var levelSequence = gameContext.levelManager.GetLevelSequence();
                var currentLevelIndex = GetCurrentLevelIndex(levelSequence);

                gameContext.ambientEventController.TickCooldowns(gameType, currentLevelIndex);
                var indices = gameContext.ambientEventController.GetPlayableEventIndices(gameType, currentLevelIndex);

                if (indices.Count == 0)
                    return;

                // The seeded shuffle makes indices[0] a random pick that every client can
                // reproduce.
                random.DeterministicShuffle(ref indices);

                int eventIndexToPlay = indices[0];
                gameContext.ambientEventController.MarkEventAsPlayed(eventIndexToPlay);
                gameContext.ambientEventController.ResetCooldown(eventIndexToPlay, gameType, currentLevelIndex);

                var serializableEvent = SerializableEvent.CreatePlayAmbientEvent(eventIndexToPlay);
                gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            }
        }

        /// <summary>
        /// Returns -1 when there is no level sequence.
        /// </summary>
        private int GetCurrentLevelIndex(LevelSequence levelSequence)
        {
            int currentLevelIndex = -1;

            if (levelSequence != null)
                currentLevelIndex = levelSequence.CurrentLevelIndex;

            return currentLevelIndex;
        }

        /// <summary>
        /// Re-summons the warlock's minion on the nearest free walkable tile when it has none and
        /// is not downed, counting down a respawn or in a shop.
        /// </summary>
        public void WarlockRespawnHelper(Piece piece)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests)
                return;

            if (piece.boardPieceId != DataKeys.BoardPieceId.HeroWarlock || piece.HasEffectState(DataKeys.EffectStateType.Downed))
                return;

            if (gameContext.pieceAndTurnController.GetMinionForPiece(piece.networkID) != null)
                return;

            if (piece.HasEffectState(DataKeys.EffectStateType.RespawnCounter))
                return;

            if (gameContext.levelManager.GetCurrentLevelObject().levelDefinition.type == LevelDefinition.LevelType.Shop)
                return;

            // see if there is a free spot available to spawn
            var walkableTiles = new System.Collections.Generic.List<IntPoint2D>();
            // Looks for walkable tiles within a range of 8 around the warlock.
            gameContext.boardModel.GetWalkableTiles(piece.gridPos, 8, walkableTiles);

            foreach (var tilePos in walkableTiles)
            {
                if (gameContext.pieceAndTurnController.FindPieceWithPosition(tilePos, PieceAndTurnController.SearchPiece.All) == null)
                {
                    var serializableEvent = SerializableEvent.CreateUseAbility(piece.networkID,
                        DataKeys.AbilityKey.SummonMinion,
                        tilePos,
                        piece.gridPos.min);

                    SerializableEventQueue.GetInstance().SendEventRequest(serializableEvent);
                    // Only one summon is sent, on the first free tile found.
                    break;
                }
            }
        }
    }
}
