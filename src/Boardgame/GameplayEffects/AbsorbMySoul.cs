/*
 * Builds the soul-absorb sequence. It finds the first RatKing piece and, if that piece is below
 * full health, plays an optional sound, flies a pooled particle effect from the ability's target
 * tile to that piece along an arc, and then heals it. Health, heal amount and positions are read
 * when the sequence is built. The lambdas run later as the sequence plays, so they use those
 * captured values.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using Boardgame.Sequence;
using DataKeys;
using Boardgame.PrefabRegistries;
using Fidelity.Singleton;

namespace Boardgame.GameplayEffects
{
	public class AbsorbMySoul : GameplaySequence
	{
		#region Fields
		[SerializeField]
		VFXId vfxId = VFXId.None;

		[SerializeField]
		SoundTriggerCollection OnSoulAbsorbedSFX;

		[SerializeField]
		private string absorbedSoulTextLocalizationKey = "Ui/pieceUi/notification/absorbedSoul";
		#endregion

		#region Public methods

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			// With no injured RatKing, the component disables itself and returns null instead of a
			// sequence, so callers must handle a null result.
			if(!FindBeneficiary(out Target beneficiary, gameContext.pieceAndTurnController))
			{
				enabled = false;
				return null;
			}

			SequentialSequence sequence = new SequentialSequence();

			// Calculate the potential amount of heal
			int hpToAdd = Ability.abilityHeal.GetHealAmount(false);
			// This is captured at build time, so the sound node later uses the pre-heal value even
			// though the heal lands after it.
			int hpBefore = beneficiary.piece.GetHealth();
			int healthAfterHeal = Mathf.Min(beneficiary.piece.GetMaxHealth(), hpBefore + hpToAdd);

			if (OnSoulAbsorbedSFX.HasTrigger)
			{
				sequence.AddSequence(new LambdaSequenceNode(() =>
				{
					OnSoulAbsorbedSFX.InjectHapticModule(gameContext.hapticModule);
					OnSoulAbsorbedSFX.Play(abilityContext.attacker.gameObject.transform, hpBefore * 7 + beneficiary.piecePosition.x * 3);
				}));
			}

			PooledGameObject vfx = default;
			float particleDuration = 1.5f;
			Vector3 yUpDown = new Vector3(0, 0.5f, 0);

			Vector3 selfPos = gameContext.boardModel.GetLocalPosForTile(abilityContext.targetTile);
			
			// Account only on XZ for difference, but apply the particle Y comp separately for sine curve
			Vector3 startPos = selfPos+ yUpDown;
			Vector3 posToGoTo = beneficiary.gameObject.transform.position+ yUpDown;
			Vector3 xzDelta = posToGoTo - startPos;

			sequence.AddSequence(new LambdaSequenceNode(() =>
			{
				var piecesContainer = Find.ChildTransformByName(this, "/LevelAssets");

				vfx = GameObjectPool.Instance.AquireGameObject(prefab: VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent: piecesContainer);

				// The pooled object goes back to the pool 4 seconds after it is acquired (the 1.5
				// s flight plus 2.5 s), which leaves the particles time to finish after the tween
				// ends.
				GameObjectPool.Instance.ReleaseAfterTime(vfx, particleDuration + 2.5f);

				// Need to switch vfx position when anim about to end, to avoid jump back visual
				vfx.gameObject.transform.position = startPos;
				Find.ComponentOnGameObject<ParticleSystem>(this, vfx.gameObject).Play();

				LeanTween.value(gameObject, 0, 1, particleDuration)
				.setOnUpdate((float t) =>
				{
					// The arc height is added on top of the straight interpolation. At t = 0.5 the
					// effect is halfway along xzDelta and 4 units higher. At t = 0 and t = 1 the
					// sine term is zero, so it meets both lifted end points.
					Vector3 newXZPos = startPos + xzDelta * t;
					newXZPos.y += Mathf.Sin(Mathf.PI * t) * 4;
					vfx.gameObject.transform.position = newXZPos;

				});
			}));

			// The heal, its notification and its text run after a 0.3 s delay; they do not wait
			// for the separately running 1.5 s tween to end.
			sequence.AddSequence(new LambdaSequenceNode(delayExecution: 0.3f, lambda: () =>
			{
				var displayText = GetLocalizedAbsorbedSoulText(hpToAdd);
				Notification.ShowHeal(beneficiary.piece, beneficiary.gameObject, displayText);

				beneficiary.piece.effectSink.Heal(hpToAdd);
			}));

			return sequence;
		}
		#endregion

		#region Private methods

		public bool FindBeneficiary(out Target beneficiary, PieceAndTurnController pieceAndTurnController)
		{
			// find the rat king in the scene
			Piece pieceFound = pieceAndTurnController.FindFirstPiece(p => p.boardPieceId == BoardPieceId.RatKing,
				PieceAndTurnController.SearchPiece.All);


			// no emissary found, end the ability
			if (pieceFound == null || pieceFound.GetHealth() == pieceFound.GetMaxHealth())
			{
				beneficiary = default;
				return false;
			}

			beneficiary = new Target(pieceFound);
			return true;
		}

		string GetLocalizedAbsorbedSoulText(int value)
		{
			return Locale.Instance.Format(absorbedSoulTextLocalizationKey, value);
		}
		#endregion
	}
}
