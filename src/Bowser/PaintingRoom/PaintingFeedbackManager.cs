/*
 * Gives physical feedback for held painting tools. Grab and release events from the tools handler
 * reset each tool's contact state and return hand control. Each Tick computes a pressure from the
 * tip's distance to the surface, plays audio and haptics when contact starts or ends, and, when
 * canvas resistance is on, pulls the rendered hand back from the surface. This tick's contact and
 * pressure are stored on the tool for the next tick's comparisons.
 */
using Bowser.Core;
using Bowser.GameIntegration;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class PaintingFeedbackManager
	{
		private PaintingFeedbackData paintingFeedbackData;
		private PaintingToolsHandler paintingToolsHandler;
		private HapticsHelper hapticsHelper;

		public PaintingFeedbackManager(PaintingFeedbackData paintingFeedbackData, PaintingToolsHandler paintingToolsHandler, HapticsHelper hapticsHelper)
		{
			this.paintingFeedbackData = paintingFeedbackData;
			this.paintingToolsHandler = paintingToolsHandler;
			this.hapticsHelper = hapticsHelper;
			
			paintingToolsHandler.OnToolGrabbed += OnPaintingToolGrabbed;
			paintingToolsHandler.OnToolReleased += OnPaintingToolReleased;
		}
		
		public void Tick()
		{
			foreach (ToolData tool in paintingToolsHandler.heldTools)
			{
				if (tool is PaintingToolData)
				{
					TickPaintingTool(tool as PaintingToolData);
				}
			}
		}

		/// <summary>
		/// Resetting here means a new grab does not inherit old contact state, and the hand starts
		/// with no push-back.
		/// </summary>
		private void OnPaintingToolGrabbed(ToolData tool)
		{
			if (tool is PaintingToolData)
			{
				(tool as PaintingToolData).wasToolInContact = false;
				(tool as PaintingToolData).targetSmoothDistance = 0f;
				(tool as PaintingToolData).smoothDistance = 0f;
			}
		}

		private void OnPaintingToolReleased(ToolData tool)
		{
			if (tool is PaintingToolData)
			{
				PaintingToolData paintingTool = tool as PaintingToolData;
				if (paintingTool.canvasResistanceEnabled && paintingTool.localPlayer != null)
				{
					//player might be null when the tool is released during player destroy
					paintingTool.localPlayer.RelinquishHandControl(paintingTool, paintingTool.grabDevice);
				}
			}
		}

		private void TickPaintingTool(PaintingToolData paintingTool)
		{
			float currentTime = Time.time;
			float deltaTime = Time.deltaTime;
			
			PaintingToolOperationData paintingToolOperationData = paintingTool.toolOperationData;
			
			// Pressure runs from 0 at raycastLength to 1 at the surface; for example,
			// raycastLength 0.1 and distance 0.025 give 0.75.
			float toolPressure = paintingToolOperationData.isToolInContact ? Mathf.InverseLerp(paintingTool.raycastLength, 0f, paintingToolOperationData.distanceToSurface) : 0f;
			
			if (paintingToolOperationData.isToolInContact && !paintingTool.wasToolInContact)
			{
				// Hand control is taken over on the first contact and is given back only when the
				// tool is released.
				if (paintingTool.canvasResistanceEnabled && !paintingTool.localPlayer.IsHandControlOverriden(paintingTool.grabDevice))
				{
					paintingTool.localPlayer.OverrideHandControl(paintingTool, paintingTool.grabbable.localInputDevice, paintingTool.grabbable.handPose);
				}

				if (paintingTool.triggerAudioOnContact && paintingTool.contactAudioLimit.CanRun(currentTime))
				{
					BowserMotherbrainTriggerHandler.OnPaintingToolInContact(paintingTool.audioFeedbackType, paintingTool.tipCollider.transform.position);
				}
				
				if (paintingTool.triggerHapticsOnContact && paintingTool.contactHapticsLimit.CanRun(currentTime))
				{
					hapticsHelper.StartHaptic(paintingTool.contactHapticsAmplitude, paintingTool.grabbable.localInputDevice, paintingTool.contactHapticsDuration);
				}
			}
			else if (!paintingToolOperationData.isToolInContact && paintingTool.wasToolInContact) //End of contact
			{
				// This uses last tick's pressure because there is no contact now: a tool pushed
				// past 0.9 just before leaving contact triggers the push-through pulse.
				if (paintingTool.previousToolPressure > 0.9f && paintingTool.triggerHapticsOnPushThrough && paintingTool.pushThroughHapticsLimit.CanRun(currentTime))
				{
					hapticsHelper.StartHaptic(paintingTool.pushThroughHapticsAmplitude, paintingTool.grabbable.localInputDevice, paintingTool.pushThroughHapticsDuration);
				}
			}

			if (paintingToolOperationData.isToolInContact && paintingTool.canvasResistanceEnabled)
			{
				paintingTool.targetSmoothDistance = paintingTool.raycastLength * toolPressure * paintingFeedbackData.paintingResistanceScalar;
			}
			else
			{
				paintingTool.targetSmoothDistance = 0f;
			}

			if (paintingTool.canvasResistanceEnabled)
			{
				// The push-back moves toward its target at paintingResistanceSpeed units per
				// second instead of jumping there. The hand position moves back along the tool's
				// ray, and its rotation is a blend of the current hand rotation and the device
				// rotation.
				paintingTool.smoothDistance = Mathf.MoveTowards(paintingTool.smoothDistance, paintingTool.targetSmoothDistance, deltaTime * paintingFeedbackData.paintingResistanceSpeed);

				Vector3 handPos = BowserXR.GetDeviceVector3(paintingTool.grabbable.localInputDevice);
				Quaternion handRot = BowserXR.GetDeviceQuaternion(paintingTool.grabbable.localInputDevice);

				Transform hand = paintingTool.grabbable.localInputDevice == RGXR_Device.DeviceLeft ? paintingTool.localPlayer.LeftHand : paintingTool.localPlayer.RightHand; 
				
				handPos += -paintingTool.raycastOrigin.forward * paintingTool.smoothDistance;
				handRot = Quaternion.Slerp(hand.rotation, handRot, paintingFeedbackData.paintingResistanceAngle);
				
				hand.SetPositionAndRotation(handPos, handRot);
			}
		 
			// These are stored after the checks above because those checks compare against the
			// previous tick's values.
			paintingTool.previousToolPressure = toolPressure;
			
			paintingTool.wasToolInContact = paintingToolOperationData.isToolInContact;
		}
	}
}
