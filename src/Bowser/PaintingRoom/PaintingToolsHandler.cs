/*
 * Sets up the room's tools, tracks which are enabled and held, and turns controller trigger input
 * into tool active states. The constructor calls SetupData on each tool and registers its
 * grabbable with local grabbing off. It also subscribes the tool to grab begin and end, input
 * state changes and its slot's synced colour. EnableTool allows grabbing and adds the tool to the
 * list that Tick polls each frame; DisableAllTools drops and disables every enabled tool. Grab
 * begin and end keep heldTools and the per-hand painting tool properties current and raise
 * OnToolGrabbed and OnToolReleased.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using System.Collections.Generic;
    using Bowser;
    using Bowser.Core;
    using UnityEngine;
    using Bowser.GameIntegration;

    public class PaintingToolsHandler : IBowserPunObservable, IPaintingToolsHandler
    {
        public PaintingToolData LeftHandPaintingTool {get; private set;}
        public PaintingToolData RightHandPaintingTool {get; private set;}
        public List<ToolData> heldTools;
        public event Action<ToolData> OnToolGrabbed;
        public event Action<ToolData> OnToolReleased;
        private ColorManager colorManager;
        private LocalPlayer localPlayer;
        private MaterialPropertyBlock materialPropertyBlock;
        private List<ToolData> enabledTools;
        private int tintShaderId;

        public PaintingToolsHandler(List<ToolData> tools, GrabbableHandler grabbableHandler, ColorManager colorManager, LocalPlayer localPlayer, List<SyncedSlotColor> syncedSlotColors) {
            this.colorManager = colorManager;
            this.localPlayer = localPlayer;
            materialPropertyBlock = new MaterialPropertyBlock();
            heldTools = new List<ToolData>();
            enabledTools = new List<ToolData>();
            tintShaderId = Shader.PropertyToID("_Tint");

            foreach (var tool in tools) {
                tool.SetupData();
                // Null for tools without a PaintingToolData component; the grab handler then
                // leaves the hand properties untouched.
                PaintingToolData paintingTool = tool.GetComponent<PaintingToolData>();
                grabbableHandler.RegisterGrabbableInstance(tool.grabbable);
                tool.grabbable.localGrabbingEnabled = false;
                tool.grabbable.observableProxy.AddHandlerTarget(this, tool);
                tool.grabbable.OnGrabBegin += (LocalPlayer grabbingPlayer, RGXR_Device hand) => OnToolGrabBegin(tool, grabbingPlayer, hand, paintingTool);
                tool.grabbable.OnGrabEnd += (Vector3 throwForce) => OnToolGrabEnd(tool);
                tool.OnInputActiveStateChanged += (bool inputIsActive) => OnToolInputActiveStateChanged(tool, inputIsActive);
                // Puts every tool in the inactive state at start, turning off its input effect and
                // sending a stop trigger.
                OnToolInputActiveStateChanged(tool, false);
                // syncedSlotColors is indexed by the tool's slot, so tools in the same slot follow
                // the same colour feed.
                var syncedColor = syncedSlotColors[tool.GetSlotIndex()];
                syncedColor.SetNewColor += (byte color) => SetToolColor(tool, color);
                // Gives the tool's Randomise Color context menu the same colouring path as synced
                // colour changes.
                tool.debugChangeColor = SetToolColor;

                if (tool.blendHandPose != null) {
                    tool.toolBlendGrabAnimationHash = Animator.StringToHash(tool.blendHandPose.name);
                }
            }
        }

        /// <summary>
        /// Only enabled, locally grabbed tools are polled. A trigger value above 0.75 counts as
        /// active, so exactly 0.75 is inactive. The event fires only on a change, while the hand
        /// pose and tool animator follow the raw trigger value every frame.
        /// </summary>
        public void Tick() {
            foreach (var tool in enabledTools) {
                if (tool.grabbable.IsLocallyGrabbed) {
                    var triggerValue = BowserXR.GetDeviceFloat(tool.grabbable.localInputDevice, RGXR_Float.Trigger);
                    var newToolActiveState = triggerValue > 0.75f;

                    // Compared before the overwrite, since afterwards the two values would always
                    // match.
                    var changedState = tool.inputIsActive != newToolActiveState;
                    tool.inputIsActive = newToolActiveState;

                    if (changedState) {
                        tool.OnInputActiveStateChanged?.Invoke(newToolActiveState);
                    }

                    if (tool.animateOnTriggerInput) {
                        localPlayer.SetBlendHandGesture(tool.grabbable.IsHeldInLeft, tool.blendHandPose, triggerValue);
                        tool.toolAnimator?.SetFloat(tool.toolBlendGrabAnimationHash, triggerValue);
                    }
                }
            }
        }

        public void EnableTool(ToolData tool) {
            tool.grabbable.localGrabbingEnabled = true;
            enabledTools.Add(tool);
        }

        /// <summary>
        /// Sets inputIsActive to false directly, without raising OnInputActiveStateChanged.
        /// </summary>
        public void DisableAllTools() {
            foreach(var tool in enabledTools) {
                if (tool.grabbable.IsLocallyGrabbed) {
                    localPlayer.DropGrabbable(tool.grabbable);
                }

                tool.grabbable.localGrabbingEnabled = false;
                tool.inputIsActive = false;
            }

            enabledTools.Clear();
        }

        /// <summary>
        /// Reads each renderer's block before setting the tint, so other property overrides on it
        /// are kept; one block instance serves all renderers.
        /// </summary>
        public void SetToolColor(IColorChangeable tool, byte colorIndex) {
            var color = (Color)colorManager.GetColor(colorIndex);
            var colorTintRenderers = tool.GetColorTintedRenderers();

            foreach (var renderer in colorTintRenderers) {
                renderer.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetColor(tintShaderId, color);
                renderer.SetPropertyBlock(materialPropertyBlock);
            }
        }

        /// <summary>
        /// Plane normalizes the normal and stores distance as minus its dot product with the point:
        /// normal (0, 1, 0) at (0, 2, 0) gives distance -2, packed into w. The method then logs
        /// these values and draws cyan, green and red debug lines.
        /// </summary>
        public void SetPaintingToolSurfacePlane(PaintingToolData paintingTool, Vector3 surfaceNormal, Vector3 surfacePosition) {
            Plane plane = new Plane(surfaceNormal, surfacePosition);
            Vector4 planeVec = plane.normal;
            planeVec.w = plane.distance;

            Debug.Log($"[Plane][Real] N={surfaceNormal}, PN={plane.normal}, Pos={surfacePosition}, dDis={plane.distance}");
            Debug.DrawLine(surfacePosition, surfacePosition + surfaceNormal, Color.cyan);
            Debug.DrawLine(surfacePosition, surfacePosition + plane.normal*0.6f, Color.green);
            Debug.DrawLine(surfacePosition, surfacePosition + (Vector3)planeVec*0.3f, Color.red);
        }

        /// <summary>
        /// Any device other than LeftHand is treated as the right hand.
        /// </summary>
        private void OnToolGrabBegin(ToolData tool, LocalPlayer localPlayer, RGXR_Device hand, PaintingToolData optionalPaintingTool = null) {
            heldTools.Add(tool);
            tool.localPlayer = localPlayer;
            tool.grabDevice = hand;

            if (optionalPaintingTool != null) {
                if (hand == RGXR_Device.LeftHand) {
                    LeftHandPaintingTool = optionalPaintingTool;
                }
                else {
                    RightHandPaintingTool = optionalPaintingTool;
                }
            }

            OnToolGrabbed.Invoke(tool);
        }

        private void OnToolGrabEnd(ToolData tool) {
            heldTools.Remove(tool);

            // Reference comparisons clear whichever hand slot holds this tool, or both if both do.
            if (LeftHandPaintingTool == tool) {
                LeftHandPaintingTool = null;
            }

            if (RightHandPaintingTool == tool) {
                RightHandPaintingTool = null;
            }

            // OnToolReleased fires while tool.localPlayer is still set; after that the tool is
            // forced inactive.
            OnToolReleased.Invoke(tool);
            tool.localPlayer = null;
            OnToolInputActiveStateChanged(tool, false);
        }

        private void OnToolInputActiveStateChanged(ToolData paintingTool, bool isInputActive) {
            if (paintingTool.inputActiveEffect != null) {
                paintingTool.inputActiveEffect.SetActive(isInputActive);
            }

            if (isInputActive) {
                BowserMotherbrainTriggerHandler.ToolInputStart(paintingTool.audioFeedbackType, paintingTool.transform);
            }
            else {
                BowserMotherbrainTriggerHandler.ToolInputStop(paintingTool.audioFeedbackType, paintingTool.transform);
            }
        }

        /// <summary>
        /// Writes and reads nothing; the handler is attached to each tool's observable proxy in the
        /// constructor.
        /// </summary>
        public void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info, UnityEngine.Object instance) {}
    }
}
