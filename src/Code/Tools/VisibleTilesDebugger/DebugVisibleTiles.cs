/*
 * Debug view, run in edit mode, that finds the tile under this object's position. It marks either
 * the tiles visible from there or the moves reachable from there, using cloned DebugTileInfo
 * markers. UpdateTileSet must run first, because it builds the TileSet and the unsaved root that
 * holds the clones; until then every update returns at once. After that, OnRenderObject repeats
 * the update on each render, but work is done only when the object has moved to a different tile.
 * Clones are cached per coordinate and only toggled on and off, and the time spent in the
 * calculation is recorded in performance.
 */
namespace Code.Tools.VisibleTilesDebugger
{
    using Boardgame;
    using Boardgame.Board;
    using Boardgame.Data;
    using System.Linq;
    using System;
    using UnityEngine;
    using System.Diagnostics;
    using System.Collections.Generic;
    using UnityEngine.InputSystem;

    [ExecuteInEditMode]
    public class DebugVisibleTiles : MonoBehaviour
    {
        /// <summary>
        /// Timing figures in milliseconds for the inspector; total is in seconds and, together with
        /// numIterations, feeds the average, and neither of those two is serialized.
        /// </summary>
        [Serializable]
        public struct VisibleTilesPerformance
        {
            public double lastMilliseconds;
            public double avgMilliseconds;
            public double maxMilliseconds;
            [NonSerialized]
            public double total;
            [NonSerialized]
            public int numIterations;
        }

        /// <summary>
        /// Shared by all instances and may be null in the editor. Vision mode copes with that,
        /// while movement mode reads its members directly and so needs it set.
        /// </summary>
        public static GameContext gameContext = null;

        public enum Mode
        {
            Vision,
            Movement
        }

        public Mode mode = Mode.Vision;

        public DebugTileInfo tileInfo = null;
        private GameObject visibleTilesRoot;

        private IntPoint2D gridDimension;
        /// <summary>
        /// Marker clones by tile coordinate; each is created on first need and then reused, and
        /// here it is only ever activated or deactivated.
        /// </summary>
        private Dictionary<IntPoint2D, DebugTileInfo> tilesDictionary = new Dictionary<IntPoint2D, DebugTileInfo>();
        private Vector3 tileOffset = new Vector3(0f, 0.25f, 0f);
        /// <summary>
        /// Tile handled by the last update; an update for the same tile returns early.
        /// </summary>
        private IntPoint2D origin;
        private TileSet tileSet = null;
        public int visionRange = 40;
        public int movementRange = 5;

        public VisibleTilesPerformance performance;

        public bool visionCanSeeUphill;
        public bool ShowNonWalkableTiles;

        /// <summary>
        /// Every call builds a fresh TileSet and a fresh root object that is not saved with the
        /// scene or the build. visionRange is widened to the larger grid side (a 30 by 50 grid
        /// gives 50), then one update runs without recording timing.
        /// </summary>
        public void UpdateTileSet()
        {
            var levelObject = GameObject.Find(gameObject.name);
            tileSet = CreateDefaultTileSet();
            var tileInfoStorage = new GameObject("DebugTileInfo");
            visibleTilesRoot = tileInfoStorage;
            tileInfoStorage.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            if (tileSet == null) return;

            visionRange = Math.Max(tileSet.SizeX, tileSet.SizeY);
            switch (mode)
            {
                case Mode.Vision:
                    UpdateVisibleTiles(false);
                    break;

                case Mode.Movement:
                    UpdateValidMoves(false);
                    break;
            }
        }

