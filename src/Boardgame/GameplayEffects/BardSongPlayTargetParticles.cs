/*
 * Emits one particle burst of the configured VFX at each defender's hit position when a spell hit
 * fires. Each position comes from GameplaySequence.GetHitPosition, using spellTarget, the
 * defender's tile and offsetY.
 */
using Boardgame.Sequence;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.BoardEntities.Abilities;
using Prototyping;
using Photon.Pun;

namespace Boardgame.GameplayEffects
{
	public class BardSongPlayTargetParticles : CustomSpellSequenceHitEffect
	{
		private const string LOG_CAT = "BardSongPlayTargetParticles";

		[UnityEngine.SerializeField]
		private DataKeys.VFXId hitTargetVfx;

		[UnityEngine.SerializeField]
		private GameplaySequence.SpellTarget spellTarget;

		[UnityEngine.SerializeField]
		private float offsetY;

		private ParticleEmitter particleEmitter = new ParticleEmitter();

		public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
		{
			// Nothing is emitted if no VFX id is set (this is logged) or if the registry has no
			// entry for it (this is warned). An empty defender array also emits nothing.
			if (hitTargetVfx == DataKeys.VFXId.None)
			{
				RG.Log(LOG_CAT, "No vfx specified. Aborting.");
				return;
			}

			var vfx = VFXRegistry.Instance.GetVFX(hitTargetVfx);
			if (vfx == null)
			{
				RG.LogWarn($"Particle VFX {hitTargetVfx} is missing");
				return;
			}

			for (int i = 0; i < defenders.Length; i++)
			{
				particleEmitter.Emit(vfx, GameplaySequence.GetHitPosition(spellTarget, defenders[i].piecePosition, offsetY, pieceAndTurnController, context.boardModel));
			}
		}
	}
}
