/*
 * Registers the hand-input module used during the intro. Init passes the current VR mode to
 * SetHandTracking, which builds a VRHandTrackingModule from the two hand components under Hands in
 * VR, and otherwise registers a non-VR or desktop hand depending on the platform flag.
 * RecenterXRInputSubsystem sets every running XR input subsystem to device tracking origin and
 * recenters it.
 */
using System.Collections.Generic;
using Boardgame.NonVR;
using Boardgame.UserAdjustableSettings;
using Fidelity.UnityMisc;
using Prototyping;
using Prototyping.Internals;
using UnityEngine;
using UnityEngine.XR;


namespace Boardgame.Intro
{
	public class IntroAvatar : MonoBehaviour
	{
		private void Start()
		{
		}
		
		public void Init(BaseHandTrackingController handTrackingController, LaserPointerConfigData laserPointerConfigData)
		{
			SetHandTracking(RG.VrMode, handTrackingController, laserPointerConfigData);
		}

		private void RecenterXRInputSubsystem()
		{
			var xrInputSubsystems = new List<XRInputSubsystem>();
			SubsystemManager.GetInstances(xrInputSubsystems);
			for (var i = 0; i < xrInputSubsystems.Count; ++i)
			{
				var xrInputSubsystem = xrInputSubsystems[i];
				xrInputSubsystem.TrySetTrackingOriginMode(TrackingOriginModeFlags.Device);
				xrInputSubsystem.TryRecenter();
			}
		}

		/// <summary>
		/// Each branch hands exactly one module to RG, so calling this again replaces the
		/// registered hand-tracking module.
		/// </summary>
		private void SetHandTracking(bool vrMode, BaseHandTrackingController handTrackingController, LaserPointerConfigData laserPointerConfigData)
		{
			if (vrMode)
			{
				// Depends on these fixed child paths under the avatar, so renaming the hand
				// objects in the prefab breaks this lookup.
				VRHandInstance leftHand = Find.ComponentOnChild<VRHandInstance>(this, "Hands/HandLeft");
				VRHandInstance rightHand = Find.ComponentOnChild<VRHandInstance>(this, "Hands/HandRight");

				VRHandTrackingModule vrHandTrackingModule = new VRHandTrackingModule(
					leftHand,
					rightHand,
					new DummyUserSettingsController(),
					laserPointerConfigData,
					null,
					handTrackingController);
				
				RG.SetHandTrackingModule(vrHandTrackingModule);
			}
			else
			{
				if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				{
					RG.SetHandTrackingModule(new NonVRHandInput());
				}
				else
				{
					RG.SetHandTrackingModule(new DesktopHand(laserPointerConfigData));
				}
			}
		}
	}
}
