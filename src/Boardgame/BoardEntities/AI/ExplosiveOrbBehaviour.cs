/*
 * Runs a two-turn bombing pattern. On a turn when the mark ability is usable, the orb picks the
 * attack target, moves if needed to a tile at the right heat distance with line of sight, marks
 * the target tile and ends its turn. On a later turn when the orb ability is usable and a target
 * is cached, it checks that the mark is still on the board and detonates there. The cached target
 * on the instance links the two turns, while the heat map and its factory are static and shared by
 * every instance. Many failed checks clear the cache, so the pattern restarts from marking.
 */
using Boardgame.BoardEntities.Abilities;
using System.Collections.Generic;
using Boardgame.Board.HeatMaps;

namespace Boardgame.BoardEntities.AI
{
    public class ExplosiveOrbBehaviour : Behaviour
    {
        /// <summary>
        /// Starts as a 1x1 placeholder and is replaced with a board-sized map whenever its size
        /// differs from the board's, then reused across turns and instances.
        /// </summary>
        private static Board.HeatMaps.HeatMap targetHeatMap = new Board.HeatMaps.HeatMap(1, 1);

        /// <summary>
        /// Created only in the marking branch; the detonation branch reuses it, which relies on a
        /// cached target only existing after a marking turn has built the factory.
        /// </summary>
        private static HeatMapFactory heatMapFactory;

        /// <summary>
        /// Tile marked on the last marking turn, or Invalid when there is nothing to detonate.
        /// </summary>
        private Data.TileRect cachedTarget = Data.TileRect.Invalid;

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.MarkTargetTile;

            DataKeys.AbilityKey primeAbilityKey = DataKeys.AbilityKey.ExplosiveOrb;

            DataKeys.AbilityKey plantAbilityKey = abilityKey;

            Piece piece = boardQuery.piece;

            Board.AttackTarget target = boardQuery.FindAttackTarget();

            // Marking takes precedence: whenever the mark ability is usable this branch runs, even
            // if a target is already cached.
            if (CanUseAbility(boardQuery.piece, abilityKey))
            {
                if(!target.Valid)
                {
                    return;
                }

                // A target hidden by fog of war, ignoring darkness, is not marked, and the score
                // is not changed.
                if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(target.piece.gridPos))
                {
                    return;
                }

                // The mark ability's min and max range bound the accepted heat distance in both
                // branches.
                Ability ability = AbilityFactory.GetAbility(plantAbilityKey);
                int maxRange = ability.maxRange;
                int minRange = ability.minRange;

                Board.TileSet set = boardModel.tileSet;

                if(set.SizeX != ExplosiveOrbBehaviour.targetHeatMap.SizeX || set.SizeY != ExplosiveOrbBehaviour.targetHeatMap.SizeY)
                {
                    ExplosiveOrbBehaviour.targetHeatMap = boardModel.CreateHeatMap();
                }

                ExplosiveOrbBehaviour.heatMapFactory = new Board.HeatMaps.HeatMapFactory(pieceAndTurnController, boardModel);

                ExplosiveOrbBehaviour.heatMapFactory.AttachTo(ExplosiveOrbBehaviour.targetHeatMap, Board.HeatMaps.HeatMapFactory.PieceLookupType.AllPieces);

                // Hot spots are the target and every player, so the heat distance checked later is
                // to the nearest of them, not to the target alone.
                ExplosiveOrbBehaviour.heatMapFactory.AddHotSpot(target.piece.gridPos);

                List<Piece> players = pieceAndTurnController.GetPlayerPieces();

                for (int i = 0; i < players.Count; i++)
                {
                    ExplosiveOrbBehaviour.heatMapFactory.AddHotSpot(players[i].gridPos);
                }

                ExplosiveOrbBehaviour.heatMapFactory.UpdateMoveMap(set, maxRange, piece.Team);