        private void OnDestroy()
        {
            if (visibleTilesRoot != null)
            {
                Destroy(visibleTilesRoot);
                visibleTilesRoot = null;
            }
        }
        /// <summary>
        /// The root is a separate object, so enabling and disabling are mirrored onto it to show or
        /// hide all markers with this component.
        /// </summary>
        private void OnEnable()
        {
            if (visibleTilesRoot != null)
            {
                visibleTilesRoot.SetActive(true);
            }
        }
        private void OnDisable()
        {
            if (visibleTilesRoot != null)
            {
                visibleTilesRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Called on every render, in the editor too; it stays cheap while the object is on the
        /// same tile because of the origin check.
        /// </summary>
        private void OnRenderObject()
        {
            switch (mode)
            {
                case Mode.Vision:
                    UpdateVisibleTiles(true);
                    break;

                case Mode.Movement:
                    UpdateValidMoves(true);
                    break;
            }
        }

        void OnValidate()
        {
            if (tileSet != null && tileSet.TileExist(origin))
            {
                transform.position = tileSet.GetLocalPosForTile(origin);
            }
        }

        /// <summary>
        /// Uses the config's level grid when it has one. Otherwise it builds tiles by raycasting
        /// over generateTilesSize, placed by the offset derived from that size, with a fixed wall
        /// height of 1.25. Logs an error and returns null when the scene has no LevelConfig.
        /// </summary>
        private TileSet CreateDefaultTileSet()
        {
            var config = GameObject.FindObjectOfType<LevelConfig>();
            if (config == null)
            {
                UnityEngine.Debug.LogError("No LevelConfig found in scene. Add one in order to use this component!");
                return null;
            }

            if (config.levelGrid != null)
            {
                return config.GenerateTileSet();
            }

            var gridOffset = LevelGrid.OffsetFromSize(config.generateTilesSize);
            var offset = new Vector3(gridOffset.x, 0f, gridOffset.y);
            var tileSize = config.tileSize;
            var tiles = GridBuilder.CreateTilesFromRaycasts(config.generateTilesSize, gridOffset);
            var wallHeight = 1.25f;
            return new TileSet(tiles, offset, tileSize, wallHeight);

        }

        /// <summary>
        /// Takes seconds and stores milliseconds: runs of 0.002 s and then 0.004 s give last 4, max
        /// 4 and average (0.006 / 2) * 1000 = 3.
        /// </summary>
        private void UpdatePerformance(double seconds)
        {
            performance.lastMilliseconds = seconds * 1000;
            performance.total += seconds;
            performance.numIterations += 1;
            performance.maxMilliseconds = Math.Max(performance.maxMilliseconds, seconds * 1000);
            performance.avgMilliseconds = (performance.total / performance.numIterations) * 1000;
        }

        public void UpdateVisibleTiles(bool measurePerformance = true)
        {
            if (tileSet == null || tileInfo == null)
            {
                return;
            }

            var tile = tileSet.GetTileCoordinatesAtLocalPos(transform.position);
            if (tile == origin)
            {
                return;
            }

            origin = tile;
            // Off the grid, the header marker gets -1, which hides it, and every cached clone is
            // hidden.
            if (!tileSet.TileExist(origin))
            {
                tileInfo.SetTile(tileSet, new IntPoint2D(), -1);
                foreach (var item in tilesDictionary)
                {
                    var tileDebug = item.Value;
                    if (tileDebug.gameObject.activeSelf)
                        tileDebug.gameObject.SetActive(false);

                }
                return;
            }

            tileInfo.SetTile(tileSet, origin, 0);

            var calc = new VisibilityCalculator();

            // Pu the calculation in a performance checking scope
            var sw = new Stopwatch();
            sw.Start();

            // Without a controller, no pieces are passed as vision blockers.
            var vision = gameContext?.pieceAndTurnController == null ?
                new List<TileRect>() : // The editor does not always have a pieceAndTurnController
                gameContext.pieceAndTurnController.GetVisionBlockingPieces();
            calc.SetupAndCalculate(tileSet, new TileRect(origin), vision, visionRange, visionCanSeeUphill);

            sw.Stop();

            // ElapsedTicks divided by Stopwatch.Frequency gives seconds.
            if (measurePerformance)
                UpdatePerformance(((double)sw.ElapsedTicks) / Stopwatch.Frequency);

            gridDimension = tileSet.Size;
            var config = GameObject.FindObjectOfType<LevelConfig>();

            // Square of half-width visionRange around the origin, clamped to the grid: origin
            // (3,10), range 5 and a 20 by 20 grid give corners (0,5) and (8,15).
            var lowerLeft = new IntPoint2D(visionRange, visionRange);
            var actualLowerLeft = origin - lowerLeft;
            var actualUpperRight = origin + lowerLeft;

            actualLowerLeft.x = Mathf.Max(0, actualLowerLeft.x);
            actualLowerLeft.y = Mathf.Max(0, actualLowerLeft.y);
            actualUpperRight.x = Mathf.Min(gridDimension.x - 1, actualUpperRight.x);
            actualUpperRight.y = Mathf.Min(gridDimension.y - 1, actualUpperRight.y);

            // Scans every grid tile on each update, so the cost grows with grid area, not with
            // visionRange.
            for (var z = new IntPoint2D(0, 0); z.y < gridDimension.y; ++z.y)
            {
                for (z.x = 0; z.x < gridDimension.x; ++z.x)
                {
                    var viewDistance = calc.GetViewDistance(z);
                    var visible = calc.IsVisible(z, false);
                    DebugTileInfo info = null;
                    tilesDictionary.TryGetValue(z, out info);

                    if (!visible)
                    {
                        if (info != null && info.gameObject.activeSelf)
                        {
                            info.gameObject.SetActive(false);
                        }
                        continue;
                    }

                    // A clone is made for each visible tile, even one outside the window, and is
                    // parented to the root, so UpdateTileSet must already have created that root.
                    if (info == null)
                    {
                        var copy = Instantiate(tileInfo.gameObject, visibleTilesRoot.transform);
                        info = copy.GetComponent<DebugTileInfo>();
                        tilesDictionary.Add(z, info);
                    }

                    if (z.x < actualLowerLeft.x || z.x > actualUpperRight.x || z.y < actualLowerLeft.y || z.y > actualUpperRight.y)
                    {
                        if (info.gameObject.activeSelf)
                            info.gameObject.SetActive(false);
                        continue;
                    }

                    // SetTile reactivates the marker because viewDistance is non-negative here, so
                    // the walkability check has to come after it.
                    info.SetTile(tileSet, z, viewDistance);
                    info.transform.position = tileSet.GetLocalPosForTile(z) + tileOffset;


                    if (!info.isWalkable && !ShowNonWalkableTiles)
                    {
                        if (info.gameObject.activeSelf)
                            info.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UpdateVisibleTiles, but the marked set comes from tileSet.GetMoves within
        /// movementRange of the origin, using the static gameContext's controller and board model.
        /// </summary>
        public void UpdateValidMoves(bool measurePerformance = true)
        {
            if (tileSet == null || tileInfo == null)
            {
                return;
            }

            var tile = tileSet.GetTileCoordinatesAtLocalPos(transform.position);
            if (tile == origin)
            {
                return;
            }

            origin = tile;
            if (!tileSet.TileExist(origin))
            {
                tileInfo.SetTile(tileSet, new IntPoint2D(), -1);
                foreach (var item in tilesDictionary)
                {
                    var tileDebug = item.Value;
                    if (tileDebug.gameObject.activeSelf)
                        tileDebug.gameObject.SetActive(false);

                }
                return;
            }

            tileInfo.SetTile(tileSet, origin, 0);

            // Pu the calculation in a performance checking scope
            var sw = new Stopwatch();
            sw.Start();

            var originTile = tileSet.GetTile(origin);
            var moveSet = tileSet.GetMoves(
                null,
                    new TileRect(origin),
                movementRange,
                    gameContext.pieceAndTurnController,
                    gameContext.boardModel);

            sw.Stop();

            if (measurePerformance)
                UpdatePerformance((double)sw.ElapsedTicks / Stopwatch.Frequency);

            // Hides cached markers for coordinates that are not in the new move set before the new
            // ones are drawn.
            foreach (var z in tilesDictionary)
            {
                if (!moveSet.IsValidMoveOrAction(z.Key))
                {
                    var info = z.Value;
                    if (info.gameObject.activeSelf)
                        info.gameObject.SetActive(false);
                }
            }

            gridDimension = tileSet.Size;
            var config = GameObject.FindObjectOfType<LevelConfig>();

            // Each reported coordinate carries a distance; a negative one hides any existing
            // marker and creates none.
            moveSet.ForEach((coord, actionType, viewDistance) =>
            {
                DebugTileInfo info = null;
                tilesDictionary.TryGetValue(coord, out info);

                if (viewDistance < 0)
                {
                    if (info != null && info.gameObject.activeSelf)
                    {
                        info.gameObject.SetActive(false);
                    }
                    return;
                }

                if (info == null)
                {
                    var copy = Instantiate(tileInfo.gameObject, visibleTilesRoot.transform);
                    info = copy.GetComponent<DebugTileInfo>();
                    tilesDictionary.Add(coord, info);
                }


                info.SetTile(tileSet, coord, viewDistance);
                info.transform.position = tileSet.GetLocalPosForTile(coord) + tileOffset;

                if (!info.isWalkable && !ShowNonWalkableTiles)
                {
                    if (info.gameObject.activeSelf)
                        info.gameObject.SetActive(false);
                }
            });
        }
    }
}
