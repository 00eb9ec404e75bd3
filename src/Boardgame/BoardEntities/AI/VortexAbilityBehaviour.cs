/*
 * Plans the VortexDust ability for this piece. The piece must be visible in fog of war (darkness
 * ignored), and the ability must be usable and pass its random chance. It then collects the empty
 * walkable tiles next to visible priority targets, picks one at random, queues a use-ability event
 * and tries to end the turn. If any check fails, no event is added and CurrentScore keeps its
 * previous value.
 */
using System;
using Boardgame.SerializableEvents;
using Boardgame.Board;
using System.Collections.Generic;
using Boardgame.Data;


namespace Boardgame.BoardEntities.AI
{
    public class VortexAbilityBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery,PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelLoading.LevelManager levelManager)
        {
            // Make sure the piece is visible before using it's special.
            if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(boardQuery.piece.gridPos.min))
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            var abilityKey = DataKeys.AbilityKey.VortexDust;
            if (CanUseAbility(boardQuery.piece, abilityKey) && GetPassesRandomChance(abilityKey))
            {
                var targetTile = TryGetTargetTile(boardQuery, pieceAndTurnController, boardModel, levelManager);
                // Invalid means no target had a free neighbour, so nothing is planned.
                if (targetTile == IntPoint2D.Invalid)
                {
                    return;
                }

                var pieceId = boardQuery.piece.networkID;
                events.Add(SerializableEvent.CreateUseAbility(pieceId, abilityKey, targetTile,
                    boardQuery.piece.gridPos.min));
            // Runs only after the ability event is queued.
            TryEndTurnAfterAttack(boardQuery.piece);

            }
            else
            {
                return;
            }
            CurrentScore = 999f;
        }

        // pick a random free walkable tile next to a visible target
        private IntPoint2D TryGetTargetTile(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel, LevelLoading.LevelManager levelManager)
        {
            IntPoint2D targetTile = IntPoint2D.Invalid;
            var possiblePlayerTargets = boardQuery.GetVisiblePriorityAttackTargets();
            // Despite its name, this list holds the candidate tiles; only walkable, unoccupied
            // tiles are added.
            List<IntPoint2D> alreadyCheckedTiles = new List<IntPoint2D>();
            foreach (var target in possiblePlayerTargets)
            {
                var neighborTiles = boardModel.GetNeighborTiles(target.gridPos.min);
                foreach (var neighbor in neighborTiles)
                {
                    // The Contains check stops a tile that borders two targets from being added
                    // twice, so every candidate has the same weight in the random pick.
                    if (alreadyCheckedTiles.Contains(neighbor) || !boardModel.IsWalkable(neighbor)
                            || pieceAndTurnController.FindPieceWithPosition(neighbor) != null)
                    {
                        continue;
                    }
                    alreadyCheckedTiles.Add(neighbor);
                }
            }

            // With no candidates, the Invalid initial value is returned unchanged.
            if (alreadyCheckedTiles.Count > 0)
            {
                targetTile = alreadyCheckedTiles[rnd.Range(0, alreadyCheckedTiles.Count)];
            }

            return targetTile;
        }
    }
}
