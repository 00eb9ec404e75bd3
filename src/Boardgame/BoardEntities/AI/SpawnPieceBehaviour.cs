/*
 * Lets a piece use a usable spawn ability by chance. The ability's normal probability applies when
 * the piece is visible through fog of war, and its in-fog probability when it is not. The ability
 * is aimed at a free spawn tile found around the piece's own tile, and the piece then tries to end
 * its turn.
 */
using System;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
	public class SpawnPieceBehaviour : Behaviour
	{
		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			DataKeys.AbilityKey selectedAbilityKey = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.SpawnPiece);
			if (selectedAbilityKey == DataKeys.AbilityKey.Invalid)
			{
				Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.SpawnPiece);
				return;
			}
			Ability selectedAbility = AbilityFactory.GetAbility(selectedAbilityKey);

			float probability;
			if (boardQuery.IsVisibleInFowIgnoreDarkness())
			{
				probability = selectedAbility.probability;
			}
			else
			{
				probability = selectedAbility.spawnProbabilityInFOW;
			}

			if (!GetPassesRandomChance(probability)) return;

			IntPoint2D myPos = boardQuery.piece.gridPos.min;
			// Searches from a one-tile rect at the piece's min corner; an Invalid result means no
			// free tile, and nothing is planned.
			TileRect freeTileToSpawnOn = boardModel.TryFindFreeSpawnPoint(new TileRect(myPos), 1);
			if (freeTileToSpawnOn.Equals(TileRect.Invalid))
			{
				Logger.Log("Could not find free tile to spawn on");
				return;
			}

			Logger.LogAbility("Spawning a new piece using ability: ", selectedAbilityKey);
			Logger.LogIntPoint("Spawning a new piece on tile: ", freeTileToSpawnOn.min);
			CurrentScore = BehaviourScores.SpawnPiece;
			// Targets the free tile and casts from the piece's own tile, with the score set just
			// before the event.
			events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, selectedAbilityKey, freeTileToSpawnOn.min, myPos));
			TryEndTurnAfterAttack(boardQuery.piece);
		}
	}
}
