/*
 * Component that holds a paint brush reference and a spin speed; its Setup call only stores the
 * tools handler and synced colour slot list it is given.
 */
namespace Bowser.PaintingRoom
{
    using UnityEngine;
    using System.Collections.Generic;

    public class PaintBrushMoveTest : MonoBehaviour
    {
        public PaintingToolData paintBrush;
        public float spinSpeed = 90f;
        private PaintingToolsHandler paintingToolsHandler;
        private List<SyncedSlotColor> syncedColorSlots;

        public void Setup(PaintingToolsHandler paintingToolsHandler, List<SyncedSlotColor> syncedColorSlots)
        {
            this.paintingToolsHandler = paintingToolsHandler;
            this.syncedColorSlots = syncedColorSlots;
        }
    }
}
