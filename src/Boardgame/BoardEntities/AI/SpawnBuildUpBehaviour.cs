/*
 * Drives pieces that spawn others after a build-up. A piece without a SpawnBuildUp or
 * SummoningRiftSpawn state may start one by chance and end its turn. A piece whose state has one
 * turn left uses a spawn ability on its own tile and ends its turn. selectedAbilityKey carries the
 * ability chosen at the start of the build-up over to the spawn turn and is reset after spawning.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
	internal class SpawnBuildUpBehaviour : Behaviour
	{
		private DataKeys.AbilityKey selectedAbilityKey = DataKeys.AbilityKey.Invalid;

		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			// Either build-up state counts as a build-up in progress.
			bool isReadyToSpawn = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.SpawnBuildUp) || boardQuery.piece.HasEffectState(DataKeys.EffectStateType.SummoningRiftSpawn);
			// Spawning happens only when either state reports exactly one turn left; with two
			// turns left nothing is planned.
			bool spawnThisTurn = isReadyToSpawn && (boardQuery.piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.SpawnBuildUp) == 1 || boardQuery.piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.SummoningRiftSpawn) == 1);

			if (!isReadyToSpawn)
			{
				TryStartBuildUp(boardQuery);
				return;
			} 
						
			// Turns between start and spawn plan no events and leave the score unchanged.
			if (spawnThisTurn)
			{
				SpawnPieces(boardQuery);
			}
		}

		private void SpawnPieces(BoardQuery boardQuery)
		{
			// If the key is unset, for example when the build-up was started without this object
			// choosing it, it is looked up again here.
			if (selectedAbilityKey == DataKeys.AbilityKey.Invalid)
			{
				selectedAbilityKey = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.SpawnPiece);
			}

			if (selectedAbilityKey == DataKeys.AbilityKey.Invalid)
			{
				return;
			}
			IntPoint2D spawnIntPont = boardQuery.piece.gridPos.min;
			events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, selectedAbilityKey, spawnIntPont, spawnIntPont));
			events.Add(SerializableEvent.CreateEndTurn(boardQuery.piece.networkID));

			// Abilities flagged despawnSummonerOnSummon also remove the summoner with a piece-died
			// event, queued after the spawn and end-turn events.
			if (AbilityFactory.GetAbility(selectedAbilityKey).despawnSummonerOnSummon)
			{
				var networkList = new List<int>();
				networkList.Add(boardQuery.piece.networkID);
				events.Add(SerializableEvent.CreatePieceDied(networkList, false, false, false));
			}					

			selectedAbilityKey = DataKeys.AbilityKey.Invalid;
			CurrentScore = 13f;
		}

		private void TryStartBuildUp(BoardQuery boardQuery)
		{
			if (!ShouldCreateSpawnBuildUp(boardQuery)) return;
			events.Add(SerializableEvent.CreateSpawnBuildUp(boardQuery.piece.networkID, -1));
			events.Add(SerializableEvent.CreateEndTurn(boardQuery.piece.networkID));
			CurrentScore = 13f;			
		}


		
		/// <summary>
		/// Also stores the chosen key in selectedAbilityKey as a side effect, even when the random
		/// roll then fails; SpawnPieces reuses that key.
		/// </summary>
		private bool ShouldCreateSpawnBuildUp(BoardQuery boardQuery)
		{
			selectedAbilityKey = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.SpawnPiece);
			if (selectedAbilityKey == DataKeys.AbilityKey.Invalid) return false;

			Ability selectedAbility = AbilityFactory.GetAbility(selectedAbilityKey);

			float probability = GetSpawnProbability(boardQuery, selectedAbility);
			if (!GetPassesRandomChance(probability)) return false;
			return true;
		}

		/// <summary>
		/// In PVP, the ability's PVP override wins when set, otherwise its normal probability
		/// applies. Outside PVP, the normal probability applies when the piece is visible through
		/// fog of war ignoring darkness, and spawnProbabilityInFOW applies when it is hidden.
		/// </summary>
		private float GetSpawnProbability(BoardQuery boardQuery, Ability selectedAbility)
		{
			if (GameHub.GetGameMode == GameHub.GameMode.PVP)
			{
				if (selectedAbility.OVRD_PVP_probability.HasValue)
				{
					return selectedAbility.OVRD_PVP_probability.Value;
				}
				else
				{
					return selectedAbility.probability;
				}
			}
			else
			{
				if (boardQuery.IsVisibleInFowIgnoreDarkness())
				{
					return selectedAbility.probability;
				}
				else
				{
					return selectedAbility.spawnProbabilityInFOW;
				}
			}
		}
	}
}
