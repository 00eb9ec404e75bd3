/*
 * Samples canvas colours with grabbed eye droppers and drives their squeeze animation. Tick skips
 * droppers that are not held locally, that are waiting for input, or that have no active canvas to
 * sample. For the first dropper that passes, TickEyeDropper raycasts into the active canvas, reads
 * the colour index at the hit pixel and writes it to that dropper's synced slot colour. A new
 * colour restarts the squeeze timer and may play audio and haptics. The timer then steers
 * squeezeProgress, which drives both the hand pose blend and the tool animator.
 */
using System.Collections.Generic;
using Bowser.GameIntegration;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class EyeDropperData : ToolData
    {
        /// <summary>
        /// squeezeProgress is the current blend from 0 to 1, and it moves toward 1 while
        /// squeezeTimer, counted down in seconds, is above zero.
        /// </summary>
        [System.NonSerialized]
        public float squeezeProgress = 0;
        [System.NonSerialized]
        public float squeezeTimer = 0; //sustains declining animation until timer expires

        [Header("Eye Dropper Collision Animation")]
        public float animationSpeed = 1;
        public float squeezeLength = 0.3f;
    }

    public class EyeDropperHandler
    {
        private List<EyeDropperData> eyeDroppers;
        private PaintingData paintingData;
        private CanvasSizeData canvasSizeData;
        private ColorManager colorManager;
        private CanvasHandler canvasHandler;

        private HapticsHelper hapticsHelper;
        private List<SyncedSlotColor> syncedSlotColors;
        private LocalPlayer localPlayer;
        public EyeDropperHandler(List<EyeDropperData> eyeDroppers, ColorManager colorManager, CanvasHandler canvasHandler, HapticsHelper hapticsHelper, CanvasSizeData canvasSizeData, PaintingData paintingData,
            List<SyncedSlotColor> syncedSlotColors, LocalPlayer localPlayer)
        {
            this.eyeDroppers = eyeDroppers;
            this.colorManager = colorManager;
            this.canvasHandler = canvasHandler;
            this.paintingData = paintingData;
            this.canvasSizeData = canvasSizeData;
            this.hapticsHelper = hapticsHelper;
            this.syncedSlotColors = syncedSlotColors;
            this.localPlayer = localPlayer;
            
            foreach (var eyeDropper in eyeDroppers)
            {
                // Each closure holds its own eyeDropper, so a palette pick restarts the squeeze of
                // the dropper that made it.
                eyeDropper.onColorSelected = () => { OnEyeDropperSelectedColorOnPalette(eyeDropper); };
            }
        }

        private void OnEyeDropperSelectedColorOnPalette(EyeDropperData eyeDropper)
        {
            eyeDropper.squeezeTimer = eyeDropper.squeezeLength;
        }

        public void Tick()
        {
            foreach (var eyeDropper in eyeDroppers)
            {
                if (!eyeDropper.grabbable.IsLocallyGrabbed) continue;
                if (eyeDropper.requiresInputToActivate && !eyeDropper.inputIsActive) continue;
                if (canvasHandler.ActiveCanvas == null) continue;

                if (TickEyeDropper(eyeDropper, canvasHandler.ActiveCanvas))
                {
                    float time = Time.time;

                    //Handle squeeze animation
                    eyeDropper.squeezeTimer = eyeDropper.squeezeLength;    //start squeeze animation

                    //Play audio
                    if (eyeDropper.triggerAudioOnContact && eyeDropper.contactAudioLimit.CanRun(time))
                    {
                        BowserMotherbrainTriggerHandler.OnEyeDropperGotNewColor(eyeDropper.transform.position);
                    }

                    if (eyeDropper.triggerHapticsOnContact && eyeDropper.contactHapticsLimit.CanRun(time))
                    {
                        hapticsHelper.StartHaptic(eyeDropper.contactHapticsAmplitude, eyeDropper.grabbable.localInputDevice, eyeDropper.contactHapticsDuration);
                    }

                }

                // This return ends the whole Tick, so droppers that need input never reach the
                // squeeze animation below and no later dropper is looked at this frame.
                if (eyeDropper.requiresInputToActivate) return;  //skip for now
                
                //Assume tool is grabbed when code reaches this point
                if (eyeDropper.squeezeTimer > 0) eyeDropper.squeezeTimer -= Time.deltaTime;

                float targetBlendHandGesture = (eyeDropper.squeezeTimer > 0) ? 1f : 0f;
                float newBlendHandGesture = Mathf.MoveTowards(eyeDropper.squeezeProgress, targetBlendHandGesture, eyeDropper.animationSpeed * Time.deltaTime);
                localPlayer.SetBlendHandGesture(eyeDropper.grabbable.IsHeldInLeft, eyeDropper.blendHandPose, newBlendHandGesture);
                eyeDropper.toolAnimator.SetFloat(eyeDropper.toolBlendGrabAnimationHash, newBlendHandGesture);
                eyeDropper.squeezeProgress = newBlendHandGesture;
                return;  //stop processing after one eyedropper/raycast is found.
            }
        }

        private bool TickEyeDropper(EyeDropperData eyeDropper, CanvasData canvasData)
        {
            Vector3 origin = eyeDropper.raycastOrigin.position;
            Vector3 direction = eyeDropper.raycastOrigin.forward;
            
            // Only colliders on paintingLayerMask within colorPickerRaycastLength are hit, and
            // triggers are ignored; a hit on anything but the active canvas's own GameObject picks
            // nothing.
            bool result = Physics.Raycast(origin, direction, out var hitInfo, eyeDropper.colorPickerRaycastLength, paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore);
            if (!result) return false;
            if (!hitInfo.collider.gameObject.Equals(canvasData.gameObject)) return false;
            
            Vector2 pixelUV = hitInfo.textureCoord;

            // textureCoord is the hit UV, which Unity fills for MeshCollider hits; with a
            // resolution of 512 per axis, UV (0.5, 0.25) gives pixel (256, 128) after rounding.
            Vector2 xy = pixelUV * canvasSizeData.canvasResolution;
            int x = Mathf.RoundToInt(xy.x);
            int y = Mathf.RoundToInt(xy.y);

            byte newColorIndex = canvasHandler.GetPixelColorIndex(canvasData, x, y);
            int slotIndex = eyeDropper.GetSlotIndex();
            
            byte currentColorIndex = syncedSlotColors[slotIndex].GetSyncedColor();
            // True is returned only on a change, so sound, haptics and the squeeze restart fire
            // once per new colour rather than on every frame spent over the same colour.
            if (currentColorIndex != newColorIndex)
            {
                //Set new tool color
                syncedSlotColors[slotIndex].SetNewColor(newColorIndex);
                return true;
            }

            return false;
        }
    }
}
