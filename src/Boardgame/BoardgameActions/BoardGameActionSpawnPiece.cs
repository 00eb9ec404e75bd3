/*
 * Spawns a batch of pieces as one sequence. The work runs when the sequence plays, not at
 * construction. Each valid setting spawns unless a turn-queue piece already holds its position,
 * with an optional delay between spawns. Afterwards the action waits for the spawn effect and
 * updates fog of war once if any new piece needs it. Finally the turn goes back to whichever piece
 * held it before spawning.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;

using static Prototyping.RG;
using DataKeys;
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSpawnPiece : BoardgameAction {
        private readonly GameContext gameContext;

        public BoardgameActionSpawnPiece(GameContext gameContext, PieceSpawner pieceSpawner, List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawns, int randomSeed) {
            this.gameContext = gameContext;
            AddSequence(new EnumerableSequenceNode(() => SpawnCoroutine(pieceSpawner, spawnSettings, delayBetweenSpawns, randomSeed)));
        }

        private IEnumerator<ISequenceNode> SpawnCoroutine(PieceSpawner pieceSpawner, List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawns, int randomSeed) {
            bool shouldUpdateFogOfWar = false;
            // The current piece is captured before any spawn so the turn can be handed back to it
            // at the end.
            int pieceID = gameContext.pieceAndTurnController.CurrentPieceId;

            for (int i = 0; i < spawnSettings.Count; i++) {
                if (spawnSettings[i].IsValid()) {
                    if (gameContext.pieceAndTurnController.FindPieceWithPosition(spawnSettings[i].pos, PieceAndTurnController.SearchPiece.TurnQueue) != null) {
                        LogWarn($"Cannot spawn piece, tile is occupied! {spawnSettings[i]}");
                    } else {
                        Piece newPiece = pieceSpawner.SpawnNewPiece(spawnSettings[i]);
                        // The flags are combined with OR so fog of war is updated once after the
                        // batch, not once per piece.
                        shouldUpdateFogOfWar |= newPiece.HasPieceType(PieceType.UpdateFogOfWar);
                        // There is no wait after the last setting. With 3 settings and a delay of
                        // 0.5, the action waits after the first and second spawns only. Skipped
                        // settings add no delay.
                        if (delayBetweenSpawns > 0 && i < spawnSettings.Count - 1) {
                            yield return new WaitSequenceNode(delayBetweenSpawns);
                        }
                    }
                }
            }
            // The effect duration comes from the first setting only, whichever settings actually
            // spawned.
            float spawnEffectDuration = PieceSpawnEffect.GetSpawnEffectDuration(spawnSettings[0].spawnParticleEffect);
            if (spawnEffectDuration > 0) {
                yield return new WaitSequenceNode(spawnEffectDuration);
            }

            if (shouldUpdateFogOfWar) {
                gameContext.boardModel.UpdateFogOfWar(false);
            }
            if (pieceID != -1) {
                gameContext.pieceAndTurnController.SetCurrentTurnAfterPieceSpawned(pieceID);
            }
        }
    }
}
