using System;
using System.Collections;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.Sequence;
using Photon.Pun;
using UnityEngine;
using static Prototyping.RG;
using DataKeys;

namespace Boardgame.BoardgameActions {
    /// <summary>
    /// Recreate a piece lost in network disconnect and reconnect it to the player
    /// </summary>
    public class BoardgameActionRecreateReconnectedPlayerPiece : BoardgameAction {
        /// <summary>
        /// Rebuilds a disconnected player's piece with a new network id. The master picks the
        /// rejoin tile and sends it, and every client applies it inside a sequence node.
        /// </summary>
        private int randomSeed;
        private readonly GameContext gameContext;
        private string playerAccountId;
        private PlayerId playerId;
        private int newNetworkId;
        private int pieceSlot;
        private IntPoint2D spawnPosition;
        private bool applySummoningSickness;

        public BoardgameActionRecreateReconnectedPlayerPiece(GameContext gameContext,  string playerAccountId, PlayerId playerId, int newNetworkId, 
            int pieceSlot, bool applySummoningSickness, int randomSeed) {
            this.gameContext = gameContext;
            this.playerAccountId = playerAccountId;
            this.playerId = playerId;
            this.newNetworkId = newNetworkId;
            this.pieceSlot = pieceSlot;
            this.applySummoningSickness = applySummoningSickness;
            this.randomSeed = randomSeed;
            
            // We only need to recover game state if the game is still going
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState) {
                // In post-game nothing is queued, so the piece is not recreated.
                AddSequence(new CoroutineSequenceNode(WaitForGameState()));
            }
        }

        public IEnumerator WaitForGameState() {
            bool sentGameState = false;

            byte[] packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            while (packet == null) {
                // Only the master computes and sends the rejoin position, and only once; all
                // clients, the master included, then deserialize the same packet.
                if (!sentGameState && gameContext.networkController.IsMasterClient) {
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(randomSeed, SerializeData());
                    sentGameState = true;
                }
                yield return null; // keep waiting
                packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            }
            BinaryReader reader = new BinaryReader(new MemoryStream(packet));
            DeserializeData(reader);

            // All vars are set, we're safe to continue
            ReconnectController.DisconnectedPlayer disconnectData = GetDisconnectDataForPlayer();
            // pieceSlot indexes disconnectedPieces; a slot out of range throws.
            var disconnectedPiece = disconnectData.disconnectedPieces[pieceSlot];
            Prototyping.RG.Log("Reconnect", $"Recreate piece {disconnectedPiece} - {pieceSlot}");
            RecreatePlayerPiece(disconnectedPiece);
        }

        /// <summary>
        /// Master, send where we recreate the piece
        /// </summary>
        public byte[] SerializeData() {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            
            IntPoint2D rejoinPosition = gameContext.reconnectController.GetRejoinSpawnPosition(
                playerAccountId, 
                pieceSlot, 
                gameContext.levelManager, 
                gameContext.boardModel);
            // Written as two int32 values, x then y, which must match the order DeserializeData
            // reads them.
            writer.Write(rejoinPosition.x);
            writer.Write(rejoinPosition.y);
            
            
            Prototyping.RG.Log("Reconnect", $"rejoinPos: {rejoinPosition}");
            return stream.ToArray();
        }
        
        /// <summary>
        /// Player, recieve rejoin pos
        /// </summary>
        public void DeserializeData(BinaryReader binaryReader) {
            spawnPosition = new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32());
        }

        /// <summary>
        /// Verify that there is something to reconnect to, and return data for it
        /// </summary>
        public ReconnectController.DisconnectedPlayer GetDisconnectDataForPlayer() {
            ReconnectController.DisconnectedPlayer disconnectData;
            if (!gameContext.reconnectController.TryGetDisconnectedPlayer(playerAccountId, out disconnectData)) {
                // Throws if the controller holds no disconnect record for this account id.
                throw new Exception("No reference to the joining player! Cannot recreate");
            }
            return disconnectData;
        }
        
        public void RecreatePlayerPiece(Piece disconnectedPiece) {
            Prototyping.RG.Log("Reconnect", $"BGA onRejoin: {playerAccountId}");
            // Update the piece with our new network id
            disconnectedPiece.UpdateReconnectedPieceWithNewPhotonId(newNetworkId);
            disconnectedPiece.gridPos = new TileRect(spawnPosition);
            
            // Add it to, and unconsume it from piece and turn controller
            gameContext.pieceAndTurnController.AddPiece(playerId, disconnectedPiece);
            gameContext.pieceSpawner.CreateGameObjectFromPiece(disconnectedPiece, playerId);
            gameContext.pieceAndTurnController.InvokeMyPieceSpawned(playerId);
            
            // The key was handed on when the player left (RemovePlayerPieces), so the returning piece gives up its copy
            if (disconnectedPiece.HasEffectState(DataKeys.EffectStateType.Key)) {
                disconnectedPiece.DisableEffectState(EffectStateType.Key);
            }
            // Apply summoning sickness if needed
            if (applySummoningSickness) {
                disconnectedPiece.EnableEffectState(EffectStateType.SummoningSickness);
            }
            
            // Also restore the vision range of the legacy hero
            if (disconnectedPiece.HasPieceType(PieceType.UpdateFogOfWar) &&
                disconnectedPiece.HasPieceType(PieceType.UseLevelSequenceVisionRange)) {
                int visionRangeOverride = gameContext.levelManager.GetVisionRangeOverride();
                if (visionRangeOverride > 0) {
                    disconnectedPiece.SetVisionOverrideValue(visionRangeOverride);
                }
            } else {
                disconnectedPiece.SetVisionRangeToDefault();
            }
            gameContext.npcController.OnPlayerCountChanged();
        }
    }
}
