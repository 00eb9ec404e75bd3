using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class CanvasData : MonoBehaviour
    {
        /// <summary>
        /// Returned by GetSlotForCanvas when the canvas holds no slot.
        /// </summary>
        public const int NO_CANVAS = -1;

        public Renderer canvasRenderer;
        public MeshCollider canvasCollider;
        public Vector3 miniatureScale = Vector3.one * 0.06f;
        public float miniatureCenterOffset = 0.5f;
        public MeshFilter meshFilter;
        public GameObject grabCollider;
        public PaintingModelType modelType;

        // INFO: Using a System.NonSerialized attribute, makes these exempt from serialization
        [System.NonSerialized]
        public int id;
        [System.NonSerialized]
        public ModelBaseData modelBaseData;
        [System.NonSerialized]
        public Material material;
        [System.NonSerialized]
        public RenderTexture canvasTexture;
        [System.NonSerialized]
        public Texture2D[] patchTextures;
        [System.NonSerialized]
        public byte[][] patchCanvasData;
        [System.NonSerialized]
        public Color32[][] patchColorData;
        /// <summary>
        /// Null means the canvas has no single fill colour; a value marks it as filled with that
        /// palette index.
        /// </summary>
        [System.NonSerialized]
        public byte? fillCanvasColorIndex;
        [System.NonSerialized]
        public Color32 fillCanvasColor;
        [System.NonSerialized]
        public bool isLoaded;
        [System.NonSerialized]
        public bool initiateCanvasComplete;

        // Draw means actual visual textures updates need to be processed
        [System.NonSerialized]
        public bool[] dirtyPatchesDraw;

        // Process means we need to prepare textures for draw or save.
        // Health check of non-fill canvas data will increment toward process.
        [System.NonSerialized]
        public bool[] dirtyPatchesProcess;

        // Save clean will iterate the values of these array toward full save or modification collection.
        // Saved full canvases will not use these values and will save the patches directly.
        // A canvas in full save state can make the patch level dirty if color data changes.
        // A canvas will also toggle back to full save should all patch colors match a fill color.
        [System.NonSerialized]
        public bool dirtyCanvasFullSave;
        [System.NonSerialized]
        public bool[] dirtyPatchesSave;

        /// <summary>
        /// True only while fillCanvasColorIndex holds a value.
        /// </summary>
        public bool CanFillCanvas { get { return fillCanvasColorIndex != null; } }

        /// <summary>
        /// These three properties throw if read before the canvas is initiated, since the flag
        /// arrays are only allocated then.
        /// </summary>
        public bool HasDirtyDrawPatches {
            get {
                foreach (bool isDirty in dirtyPatchesDraw) {
                    if (isDirty) { return true; }
                }
                return false;
            }
        }
        
        public bool HasDirtyProcessPatches {
            get {
                foreach (bool isDirty in dirtyPatchesProcess) {
                    if (isDirty) { return true; }
                }
                return false;
            }
        }

        public bool HasDirtySavePatches {
            get {
                foreach (bool isDirty in dirtyPatchesSave) {
                    if (isDirty) { return true; }
                }
                return false;
            }
        }
    }
}
