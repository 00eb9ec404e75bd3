/*
 * Holds a painting tool's cast, stroke, feedback and debug settings plus runtime state for its
 * painting. SetupData must run before painting. It sizes the polygon and fill-point arrays to
 * raycastCount, one slot per raycast, and creates the recent-paint ring buffer, so changing
 * raycastCount later needs another SetupData call. SetDidPaintPreviously, ResetDidPaintPreviously
 * and DidPaintRecently share that buffer and its write index.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using UnityEngine;
    using InspectorToolkit;

    public class PaintingToolData : ToolData
    {
        public int castCount = 1;
        public int raycastCount = 8;
        public float raycastRadius = 0.01f;
        [ConditionalField(nameof(castShape), inverse: false, ToolCastShape.TaperedRectangle)]
        public float raycastAlternativeRadius = 0.01f;
        [ConditionalField(nameof(castShape), inverse: false, ToolCastShape.TaperedRectangle)]
        public Vector2 raycastTaper = Vector2.one;
        public float raycastLength = 0.03f;
        [ConditionalField(nameof(castShape), inverse: false, ToolCastShape.ReverseCone)]
        public float raycastSpreadRadius = 0.01f;
        [Header("Cast Data")]
        public ToolCastShape castShape;
        public bool randomiseFillAngle;
        [ConditionalField(nameof(randomiseFillAngle), inverse: false)]
        public float randomiseFillAngleRange;
        public bool randomiseCastDirection;
        [ConditionalField(nameof(randomiseCastDirection), inverse: false)]
        public float randomiseCastDirectionAngle = 3.0f;
        [ConditionalField(nameof(randomiseCastDirection), inverse: false)]
        public AnimationCurve randomiseCastDirectionFalloff = AnimationCurve.Constant(0,1,1);
        [ConditionalField(nameof(randomiseCastDirection), inverse: false)]
        public AnimationCurve randomiseCastSpreadFillFalloff = AnimationCurve.Constant(0,1, 1);
        public PolygonReconstructType polygonReconstructType = PolygonReconstructType.AddAllOpposite;
        /// <summary>
        /// One entry per raycast; the length matches raycastCount as of the last SetupData call.
        /// </summary>
        [NonSerialized] public PolygonPoint[] polygonPoints;

        [NonSerialized] public Vector2[] fillPolygonPoints;
        [NonSerialized] public Vector2[] lastFillPolygonPoints;
        [Header("Stroke")]
        public bool strokeEnabled = true;
        [Tooltip("Maximum amount of stroke re-casts. Higher value = more raycasts, less performance")]
        public int maxStrokeRecastCount = 6;
        [Tooltip("If brush distance is over radius * strokeRadiusScale then it strokes. Should be 1 or less. Too small will cause 'lag' due to stroke count exceeding maxStrokeCount.")]
        public float strokeDistanceRadiusScale = 0.33f;
        [Tooltip("Distance in UV space to lerp fill polygon. Small values = more fill calls")]
        public float strokeLerpPolygonStep = 0.005f;
        [Tooltip("If lerping fill polygons in stroke and distance (in UV space) is over this, then skip the lerp - it's too far")]
        public float skipStrokeLerpPolygonThreshold = 0.025f;
        [Header("Feedback")]
        public bool canvasResistanceEnabled;
        [Header("Debug")]
        public bool drawRuntimeDebug;
        public bool drawGizmos;
        public bool logFillPolygon;

        /// <summary>
        /// Runtime state, not serialized with the component, so it starts at default values in each
        /// session.
        /// </summary>
        [NonSerialized] public Vector3 lastPaintPosition;
        [NonSerialized] public Quaternion lastPaintRotation;
        [NonSerialized] public PaintOperationData paintOperationData;
        [NonSerialized] public PaintingToolOperationData toolOperationData;

        [NonSerialized] public bool wasToolInContact;
        [NonSerialized] public float previousToolPressure;

        [NonSerialized] public float smoothDistance;
        [NonSerialized] public float targetSmoothDistance;

        /// <summary>
        /// Ring buffer of the last PREVIOUS_PAINT_BUFFER_SIZE paint results; the index points at
        /// the slot to overwrite next, which holds the oldest result.
        /// </summary>
        private bool[] didPaintPreviouslyFrameBuffer;
        private int didPaintPreviouslyFrameBufferIndex;
        /// <summary>
        /// The buffer size sets what counts as recent: the last five recorded calls.
        /// </summary>
        private const int PREVIOUS_PAINT_BUFFER_SIZE = 5;

        public override void SetupData() {
            base.SetupData();
            polygonPoints = new PolygonPoint[raycastCount];

            for (int i = 0; i < raycastCount; i++) {
                polygonPoints[i] = new PolygonPoint();
            }

            fillPolygonPoints = new Vector2[raycastCount];
            lastFillPolygonPoints = new Vector2[raycastCount];
            paintOperationData = new PaintOperationData() { fillUVPoints = new Vector2[raycastCount] };
            didPaintPreviouslyFrameBuffer = new bool[PREVIOUS_PAINT_BUFFER_SIZE];
        }

        /// <summary>
        /// Example: with the index at 4, the value goes into slot 4 and the index wraps to 0.
        /// </summary>
        public void SetDidPaintPreviously(bool didPaint) {
            didPaintPreviouslyFrameBuffer[didPaintPreviouslyFrameBufferIndex] = didPaint;
            didPaintPreviouslyFrameBufferIndex = (didPaintPreviouslyFrameBufferIndex+1)%PREVIOUS_PAINT_BUFFER_SIZE;
        }

        /// <summary>
        /// Passing true makes DidPaintRecently report true until five false values have been
        /// written.
        /// </summary>
        public void ResetDidPaintPreviously(bool resetToValue = false) {
            for (int i = 0; i < PREVIOUS_PAINT_BUFFER_SIZE; i++) {
                didPaintPreviouslyFrameBuffer[i] = resetToValue;
            }

            didPaintPreviouslyFrameBufferIndex = 0;
        }

        /// <summary>
        /// True if any of the last five recorded results painted, so one painted frame keeps it
        /// true through the next four false writes.
        /// </summary>
        public bool DidPaintRecently() {
            foreach (var didPaintPreviously in didPaintPreviouslyFrameBuffer) {
                if (didPaintPreviously) {
                    return true;
                }
            }
            return false;
        }

        [ContextMenu("Randomise Color")]
        private void RandomiseColor() {
            // Random.Range with int arguments excludes the upper bound, so the value is 0 to 255
            // and the byte cast never wraps.
            debugChangeColor?.Invoke(this, (byte)UnityEngine.Random.Range(0,256));
        }
    }
}
