/*
 * Per-hand queries keyed by HandType: whether a hand exists, its id and instance, pointer ray and
 * laser hit, grab state and grip release. It also updates global hand rotation and position
 * offsets and registers an IHandInstance to track.
 */
using Prototyping.Gui;
using Prototyping.Internals;
using UnityEngine;
using HandType = Prototyping.HandType;

namespace Prototyping
{
    public interface HandTracking
    {
        bool     HasHand( HandType handType );
        HandId   GetHand( HandType  handType );
        IHandInstance GetHandInstance( HandType handType );
        Ray      GetPointerRay( HandType handType );
        void     ReleaseGrip( HandType     hand );
        bool     IsGrabbing( HandType      handType );
        LaserPointerHandler.PointerHit GetPointerHit( HandType handType );

        void UpdateHandRotationOffset( Vector3 rotationoOffset, Vector3 positionOffest );
        void AutoTrackHandInstance(IHandInstance handInstance);
    }
}
