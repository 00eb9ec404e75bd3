/*
 * Implements the hand tracking module contract as a no-op: queries report no hand, a default hand
 * id, a null instance, no grab, and an empty ray or pointer hit, and commands do nothing.
 */
using UnityEngine;

namespace Prototyping
{
	public class DummyHandTracking : IHandTrackingModule
	{
		public bool HasHand(HandType handType)
		{
			return false;
		}

		/// <summary>
		/// A default HandId carries default field values, so RG.GetHand checks HasHand first
		/// instead of passing this value on.
		/// </summary>
		public HandId GetHand(HandType handType)
		{
			return new HandId();
		}

		public Internals.IHandInstance GetHandInstance(HandType handType)
		{
			return null;
		}

		public bool IsGrabbing(HandType handType)
		{
			return false;
		}

		public Ray GetPointerRay(HandType handType)
		{
			return new Ray();
		}

		public void ReleaseGrip(HandType hand)
		{
		}

		public void Tick()
		{
		}

		public Internals.LaserPointerHandler.PointerHit GetPointerHit(HandType handType)
		{
			return new Internals.LaserPointerHandler.PointerHit();
		}

		public void Dispose()
		{
		}

		public void UpdateHandRotationOffset(Vector3 rotationoOffset, Vector3 positionOffest)
		{
		}

		public void AutoTrackHandInstance(Internals.IHandInstance handInstance)
        {
        }
	}
}
