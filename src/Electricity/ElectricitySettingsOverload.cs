/*
 * Drives the overload discharge. Bolts start on each walkable tile around the target and never
 * ground out. They keep spreading only through water or wet tiles, one branch per hit.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Utils;

namespace Electricity
{
	public class ElectricitySettingsOverload : ElectricitySettings
	{
		public override float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDist, int generation, IRnd rng, PieceAndTurnController pieceAndTurnController)
		{
			// A node at squared distance 0 gets weight 0 and is never picked.
			if (sqrDist == 0)
			{
				return 0f;
			}
			else if (nodeType == ElectricTarget.Water)
			{
				return 2f;
			}
			else if (nodeType == ElectricTarget.Piece)
			{
				if (isWet) return 3f;
				return 0.1f;
			}
			else
			{
				float weight = 1f;
				if (isWet)
				{
					weight += 4;
				}
				// Plain tiles favour nearby ones. With maxSqrDist 10, a wet tile at sqrDist 2
				// weighs (1 + 4) × 8 = 40 and a dry one weighs 8.
				weight *= (maxSqrDist - sqrDist);
				return weight;
			}
		}
		public override int GetNumberOfSubLightingsFromHit(ElectricTarget hitObject, IntPoint2D tile, bool isWet, int generation, IRnd rng, bool criticalHit)
		{
			if ((hitObject == ElectricTarget.Water) | (isWet))
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		public override bool LightingShouldHitGround(int generation, IRnd rng, bool criticalHit)
		{
			return false;
		}

		public override List<IntPoint2D> GetPossibleStartingPoints(AbilityContext abilityContext)
		{
			List<IntPoint2D> startingPoints = new List<IntPoint2D>();
			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					// All eight neighbours are tried, and the target tile itself is skipped.
					if (x == 0 && y == 0)
					{
						continue;
					}
					IntPoint2D p = new IntPoint2D(abilityContext.targetTile.x + x, abilityContext.targetTile.y + y);
					if (abilityContext.boardModel.IsWalkable(p))
					{
						startingPoints.Add(p);
					}
				}
			}
			return startingPoints;
		}
	}
}
