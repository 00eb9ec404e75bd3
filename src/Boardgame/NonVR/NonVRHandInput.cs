/*
 * Supplies the mouse as the single hand of a non-VR player. Pointer rays come from the active
 * camera through the mouse position, hand ids pair the hand type with the local player id, and at
 * most one grabbed object is tracked. Tick does nothing off non-VR platforms and otherwise forgets
 * that object once it is destroyed.
 */
using JetBrains.Annotations;
using Photon.Pun;
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.NonVR
{
	/// <summary>
	/// Hand input module used for non VR Play
	/// </summary>
	public class NonVRHandInput : IHandTrackingModule
	{
		public HandType HandType => HandType.Mouse;

		public bool HasHand(HandType hand)
		{
			// True if the flag set contains Left, Right or Mouse; for example, Left alone gives
			// true.
			return (hand & (HandType.Left | HandType.Right | HandType.Mouse)) != 0;
		}

		[CanBeNull]
		public IHandInstance GetHandInstance(HandType handType)
		{
			return null;
		}

		public Ray GetPointerRay(HandType handType)
		{
			return RG.ActiveCamera.ScreenPointToRay(NonVrInput.MousePosition);
		}

		private Grabbable grabbingObject;
		private LaserPointerHandler.PointerHit lastPointerHit;

		public void ReleaseGrip(HandType hand)
		{
			if (grabbingObject != null)
			{
				GrabObject(grabbingObject, false);
			}
		}

		public HandId GetHand(HandType handType)
		{
			return new HandId(handType, PlayerHub.MyPlayerID);
		}

		public bool IsGrabbing(HandType handType) => grabbingObject != null;

		public LaserPointerHandler.PointerHit GetPointerHit(HandType handType) => lastPointerHit;

		public void Tick()
		{
			if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				return;
			}

			if (grabbingObject != null && grabbingObject.IsDestroyed)
			{
				grabbingObject = null;
			}
		}

		/// <summary>
		/// Releasing skips the CanGrab check and the actual-object lookup. The reference is cleared
		/// before OnGrabbed, and ownership is requested in both directions.
		/// </summary>
		void GrabObject(Grabbable grabbable, bool grab)
		{
			HandId slot = GetHand(HandType.Mouse);

			if (grab && !grabbable.CanGrab()) return;
			if (grab) grabbable = grabbable.GetActualObjectToGrab();

			grabbingObject = grab ? grabbable : null;

			var pView = grabbable.transform.GetComponent<PhotonView>();
			if (PhotonNetwork.IsConnected && pView != null)
			{
				pView.RequestOwnership();
			}

			grabbable.OnGrabbed(slot, grab);
		}

		public void Dispose()
		{
		}

		public void UpdateHandRotationOffset(Vector3 rotationoOffset, Vector3 positionOffest)
		{
			
		}

		public void AutoTrackHandInstance(IHandInstance handInstance) {}
	}
}
