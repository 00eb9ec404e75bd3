/*
 * Lets the local player grab a handle and drag it vertically to set the seated height adjustment
 * setting. The constructor registers each handle's grabbable and subscribes to its grab events.
 * Grab begin takes over the hand, snaps it to the handle and records the device position. While
 * the handle stays locally grabbed, each Tick call turns the device's vertical movement into a
 * clamped adjustment value. Grab end hands the hand back and clears the hold state that Tick
 * reads.
 */
namespace Bowser
{
    using System.Collections.Generic;
    using Bowser.Core;
    using UnityEngine;

    public class HeightAdjustHandleHandler : LocalPlayer.IHandOverrideController
    {
        private List<HeightAdjustHandleData> handles;
        private GrabbableHandler grabbableHandler;
        private PaintingRoom.Settings settings;
        /// <summary>
        /// Handle currently held, or null; Tick adjusts only while this is set and the handle is
        /// still locally grabbed.
        /// </summary>
        private HeightAdjustHandleData holdingHandle;
        private LocalPlayer localPlayer;
        /// <summary>
        /// Device position captured when the grab began; Tick measures vertical movement against
        /// its y.
        /// </summary>
        private Vector3 handGrabPosition;
        private RGXR_Device handGrabDevice;

        public HeightAdjustHandleHandler(List<HeightAdjustHandleData> handles, GrabbableHandler grabbableHandler, PaintingRoom.Settings settings)
        {
            this.handles = handles;
            this.grabbableHandler = grabbableHandler;
            this.settings = settings;
            foreach (HeightAdjustHandleData handle in handles)
            {
                grabbableHandler.RegisterGrabbableInstance(handle.grabbable);
                // Each lambda captures its own handle, so the shared grab handlers know which
                // handle fired.
                handle.grabbable.OnGrabBegin += (LocalPlayer avatar, RGXR_Device hand) =>
                {
                    OnHandleGrabBegin(handle, avatar, hand);
                };
                handle.grabbable.OnGrabEnd += (Vector3 throwForce) =>
                {
                    OnHandleGrabEnd(handle);
                };
                handle.arrowsVisual.SetActive(false);
            }
            // Handles start with local grabbing off until a caller enables them.
            SetHandlesGrabbable(false);
        }

        private void OnHandleGrabBegin(HeightAdjustHandleData handle, LocalPlayer localPlayer, RGXR_Device hand)
        {
            holdingHandle = handle;
            SetHandleGrabbed(handle, true, hand);

            this.localPlayer = localPlayer;
            handGrabDevice = hand;

            // The hand pose comes from the grabbable, and control is handed back with
            // RelinquishHandControl on grab end.
            localPlayer.OverrideHandControl(this, hand, handle.grabbable.handPose);

            Transform handTransform;
            Vector3 grabOffset, grabRotationOffset;
            if (hand == RGXR_Device.Controller_Left)
            {
                handTransform = localPlayer.LeftHand;
                grabOffset = handle.grabbable.grabOffsets.grabOffsetLeft;
                grabRotationOffset = handle.grabbable.grabOffsets.grabRotationOffsetLeft;
            }
            else
            {
                handTransform = localPlayer.RightHand;
                grabOffset = handle.grabbable.grabOffsets.grabOffsetRight;
                grabRotationOffset = handle.grabbable.grabOffsets.grabRotationOffsetRight;
            }

            // The grab point is the per-hand local offset transformed by the handle's transform,
            // and the grab rotation is the handle's rotation followed by the per-hand Euler
            // offset.
            Transform handleTransform = handle.grabbable.transform;
            Vector3 grabPosition = handleTransform.TransformPoint(grabOffset);
            Quaternion grabRotation = handleTransform.rotation * Quaternion.Euler(grabRotationOffset);

            handTransform.SetPositionAndRotation(grabPosition, grabRotation);
            // Sampled after the hand is snapped; Tick compares later device heights against this
            // value.
            handGrabPosition = BowserXR.GetDeviceVector3(hand, RGXR_Vector3.DevicePosition);
        }

        private void OnHandleGrabEnd(HeightAdjustHandleData handle)
        {
            // Must run before ResetHoldData, which sets handGrabDevice to None.
            localPlayer.RelinquishHandControl(this, handGrabDevice);
            SetHandleGrabbed(handle, false);
            ResetHoldData();
            localPlayer = null;
        }

        public void SetHandlesGrabbable(bool isGrabbable)
        {
            foreach (HeightAdjustHandleData handle in handles)
            {
                handle.grabbable.localGrabbingEnabled = isGrabbable;
                // Turning grabbing off also drops any handle held locally, through the player
                // stored at grab begin.
                if (isGrabbable == false && handle.grabbable.IsLocallyGrabbed)
                {
                    localPlayer.DropGrabbable(handle.grabbable);
                }
            }
        }

        public void Tick()
        {
            if (holdingHandle != null && holdingHandle.grabbable.IsLocallyGrabbed)
            {
                float deviceYPosition = BowserXR.GetDeviceVector3(handGrabDevice, RGXR_Vector3.DevicePosition).y;
                // The current adjustment is subtracted from the device height, so the delta below
                // works out to grab y minus device y plus the current adjustment.
                float currentYPosition = deviceYPosition - settings.seatedHeightAdjustment.value;
                // Example: grab y 1.00, device y 0.90 and current adjustment 0.05 give 0.85 here
                // and a delta of 0.15, which is inside the default -0.3 to 0.3 range, so 0.15 is
                // written.
                float heightDelta = Mathf.Clamp(handGrabPosition.y - currentYPosition, holdingHandle.heightAdjustMin, holdingHandle.heightAdjustMax);

                settings.seatedHeightAdjustment.SetValue(heightDelta);
            }
        }

        private void SetHandleGrabbed(HeightAdjustHandleData handle, bool isGrabbed, RGXR_Device hand = RGXR_Device.None)
        {
            if (isGrabbed)
            {
                Vector3 localPosition = handle.arrowsTransform.localPosition;
                // The left hand places the arrows at plus arrowsSideOffset on x and any other
                // device at minus it, so 0.083 or -0.083 with the default.
                localPosition.x = hand == RGXR_Device.Controller_Left ? handle.arrowsSideOffset : -handle.arrowsSideOffset;
                handle.arrowsTransform.localPosition = localPosition;
                handle.arrowsVisual.SetActive(true);
            }
            else
            {
                handle.arrowsVisual.SetActive(false);
            }
        }

        private void ResetHoldData()
        {
            holdingHandle = null;
            handGrabDevice = RGXR_Device.None;
        }

        /// <summary>
        /// Clears the hold state and hides every handle's arrows, which stops Tick from adjusting;
        /// it does not relinquish hand control or drop a grabbable.
        /// </summary>
        public void ReleaseAllHandles()
        {
            ResetHoldData();
            foreach (HeightAdjustHandleData handle in handles)
            {
                SetHandleGrabbed(handle, false);
            }
        }
    }
}
