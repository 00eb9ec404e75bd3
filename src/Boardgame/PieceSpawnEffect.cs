/*
 * Plays the visual entrance for a newly spawned piece's GameObject. There are two kinds: a pooled
 * VFX placed at the piece and released after a fixed time, or tweens that move the piece from an
 * offset to where it already stands while scaling it up from zero. The tween lengths come from
 * GetSpawnEffectDuration, so callers can ask how long an entrance lasts.
 */
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using DataKeys;
using UnityEngine;

namespace Boardgame
{
	public class PieceSpawnEffect
	{
		/// <summary>
		/// Returns the tween length in seconds for the two tween effects and 0 for every other
		/// type, including DefaultPoof and SummoningRift, whose VFX lifetimes are set separately in
		/// ApplySpawnEffect.
		/// </summary>
		public static float GetSpawnEffectDuration(PieceSpawnSettings.SpawnParticleEffect effectType)
		{
			if (effectType == PieceSpawnSettings.SpawnParticleEffect.DropFromRoof)
			{
				return 1.2f;
			}
			else if (effectType == PieceSpawnSettings.SpawnParticleEffect.EmergeFromGround)
			{
				return 0.6f;
			}
			
			return 0f;
		}

		/// <summary>
		/// The tween cases read go's current position as the landing spot, so go must already be
		/// placed at its final board position when this is called.
		/// </summary>
		public static void ApplySpawnEffect(PieceSpawnSettings.SpawnParticleEffect effectType, Piece piece, GameObject go, GameContext context)
		{
			switch (effectType)
			{
				case (PieceSpawnSettings.SpawnParticleEffect.None): return;

				case (PieceSpawnSettings.SpawnParticleEffect.DefaultPoof):
				{
					// The VFX comes from the object pool under the default spawn holder and is
					// snapped to the piece's position.
					PooledGameObject vfx = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.PspawnPerf), PrefabRegistry.Instance.DefaultSpawnHolder);
					vfx.gameObject.transform.position = go.transform.position;

					GameObjectPool.Instance.ReleaseAfterTime(vfx, 1f);
					break;
				}

				case (PieceSpawnSettings.SpawnParticleEffect.DropFromRoof):
				{
					Transform rootTrans 			= go.transform;
					Vector3 destination 			= rootTrans.position;

					// The piece starts 6 units above its landing spot at zero scale, and the
					// tweens below bring it down and grow it back.
					rootTrans.position 				+= new Vector3(0, 6, 0);
					rootTrans.localScale 			= Vector3.zero;

					float totalFlightDuration 		= GetSpawnEffectDuration(PieceSpawnSettings.SpawnParticleEffect.DropFromRoof);
					// With a 1.2 s total, the scale-up takes 0.3 s and the wobble starts at 1.2 *
					// 9 / 24 = 0.45 s, while the bounce is still running.
					float dropDuration 				= totalFlightDuration / 4;
					float wobbleStartTime 			= totalFlightDuration * 9/24;

					LeanTween.move(go, destination, totalFlightDuration)
						.setEase(LeanTweenType.easeOutBounce);

					LeanTween.scale(go, Vector3.one, dropDuration)
						.setEase(LeanTweenType.easeOutQuint);

					LeanTween.delayedCall(go, wobbleStartTime, piece.AnimateWobble);
					break;
				}

				case (PieceSpawnSettings.SpawnParticleEffect.EmergeFromGround):
				{
					Transform rootTrans 			= go.transform;
					Vector3 destination 			= rootTrans.position;

					// The piece starts 4 units below its landing spot at zero scale; the move
					// takes 0.6 s and the scale-up takes 0.15 s.
					rootTrans.position 				-= new Vector3(0, 4, 0);
					rootTrans.localScale 			= Vector3.zero;

					float duration 					= GetSpawnEffectDuration(PieceSpawnSettings.SpawnParticleEffect.EmergeFromGround);
					float scaleDuration 			= duration / 4;

					LeanTween.move(go, destination, duration)
						.setEase(LeanTweenType.easeOutBounce);

					LeanTween.scale(go, Vector3.one, scaleDuration)
						.setEase(LeanTweenType.easeOutQuint);
					break;
				}

				case (PieceSpawnSettings.SpawnParticleEffect.SummoningRift):
				{
					PooledGameObject vfx 			= GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.elvenSummonImpact), PrefabRegistry.Instance.DefaultSpawnHolder);
					vfx.gameObject.transform.position = go.transform.position;

					// The rift VFX stays out for 3 s, longer than the 1 s poof.
					GameObjectPool.Instance.ReleaseAfterTime(vfx, 3f);
					break;
				}
			}
		}
	}
}
