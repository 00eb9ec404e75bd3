/*
 * Cleans up after another player leaves. Non-PvP pieces are saved for reconnection. PvP
 * disconnects during play or the PvP shop are migrated to a teammate. Otherwise, removal of
 * Warlock minions is queued. The player's slot, avatar, ghost grabbables, voice, pieces, pending
 * dice roll, pending move cancellation and NPC state are then released. The DisconnectState
 * argument picks which of the shop, team-select or map-vote controllers is notified. The account
 * id and piece list are read before the player leaves its slot and its pieces are removed.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.Sequence;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using static Boardgame.LevelSequence;
using Prototyping;
using UnityEngine;
using UnityEngine.Playables;
using Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using RG = Prototyping.RG;
using Vector3 = UnityEngine.Vector3;
using Boardgame.PVP;
namespace Boardgame.BoardgameActions
{
    public class BoardgameActionOnOtherPlayerDisconnect : BoardgameAction
    {
        public enum DisconnectState
        {
            ShopState,
            PostGameState,
            PlayState,
            TeamSelect,
            MapVote
        }

        private readonly GameContext gameContext;

        public BoardgameActionOnOtherPlayerDisconnect(GameContext gameContext, DisconnectState state,
            PlayerId disconnectedPlayerId)
        {
            this.gameContext = gameContext;


            RG.Log($"Player {disconnectedPlayerId} disconnected from the game.");

			gameContext.serializableEventQueue.disconnectedPlayerPieces.Remove(disconnectedPlayerId);

            GameUI.ShowCameraMessage(string.Format(Singleton<Locale>.Instance.GetString("Ui/player/connection/disconnected"), PlayerHub.GetFilteredPlayerNickName(disconnectedPlayerId)), 4f);

            MotherbrainAudio.PlayerDisconnected();

            
            // Read while the player still holds a slot, since RemovePlayerFromSlot runs further
            // down.
            string accountId = PlayerHub.GetAccountIDForPlayer(disconnectedPlayerId);
            List<Piece> pieces =
                gameContext.pieceAndTurnController.GetPlayerPieces(disconnectedPlayerId);

            //Save data for disconnected player for reconnection
            if (pieces.Count > 0 && GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                string levelToLoad = gameContext.levelManager.GetCurrentLevel();
                gameContext.reconnectController.AddDisconnectedPlayer(accountId, pieces, levelToLoad);
            }

            if (GameHub.GetGameMode == GameHub.GameMode.PVP &&
                (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PlayingState ||
                 gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PVPShoppingState))
            {
                HandlePlayerDisconnectingFromPvp(disconnectedPlayerId);
            }
            else
            {
                foreach (Piece p in pieces)
                {
                    if (p.boardPieceId == BoardPieceId.HeroWarlock)
                    {
                        // The minion is looked up now, while its owner still exists, and removed
                        // only when the queued node runs.
                        Piece minion = gameContext.pieceAndTurnController.GetMinionForPiece(p.networkID);
                        if (minion != null)
                            AddSequence(new LambdaSequenceNode(() =>
                                gameContext.pieceAndTurnController.OnPieceRemoved(minion.networkID)));
                    }
                }
            }

            gameContext.reconnectController.RemovePlayersBanList(accountId);

            // RemovePlayerFromSlot returns -1 when no slot was found. In that case the avatar,
            // ghost-release and server-property steps are skipped.
            int slotToDeactivate = PlayerHub.RemovePlayerFromSlot(disconnectedPlayerId);

            if (slotToDeactivate != -1)
            {
                this.gameContext.gameStateMachine.UpdateServerProperties();

                if (gameContext.avatarController != null)
                {
                    gameContext.avatarController.DeactivateAvatar(slotToDeactivate);
                }

                // Releases any ghosts attached to grabbables linked to the vacated slot.
                int[] grabbableNetworkIDs = NetworkIDController.GetGhostPieceIDsForSlot(slotToDeactivate);
                for (int i = 0; i < grabbableNetworkIDs.Length; i++)
                {
                    Grabbable.grabbables.TryGetValue(grabbableNetworkIDs[i], out Grabbable grabbable);
                    if (grabbable != null && grabbable.ghost != null)
                    {
                        grabbable.ghost.Release();
                    }
                }
            }

            if (gameContext.avatarController != null)
            {
                gameContext.avatarController.UpdateOwnershipAfterHostMigration();
            }

            gameContext.voiceSettings.DestroyPhotonVoice(disconnectedPlayerId);
            gameContext.pieceAndTurnController.RemovePlayerPieces(disconnectedPlayerId);
            
            // A pending dice roll is cancelled only if the disconnected player created it. The
            // same ownership check applies to the move-cancel confirmation below.
            if (gameContext.diceRollingController.WaitingForDiceRoll &&
                disconnectedPlayerId == gameContext.diceRollingController.CreatedByPlayer)
            {
                gameContext.diceRollingController.CancelDiceRoll(false);
            }

            BaseCancelMoveController cancelMoveController = gameContext.cancelMoveController;

            if (cancelMoveController.WaitingForConfirmation && cancelMoveController.playerId == disconnectedPlayerId)
            {
                cancelMoveController.Reset();
            }

            gameContext.npcController.OnOtherPlayerDisconnects(disconnectedPlayerId);
            gameContext.characterSelectController?.RefreshPartyDisplay();


            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.gameStateMachine.hudController?.OtherPlayerDisconnected(disconnectedPlayerId, slotToDeactivate);
            }

            // Checks GameHub's game state here, unlike the checks above, which ask the state
            // machine.
            if (GameHub.GameState == GameStates.PostGameState)
            {
                gameContext.postGameController.OnOtherPlayerDisconnected();
            }

            if (state == DisconnectState.ShopState)
            {
                gameContext.cardShopController.ResetOnReadyButtonToExit();
            }

            if (state == DisconnectState.TeamSelect)
            {
                gameContext.gameStateMachine.RoomSession.TeamSelectController.OnOtherPlayerDisconnected(
                    disconnectedPlayerId, accountId);
            }

            if (state == DisconnectState.MapVote)
            {
                gameContext.gameStateMachine.RoomSession.MapVoteController.OnOtherPlayerDisconnected(
                    disconnectedPlayerId, accountId);
            }

            GameHub.AddDisconnectedPlayer();
        }

        /// <summary>
        /// Runs before RemovePlayerFromSlot, so the disconnected player's slot can still be looked
        /// up at the end. Whether they had pieces is captured before the migration attempt. Only
        /// the client of the remaining teammate takes over control and may place a hero. The
        /// ready-flag resets apply on every client.
        /// </summary>
        private void HandlePlayerDisconnectingFromPvp(PlayerId disconnectedPlayerId)
        {
            bool disconnectedPlayerHasPieces = gameContext.pieceAndTurnController.PlayerHasPieces(disconnectedPlayerId);

            if (PVPHelpers.TryMigrateDisconnectedPlayerToRemainingTeamMember(
                    disconnectedPlayerId,
                    gameContext.pieceAndTurnController,
                    out PlayerId remainingTeamMemberPlayerId))
            {
                if (PlayerHub.MyPlayerID == remainingTeamMemberPlayerId)
                {
                    // The remaining teammate now controls two heroes. Their highlights and hand
                    // are refreshed only if the current turn piece is theirs.
                    GameHub.SetControlType(ControlType.TwoHeroes);

                    bool pieceBelongsToCurrentPlayer = gameContext.pieceAndTurnController.PieceBelongsToMe(
                        gameContext.pieceAndTurnController.CurrentPieceId);

                    if (pieceBelongsToCurrentPlayer)
                    {
                        TileHighlightController.Instance.UpdatePlayerMoveOutline(gameContext.pieceAndTurnController
                            .CurrentPiece);
                        TileHighlightController.Instance.UpdateNPCInteractOutline();
                        gameContext.cardHandController.OnInventoryUpdated(gameContext.pieceAndTurnController
                            .CurrentPiece
                            .networkID);
                    }

                    if (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PVPShoppingState)
                    {
                        // A teammate who had already readied to leave the PvP shop gets the shop
                        // reopened.
                        if (gameContext.pvpShopController.IsPlayerReadyToExitShop(remainingTeamMemberPlayerId))
                        {
                            gameContext.pvpShopController.TryReopenShop();
                        }

                        // This is true when the teammate had pieces and the disconnected player
                        // had none.
                        bool remainingPlayerWasPlayingWhenOtherPlayerDisconnected =
                            gameContext.pieceAndTurnController.PlayerHasPieces(remainingTeamMemberPlayerId) &&
                            !disconnectedPlayerHasPieces;

                        if (remainingPlayerWasPlayingWhenOtherPlayerDisconnected)
                        {
                            // this player who wants a new character was playing when the other player disconnected
                            // put a random allowed hero on the table
                            IRnd random = Rnd.NetworkUnsafeRandom();
                            BoardPieceId[] allowedHeroes = gameContext.pvpGameConfiguration.GetAllowedHeroes();
                            BoardPieceId randomHeroSlotContents =
                                allowedHeroes[random.Next() % allowedHeroes.Length];

                            gameContext.pieceAndTurnController
                                .RequestPlacePlayerPiece(remainingTeamMemberPlayerId,
                                    randomHeroSlotContents);
                        }
                    }
                }

                // unset the remaining player as ready even if we don't control them - we shouldn't have two pieces on the table at the same time
                if (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PVPShoppingState)
                {
                    gameContext.pvpShopController.UnsetPlayerAsReady(remainingTeamMemberPlayerId);
                }
            }

            // The disconnected player's slot is unset as ready even if no teammate received the
            // migration.
            if (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PVPShoppingState)
            {
                int disconnectedPlayerSlot = PlayerHub.GetSlotForPlayer(disconnectedPlayerId);
                gameContext.pvpShopController.UnsetPlayerSlotAsReady(disconnectedPlayerSlot);
            }
        }
    }
}
