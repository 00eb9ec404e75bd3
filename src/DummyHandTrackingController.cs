/*
 * A hand-tracking controller that does nothing. Every gesture query reports false, pinch positions
 * and position offsets are zero vectors, rotation offsets are identity, and the setup, prefab and
 * polling methods have empty bodies.
 */
using UnityEngine;

public class DummyHandTrackingController : BaseHandTrackingController
{
    public override void InternalSetup()
    {
    }

    public override void Init()
    {
    }

    /// <summary>
    /// Ignores the context, so the inherited gameContext field keeps whatever value it already had.
    /// </summary>
    public override void SetGameContext(Boardgame.GameContext gameContext)
    {
    }

    public override Vector3 LeftHandPositionOffset()
    {
        return Vector3.zero;
    }

    public override Vector3 RightHandPositionOffset()
    {
        return Vector3.zero;
    }

    public override Quaternion LeftHandRotationOffset()
    {
        return Quaternion.identity;
    }

    public override Quaternion RightHandRotationOffset()
    {
        return Quaternion.identity;
    }

    public override void SetHandTrackingPrefab(GameObject handTrackingPrefab, Transform introAvatar)
    {
    }

    /// <summary>
    /// The pinch, rock-pose, grab and grace-period checks below all return false whatever the hand
    /// is doing.
    /// </summary>
    public override bool IsPinchLeft()
    {
        return false;
    }

    public override bool IsPinchRight()
    {
        return false;
    }

    public override Vector3 GetPinchPositionLeft()
    {
        return Vector3.zero;
    }

    public override Vector3 GetPinchPositionRight()
    {
        return Vector3.zero;
    }

    public override bool IsRockPoseLeft()
    {
        return false;
    }

    public override bool IsRockPoseRight()
    {
        return false;
    }

    public override bool IsGrabbingLeft()
    {
        return false;
    }

    public override bool IsGrabbingRight()
    {
        return false;
    }

    public override bool IsGrabGracePeriodLeft()
    {
        return false;
    }

    public override bool IsGrabGracePeriodRight()
    {
        return false;
    }

    public override void PollHandData()
    {
    }
}
