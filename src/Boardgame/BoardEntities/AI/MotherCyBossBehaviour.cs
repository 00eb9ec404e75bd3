/*
 * Plans the boss piece's turn. It stays idle until it is woken, then reads the board once into a
 * BoardAnalysis and works down a fixed priority list of actions. Each Try method appends
 * SerializableEventUseAbility entries to the inherited events list and sets CurrentScore. Rain and
 * a berserk teleport are considered only at full action points. After them come electricity,
 * following the root lord, a move-and-melee and a final electricity cast, with random rolls gating
 * several branches. Most branches return once an action is queued, but a rain cast or a berserk
 * electricity cast lets planning continue, so one pass can queue several events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// The Boss behaviour for MotherCy
    /// </summary>
    public class MotherCyBossBehaviour : Behaviour
    {
        //design constants
        public const int AUTO_WAKEUP_AFTER_TURN = 1;

        /// <summary>
        /// Snapshot of one piece with its walk distance from this boss and whether it counted as
        /// visible; Set writes all three fields together.
        /// </summary>
        private struct PieceDistance
        {
            public Piece piece;
            public int walkDistance;
            public bool visible;

            public void Set(Piece piece, int walkDistance, bool visible)
            {
                this.piece = piece;
                this.walkDistance = walkDistance;
                this.visible = visible;
            }
        }

        /// <summary>
        /// Result of AnalyzeBoard, passed by ref to the Try methods. When nothing is found,
        /// closestTarget and closestWetTarget keep a null piece and a walkDistance of 9999.
        /// </summary>
        private struct BoardAnalysis
        {
            public bool rootLordExists;
            /// <summary>
            /// Counts every wet target that was considered, not only the closest; more than one wet
            /// target is what enables the early electricity branch.
            /// </summary>
            public int numWetTargets;

            public PieceDistance closestTarget;
            public PieceDistance closestWetTarget;
            public PieceDistance rootLord;
        }

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // Looked up once and reused for the wake-up check and AnalyzeBoard; null when the
            // board has no root lord.
            Piece rootLordPiece = pieceAndTurnController.FindFirstPiece(rootLordPiece =>
                rootLordPiece.boardPieceId == DataKeys.BoardPieceId.RootLord);

            #region should wake up?
            if (!boardQuery.pieceMemory.isAwake)
            {
                //check if rootLord is awake and then wake up myself
                if (rootLordPiece != null && rootLordPiece.pieceAI.memory.isAwake)
                {
                    // There is no return here, so the round check below can call the same wake-up
                    // again in the same pass.
                    boardQuery.pieceMemory.EnableBloodhoundAndWakeUp();
                }

                //check if specific rounds passed
                int currentRound = pieceAndTurnController.CurrentRound;
                if (currentRound > AUTO_WAKEUP_AFTER_TURN)
                {
                    Logger.Log("current round > autoWakeup... waking up! " + currentRound);
                    boardQuery.pieceMemory.EnableBloodhoundAndWakeUp();
                }
            }

            // Rechecked after the wake-up attempts, so a boss woken during this call acts in this
            // same call.
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("sleeping");
                return;
            }
            #endregion

            #region evaluate
            BoardAnalysis boardAnalysis = AnalyzeBoard(boardQuery, rootLordPiece, pieceAndTurnController);
            
            bool isBerserk = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Berserk);
            bool isWet = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Wet);

            #endregion

            #region AI logic
            //rain
            bool hasFullAP = boardQuery.piece.GetStat(Stats.Type.ActionPoints, 0) == boardQuery.piece.GetPieceConfig().ActionPoint;
            // Full action points means the stat still equals the configured ActionPoint, i.e.
            // nothing has been spent yet; only then are rain and teleport considered.
            if (hasFullAP)
            {
                // The return value is ignored. After rain is queued, planning carries on, so a
                // later branch may add another action in the same pass.
                TryUseRain(boardQuery, ref boardAnalysis);

                // Teleport needs berserk and a player target within walking distance 5. With no
                // target, walkDistance stays 9999, so the check fails before IsPlayer is called on
                // the null piece.
                if (isBerserk && boardAnalysis.closestTarget.walkDistance < 6 && boardAnalysis.closestTarget.piece.IsPlayer())
                {
                    if (TryTeleportToPlayers(boardQuery, pieceAndTurnController, boardModel))
                        return;
                }
            }

            //electricity
            if ((boardAnalysis.numWetTargets > 1 && !isWet) || (isBerserk && GetRandomValue() < 0.7f))
            {
                // Early electricity fires when at least two targets are wet and the boss is not,
                // or on a 70% roll while berserk. A berserk cast does not end planning, so the
                // follow and melee checks can still queue actions after it.
                if(TryUseElectricity(boardQuery, ref boardAnalysis) && !isBerserk)
                    return;
            }
            
            float followRootlordRandom = GetRandomValue();
            // Following happens only when the root lord exists but is out of sight, on a 75% roll,
            // and never while berserk.
            if (!isBerserk && boardAnalysis.rootLordExists && !boardAnalysis.rootLord.visible && followRootlordRandom < 0.75 )
            {
                if (TryFollowRootLord(boardQuery, ref boardAnalysis, boardModel))
                {
                    Debug.Log("Should follow");
                    return;
                }
            }

            float meleeRandom = GetRandomValue();
            // Melee is a 50% roll for a target closer than 3 steps. With no target, 9999 keeps
            // this branch closed.
            if (boardAnalysis.closestTarget.walkDistance < 3 && meleeRandom < 0.5)
            {
                if (TryUseMeleeAttack(boardQuery, ref boardAnalysis, boardModel))
                    return;
            }

            //electricity
            if (TryUseElectricity(boardQuery, ref boardAnalysis))
                return;
            #endregion
            
            // Reached only when every branch failed, including the final electricity cast, which
            // fails only when AnalyzeBoard found no target at all.
            Logger.Log("no action");
        }

        /// <summary>
        /// Scans fog-visible tiles where a piece may spawn with the LevelEntry flag and keeps those
        /// whose nearest player is 6 to 9 chessboard steps away. For example, a tile 7 steps from
        /// the nearest player qualifies, and one 5 steps from any player is skipped. A random
        /// candidate becomes the teleport destination; with no candidate it returns false and
        /// queues nothing.
        /// </summary>
        private bool TryTeleportToPlayers(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            const int minDistToTeleportTo = 6;
            const int maxDistToTeleportTo = 9;
            List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();
            // Built once and used only for the spawn checks inside the scan.
            TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(boardModel, pieceAndTurnController);
            List<IntPoint2D> candidates = new List<IntPoint2D>();

            TileSet tileSet = boardModel.tileSet;
            IntPoint2D tileCoord;
            for (tileCoord.y = tileSet.MinCoordinate.y; tileCoord.y < tileSet.MaxCoordinate.y; ++tileCoord.y)
            {
                for (tileCoord.x = 0; tileCoord.x < tileSet.MaxCoordinate.x; ++tileCoord.x)
                {
                    if(!boardModel.IsVisibleInFogOfWar(tileCoord) || !boardState.CanSpawn(tileCoord, TransientBoardState.Flag.LevelEntry))
                        continue;
                    
                    // Chessboard distance counts a diagonal step as 1, so a player at offset (3,7)
                    // is 7 away.
                    int minDist = MinDistanceToPieces(tileCoord, playerPieces);
                    if(minDist < minDistToTeleportTo || minDist > maxDistToTeleportTo)
                        continue;
                    
                    candidates.Add(tileCoord);
                }
            }

            if (candidates.Count == 0)
            {
                return false;
            }
            
            IntPoint2D destination = rnd.RandomElement(candidates);
            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, destination, DataKeys.AbilityKey.Teleportation,
                boardQuery.piece.gridPos.min));
            CurrentScore = 123;
            Logger.Log("Use teleport");
            return true;
        }

        /// <summary>
        /// Smallest chessboard distance from the tile to the min corner of any piece's grid
        /// rectangle.
        /// </summary>
        private static int MinDistanceToPieces(IntPoint2D tile, List<Piece> pieces)
        {
            return pieces.Min(piece => IntPoint2D.ChessboardDistance(piece.gridPos.min, tile));
        }

        /// <summary>
        /// Moves toward a tile next to the root lord using the full move range. Any result other
        /// than Invalid counts as success, so an approach that stops short still ends the boss's
        /// planning.
        /// </summary>
        private bool TryFollowRootLord(BoardQuery boardQuery, ref BoardAnalysis boardAnalysis, BoardModel boardModel, Piece target = null)
        {
            if (!boardAnalysis.rootLordExists)
            {
                return false;
            }

            TileRect destination = boardAnalysis.rootLord.piece.gridPos;
            int minDistance = boardQuery.piece.GetMoveRange();

            if (MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, destination, minDistance, boardModel,
                    out TileRect movedTo) != MoveResult.Invalid)
            {
                Logger.Log("Move towards rootLord");
                CurrentScore = 123;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues rain on the given target, or on closestTarget when none is given, but only if
        /// CanUseAbility allows LetItRain. The boss's own position is passed as the origin.
        /// </summary>
        private bool TryUseRain(BoardQuery boardQuery, ref BoardAnalysis boardAnalysis, Piece target = null)
        {
            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.LetItRain))
            {
                return false;
            }

            if (target == null)
            {
                target = boardAnalysis.closestTarget.piece;
            }

            if (target == null)
            {
                return false;
            }

            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, target.gridPos.min, DataKeys.AbilityKey.LetItRain, 
                boardQuery.piece.gridPos.min));
            
            TryEndTurnAfterAttack(boardQuery.piece);
            
            CurrentScore = 123;
            Logger.Log("Use rain");
            return true;
        }

        /// <summary>
        /// Prefers the closest wet target and falls back to the closest target of any kind. Unlike
        /// rain, no CanUseAbility check runs before the event is queued.
        /// </summary>
        private bool TryUseElectricity(BoardQuery boardQuery, ref BoardAnalysis boardAnalysis)
        {
            Piece target = boardAnalysis.closestWetTarget.piece;

            if (target == null)
            {
                target = boardAnalysis.closestTarget.piece;
            }

            if (target == null)
            {
                return false;
            }

            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, target.gridPos.min, DataKeys.AbilityKey.Electricity,
                boardQuery.piece.gridPos.min));
            
            TryEndTurnAfterAttack(boardQuery.piece);
            
            CurrentScore = 123;
            Logger.Log("Use electricity");
            return true;
        }

        /// <summary>
        /// Moves toward a tile adjacent to the target. The knockback melee is queued only on a full
        /// Success, so a partial move returns false with no attack.
        /// </summary>
        private bool TryUseMeleeAttack(BoardQuery boardQuery, ref BoardAnalysis boardAnalysis, BoardModel boardModel, Piece target = null)
        {
            if (target == null)
            {
                target = boardAnalysis.closestTarget.piece;
            }

            if (target == null)
            {
                return false;
            }

            TileRect destination = target.gridPos;
            int minDistance = boardQuery.piece.GetMoveRange();

            if (MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, destination, minDistance, boardModel,
                    out TileRect moveResult) == MoveResult.Success)
            {
                events.Add(new SerializableEventUseAbility(boardQuery.PieceId, destination.min,
                    DataKeys.AbilityKey.EnemyKnockbackMelee, moveResult.min)); //We order the moveResult as result as we already did the move in the same package.
                TryEndTurnAfterAttack(boardQuery.piece);
                CurrentScore = 123;
                Logger.Log("Try melee attack");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Analyze board and create a struct for the AI logic to use
        /// </summary>
        private BoardAnalysis AnalyzeBoard(BoardQuery boardQuery, Piece rootLordPiece, PieceAndTurnController pieceAndTurnController)
        {
            BoardAnalysis result = new BoardAnalysis();
            Logger.Log("Evaluate situation...");
            // 9999 stands for "none found": any measured distance replaces it, and while it
            // remains the teleport (< 6) and melee (< 3) checks stay false.
            result.closestTarget.walkDistance = 9999; //for distance comparisons
            result.closestWetTarget.walkDistance = 9999;
            result.rootLordExists = rootLordPiece != null;
            if (rootLordPiece != null)
            {
                // Distance and visibility are measured from the boss's position; visible drives
                // the follow-the-root-lord branch.
                result.rootLord.Set(rootLordPiece, boardQuery.GetWalkDistance(rootLordPiece.gridPos.min), boardQuery.IsVisible(rootLordPiece.gridPos.min));
            }
            
           Logger.Log("Has rootLord: " + result.rootLordExists + ", can see: " + result.rootLord.visible);
           UnityEngine.Debug.Log("Has rootLord: " + result.rootLordExists + ", can see: " + result.rootLord.visible);
            
            //decide on target
            List<Piece> targetPieces = boardQuery.GetVisiblePriorityAttackTargets();

            //Hardcoded
            List<Piece> players = null;
            // Players are split out of the priority targets. If at least one player is among them,
            // only players are measured, otherwise all priority targets are; players stays null
            // until the first player is found.
            for (int i = 0, count = targetPieces.Count; i < count; ++i)
            {
                Piece piece = targetPieces[i];
                if (piece.IsPlayer())
                {
                    if (players == null)
                    {
                        players = new List<Piece>();
                    }
                            
                    players.Add(piece);
                }
            }

            if (players != null)
            {
                targetPieces = players;
            }

            for (int i = 0, count = targetPieces.Count; i < count; ++i)
            {
                Piece piece = targetPieces[i];
                bool wet = piece.HasEffectState(DataKeys.EffectStateType.Wet);
                int distance = boardQuery.GetWalkDistance(piece.gridPos.min);

                // Strict less-than keeps the earlier target in list order when two are equally
                // close.
                if (distance < result.closestTarget.walkDistance)
                {
                    // visible is set to true for every target measured here.
                    result.closestTarget.Set(piece, distance, true);
                }

                if (wet)
                {
                    result.numWetTargets += 1;

                    if (distance < result.closestWetTarget.walkDistance)
                    {
                        result.closestWetTarget.Set(piece, distance, true);
                    }
                }
            }
            
            
            Logger.Log("Num wet targets: " + result.numWetTargets);
            return result;
        }

        /// <summary>
        /// Get a pseudo-random float between 0-1 for choosing between different options
        /// </summary>
        private float GetRandomValue()
        {
            // Uses the behaviour's rnd source, the same one that picks the teleport destination.
            return rnd.Range(0.0f, 1.0f);
        }
    }
}
