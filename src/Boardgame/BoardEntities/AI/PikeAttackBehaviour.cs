/*
 * Plans a ranged attack for an awake piece that some player can see. It picks a usable ranged
 * ability, passes a random roll, and targets the closest, lowest-health visible priority target
 * inside the piece's vision range. A heat map with hot spots on that target and on every player
 * piece decides whether the piece already stands at exactly the ability's max range; if not, it
 * searches for a reachable tile with a clear line to the target and checks that the move ends
 * within the ability's range. On success it adds a use-ability event, tries to end the turn and
 * sets CurrentScore to score; it sets -1 or 2 on the failure branches shown below, and leaves
 * CurrentScore unchanged on the earlier returns.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Effects;
using Boardgame.SerializableEvents;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;

namespace Boardgame.BoardEntities.AI {
    public class PikeAttackBehaviour : Behaviour {
        float score = 4f;
        /// <summary>
        /// Static, so these two are shared by every instance and are rebuilt on each planning call.
        /// </summary>
        static HeatMapFactory factory;
        static HeatMap targetHeatMap = new HeatMap(1, 1);

        /// <summary>
        /// Returns this so it can be chained when the behaviour is created.
        /// </summary>
        public PikeAttackBehaviour OverrideScore(float newScore) {
            score = newScore;
            return this;
        }

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel) {
            if (!boardQuery.pieceMemory.isAwake)
                return;

            if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(boardQuery.piece.gridPos.min)) {
                Logger.Log($"Abort, no players can see me");
                return;
            }

            var ability = TryGetUsableAbilityWithAttribute(boardQuery.piece, Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute.RangedAttack);
            if (!GetPassesRandomChance(ability))
                return;

            var abilityInstance = AbilityFactory.GetAbility(ability);
            int abilityMinRange = abilityInstance.minRange;
            int abilityMaxRange = abilityInstance.maxRange;

            Logger.LogAbility($"Try use ability: ", ability);

            Piece attackTarget = null;
            var visibleAttackTargets = boardQuery.GetVisiblePriorityAttackTargets(-1);
            var visionRange = boardQuery.piece.GetVisionRange();
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = visibleAttackTargets.Count - 1; i >= 0; i--) {
                if (!boardQuery.IsWithinViewDistance(visibleAttackTargets[i].gridPos.min, visionRange))
                    visibleAttackTargets.RemoveAt(i);
            }
            if (attackTarget == null) {
                attackTarget = boardQuery.GetClosestWithLowestHealth(visibleAttackTargets);
                Logger.LogPiece($"Found best visible attack target: ", attackTarget);
            }
            if (attackTarget == null) {
                Logger.Log($"Abort, cannot see any targets.");
                return;
            }


            factory = new HeatMapFactory(pieceAndTurnController, boardModel);

            targetHeatMap = boardModel.CreateHeatMap();
            var tileset = boardModel.tileSet;

            // The heat map is created and attached before hot spots are added and the move map is
            // computed.
            factory.AttachTo(targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            factory.AddHotSpot(attackTarget.gridPos);

            var players = pieceAndTurnController.GetPlayerPieces();
            for (int i = 0; i < players.Count; i++) {
                factory.AddHotSpot(players[i].gridPos);
            }

            // We want to find a spot that allows us to attack the max amount of targets.
            // fx someone to the west and east, allow us to move between them.
            // prio play attack by lowest hp
            factory.UpdateMoveMap(tileset, abilityMaxRange, attackTarget.Team, false, false);

            // Tests the smallest heat value under the given rect against the inclusive range min
            // to max.
            bool IsInRange(HeatMap map, TileRect pos, int min, int max) {
                int value = map.GetMinHeatValue(pos);
                return value >= min && value <= max;
            }

            // At the start position only a heat equal to the max range counts as already in place.
            bool standingInCorrectRange = IsInRange(targetHeatMap, boardQuery.piece.gridPos, abilityMaxRange, abilityMaxRange);
            Logger.LogBool("Standing in correct range ", standingInCorrectRange);

            IntPoint2D standPos = boardQuery.piece.gridPos.min;
            if (!standingInCorrectRange) {
                var bm = boardModel;
                var attackPiecePos = attackTarget.gridPos.min;

                bool movedInRange = false;
                IntPoint2D moveSuggestion = new IntPoint2D(-100, -100);
                // Try move towards min range, if nothing found, slowly move towards maxrange
                for (int minHeat = abilityMaxRange; minHeat >= abilityMinRange; minHeat--) {
                    if (targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minHeat, minHeat, boardModel, out moveSuggestion, (moveSuggestion, dist) => {
                        // Ignore a suggestion if the piece we're targeting is hiding behind a pillar.
                        return bm.IsVisibleInFogOfWar(moveSuggestion, ignoreDarkness: false) && bm.CanSeeTile(boardQuery.piece, moveSuggestion, attackPiecePos);
                    })) {
                        movedInRange = true;
                        break;
                    }
                }

                if (!movedInRange) {
                    Logger.Log($"No targets in range");
                    CurrentScore = -1;
                    return;
                }

                TileRect moveSuggestionTileRect = new TileRect(moveSuggestion);
                // Overwritten by the out parameter of MoveTowardsTile.
                TileRect standPosTileRect = moveSuggestionTileRect;

                // Stand as close as possible to targetPos
                var result = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, moveSuggestionTileRect, boardQuery.piece.GetMoveRange(), out standPosTileRect, boardModel, false);
                Logger.Log($"Needs to move towards target");
                if (result == MoveResult.Invalid) {
                    Logger.Log($"This is an invalid move");
                    CurrentScore = -1f;
                    return;
                }

                // End of turn could be standing in range of multiple targets
                if (IsInRange(targetHeatMap, standPosTileRect, abilityMinRange, abilityMaxRange)) {
                    Logger.Log($"Standing in correct range ");
                    standPos = standPosTileRect.min;
                } else {
                    Logger.Log($"Cannot move to a good spot, abort!");
                    // Sets a score of 2 when the piece can move but cannot end within range,
                    // instead of -1.
                    CurrentScore = 2f;
                    return;
                }
            }

            Logger.LogIntPoint($"Attacking target on tile ", attackTarget.gridPos.min);
            var pieceId = boardQuery.piece.networkID;
            // The event carries the piece's network id, the ability, the target's tile and the
            // tile to attack from, which is the current tile when no move was needed.
            events.Add(SerializableEvent.CreateUseAbility(pieceId, ability, attackTarget.gridPos.min, standPos));

            TryEndTurnAfterAttack(boardQuery.piece);
            CurrentScore = score;
        }
    }
}
