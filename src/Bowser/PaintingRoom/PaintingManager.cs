/*
 * Turns each hand tool's pose into filled pixels on the active canvas. Tick advances the history
 * manager and then each hand's tool. For a tool, Cast fires a centre ray plus a ring or rectangle
 * of shape rays, keeps hits whose UV is near the centre hit's UV, can rebuild missing points, and
 * converts the polygon to pixel coordinates. FillPolygon then scan-fills it through FillPixel,
 * which records history before each write. When a tool moves far between ticks, intermediate poses
 * are cast and each consecutive pair of polygons is filled as one convex hull, so the stroke has
 * no gaps.
 */
using Bowser;
using Bowser.SeatSystem;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using UnityEngine;
using Random = UnityEngine.Random;

namespace Bowser.PaintingRoom
{
    public class PaintingManager : LocalPlayer.IHandOverrideController
    {
        // Models
        private PaintingData paintingData;
        private CanvasSizeData canvasSizeData;
        private IPaintingToolsHandler paintingToolsHandler;
        private CanvasHandler canvasHandler;
        private ColorManager colorManager;
        private IHistoryManager historyManager;
        /// <summary>
        /// Indexed by each tool's slot index to get the palette color index that tool paints with.
        /// </summary>
        private List<ISyncedSlotColor> syncedSlotColors;
        private RecentColorsManager recentColorsManager;

        // Other
        private List<Vector2> convexHullSourcePoints;
        /// <summary>
        /// Scratch buffers for stroke merging, kept across calls so interpolation does not allocate
        /// per step; the source list is cleared before each use.
        /// </summary>
        private ConvexHull.CircularList<Vector2> convexHullOutputPoints;

        public PaintingManager(PaintingData paintingData, CanvasSizeData canvasSizeData, IPaintingToolsHandler paintingToolsHandler, CanvasHandler canvasHandler, ColorManager colorManager, IHistoryManager historyManager, List<ISyncedSlotColor> syncedSlotColors, RecentColorsManager recentColorsManager)
        {
            this.paintingData = paintingData;
            this.canvasSizeData = canvasSizeData;
            this.paintingToolsHandler = paintingToolsHandler;
            this.canvasHandler = canvasHandler;
            this.colorManager = colorManager;
            this.historyManager = historyManager;
            this.syncedSlotColors = syncedSlotColors;
            this.recentColorsManager = recentColorsManager;

            convexHullSourcePoints = new List<Vector2>(24);
            convexHullOutputPoints = new();
        }

        public void Tick()
        {
            historyManager.Tick(Time.deltaTime);

            TickPaintingTool(paintingToolsHandler.LeftHandPaintingTool);
            TickPaintingTool(paintingToolsHandler.RightHandPaintingTool);
        }

        private void TickPaintingTool(PaintingToolData paintingTool)
        {
            CanvasData activeCanvas = canvasHandler.ActiveCanvas;
            // The tool is handed to history before the null check, so history is told about the
            // current tool even when it is null or no canvas is active.
            historyManager.SetActiveToolToRecord(paintingTool);
            if (paintingTool == null || activeCanvas == null)
            {
                return;
            }

            PaintingToolOperationData paintingToolOperationData = TickTool(paintingTool, activeCanvas);

            // Stored on every tick that reaches here, including non-painting results, so
            // toolOperationData reflects this tick's contact state.
            paintingTool.toolOperationData = paintingToolOperationData;
        }

