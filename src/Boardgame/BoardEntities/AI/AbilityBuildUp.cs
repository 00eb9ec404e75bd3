/*
 * Makes an AI piece use a buildup ability over two separate turns. On a turn when the piece has no
 * AbilityBuildUp state and players can see it, it picks a usable ability with the Buildup
 * attribute and a random visible priority target. If the chance roll passes, it emits a buildup
 * event and an end-turn event. On a later turn, when the state is present, it picks the ability
 * and target again, falling back to the earlier pair if that fails. It then emits use-ability and
 * end-turn events. selectedAbility and cachedTargetTile keep the choice between the two calls.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using System;
using System.Collections.Generic;
using UnityEngine;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{
	class AbilityBuildUp : Behaviour
	{
		/// <summary>
		/// These fields carry the choice from the turn a buildup starts to the turn it fires;
		/// TryFetchAbilityAndTarget overwrites both fields each time it runs.
		/// </summary>
		Ability selectedAbility;
		Data.IntPoint2D cachedTargetTile = Data.IntPoint2D.Invalid;
		/// <summary>
		/// When false, this behaviour only completes a buildup the piece is already in and never
		/// starts a new one.
		/// </summary>
		bool startBuildUp;

		public AbilityBuildUp()
		{
			startBuildUp = true;
		}

		public AbilityBuildUp(bool startBuildUp)
		{
			this.startBuildUp = startBuildUp;
		}

		public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			// With no buildup state yet this is the starting turn, so the method only tries to
			// start a buildup and nothing fires.
			if (!boardQuery.piece.HasEffectState(EffectStateType.AbilityBuildUp))
			{
				if (!startBuildUp)
					return;

				if (!boardQuery.IsVisibleInFowIgnoreDarkness())
				{
					Logger.Log("Abort, no players can see me");
					return;
				}

				if (TryStartBuildUp(boardQuery))
				{
					Logger.Log("Ability Buildup for ability...");
					Logger.LogAbility("Using ability: ", selectedAbility.abilityKey);
					Logger.LogIntPoint("Attacking target on tile ", cachedTargetTile);
				}
				return;
			}

			// These snapshots are needed because TryFetchAbilityAndTarget resets both fields
			// before it can fail.
			var cachedSelectedAbility = selectedAbility;
			var cachedCachedTargetTile = cachedTargetTile;
			if (!TryFetchAbilityAndTarget(boardQuery))
			{
				// A failed fetch can still leave a new ability set when no target was in range;
				// then only the old target is restored, and the new ability fires at the earlier
				// tile.
				if (selectedAbility == null)
					selectedAbility = cachedSelectedAbility;

				if (cachedTargetTile == default)
					cachedTargetTile = cachedCachedTargetTile;
			}

			if (selectedAbility == null)
				return;

			// If the target tile is no longer visible, the turn is skipped and the buildup state
			// is kept for a later call.
			if (cachedTargetTile == Data.IntPoint2D.Invalid || cachedTargetTile == default || !boardQuery.IsVisible(cachedTargetTile))
				return;

			Logger.LogAbility("Using ability: ", selectedAbility.abilityKey);
			Logger.LogIntPoint("Attacking target on tile ", cachedTargetTile);

			if (selectedAbility.abilityKey == AbilityKey.GoblinBruteCharge)
				OnGoblinBruteCharge(boardQuery);
			else
			{
				this.events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, selectedAbility.abilityKey, cachedTargetTile, boardQuery.piece.gridPos.min));
				this.events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
				CurrentScore = BehaviourScores.AbilityBuildUp;
			}

			// Cleared so that a later call whose fetch fails restores null and returns at the null
			// check, instead of firing the same ability again.
			selectedAbility = null;
		}

		/// <summary>
		/// Unlike the general path, this removes the AbilityBuildUp state before the ability is
		/// used.
		/// </summary>
		private void OnGoblinBruteCharge(Board.BoardQuery boardQuery)
		{
			this.events.Add(SerializableEvent.CreateRemoveEffectState(boardQuery.PieceId, EffectStateType.AbilityBuildUp));
			this.events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, selectedAbility.abilityKey, cachedTargetTile, boardQuery.piece.gridPos.min));
			this.events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
			CurrentScore = BehaviourScores.AbilityBuildUp;
		}

		private bool TryFetchAbilityAndTarget(Board.BoardQuery boardQuery)
		{
			selectedAbility = null;
			cachedTargetTile = default;

			var key = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.Buildup);
			if (key == DataKeys.AbilityKey.Invalid)
				return false;

			selectedAbility = AbilityFactory.GetAbility(key);

			List<Piece> priorityTargets = boardQuery.GetVisiblePriorityAttackTargets(selectedAbility.maxRange);

			if (priorityTargets.Count == 0)
				return false;

			// The target is picked uniformly with the board query's rnd, and its minimum grid tile
			// is stored.
			cachedTargetTile = priorityTargets[boardQuery.rnd.Range(0, priorityTargets.Count)].gridPos.min;
			return true;
		}

		private bool TryStartBuildUp(Board.BoardQuery boardQuery)
		{
			if (!TryFetchAbilityAndTarget(boardQuery))
				return false;

			// When the chance roll fails, both fields are reset so that no half-made choice
			// carries into the next call.
			if (!GetPassesRandomChance(selectedAbility.abilityKey))
			{
				selectedAbility = null;
				cachedTargetTile = default;
				return false;
			}

			this.events.Add(SerializableEvent.CreateAbilityBuildUp(boardQuery.piece.networkID));
			this.events.Add(SerializableEvent.CreateEndTurn(boardQuery.piece.networkID));
			CurrentScore = BehaviourScores.AbilityBuildUp;
			return true;
		}
	}
}
