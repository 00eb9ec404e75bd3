/*
 * Runs a standalone painting scene with one canvas and no networking or history. The component
 * itself serves as tool handler, history recorder and color sync. Awake builds the managers in
 * dependency order, and Update ticks painting before the texture update within each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class EdgePaintingTestManager : MonoBehaviour, IPaintingToolsHandler, IHistoryManager, ISyncedSlotColor
    {
        public CanvasData canvasData;
        public PaintingToolData leftHandPaintingToolData;
        public PaintingToolData rightHandPaintingToolData;
        [Header("Config")]
        public PaintingData paintingData;
        public CanvasSizeData canvasSizeData;
        public ColorData colorData;
        public TextureUpdateData textureUpdateData;

        private CanvasHandler canvasHandler;
        private ColorManager colorManager;
        private RecentColorsManager recentColorsManager;
        PaintingManager paintingManager;
        TextureUpdateManager textureUpdateManager;
        private void Awake()
        {
            leftHandPaintingToolData?.SetupData();
            rightHandPaintingToolData?.SetupData();
            // Patch sizes must be computed before CanvasHandler and TextureUpdateManager are built
            // from canvasSizeData.
            canvasSizeData.SetupValues();
            colorManager = new ColorManager(colorData);
            canvasHandler = new CanvasHandler(canvasSizeData, colorManager, 4);
            recentColorsManager = new RecentColorsManager(colorManager);
            recentColorsManager.LoadRecentColors(8);
            textureUpdateManager = new TextureUpdateManager(textureUpdateData, canvasSizeData, canvasHandler);

            // The canvas is placed in slot 0 and made active before PaintingManager is
            // constructed.
            canvasHandler.AddInstanceAtSlot(canvasData, 0);
            canvasHandler.SetActiveCanvas(canvasData);
            // The same object stands in for all four synced slot colors, and each reports color
            // index 8.
            var colorSyncs = new List<ISyncedSlotColor> {
                this,
                this,
                this,
                this
            };
            paintingManager = new PaintingManager(paintingData, canvasSizeData, this, canvasHandler, colorManager, this, colorSyncs, recentColorsManager);
        }
        private void Update()
        {
            paintingManager.Tick();
            textureUpdateManager.Tick();
        }
        byte ISyncedSlotColor.GetSyncedColor() => 8;
        PaintingToolData IPaintingToolsHandler.LeftHandPaintingTool => leftHandPaintingToolData;
        PaintingToolData IPaintingToolsHandler.RightHandPaintingTool => rightHandPaintingToolData;
        /// <summary>
        /// History calls are accepted and ignored, so nothing is recorded.
        /// </summary>
        void IHistoryManager.Tick(float deltaTime) { }
        void IHistoryManager.SetActiveToolToRecord(PaintingToolData paintingToolData) { }
        void IHistoryManager.RecordFillPixel(int x, int y, byte colorIndex, CanvasData canvasData) { }
    }
}
