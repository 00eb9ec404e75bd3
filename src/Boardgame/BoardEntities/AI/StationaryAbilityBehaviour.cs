/*
 * Has a piece use an ability without moving. Each configured ability it can use that also passes
 * its own random chance becomes a candidate. A visible target is then found, and the candidates,
 * shuffled when there is more than one, are tried in turn. The first whose range contains the walk
 * distance is queued with score 123, and no end-turn event is added.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
	public class StationaryAbilityBehaviour : Behaviour
	{
		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			DataKeys.AbilityKey[] abilities = boardQuery.piece.GetPieceConfig().Abilities;
			var candidateAbilities = new List<DataKeys.AbilityKey>(abilities.Length);

			foreach (DataKeys.AbilityKey ability in abilities)
			{
				if (CanUseAbility(boardQuery.piece, ability) && GetPassesRandomChance(ability))
				{
					candidateAbilities.Add(ability);
				}
			}

			if (candidateAbilities.Count == 0)
			{
				Logger.Log("No valid abilities to use");
				return;
			}

			var target = boardQuery.FindAttackTarget();
			if (!target.Valid || !target.pieceVisible)
			{
				Logger.Log("No valid or visible targets found");
				return;
			}
			// Walk distance, not straight-line distance, decides which abilities are in range.
			int distanceToTarget = boardQuery.GetWalkDistance(target.piece.gridPos.min);

			// Abilities needs to be "randomized" as we otherwise always will use the first one encountered that matches with the required attribute
			if (candidateAbilities.Count > 1)
			{
				rnd.DeterministicShuffle(ref candidateAbilities);
			}
	
			foreach (DataKeys.AbilityKey ability in candidateAbilities)
			{
				Ability abilityRef = AbilityFactory.GetAbility(ability);
				// Range is inclusive at both ends: with minRange 2 and maxRange 4, distances 2, 3
				// and 4 pass.
				if (distanceToTarget < abilityRef.minRange || distanceToTarget > abilityRef.maxRange)
				{
					continue;
				}

				Piece myPiece = boardQuery.piece;
				events.Add(SerializableEvent.CreateUseAbility(myPiece.networkID, ability, target.piece.gridPos.min, myPiece.gridPos.min));
				CurrentScore = 123f;
				return;
			}

			Logger.Log("Found no ability to exectue");
		}
	}
}
