/*
 * Plans a retreat for a piece below half health that can use HealingLight: it scores every tile it
 * can reach within the ChargeMove range, then queues a charge to the best tile, a heal and an end
 * of turn. PlanNextAction builds a heat map with player-piece hot spots and scores each move from
 * that map plus range, damage-area, heal-area and tile-effect terms. If the chosen tile is not
 * walkable, it lands on a nearby free tile instead. Results go into the inherited events list and
 * CurrentScore, and ShouldHeal provides the health gate.
 */
using UnityEngine;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board.HeatMaps;
using Boardgame.SerializableEvents;

using DataKeys;
using static Boardgame.BoardEntities.AI.Behaviour;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
	/// When the piece is low on health, this behaviour charges to the tile that scores best
	/// for damage and healing, and then heals there.
    /// </summary>
    public class ChargeToSafetyBehaviour : Behaviour
    {
        /// <summary>
        /// Fraction of maximum health below which the piece retreats; ShouldHeal uses a strict
        /// less-than, so exactly half health does not qualify.
        /// </summary>
        private float healthThreshold = 0.5f;


        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // The target is fetched before the health gate but only checked for validity after the
            // DefeatNearbyEnemy shortcut, so that shortcut heals even when no target exists.
            AttackTarget target = boardQuery.FindAttackTarget();
            
            Piece piece = boardQuery.piece;

            if (!ShouldHeal(piece))
            {
                return;
            }

            Ability healingAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.HealingLight);
            if (!this.CanUseAbility(piece, DataKeys.AbilityKey.HealingLight))
            {
                return;
            }

            // With DefeatNearbyEnemy active, the piece heals in place, aiming at and casting from
            // its own min corner, and ends the turn without charging.
            if (boardQuery.piece.HasEffectState(EffectStateType.DefeatNearbyEnemy))
            {
                CurrentScore = 4;
                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, DataKeys.AbilityKey.HealingLight, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
                return;
            }

            AbilityKey ability = AbilityKey.ChargeMove;
            if (ability == AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.MeleeAttack);
                return;
            }

            if (!target.Valid)
            {
                return;
            }
			
			TileRect currentPos = piece.gridPos;
            TileRect targetPos = target.piece.gridPos;
            bool inMeleeAttackRange = (currentPos.IsAdjacent(targetPos));
            
            // Get the minimum attack ranges of this ability.
            Ability damageAbility = AbilityFactory.GetAbility(ability);
            // Both values come from ChargeMove: maxRange bounds the move map and the move set, and
            // the pair defines the band that earns the distance bonus in the scoring loop.
            int minRange = damageAbility.minRange;
            int maxRange = damageAbility.maxRange;

            // Get pieces.
            List<Piece> pieces = pieceAndTurnController.GetPlayerPieces();
            BoardModel bm = boardModel;
            var heatMap = bm.CreateHeatMap();
            HeatMapFactory heatMapFactory = bm.levelHeatMaps.HeatMapFactory;
            // Can be used to reference if something is not a player piece.
            heatMapFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);

            // Each player piece's rectangle is registered as a hot spot before the move map is
            // built, so the heat values read per tile reflect those positions.
            for(int i = 0, count = pieces.Count; i < count; ++i)
            {
                heatMapFactory.AddHotSpot(pieces[i].gridPos);
            }

            //Create MoveMap where the creature can move, not where it can attack
            heatMapFactory.UpdateMoveMap(bm.tileSet, maxRange, piece.Team, false, true);

            IntPoint2D furthestPos = IntPoint2D.Invalid;
            bool endsUpOnTileEffect = false;
			MoveSet moveTiles = bm.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, maxRange, pieceAndTurnController, boardModel);
		    
			
			int currentRound = pieceAndTurnController.CurrentRound;
			// Because currentHighest starts at zero, only tiles with a strictly positive total can
			// be chosen, and on a tie the first tile visited is kept; if none qualifies,
			// furthestPos stays IntPoint2D.Invalid.
			float currentHighest = 0,
                  healScore = 0,
                  damageScore = 0;
            moveTiles.ForEachMove(delegate(IntPoint2D tile, ActionType action, int dist)
            {
                float tileScore = heatMap.GetHeatValue(tile);

                int newX = -1;
                // Distance is the larger of the x and y offsets from the piece's min corner, so an
                // offset of (3, 1) gives 3.
                int dX = Mathf.Abs(tile.x - piece.gridPos.min.x);
                int dY = Mathf.Abs(tile.y - piece.gridPos.min.y);
                if(dX >= dY) 
                {
                    newX = dX;
                }
                else
                {
                    newX = dY;
                }

                // Inside the range band a tile earns 0.25 per step beyond minRange: with minRange
                // 1 and maxRange 4, a tile 3 away gains (3 - 1) * 0.25 = 0.5, and a tile outside
                // the band gains nothing.
                if(newX >= minRange && newX <= maxRange)
                {
                    tileScore += (newX - minRange) * 0.25f; //Magic number, optimizing is fun
                }

                
                //Get damageScore
                damageAbility.CreateAreaOfEffect(tile, piece.gridPos, pieceAndTurnController, boardModel, piece.Team).ForEachAction(
                    delegate(IntPoint2D dt, ActionType da, int dd)
                    {
                        damageScore += 10;
                    });

                //Get healScore
                healingAbility.CreateAreaOfEffect(tile, new TileRect(tile), pieceAndTurnController, boardModel, piece.Team).ForEachAction(
                    delegate(IntPoint2D t, ActionType a, int d)
                    {
                        // Each action in the heal area built around this tile adds 9, and each
                        // action in the charge area adds 10, so two charge actions and one heal
                        // action give 20 + 9 = 29 before the other terms.
                        healScore += 9;
                    });
                

                // Tiles with active effect layers this round lose 2, so they win only when their
                // other terms outweigh the penalty.
                if(bm.GetTileEffectState(tile).HasActiveLayers(currentRound))
                {
                    tileScore -= 2; //Let's not end up on bad tiles. @magicNumbers
                }
                
                tileScore += healScore + damageScore;
                if(tileScore > currentHighest)
                {
                    endsUpOnTileEffect = bm.GetTileEffectState(tile).HasActiveLayers(currentRound);
                    furthestPos = tile;
                    currentHighest = tileScore;
                }
                
				// Both sums are captured by the delegates and shared across iterations, so they
				// must be zeroed after each tile or the next tile would inherit them.
				healScore = 0;
                damageScore = 0;
			});

            var desiredPos = new TileRect(furthestPos);
            IntPoint2D freePos = IntPoint2D.Invalid;
            if(!boardModel.IsWalkable(desiredPos)) //Msut happen before moving.
            {
                IntPoint2D freeTile;
                // When the search finds nothing, freePos stays Invalid and the first branch below
                // runs with furthestPos.
                if(boardModel.GetClosestFreeTileTo(desiredPos, 2, out freeTile, false))
                {
                    freePos = freeTile;
                }
            }

            CurrentScore = 4;
            if(freePos == IntPoint2D.Invalid)
            {
                // Do Ability
                if(boardModel.IsVisibleInFogOfWarIgnoreDarkness(furthestPos) && 
                    boardModel.IsVisibleInFogOfWarIgnoreDarkness(piece.gridPos.min))
                {
                    events.Add(SerializableEvent.CreateUseAbility(piece.networkID, ability, furthestPos, currentPos.min));
                }
                else
                {
                    TileRect newTraceTo;
                    MoveTowardsTile(boardQuery, piece.gridPos, piece.gridPos.GetMoveTo(furthestPos), piece.GetMoveRange(), out newTraceTo, boardModel, false);
                }
                // HealingLight is queued on either movement path, aimed at and cast from the
                // chosen tile, followed by the end of turn.
                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, DataKeys.AbilityKey.HealingLight, furthestPos, furthestPos));
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
                return;
            }
            else
            {
                // Do Ability
                if(boardModel.IsVisibleInFogOfWarIgnoreDarkness(freePos) && 
                    boardModel.IsVisibleInFogOfWarIgnoreDarkness(piece.gridPos.min))
                {
                    events.Add(SerializableEvent.CreateUseAbility(piece.networkID, ability, freePos, currentPos.min));
                }
                else
                {
                    TileRect newTraceTo;
                    MoveTowardsTile(boardQuery, piece.gridPos, piece.gridPos.GetMoveTo(freePos), piece.GetMoveRange(), out newTraceTo, boardModel, false);
                }
                // Here the heal takes the scored tile as its target and the substitute free tile
                // as its origin, in the same target-then-origin order as the charge above.
                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, DataKeys.AbilityKey.HealingLight, furthestPos, freePos));
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
                return;
            }
		}
        
        private bool ShouldHeal(Piece piece)
        {
            float hp = piece.GetStat(Stats.Type.Health, 0);
            float maxHp = piece.GetStatMax(Stats.Type.Health, 0);
            // Float ratio of current to maximum health: 4 of 10 gives 0.4 and heals, while 5 of 10
            // gives 0.5 and does not; a zero maximum yields infinity or NaN, and both compare
            // false.
            return hp / maxHp < healthThreshold;
        }
	}
}