        private PaintingToolOperationData TickTool(PaintingToolData paintingTool, CanvasData canvas)
        {
            var result = new PaintingToolOperationData { didPaint = false };

            // A released trigger leaves the polygon flags and the last-paint pose and flag
            // untouched.
            if (paintingTool.requiresInputToActivate && !paintingTool.inputIsActive)
            {
                return result;
            }

            Vector3 position = paintingTool.raycastOrigin.position;
            Quaternion rotation = paintingTool.raycastOrigin.rotation;

            bool drewSomething = false;

            bool doLerpStroke = false;
            int numLerps = 0;

            // The color comes from the slot's synced color, not from the tool, and is the same for
            // every cast this tick.
            byte colorIndexFromPosition = syncedSlotColors[paintingTool.GetSlotIndex()].GetSyncedColor();

            PaintingToolCastResult castResult;

            // clear our out valid flags
            for (int i = 0; i < paintingTool.polygonPoints.Length; i++)
            {
                // Cleared once per tick, before any cast. Hits mark points valid again, and
                // AddAllOpposite treats every slot still invalid as missing and synthesises it.
                paintingTool.polygonPoints[i].isValid = false;
            }

            // Distance is measured from the last pose that painted. Example: raycastRadius 0.01
            // and strokeDistanceRadiusScale 0.5 give step 0.005, and a 0.023 move gives ceil(4.6)
            // = 5 samples.
            if (paintingTool.DidPaintRecently() && paintingTool.strokeEnabled)
            {
                var dist = Vector3.Distance(paintingTool.lastPaintPosition, position);
                var step = paintingTool.raycastRadius * paintingTool.strokeDistanceRadiusScale;
                if (dist > step)
                {
                    numLerps = Mathf.CeilToInt(dist / step);
                    doLerpStroke = true;
                }

                // The cap bounds raycast cost for fast moves. Samples still span the whole path,
                // so capping 5 samples to 3 widens their spacing rather than dropping the end.
                if (numLerps > paintingTool.maxStrokeRecastCount)
                {
                    numLerps = paintingTool.maxStrokeRecastCount;
                }
            }

            castResult = default;
            // Single-pose path: castCount casts at one pose differ only through the random jitter
            // inside Cast. Each cast that yields a polygon is filled, and castResult keeps the
            // last one.
            if (!doLerpStroke || !paintingTool.strokeEnabled)
            {
                for (int i = 0; i < paintingTool.castCount; i++)
                {
                    castResult = Cast(paintingTool, position, rotation);
                    if (paintingTool.paintOperationData.willPaint)
                    {
                        FillPolygon(paintingTool.paintOperationData.fillUVPoints, paintingTool.paintOperationData.fillUVPointCount, colorIndexFromPosition, canvas);
                        drewSomething = true;
                    }
                }
            }
            else
            {
                // These describe the previous sample. At i = 0 lastPaintData is default, so
                // willPaint is false and the first sample is cast but never filled on its own.
                PaintOperationData lastPaintData = default;
                int lastLength = 0;

                for (int i = 0; i < numLerps; i++)
                {
                    // Samples run from the last painted pose (0) to the current pose (1)
                    // inclusive; with 5 samples lerpAmount is 0, 0.25, 0.5, 0.75, 1.
                    var lerpAmount = i / (float)(numLerps - 1);
                    var lerpPosition = Vector3.Lerp(paintingTool.lastPaintPosition, position, lerpAmount);
                    var lerpRotation = Quaternion.Slerp(paintingTool.lastPaintRotation, rotation, lerpAmount);
                    var hitResult = Cast(paintingTool, lerpPosition, lerpRotation);

                    if (i == numLerps - 1)
                    {
                        castResult = hitResult;
                    }

                    // Consecutive painting samples are filled together as the convex hull of both
                    // polygons, covering the gap between them. When the two centre UVs are at
                    // least skipStrokeLerpPolygonThreshold apart, the pair is skipped, since a
                    // hull between distant UV regions would cover unrelated canvas area.
                    if (lastPaintData.willPaint && hitResult.hit)
                    {
                        if (Vector2.Distance(lastPaintData.centerUV, paintingTool.paintOperationData.centerUV) < paintingTool.skipStrokeLerpPolygonThreshold)
                        {
                            convexHullSourcePoints.Clear();
                            for (int p = 0; p < lastLength; p++)
                            {
                                convexHullSourcePoints.Add(paintingTool.lastFillPolygonPoints[p]);
                            }

                            for (int c = 0; c < paintingTool.paintOperationData.fillUVPointCount; c++)
                            {
                                convexHullSourcePoints.Add(paintingTool.fillPolygonPoints[c]);
                            }

                            ConvexHull.ComputeConvexHull(convexHullSourcePoints, convexHullOutputPoints, true);

                            FillPolygon(convexHullOutputPoints, convexHullOutputPoints.Count, colorIndexFromPosition, canvas);
                            drewSomething = true;
                        }
                    }

                    // The current sample becomes the previous one even after a miss. A miss has
                    // willPaint false, so the next sample is not merged with it.
                    lastPaintData = paintingTool.paintOperationData;
                    lastLength = paintingTool.paintOperationData.fillUVPointCount;


                    // Copied because the next Cast overwrites fillUVPoints. Points copied after a
                    // miss are never used, since willPaint is false then.
                    System.Array.Copy(paintingTool.paintOperationData.fillUVPoints, paintingTool.lastFillPolygonPoints, lastLength);
                }
            }

            // The stored pose moves only when something was filled, so the next tick interpolates
            // from the last pose that actually painted. A tick that fills nothing keeps the old
            // pose and clears the flag.
            if (drewSomething)
            {
                paintingTool.lastPaintPosition = position;
                paintingTool.lastPaintRotation = rotation;
                paintingTool.SetDidPaintPreviously(true);

                recentColorsManager.AddNewRecentColor(colorIndexFromPosition);
            }
            else
            {
                paintingTool.SetDidPaintPreviously(false);
            }


            result.didPaint = drewSomething;
            // Contact data comes from the last cast. A centre hit whose footprint had fewer than
            // three points reports no contact, with zero distance and a zero normal.
            result.surfaceNormal = castResult.surfaceNormal;
            result.surfaceWorldPosition = castResult.surfaceWorldPosition;
            result.distanceToSurface = castResult.distanceToHitPoint;
            result.isToolInContact = castResult.hit;

            return result;
        }

