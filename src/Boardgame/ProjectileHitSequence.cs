/*
 * Applies a projectile's impact all at once when the node starts: a wobble, the hit sound, damage
 * and status changes on the target piece, then hit particles at the impact point. Tick does
 * nothing and IsDone always returns true, so the node finishes right after starting.
 * IsBlockedFromFront is a separate angle test for whether a player attacker stands in front of the
 * defender.
 */
using Boardgame.Audio;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using DataKeys;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using System;

namespace Boardgame
{
	public class ProjectileHitSequence : SequenceNode
	{
		private readonly GameplaySequence.ParticleSetting particleSetting;
		private readonly UnityEngine.Transform spawnHolder;

		private PrefabRegistries.PooledGameObject hitParticles;
		private UnityEngine.Vector3 hitPosition;
		private Boardgame.BoardEntities.Piece targetPiece;
		private PieceConfigData.SoundTriggers soundTriggers;
		private bool wobbleTarget;
		private AbilityContext abilityContext;
		private Ability ability;

		private float stateTime;
		private bool isDone;


		private Haptic.IHapticModule hapticModule;

		public ProjectileHitSequence(AbilityContext abilityContext, Ability ability, GameplaySequence.ParticleSetting hitParticles, BoardEntities.Piece targetPiece, GameContext gameContext, UnityEngine.Vector3 hitPosition, bool wobbleTarget)
		{
			this.abilityContext = abilityContext;
			this.ability = ability;
			this.particleSetting = hitParticles;
			this.targetPiece = targetPiece;
			this.hitPosition = hitPosition;
			hapticModule = gameContext.hapticModule;
			this.wobbleTarget = wobbleTarget;
		}

		protected override void OnStarted()
		{
			if (targetPiece != null)
			{
				if (wobbleTarget)
					targetPiece.AnimateWobble();

				// The armor hit sound is used only when the target's armor is above zero and the
				// ability defines an armor trigger. Otherwise the normal hit sound plays. In both
				// cases the game's haptic module is injected first.
				bool pieceHasArmor = targetPiece.GetStat(Stats.Type.Armor) > 0;
				bool overrideSound = ability.soundTriggers.projectileHitArmor.HasTrigger;

				if (pieceHasArmor && overrideSound)
				{
					ability.soundTriggers.projectileHitArmor.InjectHapticModule(hapticModule);
					ability.soundTriggers.projectileHitArmor.Play(hitPosition);
				}
				else
				{
					ability.soundTriggers.projectileHit.InjectHapticModule(hapticModule);
					ability.soundTriggers.projectileHit.Play(hitPosition);
				}

				// Damage can be dealt by the argument method
				if (ability.damageMode != Ability.DamageMode.NoDamage)
					Boardgame.BoardEntities.Abilities.Damage.DealDamage(new Target(targetPiece), abilityContext.damage, abilityContext.targetTile, abilityContext.attacker, abilityContext.pieceAndTurnController, abilityContext.boardModel, abilityContext.overkillController);

				// Statuses are enabled before the removal list is applied, so the removal list
				// also acts on statuses just enabled here.
				targetPiece.EnableEffectStates(ability.targetEffects);
				for (int i = 0, len = ability.disableStatusesOnTarget.Length; i < len; ++i)
				{
					EffectStateType t = ability.disableStatusesOnTarget[i];
					if (targetPiece.HasEffectState(t))
						targetPiece.DisableEffectState(t);
				}
			}

			// Hit particles play even when there is no target piece, always under the registry's
			// default spawn holder.
			particleSetting.AquireAndPlay(hitPosition, PrefabRegistries.PrefabRegistry.Instance.DefaultSpawnHolder, out hitParticles);
		}

		//------------------------------------------------------------------------------
		/// <summary>
		/// Checks if the direction vecotrs match enough, currently checks with an angle less than about 81 degrees
		/// </summary>
		/// <returns></returns>
		internal bool IsBlockedFromFront(BoardEntities.Piece attacker, BoardEntities.Piece defender)
		{
			if (attacker == null || defender == null)
				return false;

			if (!attacker.IsPlayer())
				return false;

			// Check dir delta
			UnityEngine.GameObject defenderGO = defender.GameObject;
			if (defenderGO == null)
				return false;

			// Target pos - shooter pos is the vector dir
			UnityEngine.Vector3 vecToDefender = defender.gridPos.GetWorldCenter(this.abilityContext.boardModel) - attacker.gridPos.GetWorldCenter(this.abilityContext.boardModel);

			// Calculate the angle between back vector dir and defender veco towards it
			UnityEngine.Vector3 backDir = defenderGO.transform.forward * -1f;
			backDir.y = 0.0f;   // Remove any elevation movement from the view, should be checked from only horiz direction
			UnityEngine.Vector3 dir = new UnityEngine.Vector3(vecToDefender.x, 0.0f, vecToDefender.z);
			// Both vectors are flattened to the ground plane and normalized. For example, a
			// defender facing -z has back direction +z, and an attacker two tiles further along -z
			// gives dir (0,0,2): the dot product is 1, the angle is 0, and the shot counts as
			// blocked. If either flattened vector is zero, the dot product is 0 and acos gives
			// about 1.571, so the result is false.
			return UnityEngine.Mathf.Acos(UnityEngine.Vector3.Dot(backDir.normalized, dir.normalized)) < 1.413716733455658; // ~81 degrees
		}

		public override void Tick()
		{
		}

		public override bool IsDone()
		{
			return true;
		}
	}
}
