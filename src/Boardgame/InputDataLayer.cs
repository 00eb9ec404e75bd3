/*
 * Enumerates the supported input controller types, with None and a non-VR entry, and the
 * hand-skeleton joint indices.
 */
namespace Boardgame
{
    public enum InputControllerType
    {
        None,
        OculusQuestTouch,
        OculusRiftTouch,
        ValveIndexKnuckle,
        HTCViveWand,
        WindowsMixedReality,
        HTCViveCosmos,
        NonVR,
        PicoNeo3,
        Pico4,
        PSVR2,
        HTCViveFocus3,
    }

    /// <summary>
    /// HandJointId stores the different hand skeleton joint indexes.
    /// </summary>
    public enum HandJointId
    {
        Invalid = -1,

        HandStart = 0,
        /// <summary>
        /// HandWristRoot aliases HandStart, so both are 0 and HandForearmStub is 1.
        /// </summary>
        HandWristRoot = HandStart,
        HandForearmStub,
        HandThumb0,
        HandThumb1,
        HandThumb2,
        HandThumb3,
        HandIndex1,
        HandIndex2,
        HandIndex3,
        HandMiddle1,
        HandMiddle2,
        HandMiddle3,
        HandRing1,
        HandRing2,
        HandRing3,
        HandPinky0,
        HandPinky1,
        HandPinky2,
        HandPinky3,
        HandMaxSkinnable,
        /// <summary>
        /// HandThumbTip reuses HandMaxSkinnable's value of 19, so the five tips take 19 to 23 and
        /// HandEnd is 24, which equals the number of distinct joint values from 0 to 23.
        /// </summary>
        HandThumbTip = HandMaxSkinnable,
        HandIndexTip,
        HandMiddleTip,
        HandRingTip,
        HandPinkyTip,
        HandEnd,
    }
}
