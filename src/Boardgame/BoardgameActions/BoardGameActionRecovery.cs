/*
 * Restores a running game for one client by agreeing on a game-state packet keyed by randomSeed.
 * In post-game state the action is finished at once. Otherwise a coroutine keeps polling the event
 * queue. The master client serializes its piece-and-turn state and hands it to the queue once.
 * Every other client, when the packet arrives, reads it and starts recovery. The packet is an
 * int32 length followed by that many bytes, and a length of zero means no state.
 */
using System;
using System.Collections;
using System.IO;
using Boardgame.Data;
using UnityEngine;
using Boardgame.BoardEntities;

using Random = UnityEngine.Random;
using Boardgame.BoardPiece;

using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Boardgame.Sequence;
using System.Collections.Generic;

namespace Boardgame.BoardgameActions {
    /// <summary>
    /// Sent by network when late-join player is done loading. Restores game state across the network.
    /// Any action sent from master between this action being sent and received can cause recovery to be impossible.
    /// </summary>
    public class BoardGameActionRecovery : BoardgameAction {
        private readonly GameContext gameContext;
        private int randomSeed;
        /// <summary>
        /// Only IsDone reads this flag. It becomes true either in the constructor (post-game) or at
        /// the end of WaitForGameState.
        /// </summary>
        private bool isFinished;
        private byte[] gameState;

        public BoardGameActionRecovery (GameContext gameContext, int randomSeed) {
            this.gameContext = gameContext;
            this.randomSeed = randomSeed;
            isFinished = false;
            // We only need to recover game state if the game is still going
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState) {
                // The coroutine runs on the global runner and is not queued through AddSequence,
                // so completion is reported only through isFinished.
                Prototyping.RG.StartCoroutine(WaitForGameState());
            } else {
                isFinished = true;
            }
        }

        public IEnumerator WaitForGameState() {
            bool sentGameState = false;

            // The random seed is the key that lets the master and each client match this
            // particular action's packet.
            byte[] packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            while (packet == null) {
                // sentGameState keeps the master from sending again on every frame while it waits
                // for its own packet to come back.
                if (!sentGameState && gameContext.networkController.IsMasterClient) {
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(randomSeed, SerializeData());
                    sentGameState = true;
                }
                yield return null; // keep waiting
                packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            }

            // The master produced the state itself, so it skips reading it back.
            if (gameContext.networkController.IsMasterClient) {
                isFinished = true;
            } else {
                BinaryReader reader = new BinaryReader(new MemoryStream(packet));
                ReadData(reader);

                isFinished = true;
            }
        }

        public byte[] SerializeData() {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            
            byte[] serializedGameState = gameContext.pieceAndTurnController.SerializeGameState();
            if (serializedGameState == null) {
                // A zero length makes ReadData skip recovery entirely.
                writer.Write(0);
            } else {
                // For example, 120 bytes of state are written as the 4-byte int 120 followed by
                // those 120 bytes. ReadData reads them back in the same order.
                writer.Write(serializedGameState.Length);
                writer.Write(serializedGameState);
            }

            return stream.ToArray();
        }

        public void ReadData(BinaryReader binaryReader) {
            int length = binaryReader.ReadInt32();
            if (length > 0) {
                gameState = binaryReader.ReadBytes(length);
                gameContext.serializableEventQueue.StartRecovery(-1, gameState);
            }
        }

        public override bool IsDone() {
            return isFinished;
        }
    }
}
