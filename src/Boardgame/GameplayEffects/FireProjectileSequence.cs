/*
 * Moves a pooled projectile effect in a straight line from a start point to an end point at a
 * fixed speed, one step per Tick. OnStarted takes the effect from the pool, plays its sound and
 * works out the flight time. Tick moves the projectile, turns it if asked, and on arrival
 * schedules its return to the pool and reports done. If the sequence is cancelled mid-flight, the
 * projectile is released at once instead.
 */
using Boardgame.Audio;
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;
using static Boardgame.GameplayEffects.GameplaySequence;

namespace Boardgame.GameplayEffects
{
	public class FireProjectileSequence : SequenceNode
	{
		private readonly ParticleSetting particleSetting;
		private readonly Transform spawnHolder;
		private PooledGameObject projectile;
		private readonly Vector3 from;
		private readonly Vector3 to;
		private readonly float speed;
		private readonly bool faceTarget;
		private SoundTriggerCollection sound;

		/// <summary>
		/// Seconds flown so far, and the flight time set in OnStarted as distance over speed. For
		/// example, from (0,0,0) to (6,0,0) at speed 3 takes 2 seconds, so at 1 second the lerp
		/// puts the projectile at (3,0,0).
		/// </summary>
		private float elapsedTime;
		private float timeToTarget;
		private Vector3 prevPos;

		private bool isDone;
		/// <summary>
		/// Set once the delayed release has been scheduled, so a cancel after arrival does not
		/// release the projectile a second time.
		/// </summary>
		private bool hasCleanedUp;

		public FireProjectileSequence(ParticleSetting particleSetting, Transform spawnHolder, Vector3 from, Vector3 to, float speed, bool faceTarget, SoundTriggerCollection sound)
		{
			this.particleSetting = particleSetting;
			this.spawnHolder = spawnHolder;
			this.from = from;
			this.to = to;
			this.speed = speed;
			this.faceTarget = faceTarget;
			this.sound = sound;
		}

		/// <summary>
		/// If the sequence is cancelled before arriving, the projectile is handed back to the pool.
		/// </summary>
		protected override void OnCancelled()
		{
			if (!hasCleanedUp)
				GameObjectPool.Instance.ReleaseGameObject(projectile);
		}

		protected override void OnStarted()
		{
			if (!particleSetting.AquireAndPlay(from, spawnHolder, out projectile))
			{
				// Without a projectile there is nothing to move, so the node is finished before
				// its first Tick.
				isDone = true;
				return;
			}

			// Play the sound trigger on the projectile's own transform
			this.sound.Play(projectile.gameObject.transform, (int)this.from.x);

			this.projectile.gameObject.transform.position = from;

			this.prevPos = Vector3.zero;

			Vector3 distVec = to - from;
			float dist = distVec.magnitude;
			this.timeToTarget = dist / speed;
			this.elapsedTime = 0.0f;
		}

		public override void Tick()
		{
			if (this.isDone)
				return;

			Vector3 position = Vector3.Lerp(from, to, elapsedTime / timeToTarget);
			this.projectile.gameObject.transform.position = position;

			// Rotation if it should face the target
			if (prevPos != position && faceTarget)
			{
				Quaternion rotation = Quaternion.LookRotation(prevPos - position);
				this.projectile.gameObject.transform.rotation = rotation;

				prevPos = position;
			}

			// Tick clock
			if (elapsedTime < timeToTarget)
			{
				// Time advances only after the position is set, so reaching timeToTarget takes one
				// more Tick, which snaps the projectile to the end point and finishes.
				elapsedTime += UnityEngine.Time.deltaTime;
			}
			else
			{
				projectile.gameObject.transform.position = to;
				isDone = true;
				GameObjectPool.Instance.ReleaseAfterTime(projectile, particleSetting.recycleEffectAfterSeconds);
				hasCleanedUp = true;
			}
		}

		public override bool IsDone()
		{
			return isDone;
		}
	}
}
