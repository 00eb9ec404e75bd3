/*
 * Drives a piece that wanders toward things players have not yet seen, casts BlindingLight every
 * turn, and then ends its turn. WanderAndFlash keeps its chase target while that target stays
 * hidden and reachable. Otherwise FindNextMovementTarget picks a new target. It first tries a
 * hidden, non-player piece carrying a key, then goes through interactables in a fixed category
 * order. Within the first category that has a hidden, reachable piece, the nearest by walk
 * distance is chosen. CheckPathToTargetIsValid decides reachability from a path map.
 */
using System.Collections.Generic;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class GuidingLightBehaviour : Behaviour
    {
        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            DoAction(boardQuery, pieceAndTurnController, boardModel);
            // The fixed score of 999 is set after the events are queued, and it is well above the
            // 1 to 15 used by the other behaviours here.
            CurrentScore = 999;
        }

        private void DoAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            WanderAndFlash(boardQuery, pieceAndTurnController, boardModel);

            // Always end turn
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
        }

        private void WanderAndFlash(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            bool needNewTarget;
            Piece currentTargetPiece = null;
            if (boardQuery.pieceMemory.IsChasing)
            {
                if (pieceAndTurnController.TryGetPiece(boardQuery.pieceMemory.ChasingPiece, out currentTargetPiece))
                {
                    PieceFogOfWar fow = currentTargetPiece.GetPieceFogOfWar();
                    // A new target is needed when the current one has no fog-of-war component, is
                    // already visible, or can no longer be reached.
                    needNewTarget = fow == null || fow.IsVisible || !CheckPathToTargetIsValid(boardQuery.piece.gridPos, currentTargetPiece.gridPos, boardQuery, boardModel);
                    Logger.Log($"Can Guiding Light see target or is it impossible to reach it? That statement is {needNewTarget}, and if true we need new target!");
                }
                else
                {
                    needNewTarget = true;
                    Logger.Log("Guiding Light lost its target, need new target!");
                }
            }
            else
            {
                Logger.Log("Guiding Light has no chase target, getting a new one");
                needNewTarget = true;
            }

            if (needNewTarget && FindNextMovementTarget(pieceAndTurnController, boardQuery, boardModel, out currentTargetPiece))
            {
                // A new target is set only when one was found. Otherwise a stale chase target is
                // cleared.
                boardQuery.pieceMemory.SetChaseTarget(currentTargetPiece.networkID, 3);
            }
            else if (needNewTarget)
            {
                boardQuery.pieceMemory.ClearChaseTarget();
            }

            if (!boardQuery.pieceMemory.IsChasing)
            {
                Logger.Log("Guiding Light unable to find a chase target");
                events.Add(SerializableEvent.CreateUseAbility(
                    boardQuery.piece.networkID,
                    DataKeys.AbilityKey.BlindingLight,
                    boardQuery.piece.gridPos.min,
                    boardQuery.piece.gridPos.min));
                return;
            }

            MoveResult result = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, currentTargetPiece.gridPos, boardQuery.piece.GetMoveRange(), boardModel, out TileRect endTile);
            // On an invalid move, the piece flashes in place and drops its target, so the next
            // turn searches again.
            if (result == MoveResult.Invalid)
            {
                events.Add(SerializableEvent.CreateUseAbility(
                    boardQuery.piece.networkID,
                    DataKeys.AbilityKey.BlindingLight,
                    boardQuery.piece.gridPos.min,
                    boardQuery.piece.gridPos.min));

                boardQuery.pieceMemory.ClearChaseTarget();
                return;
            }

            // The flash is aimed at the tile where the move ended, not at the target.
            events.Add(SerializableEvent.CreateUseAbility(
                boardQuery.piece.networkID,
                DataKeys.AbilityKey.BlindingLight,
                endTile.min,
                endTile.min));

            Logger.Log($"Guiding Light wandering towards {currentTargetPiece} at position {currentTargetPiece.gridPos}!  Movement was {result}");
        }

        private bool FindNextMovementTarget(PieceAndTurnController pieceAndTurnController, Board.BoardQuery boardQuery, BoardModel boardModel, out Piece targetPiece)
        {
            targetPiece = null;
            // Only the first piece found with a key effect is considered. If that piece is a
            // player, is visible or cannot be reached, the search falls through to interactables.
            Piece keyPiece = pieceAndTurnController.FindFirstPiece(p => p.HasEffectState(DataKeys.EffectStateType.Key) || p.HasEffectState(DataKeys.EffectStateType.KeyEndChest));
            if (keyPiece != null && keyPiece.IsPlayer() == false && keyPiece.GetPieceFogOfWar() != null && keyPiece.GetPieceFogOfWar().IsVisible == false)
            {
                if (CheckPathToTargetIsValid(boardQuery.piece.gridPos, keyPiece.gridPos, boardQuery, boardModel))
                {
                    targetPiece = keyPiece;
                    return true;
                }
            }

            Piece[] interactables = pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Interactable);
            // The index order sets the priority: a level exit is tried first and a gold pile last.
            List<Piece>[] lists = new List<Piece>[]
            {
                new List<Piece>(), // LevelExit
                new List<Piece>(), // AltarOfBlessing
                new List<Piece>(), // PotionStand
                new List<Piece>(), // GoldChest
                new List<Piece>(), // Chest
                new List<Piece>(), // GoldPile
            };
            for (int i = 0; i < interactables.Length; i++)
            {
                switch (interactables[i].GameObject.GetComponent<Interactable>().type)
                {
                    case Interactable.Type.LevelExit:
                        lists[0].Add(interactables[i]);
                        break;
                    case Interactable.Type.AltarOfBlessing:
                        lists[1].Add(interactables[i]);
                        break;
                    case Interactable.Type.PotionStand:
                        lists[2].Add(interactables[i]);
                        break;
                    case Interactable.Type.ChestGold:
                        lists[3].Add(interactables[i]);
                        break;
                    case Interactable.Type.Chest:
                        lists[4].Add(interactables[i]);
                        break;
                    case Interactable.Type.GoldPile:
                        lists[5].Add(interactables[i]);
                        break;
                    default:
                        // Interactable types outside the six categories are skipped.
                        continue;
                }
            }

            // The first category that yields a target wins, so a distant exit beats a nearby
            // chest.
            foreach (List<Piece> list in lists)
            {
                if (TryGetNotYetVisibleTarget(list, boardQuery, boardModel, out targetPiece))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only pieces with a fog-of-war component that are still hidden and reachable count. Among
        /// them, the shortest walk distance to a 1x1 rect at the piece's min tile wins, and ties
        /// keep the earlier piece.
        /// </summary>
        private bool TryGetNotYetVisibleTarget(List<Piece> pieces, Board.BoardQuery boardQuery, BoardModel boardModel, out Piece targetPiece)
        {
            TileRect fromRect = boardQuery.piece.gridPos;
            targetPiece = null;
            float shortestDistance = float.MaxValue;

            foreach (Piece piece in pieces)
            {
                PieceFogOfWar fow = piece.GetPieceFogOfWar();
                if (fow != null && fow.IsVisible == false && CheckPathToTargetIsValid(fromRect, piece.gridPos, boardQuery, boardModel))
                {
                    TileRect pieceRect = new TileRect(piece.gridPos.min);
                    float walkDistance = boardQuery.GetWalkDistance(pieceRect);
                    if (walkDistance < shortestDistance)
                    {
                        targetPiece = piece;
                        shortestDistance = walkDistance;
                    }
                }
            }

            return targetPiece != null;
        }

        private bool CheckPathToTargetIsValid(TileRect from, TileRect to, Board.BoardQuery boardQuery, BoardModel boardModel)
        {
            // Equal rects count as reachable without running the pathfinder.
            if (from == to)
            {
                return true;
            }

            System.Collections.Generic.List<IntPoint2D> path = boardModel.levelHeatMaps.UpdatePathMap(boardQuery.piece, to.min.x, to.min.y, true).FindPath(
                    from.min,
                    boardQuery.piece.GetMoveRange(),
                    boardQuery.pieceAndTurnController,
                    boardModel,
                    false,
                    null);
            // Any non-empty path from the start tile toward the target's min tile counts as
            // reachable.
            return path.Count > 0;
        }
    }
}