                bool isTargetInRange = this.IsInRange(ExplosiveOrbBehaviour.targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange);

                Data.IntPoint2D from = boardQuery.piece.gridPos.min;

                if (!isTargetInRange)
                {
                    // Needs a tile whose heat lies within the range bounds, that is visible in fog
                    // of war, and from which the orb can see the target tile; without one the
                    // cache is cleared and the score set to -1.
                    if(!ExplosiveOrbBehaviour.targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minRange, maxRange, boardModel, out Data.IntPoint2D currentClosest, (Data.IntPoint2D moveSuggestion, int dist) => { return boardModel.IsVisibleInFogOfWar(moveSuggestion) && boardModel.CanSeeTile(boardQuery.piece, moveSuggestion, target.piece.gridPos.min); }))
                    {
                        Logger.Log("No targets in range"); 
                        this.cachedTarget = Data.TileRect.Invalid;
                        this.CurrentScore = -1;
                        return;
                    }

                    Data.TileRect move = new Data.TileRect(currentClosest);
                    MoveResult result = this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, move, boardQuery.piece.GetMoveRange(), out Data.TileRect moveTo, boardModel);

                    Logger.Log("Needs to move towards target"); 

                    if(result == MoveResult.Invalid)
                    {
                        Logger.Log("This is an invalid move"); 
                        this.CurrentScore = -1;
                        this.cachedTarget = Data.TileRect.Invalid;
                        return;
                    }
                    else
                    {
                        // A valid move that still ends outside the range band gives up with a
                        // score of 2 and leaves the cache as it was in this branch; only a landing
                        // tile inside the band becomes the cast origin.
                        if(this.IsInRange(ExplosiveOrbBehaviour.targetHeatMap, moveTo, minRange, maxRange))
                        {
                            Logger.Log("Standing in correct range ");
                            from = moveTo.min;
                        }
                        else
                        {
                            Logger.Log("Cannot move to a good spot, abort!");
                            this.CurrentScore = 2;
                            return;
                        }
                    }
                }

                // The cache is set only after a cast origin is settled, just before the mark is
                // queued.
                this.cachedTarget = target.piece.gridPos;

                // ChargeUp is enabled with a duration of -1 here and disabled again in the
                // detonation branch.
                piece.EnableEffectState(DataKeys.EffectStateType.ChargeUp, -1);

                events.Add(SerializableEvents.SerializableEvent.CreateUseAbility(piece.networkID, plantAbilityKey, target.piece.gridPos.min, from));
                events.Add(SerializableEvents.SerializableEvent.CreateEndTurn(piece.networkID));
            }
            else if (CanUseAbility(boardQuery.piece, primeAbilityKey) && this.cachedTarget != Data.TileRect.Invalid)
            {
                if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(this.cachedTarget))
                {
                    this.cachedTarget = Data.TileRect.Invalid;
                    return;
                }

                Ability ability = AbilityFactory.GetAbility(plantAbilityKey);
                int maxRange = ability.maxRange;
                int minRange = ability.minRange;

                Board.TileSet set = boardModel.tileSet;

                if (set.SizeX != ExplosiveOrbBehaviour.targetHeatMap.SizeX || set.SizeY != ExplosiveOrbBehaviour.targetHeatMap.SizeY)
                {
                    ExplosiveOrbBehaviour.targetHeatMap = boardModel.CreateHeatMap();
                }

                ExplosiveOrbBehaviour.heatMapFactory.AttachTo(ExplosiveOrbBehaviour.targetHeatMap, Board.HeatMaps.HeatMapFactory.PieceLookupType.AllPieces);

                // Only the cached tile is a hot spot here, unlike marking, so range is measured to
                // the marked tile itself.
                ExplosiveOrbBehaviour.heatMapFactory.AddHotSpot(this.cachedTarget);

                ExplosiveOrbBehaviour.heatMapFactory.UpdateMoveMap(set, maxRange, piece.Team);

                bool isTargetInRange = this.IsInRange(ExplosiveOrbBehaviour.targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange);

                Data.IntPoint2D from = boardQuery.piece.gridPos.min;

                if (!isTargetInRange)
                {
                    // Line of sight is checked against the cached tile, the one that will be
                    // detonated.
                    if (!ExplosiveOrbBehaviour.targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minRange, maxRange, boardModel, out Data.IntPoint2D currentClosest, (Data.IntPoint2D moveSuggestion, int dist) => { return boardModel.IsVisibleInFogOfWar(moveSuggestion) && boardModel.CanSeeTile(boardQuery.piece, moveSuggestion, this.cachedTarget.min); }))
                    {
                        Logger.Log("No targets in range");
                        this.cachedTarget = Data.TileRect.Invalid;
                        this.CurrentScore = -1;
                        return;
                    }

                    Data.TileRect move = new Data.TileRect(currentClosest);
                    MoveResult result = this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, move, boardQuery.piece.GetMoveRange(), out Data.TileRect moveTo, boardModel);

                    Logger.Log("Needs to move towards target"); 

                    if (result == MoveResult.Invalid)
                    {
                        Logger.Log("This is an invalid move");
                        this.CurrentScore = -1;
                        this.cachedTarget = Data.TileRect.Invalid;
                        return;
                    }
                    else
                    {
                        if (this.IsInRange(ExplosiveOrbBehaviour.targetHeatMap, moveTo, minRange, maxRange))
                        {
                            Logger.Log("Standing in correct range "); 
                            from = moveTo.min;
                        }
                        else
                        {
                            Logger.Log("Cannot move to a good spot, abort!"); 
                            // Unlike the marking branch, failing to reach the band here also drops
                            // the cache.
                            this.CurrentScore = 2;
                            this.cachedTarget = Data.TileRect.Invalid;
                            return;
                        }
                    }
                }

                // The scan looks for a Target tile effect on the cached tile's min corner; if the
                // mark has gone, the cache is cleared and nothing is queued.
                bool targetStillActive = false;

                boardModel.GetTileEffectsModel().ForEachTileEffect((Data.IntPoint2D tile, Board.TileEffect tileEffect) =>
                {
                    if (tileEffect == Board.TileEffect.Target && tile == this.cachedTarget.min)
                    {
                        targetStillActive = true;
                    }
                });

                if (!targetStillActive)
                {
                    this.cachedTarget = Data.TileRect.Invalid;
                    return;
                }

                // Switching the key makes the log line after the branches name the orb ability
                // instead of the mark.
                plantAbilityKey = primeAbilityKey;

                piece.DisableEffectState(DataKeys.EffectStateType.ChargeUp);

                events.Add(SerializableEvents.SerializableEvent.CreateUseAbility(piece.networkID, plantAbilityKey, this.cachedTarget.min, from));
                events.Add(SerializableEvents.SerializableEvent.CreateEndTurn(piece.networkID));
                // After detonation the cache is emptied, so the next turn with a usable mark
                // starts over.
                this.cachedTarget = Data.TileRect.Invalid;
            }
            else
            {
                this.cachedTarget = Data.TileRect.Invalid;
                return;
            }

            // Reached only by the two success paths; every failure returns earlier.
            Logger.LogAbility("Using ability: ", plantAbilityKey);

            this.CurrentScore = BehaviourScores.ExplosiveOrb;
        }

        /// <summary>
        /// Takes the lowest heat value the map holds over the rect and accepts it when it lies
        /// between min and max inclusive; with min 2 and max 5, a lowest heat of 3 is in range and
        /// 6 is not.
        /// </summary>
        private bool IsInRange(Board.HeatMaps.HeatMap map, Data.TileRect pos, int min, int max)
        {
            int minDistance = map.GetMinHeatValue(pos);
            return minDistance >= min && minDistance <= max;
        }
    }
}
