/*
 * Plans an EarthShatter strike for a piece visible in the fog of war ignoring darkness. After the
 * ability and random-chance checks, it needs a valid target already in melee attack range, moves
 * toward a tile adjacent to that target, and then casts at the target's min corner.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using DataKeys;
using static Boardgame.BoardEntities.AI.Behaviour;

namespace Boardgame.BoardEntities.AI
{
	/// <summary>
	/// This behaviour tries to get a piece into range for the EarthShatter ability
	/// </summary>
	public class EarthShatterBehaviour : Behaviour
	{
		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			if(!boardQuery.IsVisibleInFowIgnoreDarkness())
			{
				return;
			}

			if(!this.CanUseAbility(boardQuery.piece, AbilityKey.EarthShatter))
			{
				return;
			}

			if(!GetPassesRandomChance(AbilityKey.EarthShatter))
			{
				return;
			}

			AttackTarget target = boardQuery.FindAttackTarget();
			if (!target.Valid || !target.inMeleeAttackRange)
			{
				Logger.Log("No targets in range");
				return;
			}
			
            TileRect trace;
			var moveResult = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, target.piece.gridPos, boardQuery.piece.GetMoveRange(), boardModel, out trace);

			// A failed move leaves no events queued and CurrentScore unchanged.
			if (moveResult != MoveResult.Success) // Piece will try to find a new target
			{
				Logger.LogPiece("Could not find valid tile adjacant to piece: ", target.piece);
				return;
			}

			var piece = boardQuery.piece;
			// The cast origin is trace.min from the move planner rather than the piece's current
			// tile; TryEndTurnAfterAttack then handles the end of turn.
			events.Add(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.EarthShatter, target.piece.gridPos.min, trace.min));
			TryEndTurnAfterAttack(piece);
			CurrentScore = BehaviourScores.EarthShatter;
		}
	}
}
