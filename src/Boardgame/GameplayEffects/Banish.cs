/*
 * Teleports the piece on the ability's target tile to a tile chosen by scanning the whole board.
 * Reachable tiles within maxBanishDistance are sorted into three lists. The destination is taken
 * in order of preference: a random hidden tile, then a random other far-enough tile, both drawn
 * with the context's seeded RNG, then the too-close tile farthest from the attacker. The chosen
 * tile is handed to the teleport sequence built by TeleportBase.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.BoardEntities;
using UnityEngine;
using Boardgame.Board;
using Boardgame.Sequence;
using Utils;
using Fidelity;

namespace Boardgame.GameplayEffects
{
	public class Banish : TeleportBase
	{
		#region Fields
		[SerializeField]
		[Tooltip("The maximum distance the piece may be Banished")] int maxBanishDistance = 40;

		[SerializeField]
		[Tooltip("The minimum distance the piece *should* be Banished")] int minBanishDistance = 1;
		#endregion

		#region Methods
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			Piece pieceToTeleport = abilityContext.pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, PieceAndTurnController.SearchPiece.All);
			// No piece on the target tile means no sequence, and null is returned.
			if (pieceToTeleport == null)
			{
				return null;
			}
			var target = new Target(pieceToTeleport);
			var destinationTile = GetTileToTeleportTo(target, abilityContext, gameContext);

			return BuildTeleportSequence(target, destinationTile, abilityContext, gameContext, 0);
		}

		private IntPoint2D GetTileToTeleportTo(Target pieceToTeleport, AbilityContext abilityContext, GameContext gameContext)
		{
			List<IntPoint2D> tilesToTeleportTo = new List<IntPoint2D>();
			List<IntPoint2D> tilesToTeleportToIfRevealed = new List<IntPoint2D>();
			List<IntPoint2D> tooCloseTeleportTiles = new List<IntPoint2D>();

			var pieceStart = pieceToTeleport.piecePosition;
			var boardSize = abilityContext.boardModel.GetGridDimension();

			var transientBoardState = TransientBoardState.CreateTransientBoardState(
				gameContext.boardModel,
				gameContext.pieceAndTurnController);

			for (int y = 0; y < boardSize.y; y++)
			{
				for (int x = 0; x < boardSize.x; x++)
				{
					IntPoint2D pos = new IntPoint2D(x, y);
					var distanceFromPiece = IntPoint2D.ChessboardDistance(pos, pieceStart);
					if (transientBoardState.CanMoveTo(pos) && distanceFromPiece <= maxBanishDistance)
					{
						if (distanceFromPiece >= minBanishDistance)
						{
							// In PVP every far-enough tile goes into the second list, so fog of
							// war never affects the pick. Otherwise, tiles hidden by fog are
							// preferred.
							if (GameHub.GetGameMode == GameHub.GameMode.PVP)
							{
								tilesToTeleportToIfRevealed.Add(pos);
							}
							else if (!abilityContext.boardModel.IsVisibleInFogOfWar(pos))
							{
								tilesToTeleportTo.Add(pos);
							}
							else
							{
								tilesToTeleportToIfRevealed.Add(pos);
							}
						}
						else
						{
							tooCloseTeleportTiles.Add(pos);
						}
					}
				}
			}

			var rnd = abilityContext.Random;

			if (tilesToTeleportTo.Count > 0)
			{
				return rnd.RandomElement(tilesToTeleportTo);
			}

			if (tilesToTeleportToIfRevealed.Count > 0)
			{
				return rnd.RandomElement(tilesToTeleportToIfRevealed);
			}

			// This fallback runs when no reachable tile is at least minBanishDistance away. Among
			// the too-close tiles it takes the one farthest from the attacker, not from the
			// banished piece. Ties keep the first tile found in the row-by-row scan. If no tile is
			// farther than distance 0, the result is the attacker's own position.
			var attackerPos = abilityContext.attacker.piecePosition;

			var tileToTeleportTo = attackerPos;

			var maxDistanceIncrease = 0;

			foreach (var tile in tooCloseTeleportTiles)
			{
				var dist = IntPoint2D.ChessboardDistance(attackerPos, tile);
				if (dist > maxDistanceIncrease)
				{
					maxDistanceIncrease = dist;
					tileToTeleportTo = tile;
				}
			}

			return tileToTeleportTo;
		}
		#endregion
	}
}
