/*
 * Chooses a teleport action for an awake piece that holds a TeleportAdvance ability and passes
 * that ability's random-chance roll. Normally it uses the ability on the strongest priority target
 * that is not immune to damage, casting from its own tile. While confused, it visits Player-type
 * pieces from highest health down and banishes the most powerful other-team creature within
 * chessboard distance 4 of the first such piece that has one nearby. A successful plan appends a
 * use-ability event and an end-turn event and sets CurrentScore to 4; a failed check returns with
 * nothing queued.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using DataKeys;
using static Boardgame.BoardEntities.AI.Behaviour;

namespace Boardgame.BoardEntities.AI
{
	/// <summary>
	/// This behaviour teleports the strongest visible piece on the opposite team to itself,
	/// or, when confused, banishes a strong monster away from a player piece.
	/// </summary>
	public class ConfusedTeleportEnemyBehaviour : Behaviour
	{

		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			if(!boardQuery.pieceMemory.isAwake)
			{
				return;
			}

			// The same key goes to both branches, although the confused branch queues Banish
			// rather than this key.
			var ability = TryGetUsableAbilityWithAttribute(boardQuery.piece, Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute.TeleportAdvance);
			
			if(!GetPassesRandomChance(ability))
			{
				return;
			}

			if (boardQuery.piece.IsConfused())
			{
				TeleportEnemiesAwayFromPlayer(boardQuery, ability);
			}
			else
			{
				TeleportEnemiesToPlayer(boardQuery, ability);
			}
		}
		
		private void TeleportEnemiesToPlayer(BoardQuery boardQuery, DataKeys.AbilityKey ability)
		{
			Logger.LogAbility("Try use ability: ", ability);

			if (!this.CanUseAbility(boardQuery.piece, ability))
			{
				return;
			}

			// This count of movable, non-key candidates only decides whether to continue; the
			// piece actually chosen comes from the priority list below, which is filtered
			// separately.
			var visiblePieces = boardQuery.GetValidTeleportationAdvanceTargets(new Team[] {boardQuery.piece.Team}, new List<PieceType> {PieceType.Creature});

			int validTargets = 0;
			foreach (var possiblePiece in visiblePieces)
			{
				if (!possiblePiece.HasPieceType(PieceType.Immovable) && !possiblePiece.HasEffectState(EffectStateType.Key) && !possiblePiece.HasEffectState(EffectStateType.KeyEndChest))
				{
					validTargets++;
				}
			}

			if (validTargets == 0)
			{
				Logger.Log("Abort, cannot see any targets.");
				return;
			}

			var pieceWithLowestHealth = boardQuery.GetVisiblePriorityAttackTargets();

			//Remove Immunes
			for (int i = pieceWithLowestHealth.Count-1; i >= 0; i--)
            {
			    // Iterating backwards lets RemoveAt drop immune pieces without shifting entries
			    // that have not been visited yet.
			    if(pieceWithLowestHealth[i].IsImmuneToDamage())
                {
                    pieceWithLowestHealth.RemoveAt(i);
                }
            }

            var strongestAttackTarget = boardQuery.GetStrongest(pieceWithLowestHealth, false);
			if (strongestAttackTarget == null)
			{
				Logger.Log("Abort, cannot see any targets.");
				return;
			}

            Logger.LogPiece("Found best visible attack target: ", strongestAttackTarget);

            // The ability targets the chosen piece's min corner and is cast from this piece's own
            // min corner.
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, ability, strongestAttackTarget.gridPos.min, boardQuery.piece.gridPos.min));
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
			
			CurrentScore = 4;
		}

		private void TeleportEnemiesAwayFromPlayer(BoardQuery boardQuery, DataKeys.AbilityKey ability)
		{
			Logger.LogAbility("Try use ability: ", AbilityKey.Banish);

			var playerPieces = boardQuery.GetValidTeleportationAdvanceTargets(new Team[] {boardQuery.piece.Team}, new List<PieceType> {PieceType.Player});
			if(playerPieces.Count == 0)
			{
				Logger.Log("Abort, cannot see any targets.");
				return;
			}

			// From easiest to get away to hardest to get away.
			playerPieces.Sort((a, b) => { return b.GetHealth() - a.GetHealth(); });

			// Candidates are creatures of the other team; if there are none, no player piece is
			// examined.
			var monstersPieces = boardQuery.GetValidTeleportationAdvanceTargets(new [] {TeamData.GetOtherTeam(boardQuery.piece.Team)}, new List<PieceType> {PieceType.Creature});
			if(monstersPieces.Count == 0)
			{
				Logger.Log("Abort, cannot see any targets.");
				return;
			}

			// Player pieces are visited in descending health, so healths 3, 8 and 5 are tried as
			// 8, 5, 3, and the first one with a candidate in range decides the banish.
			for (int i = 0; i < playerPieces.Count; i++)
			{
				var pieceToTeleport = TryFindPieceToTeleport(playerPieces[i], monstersPieces);
				if (pieceToTeleport != null)
				{
					Logger.LogPiece("Found best visible attack target: ", pieceToTeleport);

					events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, AbilityKey.Banish, pieceToTeleport.gridPos.min, boardQuery.piece.gridPos.min));
					events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
					CurrentScore = 4;
					return;
				}
			}

			Logger.Log("Abort, cannot see any targets.");
		}

		private Piece TryFindPieceToTeleport(Piece pieceToProtect, List<Piece> candidatePiecesToTeleport)
		{
			// Only candidates within chessboard distance 4 of the protected piece's min corner
			// count; among those the highest PowerIndex wins, and a tie keeps the earlier
			// candidate. For example, (2, 3) and (5, 7) are max(3, 4) = 4 apart and qualify.
			int maxRange = 4; // Only braindead monsters needs to use their most powerfull ability, no need to check for heavy things just outside the box.
			// Only candidates within range are ever chosen; stays null when none is close enough.
			Piece pieceToBanish = null;
			foreach (var candidate in candidatePiecesToTeleport)
			{
				if (IntPoint2D.ChessboardDistance(candidate.gridPos.min, pieceToProtect.gridPos.min) > maxRange)
				{
					continue;
				}

				if (pieceToBanish == null || candidate.GetPieceConfig().PowerIndex > pieceToBanish.GetPieceConfig().PowerIndex)
				{
					pieceToBanish = candidate;
				}
			}

			if (pieceToBanish == null)
			{
				Logger.Log("Abort, cannot see any targets.");
				return null;
			}
			return pieceToBanish;
		}
	}
}
