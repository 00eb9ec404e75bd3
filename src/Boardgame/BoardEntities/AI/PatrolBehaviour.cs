/*
 * Drives a patrolling piece. While awake, it picks one destination per call and moves toward it
 * with MoveTowardsTile. A valid attack target wins unless a worthwhile portal exists and the
 * target piece is not visible; in that case the portal is chosen. Otherwise the piece wanders
 * toward a random reachable tile kept in piece memory until it reaches that tile or the tile is
 * cleared. A move that fails clears the stored tile, so a new one is drawn on the next call.
 */
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;

namespace Boardgame.BoardEntities.AI
{
    public class PatrolBehaviour : Behaviour
    {
        /// <summary>
        /// A portal is used only if its score (portal advantage minus this piece's own distance)
        /// exceeds this value.
        /// </summary>
        static int portalTileAdvantageLimit = 5;
        int randomPatrolDurationMin = 1;
        int randomPatrolDurationMax = 8;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("Abort, I am sleeping");
                return;
            }

            AttackTarget attackTarget = boardQuery.FindAttackTarget();
            HeatMap targetHeatMap = PlayerHeatMapCache.GetPlayerHeatmap(pieceAndTurnController, boardModel, boardQuery.piece.Team);
            TileRect portalToGoThrough = FindPortalToGoThrough(boardQuery, pieceAndTurnController, targetHeatMap, Logger);

            // A visible target beats any portal; a target whose piece is not visible gives way to
            // a good portal.
            if (attackTarget.Valid && (portalToGoThrough == TileRect.Invalid || attackTarget.pieceVisible))
            {
                //have attack target
                Logger.LogAttackTarget("Patrol towards target: ", in attackTarget);
                PatrolTowards(boardQuery, attackTarget.piece.gridPos, boardModel);
                // Drops any wander tile, so wandering restarts with a fresh tile after the chase.
                boardQuery.pieceMemory.ClearPatrolTargetTile();
                CurrentScore = BehaviourScores.Patrol;
            }
            else if (portalToGoThrough != TileRect.Invalid)
            {
                //go through the portal
                Logger.LogTileRect("Patrol toward portal: ", portalToGoThrough);
                PatrolTowards(boardQuery, portalToGoThrough, boardModel);
            }
            else
            {
                //patrol tile
                if (boardQuery.pieceMemory.HasValidPatrolTargetTile)
                {
                    IntPoint2D pos = boardQuery.pieceMemory.PatrolTargetTile;
                    // Distance 0 means the piece already stands on its patrol tile, so a new one
                    // is drawn.
                    if (boardQuery.piece.gridPos.DistanceTo(pos) <= 0)
                    {
                        GetNewRandomPatrolTarget(boardQuery, pieceAndTurnController.CurrentRound);
                    }
                }
                else
                {
                    GetNewRandomPatrolTarget(boardQuery, pieceAndTurnController.CurrentRound);
                }

                // The draw can fail on every attempt, and then this call makes no move.
                if (!boardQuery.pieceMemory.HasValidPatrolTargetTile)
                {
                    return;
                }
                
                PatrolTowards(boardQuery, new TileRect(boardQuery.pieceMemory.PatrolTargetTile), boardModel);
            }
        }
        
        
        void GetNewRandomPatrolTarget(BoardQuery boardQuery, int currentRound)
        {
            const int maximumNumberOfPatrolTargetTileSearchAttempts = 10;
            
            int maxTries = maximumNumberOfPatrolTargetTileSearchAttempts;
            // The pre-decrement gives 9 attempts from 10: the body runs with maxTries 9 down to 1.
            while (--maxTries > 0)
            {
                if (boardQuery.FindRandomReachableDestination(out TileRect pos))
                {
                    int roundsToMove = boardQuery.rnd.Range(randomPatrolDurationMin, randomPatrolDurationMax);
                    // Stores the tile with an expiry round; at round 4 with roundsToMove 3, round
                    // 7 is stored.
                    boardQuery.pieceMemory.SetPatrolTargetTile(pos.min, currentRound + roundsToMove);
                    Logger.LogIntPoint("Patrol towards tile: ", pos.min);
                    Logger.LogInt("Patrol towards goal for number of rounds: ", roundsToMove);
                    break;
                }
            }
        }

        void PatrolTowards(BoardQuery boardQuery, TileRect destination, BoardModel boardModel)
        {
            if (MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, destination, boardQuery.piece.GetMoveRange(), out _, boardModel, false) != MoveResult.Invalid)
            {
                CurrentScore = BehaviourScores.Patrol;
                return;
            }

            // This clearing also runs when the destination was an attack target or a portal.
            boardQuery.pieceMemory.ClearPatrolTargetTile();
            Logger.Log("could not reach random patrol tile, clear and assign new next time!");
        }

        /// <summary>
        /// Returns the first portal in piece order that is visible, linked to another piece,
        /// reachable by this piece, has its exit on the player heat map, and scores above the
        /// limit; otherwise it returns TileRect.Invalid.
        /// </summary>
        public static TileRect FindPortalToGoThrough(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, HeatMap targetHeatMap, AILogger logger)
        {
            foreach (var piece in pieceAndTurnController.Pieces())
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.Portal)
                    continue;

                if (!piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out var associatedPieceRef) || associatedPieceRef == null)
                    continue;

                if (!boardQuery.IsVisible(piece.gridPos))
                    continue;

                int distPortal = targetHeatMap.GetHeatValue(piece.gridPos.min);
                int distPortalExit = targetHeatMap.GetHeatValue(associatedPieceRef.gridPos.min);
                int myDist = boardQuery.GetMoveMap(boardQuery.piece).GetHeatValue(piece.gridPos.min);

                // -1 marks a tile that is off the map; such portals are skipped.
                if (distPortalExit == -1 || myDist == -1)
                {
                    continue;
                }

                if (distPortal == -1)
                {
                    // An entry that is off the player heat map counts as 1000, which makes a
                    // portal with a reachable exit score very high.
                    distPortal = 1000;
                }
                int portalAdvantage = distPortal - distPortalExit;
                // Example: entry 12, exit 2 and own distance 3 give an advantage of 10 and a score
                // of 7, which passes the limit of 5.
                int score = portalAdvantage - myDist;
                                
                if (score > portalTileAdvantageLimit)
                {
                    logger?.Log($"Found nice portal {piece} with score {score} (portal advantage: {portalAdvantage}, distance: {myDist})");
                    return piece.gridPos;
                }
            }

            return TileRect.Invalid;
        }
    }
}
