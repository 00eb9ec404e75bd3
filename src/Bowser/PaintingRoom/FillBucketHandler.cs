/*
 * Runs hold-to-confirm fill buckets that flood a canvas with one colour. SetupBuckets gives each
 * bucket its list index as its slot and wires its trigger proxy to the enter and exit handlers.
 * SetActiveFillBuckets then enables the colour and thinner bucket for one slot. When that slot's
 * grabbed canvas enters an active bucket, a countdown starts; Tick advances it on the confirm
 * circle, and at zero FillOnCanvasAtSlot fills the canvas, records history and sends the fill over
 * the network. Letting go, leaving the bucket or switching canvas goes through ResetFill, and
 * thinner buckets also reset held tools dipped in them to the default colour.
 */
using System.Collections.Generic;
using Bowser.Core;
using Bowser.GameIntegration;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    /// <summary>
    /// Scene component for one bucket; the NonSerialized fields hold the runtime fill state that
    /// FillBucketHandler sets and clears.
    /// </summary>
    public class FillBucketData : MonoBehaviour, IColorChangeable
    {
        public FillType fillType;
        public ColliderProxy colliderProxy;
        public Collider fillBucketCollider;
        public SpriteRenderer holdToConfirmCircle;
        public Renderer[] colorTintedRenderers;

        [System.NonSerialized]
        public bool fillInProgress = false;
        [System.NonSerialized]
        public float fillTimer = 0;
        [System.NonSerialized]
        public RGXR_Device hapticsController;
        [System.NonSerialized]
        public List<Collider> touchingColliders;
        [System.NonSerialized]
        public GrabbableData targetGrabbable;
        /// <summary>
        /// slot is the bucket's position in the list passed to SetupBuckets, so colour and thinner
        /// buckets at the same position share a slot index.
        /// </summary>
        [System.NonSerialized]
        public int slot;
        /// <summary>
        /// fillTime is the hold duration in seconds, counted down with Time.deltaTime, and is also
        /// the length of the haptic started with the fill.
        /// </summary>
        public float fillTime = 3;
        public float fillHapticsAmplitude = 0.1f;

        public Renderer[] GetColorTintedRenderers()
        {
            return colorTintedRenderers;
        }

        public int GetSlotIndex()
        {
            return slot;
        }

        public enum FillType
        {
            SelectedColor,
            Thinner
        }
    }

    public class FillBucketHandler
    {
        private List<FillBucketData> fillBuckets;
        private List<FillBucketData> thinnerBuckets;
        private CanvasHandler canvasHandler;
        private CanvasNetworkHandler canvasNetworkHandler;
        private PaintingToolsHandler paintingToolsHandler;
        private HistoryManager historyManager;
        private ColorManager colorManager;
        private List<SyncedSlotColor> syncedSlotColors;
        private RecentColorsManager recentColorsManager;
        private IPaintingRoomTracking tracking;

        private List<FillBucketData> activeBuckets = new List<FillBucketData>();
        private int activeIndex;
        private MaterialPropertyBlock materialPropertyBlock;
        private HapticsHelper hapticsHelper;
        private int progressShaderProperty;

        public FillBucketHandler(List<FillBucketData> colorBuckets, List<FillBucketData> thinnerBuckets,
            CanvasHandler canvasHandler, CanvasNetworkHandler networkHandler, PaintingToolsHandler paintingToolsHandler,
            ColorManager colorManager, HistoryManager historyManager, List<SyncedSlotColor> syncedSlotColors,
            RecentColorsManager recentColorsManager, IPaintingRoomTracking tracking)
        {
            fillBuckets = colorBuckets;
            this.thinnerBuckets = thinnerBuckets;
            this.canvasHandler = canvasHandler;
            this.canvasNetworkHandler = networkHandler;
            this.historyManager = historyManager;
            this.colorManager = colorManager;
            this.paintingToolsHandler = paintingToolsHandler;
            this.syncedSlotColors = syncedSlotColors;
            this.recentColorsManager = recentColorsManager;
            this.tracking = tracking;

            materialPropertyBlock = new MaterialPropertyBlock();
            hapticsHelper = new HapticsHelper();
            progressShaderProperty = Shader.PropertyToID("_Progress");

            SetupBuckets(colorBuckets, paintingToolsHandler, syncedSlotColors);
            SetupBuckets(thinnerBuckets, paintingToolsHandler, syncedSlotColors);
        }

        /// <summary>
        /// Calls Stop on every proxy, empties both bucket lists and drops the network handler;
        /// activeBuckets is left as is.
        /// </summary>
        public void Stop()
        {
            foreach (var fillBucket in fillBuckets)
            {
                fillBucket.colliderProxy.Stop();
            }
            
            fillBuckets.Clear();

            foreach (var fillBucket in thinnerBuckets)
            {
                fillBucket.colliderProxy.Stop();
            }
            
            thinnerBuckets.Clear();

            canvasNetworkHandler = null;
        }

        private void SetupBuckets(List<FillBucketData> buckets, PaintingToolsHandler paintingToolsHandler,
            List<SyncedSlotColor> syncedSlotColors)
        {
            for (int i = 0; i < buckets.Count; i++)
            {
                var fillBucket = buckets[i];
                var slotIndex = i;
                fillBucket.slot = slotIndex;
                // slotIndex is copied per iteration because a for loop shares one i across
                // iterations, so each handler keeps its own index.
                fillBucket.colliderProxy.onTriggerEnter += (myCollider, other) => { OnEnterFillBucket(fillBucket, other, slotIndex); };
                fillBucket.colliderProxy.onTriggerExit += (myCollider, other) => { OnExitFillBucket(fillBucket, other, slotIndex); };
                fillBucket.fillBucketCollider.enabled = false;
                fillBucket.holdToConfirmCircle.gameObject.SetActive(false);
                fillBucket.touchingColliders = new List<Collider>();

                if (fillBucket.fillType == FillBucketData.FillType.SelectedColor)
                {
                    // Adding a handler to the slot's SetNewColor means each later SetNewColor call
                    // for that slot also passes the colour to paintingToolsHandler.SetToolColor
                    // for this bucket; thinner buckets get no such handler.
                    syncedSlotColors[fillBucket.GetSlotIndex()].SetNewColor += (color) => { paintingToolsHandler.SetToolColor(fillBucket, color); };
                }
            }
        }
        
        public void Tick()
        {
            //Check how long player is outside fill bucket collider
            foreach (var fillBucket in activeBuckets)
            {
                if (!fillBucket.fillInProgress) continue;

                // The return ends Tick for this frame, so any later buckets and hapticsHelper.Tick
                // wait until the next frame.
                if (fillBucket.targetGrabbable == null || !fillBucket.targetGrabbable.IsLocallyGrabbed)
                {
                    fillBucket.touchingColliders.Clear(); //Could fill with thicker behind to trigger this next frame. So reset to force recounting of touching colliders.
                    ResetFill(fillBucket);
                    return;
                }
                
                fillBucket.fillTimer -= Time.deltaTime;

                // Example: with fillTime 3 and 0.75 s left, 0.75 / 3 = 0.25, so _Progress is 0.75;
                // the clamp holds it at 1 once the timer drops below zero.
                float confirmProgress = 1.0f - Mathf.Clamp01(fillBucket.fillTimer / fillBucket.fillTime);
                var renderer = fillBucket.holdToConfirmCircle;

                // Reading the renderer's block first keeps the values already in it, since one
                // MaterialPropertyBlock is reused for every bucket.
                renderer.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetFloat(progressShaderProperty, confirmProgress);
                renderer.SetPropertyBlock(materialPropertyBlock);

                if (fillBucket.fillTimer <= 0)
                {
                    // Clearing fillInProgress stops the fill from firing again. touchingColliders
                    // is kept, so the canvas must leave the bucket before another fill can start.
                    fillBucket.fillInProgress = false;

                    // The fill goes to activeIndex, the slot given to SetActiveFillBuckets.
                    FillOnCanvasAtSlot(fillBucket, activeIndex);
                    fillBucket.holdToConfirmCircle.gameObject.SetActive(false);
                    
                    tracking.TrackFillBucketUsed(fillBucket.fillType);
                }
            }

            hapticsHelper.Tick();
        }

        private void OnEnterFillBucket(FillBucketData bucket, Collider otherCollider, int index)
        {
            var canvasData = canvasHandler.GetCanvasForSlot(index);
            var grabbableData = canvasData.modelBaseData.grabbable;
            
            // Only the canvas for this bucket's slot counts. IsGrabbed is enough to start a fill,
            // but Tick then needs IsLocallyGrabbed for it to continue.
            if (canvasData.gameObject == otherCollider.gameObject && grabbableData.IsGrabbed)
            {
                var touchingColliders = bucket.touchingColliders;
                // Several colliders on the canvas GameObject may enter. Only the first one starts
                // the fill, and each is counted once, so OnExitFillBucket resets only when the
                // last one leaves.
                if (touchingColliders.Count == 0)
                {
                    //Start fill progress
                    bucket.fillInProgress = true;
                    bucket.fillTimer = bucket.fillTime;
                    bucket.holdToConfirmCircle.gameObject.SetActive(true);
                    // The haptic goes to the hand holding the canvas.
                    bucket.hapticsController = grabbableData.IsHeldInLeft ? RGXR_Device.Left : RGXR_Device.Right;
                    bucket.targetGrabbable = grabbableData;

                    hapticsHelper.StartHaptic(bucket.fillHapticsAmplitude, bucket.hapticsController, bucket.fillTime);                    
                    BowserMotherbrainTriggerHandler.StartFillBucketProcess(bucket.transform);
                }

                if (!touchingColliders.Contains(otherCollider))
                {
                    touchingColliders.Add(otherCollider);
                }
            }
            else if (bucket.fillType == FillBucketData.FillType.Thinner)
            {
                // Reached for any collider that is not the slot's grabbed canvas; a held tool
                // whose tip collider entered a thinner bucket is set to the default colour and
                // tracked as a thinner pick.
                foreach (var heldTool in paintingToolsHandler.heldTools)
                {
                    if (heldTool.tipCollider.gameObject == otherCollider.gameObject)
                    {
                        byte defaultColor = colorManager.GetDefaultColor(); //defaultColor/thinner is always index0

                        syncedSlotColors[heldTool.GetSlotIndex()].SetNewColor(defaultColor);
                        tracking.OnPaintingColorSelected(IPaintingRoomTracking.PaintingRoomSelectColorSource.FromThinner,
                            IPaintingRoomTracking.PaintingRoomSelectColorTool.ByPaintingTool,
                            colorManager.GetColor(defaultColor));
                    }
                }
            }
        }

        private void FillOnCanvasAtSlot(FillBucketData fillBucket, int index)
        {
            byte colorIndex;
            // Colour buckets take the slot's synced colour and add it to the recent colours, while
            // thinner buckets always use colorManager's default.
            if (fillBucket.fillType == FillBucketData.FillType.SelectedColor)
            {
                colorIndex = syncedSlotColors[fillBucket.GetSlotIndex()].GetSyncedColor();
                recentColorsManager.AddNewRecentColor(colorIndex);
            }
            else //thinner
            {
                colorIndex = colorManager.GetDefaultColor(); //this is fixed to default color which is index 0. If ColorData.DEFAULT is changed to something else this needs to change also.
            }

            // History is recorded before FillCanvas changes the canvas, and the same slot and
            // colour index then go to canvasNetworkHandler.SendFill.
            historyManager.RecordFill(canvasHandler.GetCanvasForSlot(index), colorIndex);
            canvasHandler.FillCanvas(index, colorIndex);
            canvasNetworkHandler.SendFill(index, colorIndex);
            BowserMotherbrainTriggerHandler.OnFillBucketActivated(fillBucket.transform.position);
            BowserMotherbrainTriggerHandler.StopFillBucketProgress(fillBucket.transform);
        }

        private void OnExitFillBucket(FillBucketData bucket, Collider otherCollider, int index)
        {
            if (canvasHandler.GetCanvasForSlot(index).gameObject == otherCollider.gameObject)
            {
                var touchingColliders = bucket.touchingColliders;
                if(touchingColliders.Contains(otherCollider))
                {
                    touchingColliders.Remove(otherCollider);
                }
    
                if (touchingColliders.Count == 0)
                {
                    ResetFill(bucket);
                }
            }
        }

        public void SetActiveFillBuckets(int index)
        {
            // Adds to the active buckets rather than replacing them; RemoveActiveFillBuckets
            // empties the list and sets activeIndex to -1.
            activeBuckets.Add(fillBuckets[index]);
            activeBuckets.Add(thinnerBuckets[index]);

            foreach (var fillBucket in activeBuckets)
            {
                fillBucket.fillBucketCollider.enabled = true;
            }
            
            activeIndex = index;
        }

        public void RemoveActiveFillBuckets()
        {
            foreach (var fillBucket in activeBuckets)
            {
                ResetFill(fillBucket);
                fillBucket.fillBucketCollider.enabled = false;
            }
            activeBuckets.Clear();
            activeIndex = -1;
        }

        public void OnCanvasSwitched()
        {
            // Stop fill on all buckets
            foreach (var bucket in activeBuckets)
            {
                // Colliders stay enabled here. ResetFill clears touchingColliders, so a canvas
                // still inside the bucket starts counting afresh on its next trigger enter.
                if(bucket.fillInProgress) ResetFill(bucket);
            }
        }

        private void ResetFill(FillBucketData bucket)
        {
            // Also runs for buckets with no fill under way, from RemoveActiveFillBuckets and
            // OnExitFillBucket. It stops the haptic on the hand stored at the last fill start and
            // clears all runtime fill state.
            hapticsHelper.StopHaptic(bucket.hapticsController);
            BowserMotherbrainTriggerHandler.StopFillBucketProgress(bucket.transform);
            bucket.fillInProgress = false;
            bucket.targetGrabbable = null;
            bucket.holdToConfirmCircle.gameObject.SetActive(false);
            bucket.touchingColliders.Clear();
        }
    }
}
