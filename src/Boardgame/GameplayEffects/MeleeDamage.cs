/*
 * Plays a melee attack in three parts: the attack sound, then one node that resolves every
 * defender in turn, then a fixed 0.6 second pause. The node waits for the attacker's hit time in
 * the normal or critical attack animation. For each defender it picks a hit sound, deals damage,
 * wobbles the piece, optionally pushes it back, applies effect states and plays a hit VFX.
 */
namespace Boardgame.GameplayEffects
{
	using BoardEntities;
	using Prototyping;
	using Sequence;
	using System;
	using UnityEngine;
	using DataKeys;

	public class MeleeDamage : GameplaySequence
	{
		[Tooltip("Configure a trigger here to override the default melee hit sound")]
		public SoundTriggerCollection meleeHitOverride;
		[Tooltip("How many tiles each defender is pushed back from the attacker")]
		public int pushbackTiles;
		public BoardPieceId[] pushbackBoardPiece;

		[Tooltip("Particle system trigger when the defender's hit")]
		public ParticleSetting targetParticles;

		private float animationHitTime;
		private const float PAUSE_AT_END = 0.6f;
		private float pauseAtEnd;

		/// <summary>
		/// Disables the component once Unity starts it; BuildSequence reads only the component's
		/// fields and does not check enabled.
		/// </summary>
		public void Start()
		{
			base.enabled = false;
		}

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var seq = new SequentialSequence();
			seq.SetDebugLabel("MeleeDamageSequence");
			seq.AddSequence(new LambdaSequenceNode(() => {
				MotherbrainAudio.OnPieceMeleeAttack(abilityContext.attacker.piece, randomSeed: abilityContext.randomSeed);
			}));

			string animationState = abilityContext.damage.IsCritical ? "AttackCrit" : "Attack";
			var attacker = abilityContext.attacker;
			var defenders = abilityContext.defenders;
			// Stored on the component, so each call overwrites the value left by the previous
			// build.
			animationHitTime = attacker.pieceConfig.GetAnimationHitTime(animationState);

			seq.AddSequence(new LambdaSequenceNode(animationHitTime, () =>
				{
					// Iterate through defender targets
					for (int i = 0; i < defenders.Length; i++)
					{
						Transform hitSoundLocationTransform;

						// The sound position falls back from the defender to the attacker to this
						// component's own GameObject when objects are missing.
						if (defenders[i].gameObject != null)
							hitSoundLocationTransform = defenders[i].gameObject.transform;
						else if (attacker.gameObject != null)
							hitSoundLocationTransform = attacker.gameObject.transform;
						else
							hitSoundLocationTransform = gameObject.transform;

						// Armor is checked before BarkArmor. Only unarmoured hits use
						// meleeHitOverride, and only when it has a trigger; otherwise they use the
						// default hit sound.
						if (defenders[i].piece.GetStat(Stats.Type.Armor) > 0)
							MotherbrainAudio.OnMeleeHitArmor(transform: hitSoundLocationTransform, randomSeed: abilityContext.randomSeed);
						else if (defenders[i].piece.GetStat(Stats.Type.BarkArmor) > 0)
							MotherbrainAudio.OnMeleeHitBarkArmor(transform: hitSoundLocationTransform, randomSeed: abilityContext.randomSeed);
						else
						{
							RG.Log("hitArmor", "melee hit - no Armour!");
							if (meleeHitOverride.HasTrigger)
							{
								meleeHitOverride.InjectHapticModule(gameContext.hapticModule);
								meleeHitOverride.Play(transform: hitSoundLocationTransform, randomSeed: abilityContext.randomSeed);
							}
							else
								MotherbrainAudio.OnMeleeHit(transform: hitSoundLocationTransform, randomSeed: abilityContext.randomSeed);
						}

						bool triggerPushback = false;
						if (pushbackTiles > 0)
						{
							// Pushback needs pushbackTiles above 0 and either an empty
							// pushbackBoardPiece list or the attacker's board piece id in that
							// list; for example, 2 tiles with an empty list push every defender.
							triggerPushback = pushbackBoardPiece.Length == 0;
							if (!triggerPushback)
							{
								for (int boardPieceIndex = 0; boardPieceIndex < pushbackBoardPiece.Length; ++boardPieceIndex)
								{
									if (pushbackBoardPiece[boardPieceIndex] == attacker.piece.boardPieceId)
									{
										triggerPushback = true;
										break;
									}
								}
							}
						}

						// triggerPushback is also passed to the damage call, before the pushback
						// itself runs.
						DealAttackDamage(defenders[i], abilityContext, triggerPushback);
						defenders[i].piece.AnimateWobble();
						if (triggerPushback)
							TriggerPushback(attacker.piece, defenders[i].piece, pushbackTiles, gameContext.boardModel);

						// This runs once for each defender, inside the loop.
						ApplyEffectStates(abilityContext);
						VFXExtensions.Play(VFXId.PhitEffectM, Vector3.zero, defenders[i].pieceConfig.hitParticleScale, defenders[i].pieceAssets.midTransform);
					}
				}).SetDebugLabel("Deal damage at 'animHitTime'")
			);

			seq.AddSequence(new WaitSequenceNode(PAUSE_AT_END));

			return seq;
		}
	}
}
