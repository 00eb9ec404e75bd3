/*
 * Chooses the tile an ability really hits on a critical fail. The ability's crit fail type selects
 * an area of effect: a cone or a circle around the target, or the ring next to the attacker.
 * Candidate tiles from that area go into a weighted list, and one is drawn with a caller-supplied
 * normalized random value. If nothing can be drawn, it retries with a small circle, then a large
 * circle, then a random neighbour tile, and finally keeps the original target. All calls share one
 * static WeightedRandom, so a populate step must come right before the matching choose.
 * GetCritFailData separately decides whether damage or a self-stun applies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.BoardEntities.Abilities;
using Utils;

namespace Boardgame.BoardEntities.BoardPieceBehaviourHelper
{
	public static class CriticalFailController
	{
		/// <summary>
		/// weigth is the item's own weight; value is the list's running total weight after the item
		/// is added, for example 1, 2, 2.5 for two occupied tiles followed by one empty tile.
		/// </summary>
		public struct CritFailItem
		{
			public Boardgame.Data.IntPoint2D gridPos;
			public float weigth;
			public float value;
			public CritFailTarget type;

			public CritFailItem(Boardgame.Data.IntPoint2D gridPos, float value, float weigth, CritFailTarget type)
			{
				this.gridPos = gridPos;
				this.value = value;
				this.weigth = weigth;
				this.type = type;
			}

			public CritFailItem(Boardgame.Data.IntPoint2D gridPos, CritFailTarget type)
			{
				this.gridPos = gridPos;
				this.type = type;
				this.value = 0;
				this.weigth = 0;
			}
		}

		//Critical fail, how does it work?
		//Worden de in de onderstaande functies omschrijft
		public struct CritFailData
		{
			public Boardgame.Data.IntPoint2D newTargetTile;
			public Piece newTargetPiece;

			//Extra data om te kunnen communiceren welke effecten er toegepast ofwel niet toegepast moeten worden
			public bool isTargetingMyself;
			public bool shouldApplyStatusEffect;
			public DataKeys.EffectStateType applyStatusEffect;
			public bool shouldDealDamage;
		}

		public enum CritFailTarget
		{
			Invalid,
			Enemy,
			Friendly,
			Prop,
			Tile
		}

		/// <summary>
		/// A single list shared by every caller; each populate clears it first and each successful
		/// choose clears it again.
		/// </summary>
		private static readonly WeightedRandom<CritFailItem> weightedRandomList = new WeightedRandom<CritFailItem>();

		public static Data.IntPoint2D GetFailedTile(int pieceId, Data.IntPoint2D targetTile, Data.IntPoint2D attackFrom, DataKeys.AbilityKey abilityKey, float normalizedRndValue, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			var critFailType = AbilityFactory.GetAbilityCritFailType(abilityKey);
			if (critFailType == Ability.CritFailType.NoDamage)
				return targetTile;
			// The attacker is searched for only in the turn queue; if it is not found, the
			// original target is returned unchanged.
			if (!pieceAndTurnController.TryGetPiece(pieceId, out var attackerPiece, PieceAndTurnController.SearchPiece.TurnQueue))
				return targetTile;

			PopulateWeightedRandomList(attackerPiece, targetTile, attackFrom, critFailType, pieceAndTurnController, boardModel);

			var newTargetTile = ChooseFromWeightedRandomList(normalizedRndValue);

			// Drawing from an empty list gives Invalid, and that triggers the fallback search.
			if (!newTargetTile.IsValid)
				newTargetTile = GetValidFailedTile(attackerPiece, targetTile, attackFrom, newTargetTile, critFailType, normalizedRndValue, pieceAndTurnController, boardModel);

			if (!newTargetTile.IsValid)
				newTargetTile = targetTile;

			return newTargetTile;
		}

		//Retourneerd de data voor het secondary atttack tijdens een critical fail.
		//Het is belangrijk om bij deze calculatie rekening te houden met targets zoals props, friendlies en jezelf
		public static CritFailData GetCritFailData(Piece attacker, Data.IntPoint2D targetTile, DataKeys.AbilityKey abilityKey, PieceAndTurnController pieceAndTurnController)
		{
			CritFailData res = new CritFailData();
			var critFaiType = AbilityFactory.GetAbilityCritFailType(abilityKey);

			// NoDamage abilities keep their target, but the result carries no damage.
			bool isAutoSharedFail = critFaiType == Ability.CritFailType.NoDamage;

			if (isAutoSharedFail)
			{
				res.newTargetTile = targetTile;
				// A piece is reported only when it is a creature or a prop; anything else at the
				// tile yields null.
				res.newTargetPiece = GetAttackablePieceAtPosition(targetTile, pieceAndTurnController);
				res.shouldDealDamage = false;
				return res;
			}

			// For melee, a target tile equal to the attacker's own minimum tile turns the fail
			// into a self-stun with no damage.
			bool isTargetingItsAttacker = critFaiType == Ability.CritFailType.MeleeTargetOtherOrStunSelf && targetTile == attacker.gridPos.min;

			if (isTargetingItsAttacker)
			{
				res.isTargetingMyself = true;
				res.shouldDealDamage = false;
				res.shouldApplyStatusEffect = true;
				res.applyStatusEffect = DataKeys.EffectStateType.StunSelf;
				res.newTargetTile = attacker.gridPos.min;
				res.newTargetPiece = attacker;
			}
			else
			{
				//dealdamage staat standaard op false
				//bepaal dus of dmg moet worden toegekend
				res.shouldDealDamage = true;
			}

			return res;
		}


		private static Piece GetAttackablePieceAtPosition(Data.IntPoint2D tile, PieceAndTurnController pieceAndTurnController)
		{
			Piece res = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
			if (res != null)
			{
				if (!res.IsCreature())
				{
					if (!res.IsProp())
					{
						res = null;
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns the shared list itself, so the next populate or choose empties what the caller
		/// holds. NoDamage is not filtered out here, so it reaches the single-item branch.
		/// </summary>
		public static WeightedRandom<CritFailItem> DebugGetRandomList(Piece attacker, Data.IntPoint2D targetTile, Data.IntPoint2D attackFrom, DataKeys.AbilityKey abilityKey, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			var critFailType = AbilityFactory.GetAbilityCritFailType(abilityKey);
			PopulateWeightedRandomList(attacker, targetTile, attackFrom, critFailType, pieceAndTurnController, boardModel);
			return weightedRandomList;
		}

		static void PopulateWeightedRandomList(Piece attacker, Data.IntPoint2D targetTile, Data.IntPoint2D attackFrom, Ability.CritFailType critFailType, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			weightedRandomList.Clear();
			// The reach is the attack distance plus 4, capped at 30; for example, a distance of 5
			// gives 9, and 27 or more gives 30.
			float maxRange = Mathf.Min(Data.IntPoint2D.Distance(attackFrom, targetTile) + 4f, 30f);

			List<Ability.TeamMode> teamModes = new List<Ability.TeamMode>()
			{
				Ability.TeamMode.MyTeam,
				Ability.TeamMode.OpponentTeam,
				Ability.TeamMode.Teamless
			};

			List<DataKeys.PieceType> targetTypes = new List<DataKeys.PieceType>()
			{
				DataKeys.PieceType.Creature,
				DataKeys.PieceType.Prop
			};

			List<DataKeys.PieceType> avoidType = new List<DataKeys.PieceType>();

			Data.MoveSet set;
			if (critFailType == Ability.CritFailType.RangedTargetOtherInCone)
			{
				// The cone spans 45 and starts from the target with the attacker's tile as origin,
				// so stray shots spread beyond the target.
				var aoe = new AreaOfEffect(AreaOfEffect.Shape.Wedge, targetTypes, avoidType, (int)maxRange, teamModes, 45);
				set = aoe.CreateAreaOfEffect(targetTile, new Data.TileRect(attackFrom), pieceAndTurnController, boardModel, attacker.Team);
			}
			else
				if (critFailType == Ability.CritFailType.MeleeTargetOtherOrStunSelf)
			{
				var aoe = new AreaOfEffect(AreaOfEffect.Shape.Circle, targetTypes, avoidType, 1, teamModes);
				// The melee circle of radius 1 is centred on the attacker's own tile, not on the
				// target.
				set = aoe.CreateAreaOfEffect(attackFrom, new Data.TileRect(attackFrom), pieceAndTurnController, boardModel, attacker.Team);
			}
			else
				if (critFailType == Ability.CritFailType.RangedTargetOtherInSmallCircle)
			{
				var aoe = new AreaOfEffect(AreaOfEffect.Shape.Circle, targetTypes, avoidType, 1, teamModes);
				set = aoe.CreateAreaOfEffect(targetTile, new Data.TileRect(attackFrom), pieceAndTurnController, boardModel, attacker.Team);
			}
			else
				if (critFailType == Ability.CritFailType.RangedTargetOtherInLargeCircle)
			{
				var aoe = new AreaOfEffect(AreaOfEffect.Shape.Circle, targetTypes, avoidType, (int)maxRange, teamModes);
				set = aoe.CreateAreaOfEffect(targetTile, new Data.TileRect(attackFrom), pieceAndTurnController, boardModel, attacker.Team);
			}
			else
			{
				// Other fail types get one item on the original target; the list was just cleared,
				// so TotalWeight is 0 and value is 1.
				var insurance = new CritFailItem(targetTile, weightedRandomList.TotalWeight + 1f, 1f, CritFailTarget.Enemy);
				weightedRandomList.Add(insurance, 1);
				return;
			}

			// The attacker's own tile is removed from both sets so it can never be drawn as a fail
			// tile.
			set.TryRemoveMove(attackFrom);
			set.TryRemoveAction(attackFrom);
			PopulateWeightedRandomList(attacker, set, targetTile, attackFrom, pieceAndTurnController);
		}

		public static void PopulateWeightedRandomList(Piece attacker, Data.MoveSet moveSet, Data.IntPoint2D targetTile, Data.IntPoint2D attackFrom, PieceAndTurnController pieceAndTurnController)
		{
			// Both branches of each IsPlayer test give the same value, so an occupied tile is
			// twice as likely to be drawn as an empty one.
			float randomWeigthForProps = attacker.IsPlayer() ? 1f : 1f;
			float randomWeightForEnemies = attacker.IsPlayer() ? 1f : 1f;
			float randomWeightForPlayers = attacker.IsPlayer() ? 1f : 1f;
			float randomWeightForEmptyTiles = attacker.IsPlayer() ? 0.5f : 0.5f;

			moveSet.ForEachAction((tile, actionType, dist) =>
			{
				// The attack origin and the intended target are never candidates, so a fail always
				// lands somewhere else.
				if (tile == attackFrom || tile == targetTile)
					return;

				var target = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
				// The attacker is skipped, as are pieces whose effect states make them
				// untargetable by enemies.
				if (target == attacker)
					return;

				if (target.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies))
					return;

				CritFailItem newItem = new CritFailItem(tile, CritFailTarget.Enemy);
				// Props are checked before team, so a prop counts with prop weight whatever its
				// team.
				if (target.IsProp())
				{
					newItem.weigth = randomWeigthForProps;
					newItem.value = weightedRandomList.TotalWeight + randomWeigthForProps;
					weightedRandomList.Add(newItem, randomWeigthForProps);
				}
				else
					if (target.Team != attacker.Team)
				{
					newItem.weigth = randomWeightForEnemies;
					newItem.value = weightedRandomList.TotalWeight + randomWeightForEnemies;
					weightedRandomList.Add(newItem, randomWeightForEnemies);
				}
				else
					if (target.Team == attacker.Team)
				{
					newItem.weigth = randomWeightForPlayers;
					newItem.value = weightedRandomList.TotalWeight + randomWeightForPlayers;
					weightedRandomList.Add(newItem, randomWeightForPlayers);
				}
			});

			moveSet.ForEachMove((tile, actionType, dist) =>
			{
				if (tile == attackFrom || tile == targetTile)
					return;

				// Move tiles are entered as empty tiles at half weight.
				CritFailItem newItem = new CritFailItem(tile, weightedRandomList.TotalWeight + randomWeightForEmptyTiles, randomWeightForEmptyTiles, CritFailTarget.Enemy);
				weightedRandomList.Add(newItem, randomWeightForEmptyTiles);
			});
		}

		public static Data.IntPoint2D ChooseFromWeightedRandomList(float normalizedRndValue)
		{
			if (weightedRandomList.Count == 0)
				return Data.IntPoint2D.Invalid;

			// The returned tile is read before the list is cleared.
			Data.IntPoint2D failedTile = weightedRandomList.GetFromRandom(normalizedRndValue).gridPos;

			//vanwege dit gedeelte kunnen we elke frame de weigthrandomizer gebruiken
			weightedRandomList.Clear();

			return failedTile;
		}

		static Data.IntPoint2D GetValidFailedTile(Piece attackerPiece, Data.IntPoint2D targetTile, Data.IntPoint2D attackFrom, Data.IntPoint2D newTargetTile, Ability.CritFailType critFailType, float normalizedRndValue, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			Data.IntPoint2D startFailedLocation;
			// The melee path skips the re-rolls and goes straight to searching the neighbours of
			// the attacker's tile.
			if (critFailType == Ability.CritFailType.MeleeTargetOtherOrStunSelf)
			{
				startFailedLocation = attackFrom;
			}
			else
			{
				// Ranged types try again with a radius-1 circle around the target, and then with
				// the wider circle, reusing the same random value.
				PopulateWeightedRandomList(attackerPiece, targetTile, attackFrom, Ability.CritFailType.RangedTargetOtherInSmallCircle, pieceAndTurnController, boardModel);
				newTargetTile = ChooseFromWeightedRandomList(normalizedRndValue);
				if (!newTargetTile.IsValid)
				{
					PopulateWeightedRandomList(attackerPiece, targetTile, attackFrom, Ability.CritFailType.RangedTargetOtherInLargeCircle, pieceAndTurnController, boardModel);
					newTargetTile = ChooseFromWeightedRandomList(normalizedRndValue);
				}

				startFailedLocation = targetTile;
			}

			if (!newTargetTile.IsValid)
			{
				//Als het script op het punt is gekomen waar het dit nodig heeft, is het de bedoeling hier dat het op zoek gaat naar 1 naburige tile
				//Targettile en de aanvalstile worden uitgesloten van die searching
				List<Data.IntPoint2D> neighborsTiles = boardModel.GetNeighborTiles(startFailedLocation);

				// The target tile and the attack tile are removed from the neighbour list, so
				// neither can be picked here.
				neighborsTiles.Remove(targetTile);
				neighborsTiles.Remove(attackFrom);

				var count = neighborsTiles.Count;

				// This pick uses UnityEngine.Random rather than normalizedRndValue. If there are
				// no neighbours, the tile stays invalid and GetFailedTile falls back to the
				// original target.
				if (count > 0)
					newTargetTile = neighborsTiles[UnityEngine.Random.Range(0, count)];
			}

			return newTargetTile;
		}
	}
}
