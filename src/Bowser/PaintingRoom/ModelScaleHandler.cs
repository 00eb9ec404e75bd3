/*
 * Scales models uniformly while they are grabbed locally with two hands. The first tick of a
 * two-hand grab stores the distance between the hands and the current scale. Later ticks turn the
 * change in distance into a target scale, reshape it through scaleSnapCurve within
 * minScale..maxScale, and can shift the grab offset so the model grows about its center. One model
 * at a time is tracked as active, and releasing it ends the session.
 */
using System.Collections.Generic;
using Bowser.Core;
using Bowser.GameIntegration;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class ModelScaleHandler
	{
		private ModelScaleData modelScaleData;
		
		private List<ModelBaseData> models;
		private ModelBaseData activeModel;

		private bool isScalingActive;

		private float initialDistanceBetweenHands;
		private float initialScale;

		private TimeIntervalLimit audioFeedbackInterval;
		private const float AUDIO_FEEDBACK_RATE = 0.2f;

		private TimeIntervalLimit hapticsFeedbackInterval;
		
		public ModelScaleHandler(List<ModelBaseData> models, ModelScaleData modelScaleData)
		{
			this.modelScaleData = modelScaleData;
			this.models = models;

			audioFeedbackInterval = new TimeIntervalLimit(AUDIO_FEEDBACK_RATE);
			hapticsFeedbackInterval = new TimeIntervalLimit(modelScaleData.maxHapticInterval);
		}

		public void Tick()
		{
			foreach (ModelBaseData model in models)
			{
				if (model.grabbable.IsLocalGrabbedWithTwoHands)
				{
					Transform modelTransform = model.transform;
					
					Vector3 devicePos = BowserXR.GetDeviceVector3(model.grabbable.localInputDevice);
					Vector3 handsPos = BowserXR.GetDeviceVector3(model.grabbable.localInputSecondHandDevice) - devicePos;
					float distance = handsPos.magnitude;
					
					if (!isScalingActive)
					{
						isScalingActive = true;
						activeModel = model;
						
						initialDistanceBetweenHands = distance;
						initialScale = modelTransform.localScale.x;

						model.audioScaleChangeBuildup = 0f;
					}
					else
					{
						// Example: with initial scale 1, hands moved 0.05 farther apart and
						// scaleProgressPerUnit 10, progress is 0.5 and the target is 1.5.
						// InverseLerp over 0.5..2 gives 0.667, a linear curve keeps that value,
						// and Lerp returns 1.5. Because InverseLerp clamps, the result stays
						// inside minScale..maxScale.
						float progress = (distance - initialDistanceBetweenHands) * modelScaleData.scaleProgressPerUnit;
						float targetScale = initialScale + progress;
						float targetAlpha  = Mathf.InverseLerp(modelScaleData.minScale, modelScaleData.maxScale, targetScale);
						float snappedAlpha = modelScaleData.scaleSnapCurve.Evaluate(targetAlpha);
						float snappedScale = Mathf.Lerp(modelScaleData.minScale, modelScaleData.maxScale, snappedAlpha);
						Vector3 targetScaleVector = Vector3.one * snappedScale;

						Vector3 previousScale = modelTransform.localScale;
						float scaleChange = snappedScale - previousScale.x;

						modelTransform.localScale = targetScaleVector;

						if (hapticsFeedbackInterval.CanRun(Time.time))
						{
							// Haptics play at either limit, or when the scale lands exactly on 1
							// while it is changing, at most once per maxHapticInterval.
							if (snappedScale <= modelScaleData.minScale || snappedScale >= modelScaleData.maxScale || (scaleChange != 0f && snappedScale == 1f))
							{
								BowserXR.PlayHaptics(RGXR_Device.DeviceLeft, modelScaleData.scaleHapticsAmplitude);
								BowserXR.PlayHaptics(RGXR_Device.DeviceRight, modelScaleData.scaleHapticsAmplitude);
							}
						}

						//Accommodate for centered scaling, by offsetting the model center back to the two hands in order to visually scale about the center
						if (modelScaleData.scaleMode == ModelScaleData.ScaleMode.ScaleAroundModelCenter)
						{
							//Calculate the world space offset
							Vector3 offset = Vector3.zero;
							if (model.canvasData != null)
							{
								offset = model.canvasData.transform.up * model.canvasData.miniatureCenterOffset * model.canvasData.transform.localScale.x; 
							}
							// Multiplied by this tick's scale change so the offset covers only the
							// growth since the last tick.
							offset *= scaleChange;
							
							//Transform the world space offset to local space based on the Grabber's attach point
							bool isLeftHand = model.grabbable.IsHeldInLeft;
							Vector3 localOffset = model.grabbable.locallyGrabbedBy.PlayerData.GetHandReferences(model.grabbable.HeldByHand).grabber.attachPoint.InverseTransformDirection(offset);
							
							//Apply local space offset to whichever hand is holding the model
							GrabbableData.GrabOffsets grabOffsets = model.grabbable.grabOffsets;
							Vector3 updatedOffset = grabOffsets.GetGrabOffset(isLeftHand) - localOffset;
							grabOffsets.SetGrabOffset(isLeftHand, updatedOffset);
							model.grabbable.grabOffsets = grabOffsets;
						}
						
						// The buildup is signed, so growing and shrinking cancel out. Audio plays
						// only after the net change passes the threshold, and at most once per
						// AUDIO_FEEDBACK_RATE seconds.
						model.audioScaleChangeBuildup += scaleChange;
						if (Mathf.Abs(model.audioScaleChangeBuildup) > model.audioScaleFeedbackThreshold && audioFeedbackInterval.CanRun(Time.time))
						{
							BowserMotherbrainTriggerHandler.OnModelScaled(model.transform);
							model.audioScaleChangeBuildup = 0f;
						}
					}
				}
				else if (model == activeModel)
				{
					isScalingActive = false;
					activeModel = null;
				}
			}
		}

		public void Stop()
		{
			// Empties the list given to the constructor, after which Tick has no models to scan.
			models.Clear();
		}
	}
}
