/*
 * Chains the MotherCy lightning with fixed numbers. Jumps favour water and wet pieces but almost
 * never pick a MotherCy or RootLord piece. Hits after the first spawn at most two bolts until
 * generation 4, and the grounding chance rises with generation.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Utils;

namespace Electricity
{
	public class ElectricitySettingsMotherCy : ElectricitySettings
	{
		public override float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDist, int generation, IRnd rng, PieceAndTurnController pieceAndTurnController)
		{
			if (nodeType == ElectricTarget.Water)
			{
				return 2f;
			}
			else if (nodeType == ElectricTarget.Piece)
			{
				var piece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
				// A weight of 0.01, against 3 for a wet piece or 0.1 for a dry one, makes a branch
				// rarely jump onto these two piece types.
				if (piece.boardPieceId == DataKeys.BoardPieceId.MotherCy || piece.boardPieceId == DataKeys.BoardPieceId.RootLord)
				{
					return 0.01f;
				}

				if (isWet) return 3f;
				return 0.1f;
			}
			else
			{
				return 0.1f;
			}
		}
		public override int GetNumberOfSubLightingsFromHit(ElectricTarget hitObject, IntPoint2D tile, bool isWet, int generation, IRnd rng, bool criticalHit)
		{
			if (generation == 0)
			{
				return 3;
			}
			else if (generation > 4)
			{
				// Any generation past 4 ends the branch.
				return 0;
			}
			else if (hitObject == ElectricTarget.Water || (isWet && generation < 2))
			{
				return (rng.Value > 0.5) ? 2 : 1;
			}
			else
			{
				return 1;
			}
		}

		public override bool LightingShouldHitGround(int generation, IRnd rng, bool criticalHit)
		{
			// The grounding chance is 0.33 for generations 0 and 1, 0.44 at generation 2 and 0.66
			// from generation 3 on.
			float earlyRoll = 0.33f;
			if (generation == 2)
			{
				earlyRoll = 0.44f;
			}
			else if (generation >= 3)
			{
				earlyRoll = 0.66f;
			}
			return rng.Value < earlyRoll;
		}


		public override List<IntPoint2D> GetPossibleStartingPoints(AbilityContext abilityContext)
		{
			List<IntPoint2D> startingPoints = new List<IntPoint2D>();
			startingPoints.Add(new IntPoint2D(abilityContext.targetTile.x, abilityContext.targetTile.y));
			return startingPoints;
		}
	}
}