        /// <summary>
        /// Casts one footprint for a pose. The centre ray decides contact, the shape rays fill
        /// paintingTool.polygonPoints, and on success the pixel-space polygon is written into
        /// paintOperationData for the caller to fill.
        /// </summary>
        private PaintingToolCastResult Cast(PaintingToolData paintingTool, Vector3 position, Quaternion rotation)
        {
            var coneRaycastRandomMagnitude = 1f;
            // A normalized random direction sets the tilt axis, and randomiseCastDirectionAngle
            // sets the maximum tilt in degrees. The falloff curve of a uniform random value sets
            // how much of that tilt is used. The same random value later picks the spread scale,
            // so tilt and footprint size vary together.
            if (paintingTool.randomiseCastDirection)
            {
                var randomCircle = Random.insideUnitCircle;
                randomCircle = randomCircle.normalized;
                var x = randomCircle.x * paintingTool.randomiseCastDirectionAngle;
                var y = randomCircle.y * paintingTool.randomiseCastDirectionAngle;
                coneRaycastRandomMagnitude = Random.value;
                var mag = paintingTool.randomiseCastDirectionFalloff.Evaluate(coneRaycastRandomMagnitude);
                rotation *= Quaternion.Euler(Vector3.up * x * mag);
                rotation *= Quaternion.Euler(Vector3.right * y * mag);
            }
            var forward = rotation * Vector3.forward;


            // The centre hit is the reference for everything after it: its UV is used to reject
            // shape hits and its point to rebuild missing ones. Triggers are ignored.
            if (!Physics.Raycast(position, forward, out RaycastHit centerHit, paintingTool.raycastLength, (int)paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore))
            {
                paintingTool.paintOperationData.willPaint = false;
                return new PaintingToolCastResult { hit = false };
            }

            var right = rotation * Vector3.right;
            var up = rotation * Vector3.up;
            var tipPosition = position + forward * paintingTool.raycastLength;

            var angleOffset = paintingTool.randomiseFillAngle ? Random.Range(-paintingTool.randomiseFillAngleRange, paintingTool.randomiseFillAngleRange) : 0;

            var polygonCount = 0;

            switch (paintingTool.castShape)
            {
                case ToolCastShape.Cone:
                    polygonCount = CastCone(paintingTool, position, forward, right, tipPosition, centerHit, angleOffset);
                    break;

                case ToolCastShape.Circle:
                    polygonCount = CastCircle(paintingTool, position, forward, right, centerHit, angleOffset);
                    break;

                case ToolCastShape.ReverseCone:
                    polygonCount = CastReverseCone(paintingTool, position, forward, right, tipPosition, centerHit, angleOffset);
                    break;

                case ToolCastShape.TaperedRectangle:
                    polygonCount = CastTaperedRectangle(paintingTool, position, forward, right, up, centerHit, angleOffset);
                    break;

                default:
                    throw new System.NotSupportedException($"CastShape {paintingTool.castShape} is not supported");
            }


            // Three points are the minimum fillable polygon. With fewer, the footprint counts as a
            // miss even though the centre ray hit.
            if (polygonCount >= 3)
            {
                if (paintingTool.randomiseCastDirection)
                {
                    var edgeScale = paintingTool.randomiseCastSpreadFillFalloff.Evaluate(coneRaycastRandomMagnitude);
                    // This is applied in UV space, before the conversion to pixels, so it changes
                    // what gets filled.
                    ScaleFillPolygon(paintingTool, centerHit, polygonCount, edgeScale);
                }

                if (paintingTool.drawRuntimeDebug)
                {
                    List<Vector3> validWorldSpacePositions = new List<Vector3>();
                    for (int i = 0; i < polygonCount; i++)
                    {
                        PolygonPoint p = paintingTool.polygonPoints[i];
                        if (p.isValid)
                        {
                            validWorldSpacePositions.Add(p.worldSpacePosition);
                        }
                    }

                    for (int i = 0, len = validWorldSpacePositions.Count; i < len; ++i)
                    {
                        var p1 = paintingTool.polygonPoints[i].worldSpacePosition;
                        var p2 = paintingTool.polygonPoints[(i + 1 + len) % len].worldSpacePosition;
                        Debug.DrawLine(p1, p2, Color.blue, 0f, false);
                        Debug.DrawLine(p1, centerHit.point, Color.green, 0f, false);
                    }
                }

                // UV to pixel space: with canvasResolution 1024, UV (0.25, 0.5) becomes (256,
                // 512). Both axes use the same resolution.
                for (int i = 0; i < polygonCount; i++)
                {
                    var uv = paintingTool.polygonPoints[i].textureCoord;
                    paintingTool.fillPolygonPoints[i] = new Vector2(uv.x * canvasSizeData.canvasResolution, uv.y * canvasSizeData.canvasResolution);
                }

                // fillUVPoints receives the pixel-space points, while centerUV stays in UV space;
                // TickTool compares centerUV values between stroke samples.
                paintingTool.paintOperationData.willPaint = true;
                paintingTool.paintOperationData.fillUVPointCount = polygonCount;
                paintingTool.paintOperationData.centerUV = centerHit.textureCoord;
                System.Array.Copy(paintingTool.fillPolygonPoints, paintingTool.paintOperationData.fillUVPoints, polygonCount);

                return new PaintingToolCastResult { hit = true, distanceToHitPoint = Vector3.Distance(position, centerHit.point), surfaceWorldPosition = centerHit.point, surfaceNormal = centerHit.normal };
            }

            paintingTool.paintOperationData.willPaint = false;
            return new PaintingToolCastResult { hit = false };
        }

