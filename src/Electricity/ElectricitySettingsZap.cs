/*
 * Configures the zap. Bolts start on the target tile and never ground out. They continue with one
 * branch per hit only through water or wet tiles.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Utils;

namespace Electricity
{
	public class ElectricitySettingsZap : ElectricitySettings
	{
		public override float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDist, int generation, IRnd rng, PieceAndTurnController pieceAndTurnController)
		{
			// Every node type is weighted by distance alone, five times heavier when wet. For
			// example, with maxSqrDist 9 a dry node at sqrDist 4 weighs 5, and a node at
			// maxSqrDist weighs 0.
			float weight = 1f;
			if (isWet)
			{
				weight += 4;
			}
			weight *= (maxSqrDist - sqrDist);
			return weight;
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
			startingPoints.Add(new IntPoint2D(abilityContext.targetTile.x, abilityContext.targetTile.y));
			return startingPoints;
		}
	}
}
