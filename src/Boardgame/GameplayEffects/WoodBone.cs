/*
 * Resolves a bone ability in one of two ways. With no defenders and water on the target tile, it
 * prepares a piece spawn near that tile with a random rotation and the configured effect states;
 * after a delay it removes the water and spawns the piece. Otherwise, after the same delay, it
 * acts on the first defender. A target that is both Canine and Rootling is healed if it is on the
 * attacker's team and is then charmed to that team. Any other target takes damage, and if it is a
 * creature on an opposing team it becomes aggroed and chases the attacker.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using Utils;
using DataKeys;

namespace Boardgame.GameplayEffects
{
	public class WoodBone : GameplaySequence
	{
		[SerializeField] BoardPieceId pieceToSpawn;
		[SerializeField] EffectStateType[] effectStatesTypeToApplyToSpawnedPiece;
		/// <summary>
		/// Seconds waited before either outcome takes effect.
		/// </summary>
		[SerializeField] float textAndStatusDelay = 2.5f;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			SequentialSequence actionSequence = new SequentialSequence();
			bool shouldSpawnPiece = false;

			Target[] targets = abilityContext.defenders;

			var spawnSettings = new PieceSpawnSettings(pieceToSpawn, abilityContext.attacker.piece.Team);
			var pieceSpawnSettings = new List<PieceSpawnSettings>();

			IRnd random = abilityContext.Random;

			// apply bone to tile if no target
			if(targets.Length <= 0)
			{
				// With no defenders and no water, nothing is spawned and the later step finds no
				// target, so only the delay plays.
				if (abilityContext.boardModel.GetTileEffectState(abilityContext.targetTile).IsActive(TileEffect.Water))
				{
					spawnSettings.SetRandomRotation(random);

					for (int i = 0; i < effectStatesTypeToApplyToSpawnedPiece.Length; i++)
					{
						spawnSettings.AddEffectState(effectStatesTypeToApplyToSpawnedPiece[i]);
					}

					TransientBoardState transientBoardState = TransientBoardState.CreateTransientBoardState(abilityContext.boardModel, gameContext.pieceAndTurnController, -1);
					// Searches around the target tile for a free spot, using the transient copy of
					// the board.
					spawnSettings.FindFreeSpawnTile(new TileRect(abilityContext.targetTile), gameContext.gameDataAPI, ref transientBoardState, abilityContext.boardModel, 1, TransientBoardState.Flag.LevelEntry);
					spawnSettings.SetSpawnParticleEffect(Ability.spawnVFX);
					// A failed search is only logged; the settings are still added and the spawn
					// is still queued.
					if (spawnSettings.pos == IntPoint2D.Invalid)
					{
						Prototyping.RG.Log($"Cannot spawn piece without position!! {Ability.abilityKey}, {abilityContext.attacker.piece}");
					}

					spawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
					pieceSpawnSettings.Add(spawnSettings);
					shouldSpawnPiece = true;
				}
			}

			if(shouldSpawnPiece)
			{
				actionSequence.AddSequence(new WaitSequenceNode(textAndStatusDelay));

				actionSequence.AddSequence(new LambdaSequenceNode(() =>
				{
					abilityContext.boardModel.RemoveTileLayer(TileEffect.Water, abilityContext.targetTile);
				}));

				actionSequence.AddSequence(PieceAndTurnController.GetSpawnPiecesSequence(gameContext, pieceSpawnSettings, 0));
			}
			else
			{
				actionSequence.AddSequence(new WaitSequenceNode(textAndStatusDelay));

				actionSequence.AddSequence(new LambdaSequenceNode(() =>
				{
					if(targets.Length <= 0)
					{
						return;
					}

					// Only the first defender is affected.
					Target target = targets[0];
	
					if(target.pieceConfig.HasPieceType(PieceType.Canine) && target.pieceConfig.HasPieceType(PieceType.Rootling))
					{
						// heal rootling commands
						if (abilityContext.attacker.piece.Team == target.piece.Team)
						{
							// A same-team target gets a flat heal of 5; the charm that follows
							// applies to either team.
							int healAmount = target.piece.effectSink.Heal(5f);
							Notification.ShowHeal(target.piece, target.gameObject, healAmount);
						}

						// attack dogs and convert
						Bone.CharmToTeam(abilityContext.attacker.piece, target.piece);
					}
					else
					{
						// apply dmg
						Boardgame.BoardEntities.Abilities.Damage.DealDamage(target, new Boardgame.BoardEntities.Abilities.Damage(Ability, abilityContext.attacker.piece), abilityContext.targetTile, abilityContext.attacker, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController);

						// put hit target into aggro state
						if (target.piece.IsCreature() && target.piece.Team != Team.None && target.piece.Team != abilityContext.attacker.piece.Team)
						{
							// Only creatures on a real team other than the attacker's are aggroed
							// and set to chase the attacker.
							target.EnableEffectState(EffectStateType.Aggroed);
							target.piece.pieceAI.memory.SetChaseTarget(abilityContext.attacker.piece.networkID, 3);
						}
					}
				}));
			}

			return actionSequence;
		}

	}
}