        /// <summary>
        /// Scan-fills a pixel-space polygon by testing every integer coordinate in its clamped
        /// bounding box. Returns what the last SetPixel call returned, or false when no pixel is
        /// inside.
        /// </summary>
        private bool FillPolygon(IList<Vector2> points, int pointCount, byte colorIndex, CanvasData canvasData)
        {
            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;

            for (int i = 0; i < pointCount; i++)
            {
                var p = points[i];
                if (p.x < minX)
                {
                    minX = p.x;
                }
                if (p.y < minY)
                {
                    minY = p.y;
                }
                if (p.x > maxX)
                {
                    maxX = p.x;
                }
                if (p.y > maxY)
                {
                    maxY = p.y;
                }
            }

            // Floor for low extent to ensure boundary is included, Ceil for high extent to ensure boundary is included
            int xLowExtent = Mathf.Clamp(Mathf.FloorToInt(minX), 0, canvasSizeData.canvasResolution);
            int yLowExtent = Mathf.Clamp(Mathf.FloorToInt(minY), 0, canvasSizeData.canvasResolution);
            int xHighExtent = Mathf.Clamp(Mathf.CeilToInt(maxX), 0, canvasSizeData.canvasResolution);
            int yHighExtent = Mathf.Clamp(Mathf.CeilToInt(maxY), 0, canvasSizeData.canvasResolution);

            var f = false;
            // Example: x from 10.3 to 14.7 gives extents 10 and 15, so x = 10..14 is tested; a
            // minX of -3.2 floors to -4 and clamps to 0. The exclusive upper bound keeps x and y
            // at most canvasResolution - 1.
            for (int y = yLowExtent; y < yHighExtent; y++)
            {
                for (int x = xLowExtent; x < xHighExtent; x++)
                {
                    bool isPixelInPolygon = PolygonUtil.IsPointInPolygon(x, y, points, pointCount);
                    if (isPixelInPolygon)
                    {
                        f = FillPixel(x, y, colorIndex, canvasData);
                    }
                }
            }

            return f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool FillPixel(int x, int y, byte colorIndex, CanvasData canvasData)
        {
            // Called for every filled pixel, even one an earlier cast in this tick already
            // painted.
            historyManager.RecordFillPixel(x, y, colorIndex, canvasData);
            return canvasHandler.SetPixel(canvasData, x, y, colorIndex, colorManager.GetColor(colorIndex));
        }

        /// <summary>
        /// Circle: rays start on a raycastRadius ring and run parallel to forward, so the footprint
        /// keeps its size at any distance. Example: raycastCount 8 and angleOffset 10 give angles
        /// 10, 55, 100 and onward in 45 degree steps.
        /// </summary>
        private int CastCircle(PaintingToolData paintingTool, in Vector3 position, in Vector3 forward, in Vector3 right, in RaycastHit centerHit, float angleOffset)
        {
            var polygonHitCount = 0;
            var raycastDeltaAngle = 360f / paintingTool.raycastCount;

            for (int i = 0; i < paintingTool.raycastCount; i++)
            {
                var angleFromCenter = angleOffset + raycastDeltaAngle * i;
                var fromCenterRotation = Quaternion.AngleAxis(angleFromCenter, forward);

                var offset = fromCenterRotation * right * (paintingTool.raycastRadius);
                var raycastPosition = position + offset;

                if (Physics.Raycast(raycastPosition, forward, out RaycastHit hit, paintingTool.raycastLength, (int)paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore))
                {
                    InsertPolygonPointIfValid(paintingTool, hit, centerHit, angleFromCenter, i, ref polygonHitCount);
                    if (paintingTool.drawRuntimeDebug)
                    {
                        Debug.DrawLine(raycastPosition, hit.point, Color.green);
                    }
                }
            }

            ReconstructFillPolygon(paintingTool, position, forward, centerHit, ref polygonHitCount);
            return polygonHitCount;
        }

        // assumes 4 corners
        private int CastTaperedRectangle(PaintingToolData paintingTool, Vector3 position, Vector3 forward, Vector3 right, Vector3 up, RaycastHit centerHit, float angleOffset)
        {
            // Rays walk the perimeter of a raycastRadius by raycastAlternativeRadius rectangle in
            // the right/up plane, countPerCorner per edge, so the count must split across four
            // edges. With raycastCount 8 the offsets are (-1,-1), (0,-1), (1,-1), (1,0), (1,1),
            // (0,1), (-1,1), (-1,0).
            if (paintingTool.raycastCount % 4 != 0)
            {
                throw new System.Exception("Rectangle Painting tool must have a multiple of 4 raycast points");
            }

            var polygonHitCount = 0;
            var countPerCorner = paintingTool.raycastCount / 4;
            for (int i = 0; i < paintingTool.raycastCount; i++)
            {
                var cornerIndex = Mathf.FloorToInt(i / (float)countPerCorner);
                var nextCornerIndex = (cornerIndex + 1) % 4;
                var lerpAmount = i % countPerCorner / (float)countPerCorner;

                var offsetA = CornerIndexToOffset(cornerIndex);
                var offsetB = CornerIndexToOffset(nextCornerIndex);
                var lerpOffset = Vector2.Lerp(offsetA, offsetB, lerpAmount);
                var fromCenterOffsetRight = right * paintingTool.raycastRadius * lerpOffset.x;
                var fromCenterOffsetUp = up * paintingTool.raycastAlternativeRadius * lerpOffset.y;

                var offset = fromCenterOffsetRight + fromCenterOffsetUp;
                var raycastPosition = position + offset;

                // Each ray ends at the centre ray's endpoint plus its own offset scaled per axis
                // by raycastTaper. A taper of 1 keeps the ray parallel, 0 converges it on the tip,
                // and above 1 widens it; the ray's length is exactly the distance to that end
                // point.
                var raycastEnd = position + forward * paintingTool.raycastLength + (fromCenterOffsetRight * paintingTool.raycastTaper.x) + (fromCenterOffsetUp * paintingTool.raycastTaper.y);
                var dir = raycastEnd - raycastPosition;
                var normalizedDir = dir.normalized;
                var distance = dir.magnitude;

                // The angle comes from the real offset, so for a non-square rectangle the angles
                // are unevenly spaced; the bottom-edge midpoint gives atan2 -90, wrapped to 270.
                var angleFromCenter = PointToAngle(new Vector2(paintingTool.raycastRadius * lerpOffset.x, paintingTool.raycastAlternativeRadius * lerpOffset.y));


                if (Physics.Raycast(raycastPosition, normalizedDir, out RaycastHit hit, distance, (int)paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore))
                {
                    InsertPolygonPointIfValid(paintingTool, hit, centerHit, angleFromCenter, i, ref polygonHitCount);
                    if (paintingTool.drawRuntimeDebug)
                    {
                        Debug.DrawLine(raycastPosition, hit.point, Color.green);
                    }
                }

            }
            ReconstructFillPolygon(paintingTool, position, forward, centerHit, ref polygonHitCount);
            return polygonHitCount;
        }

        private Vector2 CornerIndexToOffset(int cornerIndex)
        {
            switch (cornerIndex)
            {
                case 0:
                    return new Vector2(-1, -1);
                case 1:
                    return new Vector2(1, -1);
                case 2:
                    return new Vector2(1, 1);
                case 3:
                    return new Vector2(-1, 1);
                default:
                    throw new System.NotSupportedException("Corner index must be between 0 and 3. Passed in " + cornerIndex);
            }
        }

        /// <summary>
        /// Cone: rays start on the raycastRadius ring and aim at the centre ray's endpoint, so the
        /// footprint shrinks with distance. A raycastLength cast stops just short of the tip,
        /// because the slanted path from the ring is longer.
        /// </summary>
        private int CastCone(PaintingToolData paintingTool, in Vector3 position, in Vector3 forward, in Vector3 right, in Vector3 tipPosition, in RaycastHit centerHit, float angleOffset)
        {
            var polygonHitCount = 0;
            var raycastDeltaAngle = 360f / paintingTool.raycastCount;

            for (int i = 0; i < paintingTool.raycastCount; i++)
            {
                var angleFromCenter = angleOffset + raycastDeltaAngle * i;
                var fromCenterRotation = Quaternion.AngleAxis(angleFromCenter, forward);

                var offset = fromCenterRotation * right * (paintingTool.raycastRadius);
                var raycastPosition = position + offset;

                var dir = tipPosition - raycastPosition;
                var normalizedDir = dir.normalized;
                if (Physics.Raycast(raycastPosition, normalizedDir, out RaycastHit hit, paintingTool.raycastLength, (int)paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore))
                {
                    InsertPolygonPointIfValid(paintingTool, hit, centerHit, angleFromCenter, i, ref polygonHitCount);
                    if (paintingTool.drawRuntimeDebug)
                    {
                        Debug.DrawLine(raycastPosition, hit.point, Color.green);
                    }
                }
            }
            ReconstructFillPolygon(paintingTool, position, forward, centerHit, ref polygonHitCount);
            return polygonHitCount;
        }

        /// <summary>
        /// Reverse cone: each ray aims raycastLength ahead, offset in its own direction by
        /// raycastSpreadRadius. A spread larger than raycastRadius grows the footprint with
        /// distance, and equal radii behave like the circle.
        /// </summary>
        private int CastReverseCone(PaintingToolData paintingTool, in Vector3 position, in Vector3 forward, in Vector3 right, in Vector3 tipPosition, in RaycastHit centerHit, float angleOffset)
        {
            var polygonHitCount = 0;
            var raycastDeltaAngle = 360f / paintingTool.raycastCount;

            for (int i = 0; i < paintingTool.raycastCount; i++)
            {
                var angleFromCenter = angleOffset + raycastDeltaAngle * i;
                var fromCenterRotation = Quaternion.AngleAxis(angleFromCenter, forward);

                var offset = fromCenterRotation * right * (paintingTool.raycastRadius);
                var raycastPosition = position + offset;

                // flipped
                var dir = position + (forward * paintingTool.raycastLength) + (fromCenterRotation * right * paintingTool.raycastSpreadRadius) - raycastPosition;
                var normalizedDir = dir.normalized;
                if (Physics.Raycast(raycastPosition, normalizedDir, out RaycastHit hit, paintingTool.raycastLength, (int)paintingData.paintingLayerMask, QueryTriggerInteraction.Ignore))
                {
                    InsertPolygonPointIfValid(paintingTool, hit, centerHit, angleFromCenter, i, ref polygonHitCount);
                    if (paintingTool.drawRuntimeDebug)
                    {
                        Debug.DrawLine(raycastPosition, hit.point, Color.green);
                    }
                }
            }
            ReconstructFillPolygon(paintingTool, position, forward, centerHit, ref polygonHitCount);
            return polygonHitCount;
        }


        /// <summary>
        /// Fills gaps left by missed or rejected rays. It is skipped below three hits and when
        /// every ray hit, since nothing is missing then. AddOneOpposite adds at most one point; any
        /// other non-None type rebuilds every invalid slot and then uses all slots.
        /// </summary>
        private void ReconstructFillPolygon(PaintingToolData paintingTool, Vector3 position, Vector3 forward, in RaycastHit centerHit, ref int polygonHitCount)
        {
            if (paintingTool.polygonReconstructType == PolygonReconstructType.None)
            {
                return;
            }

            if (polygonHitCount < 3 || polygonHitCount >= paintingTool.raycastCount)
            {
                return;
            }

            if (paintingTool.polygonReconstructType == PolygonReconstructType.AddOneOpposite)
            {
                // average center of hit points
                Vector3 hitPointSum = Vector3.zero;
                Vector2 hitPointSumUV = Vector2.zero;

                for (int i = 0; i < polygonHitCount; i++)
                {
                    var p = paintingTool.polygonPoints[i];
                    hitPointSum += p.worldSpacePosition;
                    hitPointSumUV += p.textureCoord;

                    if (paintingTool.drawRuntimeDebug)
                    {
                        var colorPercent = i / (float)polygonHitCount;
                        Debug.DrawLine(p.worldSpacePosition, p.worldSpacePosition - forward * paintingTool.raycastRadius, new Color(colorPercent, colorPercent, colorPercent, 1));
                    }
                }

                hitPointSum /= polygonHitCount;
                hitPointSumUV /= polygonHitCount;

                var fillCenter = centerHit.point;
                var worldSpaceOffset = hitPointSum - fillCenter;

                // Rotating the average offset 180 degrees about forward mirrors it through the
                // centre hit, onto the side where hits are missing.
                var angleFromHitCenterToCenter = Quaternion.AngleAxis(180, forward) * worldSpaceOffset;
                var extraWorldSpacePosition = fillCenter + angleFromHitCenterToCenter;

                var uvCenter = centerHit.textureCoord;
                var uvFillCenterToHitCenter = hitPointSumUV - uvCenter;

                // In UV space the 180 degree rotation about z is plain negation. Example: centre
                // (0.5, 0.5) and average (0.52, 0.5) give offset (0.02, 0), flipped to (-0.02, 0),
                // so the extra point is (0.48, 0.5).
                var uvFillCenterToHitCenterFlipped = (Vector2)(Quaternion.AngleAxis(180, Vector3.forward) * (Vector3)uvFillCenterToHitCenter);
                var extraPointUV = uvCenter + uvFillCenterToHitCenterFlipped;

                var containsPoint = PolygonUtil.IsPointInPolygonOfPolygonPoints(extraPointUV, paintingTool.polygonPoints, polygonHitCount);

                if (paintingTool.drawRuntimeDebug)
                {
                    Debug.DrawLine(position, hitPointSum, Color.black);
                    Debug.DrawLine(position, extraWorldSpacePosition, containsPoint ? Color.red : Color.cyan);
                }

                // add in this angle if the UV coordinates of the new point are outside the polygon.
                // For non-circular fills this will be approximately correct
                if (!containsPoint)
                {
                    var pointAngleFromCenter = PointToAngle(uvFillCenterToHitCenterFlipped);

                    // find point to insert after
                    var insertAfterIndex = -1;
                    bool foundOtherPointAfterNewAngle = false;
                    // Finds the first point at or past the new angle that follows a point below
                    // it. With angles 30, 80, 300 and a new angle of 200, the index is 2 and the
                    // order becomes 30, 80, 200, 300. A new angle of 10 never follows a smaller
                    // one, so it is appended: 30, 80, 300, 10.
                    for (int i = 0; i < polygonHitCount; i++)
                    {
                        if (paintingTool.polygonPoints[i].angleFromCenter < pointAngleFromCenter)
                        {
                            // new angle squeezes in between
                            foundOtherPointAfterNewAngle = true;
                        }
                        else
                        {
                            if (foundOtherPointAfterNewAngle)
                            {
                                // we've found the other point after the new point we want to insert
                                insertAfterIndex = i;
                                break;
                            }
                        }
                    }

                    // found point to insert after, need to shift over stuff to make space
                    if (insertAfterIndex != -1)
                    {
                        // Copies run from the end downward, so each point moves up one slot before
                        // its old slot is overwritten.
                        for (int i = polygonHitCount; i > insertAfterIndex; i--)
                        {
                            paintingTool.polygonPoints[i].Copy(paintingTool.polygonPoints[i - 1]);
                        }
                    }
                    else
                    {
                        insertAfterIndex = polygonHitCount;
                    }

                    paintingTool.polygonPoints[insertAfterIndex].worldSpacePosition = extraWorldSpacePosition;
                    paintingTool.polygonPoints[insertAfterIndex].textureCoord = extraPointUV;
                    paintingTool.polygonPoints[insertAfterIndex].angleFromCenter = pointAngleFromCenter;

                    // add the hit count after inserting the points!
                    polygonHitCount++;
                }
            }
            else
            {
                // The reference point is the first valid slot within maxUVDistance of the centre
                // UV. The loop breaks on the first match, so this is the lowest index, not the
                // nearest point.
                PolygonPoint validPolygonPoint = null;
                int validIndex = -1;
                var minDistanceToPointSqrMag = System.Single.PositiveInfinity;
                for (int i = 0; i < paintingTool.polygonPoints.Length; i++)
                {
                    var polygonPoint = paintingTool.polygonPoints[i];
                    if (polygonPoint.isValid)
                    {
                        float sqrMag = (centerHit.textureCoord - polygonPoint.textureCoord).sqrMagnitude;
                        if (sqrMag < minDistanceToPointSqrMag && sqrMag < paintingData.maxUVDistance * paintingData.maxUVDistance)
                        {
                            validPolygonPoint = polygonPoint;
                            validIndex = i;
                            break;
                        }
                    }
                }

                // A count of zero makes Cast treat the footprint as a miss.
                if (validPolygonPoint == null)
                {
                    // early out as there is no valid polygon point
                    polygonHitCount = 0;
                    return;
                }

                var inHitCount = polygonHitCount;

                var worldSpaceCenter = centerHit.point;
                var worldSpaceToValid = validPolygonPoint.worldSpacePosition - worldSpaceCenter;
                var centerUV = centerHit.textureCoord;
                var centerToValidUV = validPolygonPoint.textureCoord - centerUV;

                // Every slot is walked because in this mode points sit at their ray index, so gaps
                // can be anywhere.
                var slotCount = paintingTool.polygonPoints.Length;

                // Mark invalid outliers as invalid. This prevents artifacting with checking angles for points extremely out of bounds
                for (int i = 0; i < slotCount; i++)
                {
                    if (!IsPolygonPointValidUV(centerUV, paintingTool.polygonPoints[i].textureCoord))
                    {
                        paintingTool.polygonPoints[i].isValid = false;
                    }
                }

                // Each invalid slot gets the reference point's offset from the centre, rotated by
                // the angle difference: in world space about forward, and in UV about z. Missing
                // points therefore take the reference's distance from the centre. Example: a
                // reference at 90 degrees with UV offset (0, 0.01) and a slot at 180 give offset
                // (-0.01, 0).
                for (int i = 0; i < slotCount; i++)
                {
                    var polygonPoint = paintingTool.polygonPoints[i];
                    if (!polygonPoint.isValid)
                    {
                        var deltaAngle = polygonPoint.angleFromCenter - validPolygonPoint.angleFromCenter;

                        Vector3 rotatedExtraWorldSpace = Quaternion.AngleAxis(deltaAngle, forward) * worldSpaceToValid;
                        var fillWorldSpacePos = worldSpaceCenter + rotatedExtraWorldSpace;

                        Vector2 rotatedExtraUV = (Vector2)(Quaternion.AngleAxis(deltaAngle, Vector3.forward) * (Vector3)centerToValidUV);
                        var fillUVPos = centerUV + rotatedExtraUV;

                        paintingTool.polygonPoints[i].worldSpacePosition = fillWorldSpacePos;
                        paintingTool.polygonPoints[i].textureCoord = fillUVPos;
                        paintingTool.polygonPoints[i].isValid = true;
                        if (paintingTool.drawRuntimeDebug)
                        {
                            DebugDrawUtil.DrawNumber(i, fillWorldSpacePos, paintingTool.raycastOrigin.up, paintingTool.raycastOrigin.right, 0.00025f, 0.0005f, validIndex == i ? Color.white : Color.green, false);
                            Debug.DrawLine(validPolygonPoint.worldSpacePosition, polygonPoint.worldSpacePosition, Color.grey);
                        }
                    }
                }

                // Every slot is now valid, so the whole array, in ray order, becomes the fill
                // polygon.
                polygonHitCount = paintingTool.polygonPoints.Length;

                if (paintingTool.logFillPolygon)
                {

                    StringBuilder sb = new StringBuilder();
                    sb.Append("FromHitCount: ");
                    sb.Append(inHitCount);
                    sb.AppendLine();
                    sb.Append("Center: ");
                    sb.Append(centerHit.textureCoord * canvasSizeData.canvasResolution);
                    sb.AppendLine();
                    sb.Append("Valid: ");
                    sb.Append(validPolygonPoint.textureCoord * canvasSizeData.canvasResolution);
                    sb.AppendLine();

                    for (int i = 0; i < polygonHitCount; i++)
                    {
                        sb.Append("[");
                        sb.Append(i);
                        sb.Append("] = ");
                        sb.Append(paintingTool.polygonPoints[i].textureCoord * canvasSizeData.canvasResolution);
                        sb.Append(", distanceToCenter=");
                        sb.Append(Vector2.Distance(centerHit.textureCoord * canvasSizeData.canvasResolution, paintingTool.polygonPoints[i].textureCoord * canvasSizeData.canvasResolution));
                        sb.AppendLine();
                    }

                    Debug.Log(sb);
                }
            }
        }

        /// <summary>
        /// Degrees wrapped into [0, 360); (0, -1) gives -90, returned as 270.
        /// </summary>
        private float PointToAngle(Vector2 point)
        {
            return Mathf.Repeat(Mathf.Atan2(point.y, point.x) * Mathf.Rad2Deg, 360);
        }

        /// <summary>
        /// count grows only when a hit is accepted, so in packed mode a rejected hit's slot is
        /// overwritten by the next accepted hit. The angle is written even for rejected hits, and
        /// AddAllOpposite uses it when rebuilding them.
        /// </summary>
        private void InsertPolygonPointIfValid(PaintingToolData paintingTool, RaycastHit pointHit, RaycastHit centerHit, float angleFromCenter, int index, ref int count)
        {
            // Uses count for any non-full polygon reconstroction.
            // The way the indexing is set up, we want to use the static angle index of PolygonReconstructType.AddAllOpposite as it matches the raycast direction. Using count for AddAllOpposite would cause the fill to stretch.
            int polygonPointIndex = paintingTool.polygonReconstructType == PolygonReconstructType.AddAllOpposite ? index : count;
            paintingTool.polygonPoints[polygonPointIndex].angleFromCenter = angleFromCenter;
            if (IsPolygonPointValid(pointHit, centerHit))
            {
                paintingTool.polygonPoints[polygonPointIndex].Setup(pointHit);
                count++;
            }
            else
            {
                paintingTool.polygonPoints[polygonPointIndex].isValid = false;
            }
        }

        private bool IsPolygonPointValid(in RaycastHit hit, in RaycastHit center)
        {
            return IsPolygonPointValidUV(center.textureCoord, hit.textureCoord);
        }

        /// <summary>
        /// Closeness is measured in UV space, with squared values avoiding a square root. Example:
        /// maxUVDistance 0.05 and centre (0.5, 0.5) reject (0.9, 0.1), whose squared distance 0.32
        /// exceeds 0.0025.
        /// </summary>
        private bool IsPolygonPointValidUV(in Vector2 center, in Vector2 point)
        {
            return (center - point).sqrMagnitude < paintingData.maxUVDistance * paintingData.maxUVDistance;
        }

        /// <summary>
        /// Scales valid points about the centre UV; a scale of 0.5 moves a point 0.02 from the
        /// centre to 0.01. Invalid points are left unchanged.
        /// </summary>
        private void ScaleFillPolygon(PaintingToolData paintingTool, RaycastHit centerHit, int polygonCount, float scale)
        {
            Vector2 origin = centerHit.textureCoord;
            for (int i = 0; i < polygonCount; i++)
            {
                PolygonPoint p = paintingTool.polygonPoints[i];
                if (p.isValid)
                {
                    Vector2 dir = (p.textureCoord - origin);
                    paintingTool.polygonPoints[i].textureCoord = origin + dir * scale;
                }
            }
        }
    }
}
