/*
 * Paints onto a runtime texture by casting a cone of rays from a brush tip each physics step,
 * turning the surface hits into a pixel-space polygon and filling the pixels inside it. Cast fires
 * a centre ray, and CastCone collects ring hits near that ray's hit in UV space and may add a
 * mirrored point. FillPolygon then scans the polygon's bounding box with an even-odd point test.
 * When the tip has moved farther than a fraction of the radius since the last painted step,
 * FixedUpdate repeats the cast along interpolated poses as strokeMode selects. The texture is
 * uploaded only on steps that painted.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using UnityEngine;

    public class PaintBrushTipTest : MonoBehaviour
    {
        /// <summary>
        /// Number of rays around the cone and the capacity of the polygon buffers; OnValidate keeps
        /// it at least 4, and the buffers are sized from it once in Awake.
        /// </summary>
        public int raycastCount = 8;
        /// <summary>
        /// Radius of the ring the cone rays start from; it also sets the stroke spacing through
        /// strokeRadiusScale.
        /// </summary>
        public float radius = 1.0f;
        /// <summary>
        /// Reach of the centre ray; every cone ray aims at the point this far ahead of the origin.
        /// </summary>
        public float raycastLength = 1.0f;
        public Transform raycastOrigin;
        public Renderer targetRenderer;
        /// <summary>
        /// Width and height of the painted texture, and the factor from UV (0 to 1) to pixel
        /// coordinates, so UV 0.25 becomes pixel 256 at 1024.
        /// </summary>
        public int textureResolution = 1024;

        [Tooltip("If raycast is too far in UV space from the center raycast it is not used to paint. This value controls that cutoff distance.")]
        public float maxUVDistance = 0.02f;

        public StrokeMode strokeMode = StrokeMode.LaggyButSmooth;
        /// <summary>
        /// UV distance covered by each interpolated polygon copy, and the smallest centre movement
        /// at which copies are made.
        /// </summary>
        public float interpolateStrokeFillPolygonsDistanceStep = 0.005f;
        /// <summary>
        /// Centre movement in UV at or above which no copies are made between two casts.
        /// </summary>
        public float interpolateStrokeFillPolygonsSkipDistance = 0.025f;
        /// <summary>
        /// In SmoothButInterpolateFillPolygons this caps the stroke count; in LaggyButSmooth the
        /// loop stops after maxStrokeCount + 1 casts and leaves the rest of the path to later
        /// steps.
        /// </summary>
        public int maxStrokeCount = 8;
        [Tooltip("If brush distance is over radius * strokeRadiusScale then it strokes. Should be 1 or less. Too small will cause 'lag' due to stroke count exceeding maxStrokeCount.")]
        public float strokeRadiusScale = 0.33f;

        [Header("Settings")]
        public LayerMask paintLayerMask;

        [Header("Debug")]
        public bool drawGizmos = false;
        public bool drawRuntimeDebug = false;

        /// <summary>
        /// A polygon needs at least three corners to enclose pixels; fewer hits paint nothing.
        /// </summary>
        private const int MIN_POINTS_IN_POLYGON = 3;

        private Material materialInstance;
        private Texture2D rendererTexture;

        /// <summary>
        /// Reused buffer of cone hits in ring order; CastCone may insert one extra mirrored point.
        /// </summary>
        private PolygonPoint[] polygonPoints;
        /// <summary>
        /// Scratch pixel-space corners, written by Cast and overwritten by each interpolated copy.
        /// </summary>
        private Vector2[] fillPolygonPoints;

        /// <summary>
        /// True only when the previous step painted; strokes bridge from lastPaintPosition only in
        /// that case.
        /// </summary>
        private bool didPaintPreviously = false;
        private Vector3 lastPaintPosition;
        private Quaternion lastPaintRotation;

        /// <summary>
        /// Result of the latest Cast; its fillUVPoints hold pixel coordinates, while centerUV stays
        /// in 0 to 1 UV.
        /// </summary>
        private PaintOperationData paintOp;

        /// <summary>
        /// Off casts once per step. LaggyButSmooth casts along the path but stops early and carries
        /// the rest forward. SmoothButInterpolateFillPolygons caps the casts and fills copies of
        /// the previous polygon stepping towards each new one.
        /// </summary>
        public enum StrokeMode
        {
            Off,
            LaggyButSmooth,
            SmoothButInterpolateFillPolygons,
        }

        private void Awake()
        {
            // Reading material gives this renderer its own material instance, so the new texture
            // does not reach other renderers that share the original material.
            materialInstance = targetRenderer.material;
            // RGBA32 with no mipmaps; pixels are written with SetPixel and uploaded in
            // UpdateTextures.
            rendererTexture = new Texture2D(textureResolution, textureResolution, TextureFormat.RGBA32, false);
            materialInstance.mainTexture = rendererTexture;
            targetRenderer.material = materialInstance;
            CreateDataStructures();
        }

        private void OnValidate()
        {
            // Keeps at least four rays, above the three hits a polygon needs.
            raycastCount = Mathf.Max(4, raycastCount);
        }

        private void CreateDataStructures()
        {
            // Entries are created once and reused by every Cast.
            polygonPoints = new PolygonPoint[raycastCount];
            for (int i = 0; i < raycastCount; i++)
            {
                polygonPoints[i] = new PolygonPoint();
            }
            fillPolygonPoints = new Vector2[raycastCount];
            paintOp = new PaintOperationData()
            {
                fillUVPoints = new Vector2[raycastCount]
            };
        }

        /// <summary>
        /// Runs on the physics step, so casting follows the physics rate rather than the frame
        /// rate.
        /// </summary>
        private void FixedUpdate()
        {
            Vector3 position = raycastOrigin.position;
            Quaternion rotation = raycastOrigin.rotation;

            bool paintedSomething = false, doStroke = false;
            int strokeCount = 0;

            // The hue cycles once per second of game time, at full saturation and value.
            var color = Color.HSVToRGB(Mathf.Repeat(Time.time, 1), 1, 1);

            if (strokeMode != StrokeMode.Off && didPaintPreviously)
            {
                float distance = Vector3.Distance(lastPaintPosition, position);
                // Example: radius 1 and scale 0.33 give a cutoff of 0.33, and a move of 1.0 then
                // gives ceil(3.03) = 4 strokes, at t = 0, 1/3, 2/3 and 1.
                float strokeDistanceCutoffToContinue = radius * strokeRadiusScale;
                if (distance > strokeDistanceCutoffToContinue)
                {
                    // This line is reached only when distance exceeds the cutoff, so strokeCount
                    // is at least 2 at this point.
                    strokeCount = Mathf.CeilToInt(distance / strokeDistanceCutoffToContinue);
                    doStroke = true;
                }

                if (strokeMode == StrokeMode.SmoothButInterpolateFillPolygons && strokeCount > maxStrokeCount)
                {
                    strokeCount = maxStrokeCount;
                }
            }

            // A single cast at the current pose. Cast fills the polygon itself and copies its
            // pixel corners into paintOp, which is filled here as well.
            if (strokeMode == StrokeMode.Off || !doStroke)
            {
                Cast(position, rotation, color, ref paintOp);
                paintedSomething = paintOp.willPaint;
                if (paintOp.willPaint)
                {
                    FillPolygon(paintOp.fillUVPoints, paintOp.fillUVPointCount, color);
                }
            }
            else
            {
                // Holds the previous stroke's polygon in its own array so that the interpolation
                // can copy it.
                PaintOperationData lastPaintOp = new PaintOperationData()
                {
                    fillUVPoints = new Vector2[raycastCount]
                };
                for (int i = 0; i < strokeCount; i++)
                {
                    // t runs from 0 at the last painted pose to 1 at the current one.
                    float t = (float)i / (strokeCount - 1);
                    Vector3 strokePositionLerp = Vector3.Lerp(lastPaintPosition, position, t);
                    Quaternion strokeRotationLerp = Quaternion.Slerp(lastPaintRotation, rotation, t);

                    // The check comes before Cast, so casts run for i = 0 to maxStrokeCount. The
                    // pose reached at i = maxStrokeCount + 1 becomes position, which is saved as
                    // lastPaintPosition if this step painted, so the next step resumes from there.
                    if (strokeMode == StrokeMode.LaggyButSmooth && i > maxStrokeCount)
                    {
                        // if we have too many stroke iterations then predict our remaining tip movement to as if we had
                        // finished the for loop based on our last stroke.
                        position = strokePositionLerp;
                        rotation = strokeRotationLerp;
                        break;
                    }

                    Cast(strokePositionLerp, strokeRotationLerp, color, ref paintOp);

                    // Accumulates over the whole stroke: one hit anywhere in it counts as painting
                    // for this step.
                    paintedSomething |= paintOp.willPaint;

                    // if the brush tip movement covered an abnormally large distance - then interpolate to cover all that distance
                    // by interpolating the fill polygons between the 2 paint operations as a smoothing passthrough.
                    if (
                        strokeMode == StrokeMode.SmoothButInterpolateFillPolygons &&
                        i > 0 &&
                        paintedSomething &&
                        lastPaintOp.willPaint)
                    {
                        float distance = Vector2.Distance(lastPaintOp.centerUV, paintOp.centerUV);

                        // per frame the brush must cover a distance above interpolateStrokeFillPolygonsDistanceStep
                        // or else interpolating becomes a waste.
                        if (distance > interpolateStrokeFillPolygonsDistanceStep &&
                            // the distance between this paint operation and last must not exceed this distance or else the
                            // brush movement caused a 'teleport' and we don't want to interpolate it.
                            distance < interpolateStrokeFillPolygonsSkipDistance)
                        {
                            // Example: a centre move of 0.012 with a step of 0.005 gives
                            // floor(2.4) + 1 = 3 copies.
                            int interpolateSteps = Mathf.FloorToInt(distance / interpolateStrokeFillPolygonsDistanceStep) + 1;

                            // calculate the distance from the last paintOps uv position and the current one to figure out how
                            // far to interpolate the polygon.
                            Vector2 uvDiff = textureResolution * ((paintOp.centerUV - lastPaintOp.centerUV) / interpolateSteps);

                            // Centres are in UV but polygon corners are in pixels, so the offset
                            // is scaled by textureResolution. At 1024, a 0.012 move split into 3
                            // steps gives about 4.1 pixels per step, and j = 0 redraws the
                            // previous polygon in place.
                            for (int j = 0; j < interpolateSteps; j++)
                            {
                                // The last copy lands one step short of the current polygon,
                                // which Cast has already drawn.
                                float interpolateStep = j;
                                for (int k = 0; k < lastPaintOp.fillUVPointCount; k++)
                                {
                                    fillPolygonPoints[k] = lastPaintOp.fillUVPoints[k] + interpolateStep * uvDiff;
                                }
                                FillPolygon(fillPolygonPoints, lastPaintOp.fillUVPointCount, color);
                            }
                        }
                    }

                    if (paintOp.willPaint)
                    {
                        FillPolygon(paintOp.fillUVPoints, paintOp.fillUVPointCount, color);
                    }

                    // A struct copy that keeps its own fillUVPoints array, so the next Cast
                    // leaves lastPaintOp's points intact.
                    Vector2[] lastFillUVPoints = lastPaintOp.fillUVPoints;
                    lastPaintOp = paintOp;
                    lastPaintOp.fillUVPoints = lastFillUVPoints;
                    Array.Copy(paintOp.fillUVPoints, lastFillUVPoints, paintOp.fillUVPointCount);
                }
            }

            // Apply uploads all of this step's pixel changes at once rather than once per fill.
            if (paintedSomething)
            {
                UpdateTextures();
            }
            if (paintedSomething)
            {
                // Kept only when painting happened; otherwise didPaintPreviously becomes false and
                // the next step casts once, with no stroke.
                lastPaintPosition = position;
                lastPaintRotation = rotation;
            }

            didPaintPreviously = paintedSomething;

        }

        private void UpdateTextures()
        {
            // Uploads the CPU pixels to the GPU without updating mipmaps, and keeps the texture
            // readable for later SetPixel calls.
            rendererTexture.Apply(false, false);
        }


        /// <summary>
        /// Casts the centre ray, builds the cone polygon and fills it; paintOperationData gets the
        /// pixel corners and centre UV only when pixels were filled.
        /// </summary>
        private void Cast(Vector3 position, Quaternion rotation, Color color, ref PaintOperationData paintOperationData)
        {
            Vector3 forward = rotation * Vector3.forward;
            if (Physics.Raycast(
                position, forward, out RaycastHit centerHit, raycastLength, paintLayerMask,
                QueryTriggerInteraction.Ignore
            ) == false)
            {
                // A miss on the centre ray paints nothing and leaves the rest of
                // paintOperationData unchanged.
                paintOperationData.willPaint = false;
                return;
            }
            Vector3 right = rotation * Vector3.right;
            // The apex every cone ray aims at, on the forward axis at the centre ray's full
            // length.
            Vector3 tipPosition = position + forward * raycastLength;

            int polygonPointCount = CastCone(polygonPoints, position, forward, right, tipPosition, centerHit);

            if (polygonPointCount >= MIN_POINTS_IN_POLYGON)
            {
                if (drawRuntimeDebug)
                {
                    for (int i = 0; i < polygonPointCount; i++)
                    {
                        var p0 = polygonPoints[i];
                        var p1 = polygonPoints[(i + 1) % polygonPointCount];
                        Debug.DrawLine(p0.worldSpacePosition, p1.worldSpacePosition, Color.blue);
                    }
                }

                // The hits' UVs are scaled to pixels; the corners keep CastCone's ring order,
                // which defines the outline's edges.
                for (int i = 0; i < polygonPointCount; i++)
                {
                    Vector2 textureCoord = polygonPoints[i].textureCoord;
                    fillPolygonPoints[i] = new Vector2(
                        textureCoord.x * textureResolution,
                        textureCoord.y * textureResolution
                    );
                }

                // willPaint follows whether any pixel was filled, not just whether a polygon
                // formed.
                if (FillPolygon(fillPolygonPoints, polygonPointCount, color))
                {
                    paintOperationData.willPaint = true;
                    paintOperationData.fillUVPointCount = polygonPointCount;
                    paintOperationData.centerUV = centerHit.textureCoord;
                    Array.Copy(fillPolygonPoints, paintOperationData.fillUVPoints, polygonPointCount);
                }
                else
                {
                    paintOperationData.fillUVPointCount = 0;
                    paintOperationData.willPaint = false;
                }
            }
            else
            {
                // With fewer than three corners nothing is filled, and fillUVPointCount is left
                // unchanged on this path.
                paintOperationData.willPaint = false;
            }
        }

        /// <summary>
        /// Returns true when at least one integer pixel coordinate inside the polygon was written.
        /// </summary>
        private bool FillPolygon(Vector2[] points, int pointCount, Color color)
        {
            // basic algorithm to find min and max values of x and y for the box describing a polygon
            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;
            for (int i = 0; i < pointCount; i++)
            {
                Vector2 transformedPoint = points[i];
                if (transformedPoint.x < minX)
                {
                    minX = transformedPoint.x;
                }
                if (transformedPoint.y < minY)
                {
                    minY = transformedPoint.y;
                }
                if (transformedPoint.x > maxX)
                {
                    maxX = transformedPoint.x;
                }
                if (transformedPoint.y > maxY)
                {
                    maxY = transformedPoint.y;
                }
            }
            // given min and max values create the boundaries of a box that describes the smallest box that can
            // encapsulate the polygon
            int fillMinX = Mathf.FloorToInt(minX);
            int fillMinY = Mathf.FloorToInt(minY);
            int fillMaxX = Mathf.CeilToInt(maxX);
            int fillMaxY = Mathf.CeilToInt(maxY);

            // iterating over each square (integer) pixel in UV space within the bounding box - if we're inside the 
            // bounding box check if we're also within the polygon itself. if we are - fill the color into the raw
            // pixel color data that will be used to create the final texture.

            // a more efficient method would be to 'stitch' together an array of coordinates describing the contour of the
            // visible polygon (by moving each raycast index to its next neighbor according to angle) and then iterating over this
            // shape for filling instead of basing it off of the min/max coordinates.
            bool painted = false;
            // Upper bounds are exclusive: corners spanning x 10.2 to 13.7 give a box of 10 to 14,
            // so x 10 to 13 are tested, each at its integer corner point.
            for (int y = fillMinY; y < fillMaxY; y++)
            {
                for (int x = fillMinX; x < fillMaxX; x++)
                {
                    if (IsPointInPolygon(new Vector2Int(x, y), points, pointCount))
                    {
                        painted = FillPixel(x, y, color);
                    }
                }
            }
            return painted;
        }

        /// <summary>
        /// Always reports success, so FillPolygon's result tracks only whether some pixel passed
        /// the polygon test.
        /// </summary>
        private bool FillPixel(int x, int y, Color color)
        {
            rendererTexture.SetPixel(x, y, color);
            return true;
        }

        /// <summary>
        /// Fires raycastCount rays from a ring of the given radius around position, each aimed at
        /// tipPosition and limited to that distance, so together they form a cone. Kept hits are
        /// stored in ring order, and their count is returned.
        /// </summary>
        private int CastCone(PolygonPoint[] polygonPoints, Vector3 position, Vector3 forward, Vector3 right, Vector3 tipPosition, RaycastHit centerHit)
        {
            int hitCount = 0;
            // Example: 8 rays give 45 degree steps, at 0, 45 and so on up to 315 degrees around
            // forward.
            float angleStep = 360f / raycastCount;
            for (int i = 0; i < raycastCount; i++)
            {
                float angle = angleStep * i;

                Vector3 spinnedRight = Quaternion.AngleAxis(angle, forward) * right * radius;

                Vector3 coneCenterPos = position + spinnedRight;
                Vector3 distance = tipPosition - coneCenterPos;
                Vector3 direction = distance.normalized;
                float magnitude = distance.magnitude;

                RaycastHit hit;
                // Each ray's length is the distance to the apex, so hits beyond the apex are not
                // reported.
                if (Physics.Raycast(coneCenterPos, direction, out hit, magnitude, paintLayerMask, QueryTriggerInteraction.Ignore))
                {
                    TryAddPolygonPoint(polygonPoints, hit, centerHit, angle, ref hitCount);

                    if (drawRuntimeDebug)
                    {
                        Debug.DrawLine(coneCenterPos, hit.point, Color.green);
                    }
                }
            }

            // The mirrored point is added only for a partial ring with at least three hits.
            // Requiring hitCount to be below raycastCount also leaves a free slot for the insert
            // below.
            if (hitCount >= MIN_POINTS_IN_POLYGON && hitCount < raycastCount)
            {
                // Calculate center of valid hits
                Vector3 centerOfPoints = Vector3.zero;
                Vector2 centerOfPointsUVs = Vector2.zero;
                for (int i = 0; i < hitCount; i++)
                {
                    centerOfPoints += polygonPoints[i].worldSpacePosition;
                    centerOfPointsUVs += polygonPoints[i].textureCoord;

                    if (drawRuntimeDebug)
                    {
                        float t = (float)i / hitCount;
                        Debug.DrawLine(polygonPoints[i].worldSpacePosition, polygonPoints[i].worldSpacePosition - forward * radius, new Color(t, t, t, 1.0f));
                    }
                }
                centerOfPoints /= hitCount;
                centerOfPointsUVs /= hitCount;

                Vector3 center = centerHit.point;
                Vector3 diff = centerOfPoints - center;
                // A 180 degree turn about forward reflects the offset through the centre ray's
                // axis, placing the point opposite the average of the kept hits.
                Vector3 mirroredDiff = Quaternion.AngleAxis(180, forward) * diff;
                Vector3 mirroredPoint = center + mirroredDiff;


                Vector2 centerUV = centerHit.textureCoord;
                Vector2 differenceUV = centerOfPointsUVs - centerUV;
                // A 180 degree turn about the z axis negates the UV offset: centre (0.5, 0.5) with
                // average (0.51, 0.5) mirrors to (0.49, 0.5).
                Vector2 mirroredUVDiff = (Vector2)(Quaternion.AngleAxis(180, Vector3.forward) * differenceUV);
                Vector2 mirroredUV = centerUV + mirroredUVDiff;

                // If the mirrored UV already lies inside the hit polygon, it is dropped.
                bool isInPolygon = IsPointInPolygonOfPolygonPoints(mirroredUV, polygonPoints, hitCount);

                if (drawRuntimeDebug)
                {
                    Debug.DrawLine(position, centerOfPoints, Color.black);
                    Debug.DrawLine(position, mirroredPoint, isInPolygon ? Color.red : Color.cyan);
                }
                if (isInPolygon == false)
                {
                    // Atan2 gives -180 to 180 degrees and Repeat maps the result to 0 to 360, the
                    // range of the stored ring angles; the example offset (-0.01, 0) gives 180.
                    float mirroredAngle = Mathf.Repeat(Mathf.Atan2(mirroredUVDiff.y, mirroredUVDiff.x) * Mathf.Rad2Deg, 360);
                    int insertIndex = -1;
                    bool overMirror = false;
                    // Finds the first point at or past mirroredAngle that comes after at least one
                    // point below it; if there is none, the point is appended.
                    for (int i = 0; i < hitCount; i++)
                    {
                        if (polygonPoints[i].angleFromCenter < mirroredAngle)
                        {
                            overMirror = true;
                        }
                        else if (overMirror)
                        {
                            insertIndex = i;
                            break;
                        }
                    }
                    if (insertIndex != -1)
                    {
                        // Shifts points up one slot, from the end down to insertIndex + 1; index
                        // hitCount is valid because hitCount is below raycastCount.
                        for (int i = hitCount; i > insertIndex; i--)
                        {
                            polygonPoints[i].Copy(polygonPoints[i - 1]);
                        }
                    }
                    else
                    {
                        insertIndex = hitCount;
                    }
                    polygonPoints[insertIndex].worldSpacePosition = mirroredPoint;
                    polygonPoints[insertIndex].textureCoord = mirroredUV;
                    polygonPoints[insertIndex].angleFromCenter = mirroredAngle;
                    hitCount++;
                }
            }
            return hitCount;
        }

        /// <summary>
        /// Keeps a hit only when its UV lies within maxUVDistance of the centre hit. The comparison
        /// uses squared lengths, so the default 0.02 is checked as 0.0004.
        /// </summary>
        private void TryAddPolygonPoint(PolygonPoint[] polygonPoints, RaycastHit hitToAdd, RaycastHit centerHit, float angleFromCenter, ref int count)
        {
            float sqrDistance = (centerHit.textureCoord - hitToAdd.textureCoord).sqrMagnitude;
            if (sqrDistance < maxUVDistance * maxUVDistance)
            {
                polygonPoints[count].Setup(hitToAdd);
                polygonPoints[count].angleFromCenter = angleFromCenter;
                count++;
            }
        }

        /// <summary>
        /// Even-odd crossing test. Each edge that straddles the test y, with its lower end
        /// excluded, toggles the result when its crossing x lies left of the point, so an odd count
        /// means inside. Straddling edges have ends at different y, so the division is never by
        /// zero.
        /// </summary>
        public static bool IsPointInPolygon(Vector2 testPoint, Vector2[] polygon, int polygonLength)
        {
            bool result = false;
            int j = polygonLength - 1;

            for (int i = 0; i < polygonLength; i++)
            {
                if ((polygon[i].y < testPoint.y && polygon[j].y >= testPoint.y) ||
                    (polygon[j].y < testPoint.y && polygon[i].y >= testPoint.y))
                {
                    if (polygon[i].x + (testPoint.y - polygon[i].y) / (polygon[j].y - polygon[i].y) * (polygon[j].x - polygon[i].x) < testPoint.x)
                    {
                        result = !result;
                    }
                }

                j = i;
            }

            return result;
        }
        /// <summary>
        /// Same crossing test as IsPointInPolygon, reading each point's textureCoord.
        /// </summary>
        public static bool IsPointInPolygonOfPolygonPoints(Vector2 testPoint, PolygonPoint[] polygon, int polygonLength)
        {
            bool result = false;
            int j = polygonLength - 1;

            for (int i = 0; i < polygonLength; i++)
            {
                if ((polygon[i].textureCoord.y < testPoint.y && polygon[j].textureCoord.y >= testPoint.y) ||
                    (polygon[j].textureCoord.y < testPoint.y && polygon[i].textureCoord.y >= testPoint.y))
                {
                    if (polygon[i].textureCoord.x + (testPoint.y - polygon[i].textureCoord.y) / (polygon[j].textureCoord.y - polygon[i].textureCoord.y) * (polygon[j].textureCoord.x - polygon[i].textureCoord.x) < testPoint.x)
                    {
                        result = !result;
                    }
                }

                j = i;
            }

            return result;
        }
    }
}
