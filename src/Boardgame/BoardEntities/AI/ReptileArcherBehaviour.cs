/*
 * Plans a turn for a ranged enemy piece that uses either a Barrage shot or a Leap, queuing the
 * chosen actions as serializable events and setting CurrentScore whenever it commits to one.
 * PlanNextAction does nothing while the piece is asleep. Otherwise it rolls GetRandomValue to pick
 * which ability to try, and the odds and the Leap search value change while the piece has
 * CorruptedRage. Both ability paths use the same target search and two-part visibility check, and
 * walk toward the target when it cannot be seen. When Barrage is out of range, TryKeepDistance
 * scores the reachable tiles and returns one to fire from, or IntPoint2D.Invalid.
 */
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.Effects;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Utils;
using UnityEngine;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{

    public class ReptileArcherBehaviour : Behaviour
    {
        private float barrageChance = 0.4f;
        private float leapChance = 0.4f;
        private float absorbChance = 0.2f;
        public const int AUTO_WAKEUP_AFTER_TURN = 1;
        private int abortThreshold = 3;

        private int currentHp = -1;
        private static HeatMapFactory factory;
        private static HeatMap targetHeatMap = new HeatMap(1, 1);

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Piece piece = boardQuery.piece;
            BoardModel boardNodes = boardModel;

            // A sleeping archer returns before any event is queued, so CurrentScore keeps whatever
            // value it already had.
            bool isArcherReady = boardQuery.pieceMemory.isAwake;

            //Abort if Archer is Sleeping
            if (!isArcherReady)
            {
                Logger.Log("sleeping");
                return;
            }

            // The roll below picks Barrage only when Barrage is usable. A failed roll or an
            // unusable Barrage goes to Leap. If Leap is unusable too, nothing is planned, even
            // when Barrage could have been used after a failed roll.
            bool canUseBarrage = CanUseAbility(piece, AbilityKey.Barrage);
            bool canUseLeap = CanUseAbility(piece, AbilityKey.Leap);

            // Without CorruptedRage, Barrage is tried on rolls below 0.5. With it, Leap gets the
            // 0.66 threshold and a free-tile search value of 6 instead of 4.
            if (!piece.HasEffectState(EffectStateType.CorruptedRage))
            {
                // Note these were post combat guesses to create a semi fun fight
                // Decide to attempt poison type
                if ((GetRandomValue() < 0.5f) && canUseBarrage)
                {
                    AttackTarget attackTarget = boardQuery.FindAttackTarget();
                    var target = attackTarget.piece;
                    if (target == null) return;
                    var ability = AbilityFactory.GetAbility(AbilityKey.Barrage);
                    // Both checks must pass: the query's own visibility of the target rect, and a
                    // line-of-sight test from the archer's min tile to the target's min tile. If
                    // either fails, the archer walks toward the target instead of shooting.
                    if (boardQuery.IsVisible(target.gridPos) &&
                            boardNodes.tileSet.IsTileVisible(piece, piece.gridPos.min, target.gridPos.min, pieceAndTurnController, boardNodes))
                    {
                        // Range is judged by walk distance, not straight-line distance. Example:
                        // with minRange 2 and maxRange 5, a walk distance of 3 fires from where
                        // the archer stands, while 1 or 7 goes to TryKeepDistance.
                        int innerTileWalkDistance = boardQuery.GetWalkDistance(target.gridPos);
                        if (innerTileWalkDistance <= ability.maxRange &&
                            innerTileWalkDistance >= ability.minRange)
                        {
                            CurrentScore = BehaviourScores.ReptileArcher;
                            // The last argument is the tile the shot is fired from; here it is the
                            // archer's current min tile.
                            events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Barrage, target.gridPos.min, piece.gridPos.min));
                            TryEndTurnAfterAttack(piece);
                        }
                        else
                        {
                            // A valid tile means the shot is fired from that repositioned tile
                            // rather than from the archer's current one.
                            var keepDistanceTile = TryKeepDistance(boardQuery, pieceAndTurnController, boardNodes, target, ability.maxRange, ability.minRange);
                            if (keepDistanceTile != IntPoint2D.Invalid)
                            {
                                CurrentScore = BehaviourScores.ReptileArcher;
                                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Barrage, target.gridPos.min, keepDistanceTile));
                                TryEndTurnAfterAttack(piece);
                            }
                            else
                            {
                                // With no tile to reposition to, the archer closes in only if it
                                // is farther than minRange. At or inside minRange no event is
                                // queued and CurrentScore is left unchanged.
                                if (innerTileWalkDistance > ability.minRange)
                                {
                                    CurrentScore = BehaviourScores.ReptileArcher;
                                    MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out _, boardNodes, false, false);
                                    events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                                }
                            }
                        }
                    }
                    else
                    {
                        // The target is not visible, so the archer walks toward it and ends the
                        // action, still committing the score.
                        MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out _, boardNodes, false, false);
                        events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                }
                // Decide to attempt Leap
                else if (canUseLeap)
                {
                    AttackTarget attackTarget = boardQuery.FindAttackTarget();
                    var target = attackTarget.piece;
                    if (target == null) return;
                    if (boardQuery.IsVisible(target.gridPos) &&
                            boardNodes.tileSet.IsTileVisible(piece, piece.gridPos.min, target.gridPos.min, pieceAndTurnController, boardNodes))
                    {
                        // The 4 passed to the free-tile lookup is reused as the leap limit below.
                        // Example: a free tile at walk distance 3 is leapt to, while one at 6 is
                        // walked toward and the action ends.
                        boardNodes.GetClosestFreeTileTo(target.gridPos, 4, out var innerTile, false);
                        int innerTileWalkDistance = boardQuery.GetWalkDistance(innerTile);
                        //No valid tile to walk to
                        if (innerTileWalkDistance > 4)
                        {
                            MoveTowardsTile(boardQuery, piece.gridPos, new TileRect(innerTile), piece.GetMoveRange(), out var result, boardNodes, false, false);
                            events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        }
                        else
                        {
                            events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Leap, innerTile, piece.gridPos.min));
                            TryEndTurnAfterAttack(piece);
                        }
                        // The score is set whether the archer leaps or only walks, since both
                        // cases queue an action.
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                    else
                    {
                        MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out var result, boardNodes, false, false);
                        events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                }
            }
            else
            {
                // Note these were post combat guesses to create a semi fun fight
                // Decide to attempt Leap
                if ((GetRandomValue() < 0.66f) && canUseLeap)
                {
                    AttackTarget attackTarget = boardQuery.FindAttackTarget();
                    var target = attackTarget.piece;
                    if (target == null) return;

                    if (boardQuery.IsVisible(target.gridPos) &&
                           boardNodes.tileSet.IsTileVisible(piece, piece.gridPos.min, target.gridPos.min, pieceAndTurnController, boardNodes))
                    {
                        // Same as the calm Leap path, but 6 is used for both the free-tile lookup
                        // and the leap limit.
                        boardNodes.GetClosestFreeTileTo(target.gridPos, 6, out var innerTile, false);
                        int innerTileWalkDistance = boardQuery.GetWalkDistance(innerTile);
                        //No valid tile to walk to
                        if (innerTileWalkDistance > 6)
                        {
                            MoveTowardsTile(boardQuery, piece.gridPos, new TileRect(innerTile), piece.GetMoveRange(), out var result, boardNodes, false, false);
                            events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        }
                        else
                        {
                            events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Leap, innerTile, piece.gridPos.min));
                            TryEndTurnAfterAttack(piece);
                        }
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                    else
                    {
                        MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out var result, boardNodes, false, false);
                        events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                }
                // Decide to attempt poison
                else if (canUseBarrage)
                {
                    AttackTarget attackTarget = boardQuery.FindAttackTarget();
                    var target = attackTarget.piece;
                    if (target == null) return;
                    var ability = AbilityFactory.GetAbility(AbilityKey.Barrage);
                    if (boardQuery.IsVisible(target.gridPos) &&
                            boardNodes.tileSet.IsTileVisible(piece, piece.gridPos.min, target.gridPos.min, pieceAndTurnController, boardNodes))
                    {
                        int walkDistanceFromTarget = boardQuery.GetWalkDistance(target.gridPos);
                        if (walkDistanceFromTarget <= ability.maxRange &&
                            walkDistanceFromTarget >= ability.minRange)
                        {
                            CurrentScore = BehaviourScores.ReptileArcher;
                            events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Barrage, target.gridPos.min, piece.gridPos.min));
                            TryEndTurnAfterAttack(piece);
                        }
                        else
                        {
                            var keepDistanceTile = TryKeepDistance(boardQuery, pieceAndTurnController, boardNodes, target, ability.maxRange, ability.minRange);
                            if (keepDistanceTile != IntPoint2D.Invalid)
                            {
                                CurrentScore = BehaviourScores.ReptileArcher;
                                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.Barrage, target.gridPos.min, keepDistanceTile));
                                TryEndTurnAfterAttack(piece);
                            }
                            else
                            {
                                if (walkDistanceFromTarget > ability.minRange)
                                {
                                    CurrentScore = BehaviourScores.ReptileArcher;
                                    MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out var result, boardNodes, false, false);
                                    events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                                }
                            }
                        }
                    }
                    else
                    {
                        MoveTowardsTile(boardQuery, piece.gridPos, target.gridPos, piece.GetMoveRange(), out var result, boardNodes, false, false);
                        events.Add(SerializableEvent.CreateEndAction(piece.networkID));
                        CurrentScore = BehaviourScores.ReptileArcher;
                    }
                }
            }

        }

        /// <summary>
        /// Scores every tile in the archer's move set and picks the highest as a firing position.
        /// Returns IntPoint2D.Invalid if that pick is the archer's own tile or MoveTowardsTile only
        /// reaches it partially. On success it returns the min of the rect MoveTowardsTile writes
        /// out.
        /// </summary>
        private IntPoint2D TryKeepDistance(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Piece targetPiece, int maxRange, int minRange)
        {
            BoardModel bm = boardModel;
            IntPoint2D furthestPos = IntPoint2D.Invalid;

            int currentRound = pieceAndTurnController.CurrentRound;

            MoveSet moveSet = bm.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, boardQuery.piece.GetMoveRange(), pieceAndTurnController, boardModel);
            // Starts at 0 and is replaced only by strictly greater values. A tile must therefore
            // score at least 1 to be chosen, and on ties the first tile visited wins.
            int currentHighest = 0;
            moveSet.ForEachMove((IntPoint2D tile, ActionType action, int dist) =>
            {
                int value = 0;
                // Distance to the target is the larger of the x and y gaps to the target's min
                // tile. Example: gaps of 4 and 1 give 4.
                int dif = Mathf.Abs(tile.x - targetPiece.gridPos.min.x);
                int difY = Mathf.Abs(tile.y - targetPiece.gridPos.min.y);
                int difference = -1;
                if (dif >= difY)
                {
                    difference = dif;
                }
                else
                {
                    difference = difY;
                }

                // In-range tiles earn 1 plus how far past minRange they sit, so farther tiles
                // within range score higher. Example: with minRange 2 and maxRange 5, a difference
                // of 4 gives 1 + 2 = 3, and a difference of 6 adds nothing.
                if (difference >= minRange && difference <= maxRange)
                {
                    value += 1;
                    value += difference - minRange;
                }

                // Penalties are -2 for a tile no player can see, -2 when the archer's current tile
                // cannot see the target, and -1 for a tile with effect layers active this round.
                // The second test does not depend on the candidate, so it lowers every tile alike.
                // Example: a score-3 tile with an active effect drops to 2.
                if (!pieceAndTurnController.CanAnyPlayerSeeTile(tile))
                    value -= 2;
                if (!bm.tileSet.IsTileVisible(boardQuery.piece, boardQuery.piece.gridPos.min, targetPiece.gridPos.min, pieceAndTurnController, bm))
                    value -= 2;
                if (bm.GetTileEffectState(tile).HasActiveLayers(currentRound))
                    value -= 1;

                if (value > currentHighest)
                {
                    furthestPos = tile;
                    currentHighest = value;
                }
            }
                );

            // No tile scored above 0, so fall back to the archer's own position; the check below
            // turns that into Invalid.
            if (furthestPos == IntPoint2D.Invalid)
            {
                furthestPos = boardQuery.piece.gridPos.min;
            }

            //Current furthest pos
            var exactAction = new TileRect(furthestPos);
            var result = exactAction;
            // A one-tile rect is compared with the piece's rect, so this matches when the archer
            // occupies exactly that tile; staying put does not count as keeping distance.
            if (exactAction == boardQuery.piece.gridPos)
            {
                //Invalid action
                return IntPoint2D.Invalid;
            }

            // A Partial result means the tile cannot be fully reached, so it is rejected as a
            // firing origin.
            if (MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, exactAction, boardQuery.piece.GetMoveRange(), out result, boardModel, false, false) == MoveResult.Partial)
            {
                //Discard invalid action
                Logger.Log("This is an invalid move");
                return IntPoint2D.Invalid;
            }

            return result.min;
        }

        /// <summary>
        /// The 0.5 and 0.66 thresholds in PlanNextAction compare against this value.
        /// </summary>
        private float GetRandomValue()
        {
            return rnd.Value;
        }
    }
}
