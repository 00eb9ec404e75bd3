/*
 * Plans the root lord's turn next to the MotherCy boss. It wakes when the boss is awake or after
 * the boss's auto-wake round. It then builds a BoardEvaluation once and follows a fixed priority
 * list: at full action points an armor refill (planning continues) and raising roots, then a
 * retreat to water at low health, a berserk melee, whips against players too close to the boss or
 * to itself, and finally a move-and-melee. Each action appends to the inherited events list and
 * sets CurrentScore. Distances to the boss are read from a move heat map of the boss piece.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    public class MotherCyRootLordBehaviour : Behaviour
    {
        /// <summary>
        /// Walk steps at or below which a player counts as too close, either to this piece or to
        /// the boss.
        /// </summary>
        const int threatDistLimit = 2;
        /// <summary>
        /// Fraction of max health below which health counts as low; for example 29/100 = 0.29 is
        /// low.
        /// </summary>
        const float lowHealthThreshold = 0.3f;
        
        /// <summary>
        /// Filled by AnalyzeBoard. The three lists are always allocated, even when empty, so the
        /// Count checks in PlanNextAction never meet null.
        /// </summary>
        struct BoardEvaluation
        {
            public List<Piece> playersTooCloseToCy;
            public List<Piece> playersTooCloseToMe;
            public List<Piece> playersInMeleeDistance;
            public IntPoint2D closestWaterPuddle;
            public int numRoots;
            public bool hasWaterPuddles;
            public bool hasMotherCy;
            public bool hasLowHealth;
            public bool motherCyHasLowHealth;
            public Piece defalutAttackTarget;
            public Piece closestToCy;
            public int defaultAttackTargetDist;
            public bool isBerserk;
        }
        
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // null when the board has no MotherCy piece. Every distance to Cy then becomes 999, so
            // no player ever counts as too close to Cy.
            Piece motherCy = pieceAndTurnController.FindFirstPiece(motherCy =>
                motherCy.boardPieceId == DataKeys.BoardPieceId.MotherCy);

            #region should wake up?
            if (!boardQuery.pieceMemory.isAwake)
            {
                //check if mother Cy is awake and then wake up myself
                if (motherCy != null && motherCy.pieceAI.memory.isAwake)
                {
                    boardQuery.pieceMemory.EnableBloodhoundAndWakeUp();
                }

                //check if specific rounds passed
                int currentRound = pieceAndTurnController.CurrentRound;
                if (currentRound > MotherCyBossBehaviour.AUTO_WAKEUP_AFTER_TURN)
                {
                    Logger.Log("current round > autoWakeup... waking up! " + currentRound);
                    boardQuery.pieceMemory.EnableBloodhoundAndWakeUp();
                }
            }

            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }
            #endregion

            #region evaluate
            AnalyzeBoard(boardQuery, motherCy, pieceAndTurnController, boardModel, out BoardEvaluation boardEvaluation);
            #endregion

            #region AI logic
            
            // Action points equal to the configured maximum mean nothing has been spent yet; this
            // gates both the armor refill and root raising.
            bool hasFullAP = boardQuery.piece.GetStat(Stats.Type.ActionPoints, 0) == boardQuery.piece.GetPieceConfig().ActionPoint;
            
            //add armor if less than max armor
            if (hasFullAP && boardQuery.piece.GetStat(Stats.Type.BarkArmor, 0) != boardQuery.piece.GetStatMax(Stats.Type.BarkArmor, 0))
            {
                // The refill is queued without returning, so the same pass can go on to add a
                // second action.
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                    DataKeys.AbilityKey.ReplenishBarkArmor, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
            }

            // The conditions short-circuit: TryRaiseRoots runs only at full action points, with
            // fewer than 10 visible root vines and a passed chance roll for the ability.
            if (hasFullAP && boardEvaluation.numRoots < 10 && GetPassesRandomChance(DataKeys.AbilityKey.RaiseRoots) && TryRaiseRoots(boardQuery, ref boardEvaluation))
            {
                return;
            }
            
            //run to WaterPuddle if low health
            float lowHealthWaterPuddleChance = UnityEngine.Random.value;
            // 90% roll to retreat when health is low and a reachable puddle exists; PlanNextAction
            // returns after the walk whatever its outcome.
            if (boardEvaluation.hasLowHealth && boardEvaluation.hasWaterPuddles && lowHealthWaterPuddleChance < 0.9)
            {
                WalkTowardsWaterPuddle(boardQuery, ref boardEvaluation, boardModel);
                return;
            }

            if (boardEvaluation.isBerserk)
            {
                // While berserk it always attacks the default target and skips both whip branches.
                UseMeleeAttack(boardQuery, ref boardEvaluation, boardModel, boardEvaluation.defalutAttackTarget);
                return;
            }

            // Guarding the boss comes before guarding itself: the whip goes to the player closest
            // to Cy.
            if (boardEvaluation.playersTooCloseToCy.Count > 0)
            {
                Piece target = boardEvaluation.closestToCy;
                UseWhip(boardQuery, ref boardEvaluation, target);
                return;
            }

            // After a 50% roll, the whip goes to a random pick among players within 2 steps of
            // this piece.
            if (boardEvaluation.playersTooCloseToMe.Count > 0 && GetPassesRandomChance(0.5f))
            {
                Piece target = rnd.RandomElement(boardEvaluation.playersTooCloseToMe);
                UseWhip(boardQuery, ref boardEvaluation, target);
                return;
            }

            if (boardEvaluation.playersInMeleeDistance.Count > 0)
            {
                Piece target = rnd.RandomElement(boardEvaluation.playersInMeleeDistance);
                UseMeleeAttack(boardQuery, ref boardEvaluation, boardModel, target);
                // TryEndTurnAfterAttack is called in this melee branch but not in the berserk one
                // above.
                TryEndTurnAfterAttack(boardQuery.piece);
                return;
            }
            #endregion
        }

        /// <summary>
        /// Fills the evaluation in four passes: health ratios, visible root vine count, nearest
        /// reachable water tile, and the distance of each target to this piece and to the boss. A
        /// negative distance is replaced by 999, so it fails every threshold.
        /// </summary>
        private void AnalyzeBoard(BoardQuery boardQuery, Piece motherCy, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, out BoardEvaluation boardEvaluation)
        {
            boardEvaluation = new BoardEvaluation();
            boardEvaluation.playersTooCloseToMe = new List<Piece>();
            boardEvaluation.playersTooCloseToCy = new List<Piece>();
            boardEvaluation.playersInMeleeDistance = new List<Piece>();
            boardEvaluation.hasMotherCy = motherCy != null;
            boardEvaluation.isBerserk = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Berserk);
            HeatMap motherCyMap = null;

            if (boardEvaluation.hasMotherCy)
            {
                // Move heat map of the boss with 10 as the range argument; each target's step
                // count to the boss is read from it.
                motherCyMap = boardModel.levelHeatMaps.GetPieceMoveMap(motherCy, 10, null);
                // The float casts avoid integer division, which would give 0 for any health below
                // max.
                boardEvaluation.motherCyHasLowHealth =
                    (float)motherCy.GetHealth() / (float)motherCy.GetMaxHealth() < lowHealthThreshold;
            }

            boardEvaluation.hasLowHealth =
                (float)boardQuery.piece.GetHealth() / (float)boardQuery.piece.GetMaxHealth() < lowHealthThreshold;

            //root vines
            int numRoots = 0;
            // Only root vines this piece can see are counted toward the limit of 10.
            foreach (var piece in pieceAndTurnController.Pieces())
            {
                if (piece.boardPieceId == DataKeys.BoardPieceId.RootVine 
                    && boardQuery.IsVisible(piece.gridPos.min))
                {
                    numRoots++;
                }
            }
            boardEvaluation.numRoots = numRoots;
            Logger.Log("numRoots: " + numRoots);

            //check water puddles
            IntPoint2D closestWaterPuddle = IntPoint2D.Invalid;
            // 999 marks "no puddle"; hasWaterPuddles becomes true only if some water tile gave a
            // smaller reachable distance.
            int closest = 999;
            boardModel.GetTileEffectsModel().ForEachTileEffect((tile, tileEffect) =>
            {
                if (tileEffect == TileEffect.Water)
                {
                    int dist = boardQuery.GetWalkDistance(tile);
                    // A negative walk distance means unreachable, so such puddles are ignored.
                    if (dist > -1)
                    {
                        if (dist < closest)
                        {
                            //update distance
                            closest = dist;
                            closestWaterPuddle = tile;
                        }
                    }
                }
            });
            boardEvaluation.hasWaterPuddles = closest < 999;
            boardEvaluation.closestWaterPuddle = closestWaterPuddle;
            Logger.Log("Closest waterpuddle: " + closest);

            //check targets
            int minDistToCy = 999;
            // Melee reach is one step past the move range: with move range 3, targets up to 4
            // steps away qualify.
            int meleeAttackMaxDistance = boardQuery.piece.GetMoveRange() + 1;

            List<Piece> priorityTargets = boardQuery.GetVisiblePriorityAttackTargets();
            for (int i = 0; i < priorityTargets.Count; ++i)
            {
                int distToMe = boardQuery.GetWalkDistance(priorityTargets[i].gridPos.min);
                if (distToMe < 0)
                {
                    distToMe = 999;
                }

                // motherCyMap is read only when motherCy is non-null, which is exactly when it was
                // built.
                int distToCy = motherCy == null
                    ? 999
                    : motherCyMap.GetSteps(priorityTargets[i].gridPos.min.x, priorityTargets[i].gridPos.min.y);
                if (distToCy < 0)
                {
                    distToCy = 999;
                }

                // A target can land in several lists; at 1 step it is both too close and within
                // melee distance.
                if (distToMe <= threatDistLimit)
                {
                    boardEvaluation.playersTooCloseToMe.Add(priorityTargets[i]);
                }

                if (distToMe <= meleeAttackMaxDistance)
                {
                    boardEvaluation.playersInMeleeDistance.Add(priorityTargets[i]);
                }

                if (distToCy <= threatDistLimit)
                {
                    boardEvaluation.playersTooCloseToCy.Add(priorityTargets[i]);

                    // Strict less-than keeps the earlier target on ties.
                    if (distToCy < minDistToCy)
                    {
                        boardEvaluation.closestToCy = priorityTargets[i];
                        minDistToCy = distToCy;
                    }
                }
            }

            Logger.Log("Num close to CY: " + boardEvaluation.playersTooCloseToCy.Count);
            Logger.Log("Num close to ME: " + boardEvaluation.playersTooCloseToMe.Count);
            Logger.Log("Num visible roots: " + boardEvaluation.numRoots);

            // defaultAttackTargetDist stays 0 when there is no default target.
            boardEvaluation.defalutAttackTarget = boardQuery.GetClosestWithLowestHealth(priorityTargets);
            if (boardEvaluation.defalutAttackTarget != null)
            {
                boardEvaluation.defaultAttackTargetDist =
                    boardQuery.GetWalkDistance(boardEvaluation.defalutAttackTarget.gridPos.min);
            }
        }
        
        /// <summary>
        /// Needs a default target that is visible and permission from CanUseAbility; the roots are
        /// aimed at the default target's position.
        /// </summary>
        private bool TryRaiseRoots(BoardQuery boardQuery, ref BoardEvaluation boardEvaluation, Piece target = null)
        {
            Logger.Log("Raise Roots!");
            if (boardEvaluation.defalutAttackTarget == null)
            {
                Logger.Log("Don't raise roots, I have no one to attack");
                return false;
            }

            if (!boardQuery.IsVisible(boardEvaluation.defalutAttackTarget.gridPos.min))
            {
                Logger.Log("Don't raise roots, I don't have vision to my target");
                return false;
            }

            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.RaiseRoots))
            {
                Logger.Log("Not allowed to raise roots");
                return false;
            }

            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, boardEvaluation.defalutAttackTarget.gridPos.min,
                DataKeys.AbilityKey.RaiseRoots, boardQuery.piece.gridPos.min));
                
            CurrentScore = 123;
            return true;
        }
        
        /// <summary>
        /// Whips the given target, or the default target when none is given. With neither, nothing
        /// is queued and CurrentScore is left unchanged.
        /// </summary>
        private void UseWhip(BoardQuery boardQuery, ref BoardEvaluation boardEvaluation, Piece target = null)
        {
            Logger.Log("UseWhip!");
            if (target == null)
            {
                target = boardEvaluation.defalutAttackTarget;
            }

            if (target == null)
            {
                return;
            }

            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, target.gridPos.min,
                DataKeys.AbilityKey.Whip, boardQuery.piece.gridPos.min));
            CurrentScore = 123;
        }

        /// <summary>
        /// Moves toward the closest recorded puddle with the full move range, and returns early
        /// when AnalyzeBoard recorded none.
        /// </summary>
        private void WalkTowardsWaterPuddle(BoardQuery boardQuery, ref BoardEvaluation boardEvaluation, BoardModel boardModel)
        {
            Logger.Log("Walk towards water puddle!");
            if (boardEvaluation.closestWaterPuddle == IntPoint2D.Invalid)
            {
                return;
            }

            if (boardEvaluation.closestWaterPuddle == default(IntPoint2D))
            {
                return;
            }

            MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(boardEvaluation.closestWaterPuddle), boardQuery.piece.GetMoveRange(),
                out TileRect moveResult, boardModel, false);
            CurrentScore = 123;
        }

        /// <summary>
        /// Moves next to the target and queues the knockback melee only on a full Success, using
        /// the moved-to position as the attack origin. Once a target exists, CurrentScore is set
        /// whether or not the attack was queued.
        /// </summary>
        private void UseMeleeAttack(BoardQuery boardQuery, ref BoardEvaluation boardEvaluation, BoardModel boardModel, Piece target = null)
        {
            Logger.Log("Melee attack!");
            if (target == null)
            {
                target = boardEvaluation.defalutAttackTarget;
            }

            if (target == null)
            {
                return;
            }

            TileRect destination = target.gridPos;
            int minDistance = boardQuery.piece.GetMoveRange();

            if (MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, destination, minDistance, boardModel,
                    out TileRect moveResult) == MoveResult.Success)
            {
                events.Add(new SerializableEventUseAbility(boardQuery.PieceId, destination.min,
                    DataKeys.AbilityKey.EnemyKnockbackMelee, moveResult.min));;
            }

            CurrentScore = 123;
        }
    }
}
