/*
 * Animates a fill bar that shows only the fractional part of a powder value. OnPowderChanged
 * queues target values, and PollForChange dequeues one whenever no tween is running.
 * StartTransition then plays a gain particle on increases, snaps the bar on decreases and tweens
 * it on increases, moving on to the next queued value when done. Polling and the tween callbacks
 * share isTweening and the queue.
 */
using System.Collections.Generic;
using Boardgame.BoardPiece;
using DarkTonic.MasterAudio.Examples;
using DataKeys;
using Prototyping;
using UnityEngine;

namespace Boardgame.Ui
{
	public abstract class PowderBarBase : PlayerFacingInfo
	{
		private readonly Queue<float> queuedTargetValues = new Queue<float>();

		private GameObject currentParticleFx;
		private bool isTweening;
		private float currentValue;

		[SerializeField]
		protected Transform fillScalerTrans;

		protected void OnPowderChanged(float value)
		{
			queuedTargetValues.Enqueue(value);
		}

		public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
		{
			// Returns false when nothing is queued or on a non-VR platform, and the queue is left
			// untouched in that case. Returns true while a tween is still running.
			if (queuedTargetValues.Count == 0 || MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				return false;
			if (isTweening)
				return true;
			return StartTransition(queuedTargetValues.Dequeue());
		}

		protected bool StartTransition(float toValue)
		{
			// Gains pick an effect size by delta: below 0.99 small, below 1.99 medium, anything
			// larger large.
			float delta = toValue - currentValue;

			// particle effect
			if (delta > 0)
			{
				// Only one gain effect exists at a time; the previous one is destroyed before a
				// new one is spawned.
				if (currentParticleFx != null)
					GameObject.Destroy(currentParticleFx);
				GameObject particleFX = null;
				if (delta < 0.99)
					particleFX = GameObject.Instantiate(VFXRegistry.Instance.GetVFX(VFXId.GainEnergyFXSmall));
				else if (delta < 1.99)
					particleFX = GameObject.Instantiate(VFXRegistry.Instance.GetVFX(VFXId.GainEnergyFXMedium));
				else
					particleFX = GameObject.Instantiate(VFXRegistry.Instance.GetVFX(VFXId.GainEnergyFXLarge));

				particleFX.AddComponent<MA_DestroyFinishedParticle>();
				particleFX.transform.parent = abovePieceInfo.transform;
				particleFX.transform.localPosition = new Vector3(0, -1.5f, 0);
				particleFX.GetComponent<ParticleSystem>().Play();
				currentParticleFx = particleFX;
			}

			// change powder bar instantly
			if (toValue < currentValue)
			{
				// Only the fractional part is drawn, so a drop by a whole number, such as 2.5 to
				// 1.5, leaves the fill unchanged.
				if (Mathf.Approximately(toValue % 1, currentValue % 1))
					RG.Log("cardpowder", $"powder was reduced by 1, meaning our powderbar will show same result. Skip transition");
				else
					fillScalerTrans.localScale = new Vector3((toValue % 1), 1, 1);

				currentValue = toValue;
				// Decreases go straight on to the next queued value without tweening.
				return queuedTargetValues.Count > 0 && StartTransition(queuedTargetValues.Dequeue());
			}

			// tween on change;
			float t = Mathf.Max(0.5f, toValue - currentValue);
			isTweening = true;
			LeanTween.value(gameObject, currentValue, toValue, t)
				.setOnUpdate(
					dt =>
					{
						currentValue = dt;
						// The fill wraps back to zero each time the value passes a whole number.
						float frac = dt % 1;
						fillScalerTrans.localScale = new Vector3(frac, 1, 1);
					})
				.setOnComplete(
					() =>
					{
						currentValue = toValue;
						fillScalerTrans.localScale = new Vector3(currentValue % 1, 1, 1);
						isTweening = false;
						if (queuedTargetValues.Count > 0)
							StartTransition(queuedTargetValues.Dequeue());
					});
			return true;
		}
	}
}
