/*
 * Declares one tracked hand: its HandType, transforms for the pivot and laser anchor, a ray whose
 * length and laser beam visibility can be set, grabbable polling and grab offset adjustment. It
 * also holds a settable unscaled tracked position, rotation and position offsets, and an initial
 * scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prototyping.Internals
{
    public interface IHandInstance
    {
        Ray            GetRay();
        void           SetRayLength( float length, bool hit );
        void           HideLaserBeam(bool hide);
        void           SetLaserBeam( bool show );
        HandType       HandType { get; }
        /// <summary>
        /// The lowercase name matches UnityEngine.Component.transform, so a MonoBehaviour
        /// implementer satisfies it with its inherited property.
        /// </summary>
        Transform      transform { get; }
        Transform      HandPivot { get; }
        Transform      LaserBeamAnchor { get; }
        Vector3        UnscaledTrackedPosition { get; set; }
        
        void                SetActive( bool active );
        List<Grabbable>     PollForTouchingObjects();
        void                AdjustGrabbableWithOffset( Grabbable objectToGrab, bool wasGrabbedWithLaser );
        
        // Hand position and rotation offsets
        Vector3 RotationOffset { get; set; }
        Vector3 PositionOffset { get; set; }
        
        Vector3 InitialScale { get; set; }
    }
}
