/*
 * Abstract base for a hand-tracking backend. It holds the shared hand, tracking-space and
 * grabbed-card transforms, plus per-hand grab, hover and release state, as public fields. It
 * declares the queries that each concrete controller answers: pinch, rock pose, grab, grace period
 * and hand offsets. Setup is split into InternalSetup, Init and SetGameContext, and PollHandData
 * refreshes the hand data. The only concrete method decides whether a hand may poke, and outside
 * the intro it reads the stored game context.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseHandTrackingController : MonoBehaviour
{
    public const float CurrentlyGrabbing = -1f;
    public Transform oculusHandL;
    public Transform oculusHandR;
    public Transform trackingSpace;
    public Transform grabbedCardLeft;
    public Transform grabbedCardRight;
    public bool isIntro;

    public Transform indexLeft;
    public Transform indexRight;
    public int leftTouchHandGrabInteractorId;
    public int rightTouchHandGrabInteractorId;

    public Prototyping.Grabbable leftHandTrackingGrabbed;
    public Prototyping.Grabbable rightHandTrackingGrabbed;

    public List<Prototyping.Grabbable> leftHandTrackingHovering = new();
    public List<Prototyping.Grabbable> rightHandTrackingHovering = new();

    public float leftHandTrackingReleaseTimeStamp;
    public float rightHandTrackingReleaseTimeStamp;

    public Pose grabbablePoseWristDeltaLeft;
    public Pose grabbablePoseWristDeltaRight;

    protected Boardgame.GameContext gameContext;

    public abstract void InternalSetup();
    public abstract void Init();
    public abstract void SetGameContext(Boardgame.GameContext gameContext);

    public abstract Vector3 LeftHandPositionOffset();
    public abstract Vector3 RightHandPositionOffset();

    public abstract Quaternion LeftHandRotationOffset();
    public abstract Quaternion RightHandRotationOffset();

    public abstract void SetHandTrackingPrefab(GameObject handTrackingPrefab, Transform introAvatar);

    public abstract bool IsPinchLeft();
    public abstract bool IsPinchRight();
    public abstract Vector3 GetPinchPositionLeft();
    public abstract Vector3 GetPinchPositionRight();

    public abstract bool IsRockPoseLeft();
    public abstract bool IsRockPoseRight();

    public abstract bool IsGrabbingLeft();
    public abstract bool IsGrabbingRight();
    public abstract bool IsGrabGracePeriodLeft();
    public abstract bool IsGrabGracePeriodRight();

    public abstract void PollHandData();

    /// <summary>
    /// Returns true during the intro without checking anything else. Otherwise a hand may poke only
    /// while the hand interface manager reports no interface open on that hand.
    /// </summary>
    public bool CanPokeWithHand(HandInterfaceManager.HandType handType)
    {
        if(isIntro)
        {
            return true;
        }

        // Dereferences the protected gameContext, so outside the intro a subclass must already
        // have assigned that field.
        return !gameContext.handInterfaceManager.IsOpenOnHand(handType);
    }
}
