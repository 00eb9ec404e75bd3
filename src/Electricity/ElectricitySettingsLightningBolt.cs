/*
 * Tunes how the lightning bolt branches. Jump weights steer each branch toward water and wet
 * pieces, sub-bolt counts stop at a generation cutoff, and a per-generation roll decides when a
 * branch grounds out, with separate serialized rates for critical hits. The only starting point
 * offered is the ability's target tile.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Utils;
using Boardgame.GameplayEffects;
using UnityEngine;


namespace Electricity
{
	public class ElectricitySettingsLightningBolt : ElectricitySettings
	{
		/// <summary>
		/// Last generation that still spawns sub-bolts; later generations return 0, and the larger
		/// value is used on critical hits.
		/// </summary>
		[SerializeField] int generationCount = 4;
		[SerializeField] int generationCountCrit = 6;
		[SerializeField] float floorHitRateModifierOnCrit = 0.75f;
		[SerializeField] float floorEarlyHitRate = 0.33f;
		[SerializeField] float floorMidHitRate = 0.44f;
		[SerializeField] float floorLateHitRate = 0.66f;
		[SerializeField] float floorEarlyHitRateCrit = 0.15f;
		[SerializeField] float floorMidHitRateCrit = 0.22f;
		[SerializeField] float floorLateHitRateCrit = 0.33f;
		/// <summary>
		/// A generation equal to the mid threshold uses the mid rate, and one at or past the late
		/// threshold uses the late rate.
		/// </summary>
		[SerializeField] float floorMidHitRateThreshold = 2;
		[SerializeField] float floorLateHitRateThreshold = 3;
		[SerializeField] float floorMidHitRateThresholdCrit = 3;
		[SerializeField] float floorLateHitRateThresholdCrit = 5;


		public override float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDist, int generation, IRnd rng, PieceAndTurnController pieceAndTurnController)
		{
			if (nodeType == ElectricTarget.Water)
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
				return 0.1f;
			}
		}
		public override int GetNumberOfSubLightingsFromHit(ElectricTarget hitObject, IntPoint2D tile, bool isWet, int generation, IRnd rng, bool isCritical)
		{
			// Generation 0, the first hit, always forks into three bolts.
			if (generation == 0)
			{
				return 3;
			}
			else if (generation > (isCritical ? generationCountCrit : generationCount))
			{
				return 0;
			}
			else if (hitObject == ElectricTarget.Water || (isWet && generation < 2))
			{
				// Water at any generation up to the cutoff, or a wet tile in generation 1, forks
				// into 2 or 1 bolts on an even coin flip.
				return (rng.Value > 0.5) ? 2 : 1;
			}
			else
			{
				return 1;
			}
		}

		public override bool LightingShouldHitGround(int generation, IRnd rng, bool isCritical)
		{
			float earlyRoll = isCritical ? floorEarlyHitRateCrit : floorEarlyHitRate;
			// With the defaults, critical generation 3 rolls against 0.22, generation 4 falls back
			// to the early 0.15, and generation 5 or later uses 0.33. Non-critical generation 2
			// uses 0.44, and generation 3 or later uses 0.66.
			if (isCritical)
			{
				if (generation == floorMidHitRateThresholdCrit)
				{
					earlyRoll = floorMidHitRateCrit;
				}
				else if (generation >= floorLateHitRateThresholdCrit)
				{
					earlyRoll = floorLateHitRateCrit;
				}
			}
			else
			{
				if (generation == floorMidHitRateThreshold)
				{
					earlyRoll = floorMidHitRate;
				}
				else if (generation >= floorLateHitRateThreshold)
				{
					earlyRoll = floorLateHitRate;
				}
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
