/*
 * Draws outlined highlight bands over a board and passes marker requests on to a TileMarkers
 * component. The board is one mesh with four unshared vertices per tile, split into eight
 * submeshes. Each submesh draws one highlight layer with its own material. UpdateHighlights adds
 * triangles only for tiles on the border of a move set or area of effect. For each such tile, a
 * bit mask of which of its eight neighbours are in the set picks a cell of a 4×4 outline atlas,
 * and that cell is written into UV channel 1. OnTileSetChanged must run before any
 * UpdateHighlights call, because it sets the grid size and creates the shared highlightUVs list
 * that every update reads back from the mesh and writes again. Update raises a _Fade shader value
 * from 0 to 1 after each FadeIn call, and it can pulse the first material's outline alpha a fixed
 * number of times.
 */
using Boardgame.Data;
using System.Collections.Generic;
using UnityEngine;
using static Boardgame.Ui.TileMarkers;

namespace Boardgame.Ui {
    /// <summary>
    /// Per-instance state is the cloned layer mesh, its renderer, its property block and the fade
    /// and pulse counters. The neighbour-to-UV table is static and is shared by every instance.
    /// </summary>
    public class TileHighlight : MonoBehaviour {
        /// <summary>
        /// Receives all marker calls. Clear and ClearMarkers skip it when it is unassigned.
        /// OnTileSetChanged and the marker methods call it directly, so it must be assigned before
        /// they run.
        /// </summary>
        [SerializeField] private TileMarkers tileMarkers;

        /// <summary>
        /// Returns the same serialized TileMarkers instance that this component forwards its marker
        /// calls to.
        /// </summary>
        public TileMarkers TileMarkers {
            get { return tileMarkers; }
        }

        /// <summary>
        /// Prefab cloned in Awake. The clone's MeshFilter and MeshRenderer become the layer mesh,
        /// and its vertex, UV and triangle data are replaced in GenerateLayerMesh.
        /// </summary>
        [SerializeField] private GameObject moveTile;

        /// <summary>
        /// Awake assigns these eight materials to the renderer in the order of the layer constants,
        /// so submesh i draws with the i-th material in that list. The move material also supplies
        /// the outline colour that the pulse animates.
        /// </summary>
        [SerializeField] private Material moveMaterial;
        [SerializeField] private Material moveOriginMaterial;
        [SerializeField] private Material interactMaterial;
        [SerializeField] private Material attackMaterial;
        [SerializeField] private Material abilityRangeMaterial;
        [SerializeField] private Material areaOfAffectMaterial;
        [SerializeField] private Material npcInteractionMaterial;
        [SerializeField] private Material elvenKingShockwaveMaterial;


        /// <summary>
        /// Seconds for _Fade to climb from 0 to 1. At 0.25, each second of frame time adds 4 to the
        /// value before it is clamped at 1.
        /// </summary>
        private float fadeInTime = 0.25f;

        /// <summary>
        /// Rate fed into Mathf.Sin. At 5, the sine reaches zero again after π/5 ≈ 0.63 seconds,
        /// which is the length of one pulse.
        /// </summary>
        [SerializeField] private float pulseSpeed = 5f;
        /// <summary>
        /// Peak amount subtracted from the outline alpha. At 0.75, the alpha dips from 1 to 0.25 in
        /// the middle of each pulse and then returns.
        /// </summary>
        [SerializeField] private float pulseMagnitude = 0.75f;
        /// <summary>
        /// Switches between 1 and -1 each time the sine goes below zero. This mirrors the curve so
        /// that every pulse is a positive hump. SetPulsatingEffect resets it to 1, so any
        /// serialized value is overwritten there.
        /// </summary>
        [SerializeField] private float pulseNegativeMultiplier = 1f;
        /// <summary>
        /// Number of pulses before the effect switches itself off. The pulses are counted in
        /// currentPulseCount.
        /// </summary>
        [SerializeField] private int maxPulses = 3;

        //layers that represent move and action sets, numeric values are used as keys for meshfilter.GetTriangles/SetTriangles
        private const int
            LayerMove = 0, //Move, Support, MoveInAndAct
            LayerMoveOrigin = 1,
            LayerInteract = 2, //ActIn
            LayerAttack = 3, //Attack
            LayerAbilityRange = 4,
            LayerAreaOfEffect = 5,
            LayerNPCInteraction = 6,
            LayerElvenKingShockwave = 7,
            LayerCount = 8;

        /// <summary>
        /// Offsets of the eight surrounding tiles. AtEdgeInMoveset checks them in this order and
        /// returns at the first one outside the set.
        /// </summary>
        private static Data.IntPoint2D[] tileNeighbours = {
            new Data.IntPoint2D(1,0), new Data.IntPoint2D(1,1), new Data.IntPoint2D(0,1),
            new Data.IntPoint2D(-1,0), new Data.IntPoint2D(-1,-1), new Data.IntPoint2D(0,-1),
            new Data.IntPoint2D(1,-1), new Data.IntPoint2D(-1,1)
        };

        /// <summary>
        /// Maps an eight-bit neighbour mask to the four atlas UVs for a tile's vertices. The static
        /// constructor fills it once, and every instance reads from it.
        /// </summary>
        private static Dictionary<Neighbours, TileOutlineUV> outlineMap;


        /// <summary>
        /// MeshFilter of the clone made in Awake. Its mesh holds a quad for every tile and has
        /// eight submeshes, indexed by the layer constants.
        /// </summary>
        private MeshFilter layerMesh;
        /// <summary>
        /// Grid width taken from the board model. It is the row stride in the vertex index 4·(x +
        /// z·tileCountX), so it must match the width the mesh was last built with.
        /// </summary>
        private int tileCountX;
        /// <summary>
        /// Grid depth. Together with tileCountX, it sets the 4·X·Z vertex count that
        /// GenerateLayerMesh creates.
        /// </summary>
        private int tileCountZ;

        /// <summary>
        /// Current _Fade value, kept between 0 and 1. It starts at 0 as a field default, so the
        /// layer mesh also fades in after Awake, not only after FadeIn.
        /// </summary>
        private float fadeIn;
        /// <summary>
        /// Holds one UV per mesh vertex, four per tile. GenerateLayerMesh creates it. Each
        /// UpdateHighlights refills it from channel 1, overwrites the entries for the tiles it
        /// draws, and then writes it back.
        /// </summary>
        private List<Vector2> highlightUVs;
        /// <summary>
        /// Renderer of the cloned layer mesh. It receives the property block every frame, and its
        /// first material is recoloured by the pulse.
        /// </summary>
        private MeshRenderer layerMeshRenderer;
        /// <summary>
        /// Reused every frame to push _Fade without allocating a new block.
        /// </summary>
        private MaterialPropertyBlock layerMeshMPB;

        /// <summary>
        /// Caches the shader property ID, so the per-frame SetFloat call needs no string lookup.
        /// </summary>
        private static readonly int Fade = Shader.PropertyToID("_Fade");
        /// <summary>
        /// Set only by SetPulsatingEffect. Update calls PulsatingEffect only while this is true.
        /// </summary>
        private bool isPulsating;
        /// <summary>
        /// Counts the pulses completed since the last SetPulsatingEffect call, compared against
        /// maxPulses.
        /// </summary>
        private int currentPulseCount;
        /// <summary>
        /// Time accumulated in the current pulse run, which is the input to the sine.
        /// </summary>
        private float pulseTimeElapsed;
        /// <summary>
        /// Outline colour read from the first material in Awake. The pulse keeps its red, green and
        /// blue and changes only alpha. SetPulsatingEffect puts this exact colour back.
        /// </summary>
        private Color startOutlineColor;
        /// <summary>
        /// Cached ID of the outline colour property, used by both PulsatingEffect and
        /// SetPulsatingEffect.
        /// </summary>
        private static readonly int OutlineColorID = Shader.PropertyToID("_OutlineColor");

        /// <summary>
        /// Runs once, before the type is first used, so outlineMap is full before any instance
        /// looks up UVs. A repeated key in BuildOutlineUVMap makes Dictionary.Add throw, and the
        /// type then fails to initialise.
        /// </summary>
        static TileHighlight() {
            BuildOutlineUVMap();
        }

        /// <summary>
        /// Sets up the layer mesh and its materials. It must run before UpdateHighlights, Clear or
        /// SetPulsatingEffect, since they all use layerMesh or layerMeshRenderer.
        /// </summary>
        public void Awake() {
            // Clones the prefab as a child of this object, so the clone moves with it.
            layerMesh = Instantiate(moveTile, transform).GetComponent<MeshFilter>();
            layerMesh.transform.rotation = Quaternion.identity; //fix rotation from being placed on @ 180 degs
            // Reading MeshFilter.mesh gives this object its own copy of the prefab's mesh, so
            // these edits leave the shared asset unchanged. Emptying the triangles keeps anything
            // from being drawn until UpdateHighlights adds some.
            layerMesh.mesh.triangles = new int[0]; //hide at awake
            // One submesh per layer constant. Each one later receives only its own layer's
            // triangles.
            layerMesh.mesh.subMeshCount = LayerCount;
            // Activates the clone in case the prefab was saved inactive.
            layerMesh.gameObject.SetActive(true);

            // Renderer on the clone whose materials and property block this class controls.
            layerMeshRenderer = layerMesh.GetComponent<MeshRenderer>();
            layerMeshMPB = new MaterialPropertyBlock();

            // The order must match the layer constants, because submesh i is drawn with
            // materials[i]. Swapping two entries would draw a layer with the wrong material.
            layerMeshRenderer.materials = new[] { moveMaterial, moveOriginMaterial, interactMaterial, attackMaterial,
                            abilityRangeMaterial, areaOfAffectMaterial, npcInteractionMaterial, elvenKingShockwaveMaterial };
                            
            // Renderer.material returns an instance of the first material, the move material. So
            // the colour captured here, and every later pulse change, apply to the move layer
            // only.
            startOutlineColor = layerMeshRenderer.material.GetColor(OutlineColorID);            
        }

        /// <summary>
        /// Each frame, applies the fade and advances it, then runs the pulse if it is active.
        /// </summary>
        public void Update() {
            // The value is pushed before it is advanced, so the shader sees the previous frame's
            // fade. A block set on the whole renderer reaches all eight layer materials.
            layerMeshMPB.SetFloat(Fade, fadeIn);
            layerMeshRenderer.SetPropertyBlock(layerMeshMPB);

            // At 60 fps, deltaTime is about 0.0167, so each frame adds 0.0167/0.25 ≈ 0.067, and
            // the fade reaches 1 after about 15 frames. The Max with float.Epsilon keeps a
            // fadeInTime of 0 from dividing by zero; the step becomes huge and Min clamps it to 1
            // at once.
            fadeIn = Mathf.Min(1f, fadeIn + Time.deltaTime / Mathf.Max(float.Epsilon, fadeInTime));

            // PulsatingEffect can turn this flag off during its own call, which ends the effect
            // from the next frame on.
            if (isPulsating) {
                PulsatingEffect();
            }
        }

        //call when level redeployment
        public void OnTileSetChanged(BoardModel boardModel) {
            // The grid counts must be set before GenerateLayerMesh, because its loops and every
            // later AddTileTriangles index call use them.
            var gridDim = boardModel.GetGridDimension();
            tileCountX = gridDim.x;
            tileCountZ = gridDim.y;

            // Rebuilds every vertex and UV and empties all eight submeshes, so any highlight shown
            // before this call disappears.
            GenerateLayerMesh(layerMesh, boardModel);
            // Hands the new board's tile set to the marker component.
            tileMarkers.SetTileSet(boardModel.tileSet);
        }

        /// <summary>
        /// Converts a grid-corner index into local X and Z. Corners sit half a tile before each
        /// tile's centre, measured from tile (0,0). For example, with tileW 2 and tile (0,0) at
        /// local x 0, corner x=0 lands at −1 and corner x=1 at +1. The returned y component carries
        /// the Z coordinate.
        /// </summary>
        private Vector2 GetVertexPosition(int x, int y, BoardModel boardModel) {
            // Only the x and z of tile (0,0) are used. Height comes from each tile separately in
            // GenerateLayerMesh.
            var worldPos = boardModel.GetLocalPosForTile(new Data.IntPoint2D(0, 0));

            // The same width is used along both axes, so tiles are treated as square.
            float tileWidth = boardModel.tileW;

            float xPos = worldPos.x + x * tileWidth - 0.5f * tileWidth;
            float zPos = worldPos.z + y * tileWidth - 0.5f * tileWidth;

            return new Vector2(xPos, zPos);
        }

        /// <summary>
        /// Appends the tile's four corners in the fixed order bottom-left, bottom-right, top-left,
        /// top-right, where top is +Z. AddTileTriangles, the default UVs and every TileOutlineUV
        /// depend on this order. All four corners share one height, so each quad is flat even when
        /// neighbouring tiles differ in height.
        /// </summary>
        private void CreateClockwiseVerticesForTile(IntPoint2D tile, float height, List<Vector3> vertices, BoardModel boardModel) {
            var bottomLeftVertex = GetVertexPosition(tile.x, tile.y, boardModel);
            var bottomRightVertex = GetVertexPosition(tile.x + 1, tile.y, boardModel);
            var topLeftVertex = GetVertexPosition(tile.x, tile.y + 1, boardModel);
            var topRightVertex = GetVertexPosition(tile.x + 1, tile.y + 1, boardModel);

            vertices.Add(new Vector3(bottomLeftVertex.x, height, bottomLeftVertex.y));
            vertices.Add(new Vector3(bottomRightVertex.x, height, bottomRightVertex.y));
            vertices.Add(new Vector3(topLeftVertex.x, height, topLeftVertex.y));
            vertices.Add(new Vector3(topRightVertex.x, height, topRightVertex.y));
        }

        /// <summary>
        /// Lays out the quads row by row, z in the outer loop and x in the inner loop. Tile (x,z)
        /// therefore owns vertices 4·(x + z·tileCountX) through that index plus 3. Vertices are not
        /// shared between tiles, so each tile can carry its own outline UVs.
        /// </summary>
        private void GenerateLayerMesh(MeshFilter mf, BoardModel boardModel) {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();

            highlightUVs = new List<Vector2>();

            // Every quad is placed 0.03 below its tile's height.
            var tileYOffset = -0.03f;

            for (int z = 0; z < tileCountZ; z++) {
                for (int x = 0; x < tileCountX; x++) {
                    var tile = new Data.IntPoint2D(x, z);

                    // Each tile's own height sets its quad's level, so highlights follow the
                    // board's elevation.
                    float height = boardModel.GetTile(tile).height + tileYOffset;
                    CreateClockwiseVerticesForTile(tile, height, vertices, boardModel);

                    // Upward normals on all four vertices, matching a quad that faces up.
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);

                    // The default UVs span the full 0-to-1 square in the same corner order as the
                    // vertices. Channel 1 is later overwritten for each drawn tile with one atlas
                    // cell.
                    highlightUVs.Add(new Vector2(0f, 0f));
                    highlightUVs.Add(new Vector2(1f, 0f));
                    highlightUVs.Add(new Vector2(0f, 1f));
                    highlightUVs.Add(new Vector2(1f, 1f));
                }
            }

            // The vertex, normal and UV arrays all hold 4·tileCountX·tileCountZ entries. Unity
            // requires per-vertex arrays to match the vertex count.
            mf.mesh.vertices = vertices.ToArray();
            mf.mesh.normals = normals.ToArray();
            mf.mesh.uv = highlightUVs.ToArray();
            // Unity's uv2 is channel 1, the channel that UpdateHighlights reads and writes. The
            // other UV channels keep the full-square values set here.
            mf.mesh.uv2 = highlightUVs.ToArray();
            mf.mesh.uv3 = highlightUVs.ToArray();
            mf.mesh.uv4 = highlightUVs.ToArray();
            mf.mesh.uv5 = highlightUVs.ToArray();
            mf.mesh.uv6 = highlightUVs.ToArray();
            mf.mesh.uv7 = highlightUVs.ToArray();

            // All eight submeshes are emptied, because the vertex layout may have changed and old
            // indices could point at other tiles or past the end.
            var triangles = new int[0];

            for (int i = 0; i < LayerCount; ++i) {
                mf.mesh.SetTriangles(triangles, i);
            }
        }

        /// <summary>
        /// Adds the tile's two triangles to one layer's index list and writes the tile's outline
        /// UVs into the uvs list. Example: with tileCountX 10, tile (3,2) gives b = 4·(3+20) = 92,
        /// so the triangles are 92,94,93 and 94,95,93. The uvs list must already hold an entry for
        /// every vertex, as highlightUVs does after GetUVs.
        /// </summary>
        private void AddTileTriangles(Data.MoveSet moveSet, IntPoint2D tile, List<int> triangles, List<Vector2> uvs) {
            int b = 4 * (tile.x + tile.y * tileCountX);
            // Bottom-left, top-left, bottom-right, then top-left, top-right, bottom-right. Seen
            // from above, both triangles wind clockwise, which Unity treats as front-facing,
            // matching the upward normals.
            triangles.Add(b);
            triangles.Add(b + 2);
            triangles.Add(b + 1);
            triangles.Add(b + 2);
            triangles.Add(b + 3);
            triangles.Add(b + 1);

            // The mask is taken against the set passed in, so the same tile can get a different
            // shape in another set.
            var uvById = GetUVSByNeighbors(tile, moveSet);

            // Written in vertex order, so uvById[0] lands on the tile's bottom-left corner and
            // uvById[3] on its top-right corner.
            uvs[b + 0] = uvById[0];
            uvs[b + 1] = uvById[1];
            uvs[b + 2] = uvById[2];
            uvs[b + 3] = uvById[3];
        }

        /// <summary>
        /// Returns true when any of the eight surrounding tiles is outside the set. Only the set's
        /// border ring gets triangles, and tiles that are fully surrounded stay undrawn.
        /// </summary>
        private bool AtEdgeInMoveset(IntPoint2D tile, Data.MoveSet moveSet) {
            for (int i = 0; i < tileNeighbours.Length; i++) {
                if (!moveSet.IsValidMoveOrAction(tile + tileNeighbours[i])) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the neighbour mask, with North as +Z and East as +X, and looks it up in
        /// outlineMap. Example: if only the tiles north and east of this one are in the set, the
        /// mask is North|East, and the table returns Corner_E's UVs.
        /// </summary>
        private UnityEngine.Vector2[] GetUVSByNeighbors(IntPoint2D tile, Data.MoveSet moveSet) {
            Neighbours neighbours = Neighbours.None;

            // Each line ORs in one flag when that neighbour is a valid move or action in the set,
            // and adds nothing otherwise.
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(0, 1)) ? Neighbours.North : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(0, -1)) ? Neighbours.South : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(1, 0)) ? Neighbours.East : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(-1, 0)) ? Neighbours.West : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(1, 1)) ? Neighbours.NE : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(-1, 1)) ? Neighbours.NW : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(1, -1)) ? Neighbours.SE : Neighbours.None);
            neighbours |= (moveSet.IsValidMoveOrAction(tile + new IntPoint2D(-1, -1)) ? Neighbours.SW : Neighbours.None);

            // A mask missing from the table logs a warning and falls back to a small patch, 0.05
            // wide, next to u 0 and v 1, so the tile still receives UVs.
            if (!outlineMap.TryGetValue(neighbours, out TileOutlineUV outlineUV)) {
                Debug.LogWarning($"Missing tile neighbor combination for : {neighbours}");
                outlineUV = new TileOutlineUV(new Vector2(0, 0.95f), new Vector2(0.05f, 0.95f), new Vector2(0, 1), new Vector2(0.05f, 1));
            }

            // Returned in vertex order: uv1 for bottom-left, uv2 for bottom-right, uv3 for
            // top-left and uv4 for top-right.
            return new Vector2[] { outlineUV.uv1, outlineUV.uv2, outlineUV.uv3, outlineUV.uv4 };
        }

        /// <summary>
        /// Places the marker for one tile, an optional move-destination marker and the move-origin
        /// marker. It then sets the visibility of the first six marker groups.
        /// </summary>
        public void SetMarkerTypeAtTile(IntPoint2D tile, MarkerType typeToShow, bool showMoveMarker, IntPoint2D? moveToTile, bool showMoveOriginMarker, IntPoint2D originTile) {
            // NoMarker leaves every marker and every group's visibility as it was.
            if (typeToShow == MarkerType.NoMarker) return;
            
            // `&&` binds tighter than `||`. A move counts as valid when there is a destination and
            // it is not the target tile, and either the destination differs from the origin, or an
            // Attack is being shown with the origin marker on. Example: destination equals origin
            // with typeToShow Attack and the origin flag set gives true; the same case with
            // Interact gives false.
            bool isValidMove = (moveToTile != null && !moveToTile.Value.Equals(tile)) && 
                                (showMoveOriginMarker && typeToShow == MarkerType.Attack ||
                                !moveToTile.Value.Equals(originTile));

            // The destination is marked only when a move marker is wanted and the move is valid.
            if (showMoveMarker && isValidMove)
                tileMarkers.SetMarker(moveToTile.Value, MarkerType.Move);
            // The origin marker is always placed. Whether it is visible is decided in the loop
            // below.
            tileMarkers.SetMarker(originTile, MarkerType.MoveOrigin);

            // Placed after the move and origin markers.
            tileMarkers.SetMarker(tile, typeToShow);

            // Walks the MarkerType values 0 to 5. Each group is shown only if it is typeToShow, or
            // if it is Move with a valid shown move, or if it is MoveOrigin with the origin flag
            // set. Every other group among those six is hidden.
            var typeCount = 6;
            for (int i = 0; i < typeCount; i++) {
                MarkerType type = (MarkerType) i;
                bool show = typeToShow == type;

                // These two overrides can only turn a group on, never off, so typeToShow stays
                // visible even when it is Move or MoveOrigin.
                if (type == MarkerType.Move && showMoveMarker && isValidMove) {
                    show = true;
                } else if (type == MarkerType.MoveOrigin && showMoveOriginMarker) {
                    show = true;
                }

                // Called for all six types, so groups left over from an earlier call are hidden as
                // well.
                tileMarkers.ShowMarkers(type, show);
            }
        }

        /// <summary>
        /// Shows the Attack group and places attack markers on every given tile. The visibility of
        /// other groups is left unchanged.
        /// </summary>
        public void AddAttack(IntPoint2D[] attackTiles) {
            tileMarkers.ShowMarkers(MarkerType.Attack, true);
            tileMarkers.SetMarker(attackTiles, MarkerType.Attack);
        }

        /// <summary>
        /// Forwards the query straight to the marker component.
        /// </summary>
        public MarkerType GetTileMarkerTypeAtTile(IntPoint2D tile) {
            return tileMarkers.GetMarkerTypeAtTile(tile);
        }

        /// <summary>
        /// Forwards the query straight to the marker component.
        /// </summary>
        public bool HasTileMarkerTypeAtTile(IntPoint2D tile, MarkerType type) {
            return tileMarkers.HasMarkerAtTile(tile, type);
        }

        /// <summary>
        /// Restarts the fade. Update raises it back to 1 over fadeInTime, starting with the next
        /// frame's push.
        /// </summary>
        public void FadeIn() {
            fadeIn = 0f;
        }

        /// <summary>
        /// Four atlas UVs for one tile quad, in the vertex order bottom-left, bottom-right,
        /// top-left, top-right. Listing a cell's corners in a different order rotates or mirrors
        /// the picture on the tile.
        /// </summary>
        private struct TileOutlineUV {
            public Vector2 uv1;
            public Vector2 uv2;
            public Vector2 uv3;
            public Vector2 uv4;

            public TileOutlineUV(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4) {
                this.uv1 = uv1;
                this.uv2 = uv2;
                this.uv3 = uv3;
                this.uv4 = uv4;
            }
        }

        /// <summary>
        /// Selects which layer UpdateHighlights fills and which ActionType values count for that
        /// layer. The area-of-effect layer is filled separately from the areaOfEffect argument.
        /// </summary>
        public enum HighlightType {
            Friendly,
            Hostile,
            Ability,
            NPCInteract,
            ElvenKingShockwave
        }

        /// <summary>
        /// One bit per surrounding tile, so the eight flags form 256 masks, which are the keys of
        /// outlineMap. The compound members below are named masks that are also used as keys.
        /// </summary>
        [System.Flags]
        private enum Neighbours {
            None = 0,
            North = 1 << 0,
            South = 1 << 1,
            East = 1 << 2,
            West = 1 << 3,
            NW = 1 << 4,
            NE = 1 << 5,
            SW = 1 << 6,
            SE = 1 << 7,
            /// <summary>
            /// Compound values are only shorthands for the single flags ORed together, such as
            /// AllNorth being North|NW|NE, so they equal the masks GetUVSByNeighbors builds.
            /// </summary>
            AllNorth = North | NW | NE,
            AllSouth = South | SW | SE,
            AllSouthAndNorth = North | South | NW | SW | SE | NE,
            AllEastAndWest = East | West | NW | SW | SE | NE,
            AllEast = East | NE | SE,
            AllWest = West | NW | SW,
            Cross = North | South | East | West,
            All = North | South | East | West | NW | NE | SW | SE
        }

        /// <summary>
        /// Fills outlineMap, grouped by which orthogonal neighbours are present. Within each group,
        /// all 16 diagonal combinations are listed, and masks that share a picture share one
        /// TileOutlineUV. Each UV rectangle lies inside one 0.25-wide cell of a 4×4 atlas.
        /// </summary>
        private static void BuildOutlineUVMap() {
            // Capacity 256 is the number of masks the eight flags can form.
            outlineMap = new Dictionary<Neighbours, TileOutlineUV>(256);

            // The value is 0.00390625. Each corner is moved that far inward from its cell's 0.25
            // grid lines, keeping samples away from the adjacent cell.
            float fTexelSize = 0.0078125f / 2f; // .5 padding around texture.

            //Ok, so basically just predefined textures for everything
            TileOutlineUV outlineUV_Corner_NW = new TileOutlineUV(new Vector2(0f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 1f - fTexelSize));

            // Same atlas cell as Corner_NW with the corners in reverse order, which is a half
            // turn. The NE and SW values below are the quarter turns of that cell.
            TileOutlineUV outlineUV_Corner_SE = new TileOutlineUV(new Vector2(0.25f - fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 0.75f + fTexelSize));

            TileOutlineUV outlineUV_Corner_NE = new TileOutlineUV(new Vector2(0f + fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.75f + fTexelSize));

            TileOutlineUV outlineUV_Corner_SW = new TileOutlineUV(new Vector2(0.25f - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 1f - fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 1f - fTexelSize));

            // The 16 masks whose only orthogonal neighbour is South all use the unturned corner
            // cell, so diagonals do not change this tile's shape.
            outlineMap.Add(Neighbours.South, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.AllSouth, outlineUV_Corner_NW); //encapsulates neighbours in all directions we care about
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NW); //south no east
            outlineMap.Add(Neighbours.South | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NW); //south no west
            outlineMap.Add(Neighbours.South | Neighbours.SW, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.SE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.NE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NE | Neighbours.SE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.SW, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.SE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NW);
            outlineMap.Add(Neighbours.South | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_NW);

            // The 16 masks whose only orthogonal neighbour is North all use the half-turned corner
            // cell.
            outlineMap.Add(Neighbours.North, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.AllNorth, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_SE); //north no west
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_SE); //north no east
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NW, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.SW, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NE | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.SW, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NE | Neighbours.SW, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SE);
            outlineMap.Add(Neighbours.North | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SE);

            // The 16 masks whose only orthogonal neighbour is West all use the Corner_SW turn of
            // the corner cell.
            outlineMap.Add(Neighbours.West, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.AllWest, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_SW); //west no south
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SW); //west no north
            outlineMap.Add(Neighbours.West | Neighbours.NW, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.SW, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_SW);

            // The 16 masks whose only orthogonal neighbour is East. The corner cell serves them in
            // its quarter-turn orientations.
            outlineMap.Add(Neighbours.East, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.AllEast, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NE); //east no north
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_NE); //east no south
            outlineMap.Add(Neighbours.East | Neighbours.NE, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.SE, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.SW, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.SW, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.SE, outlineUV_Corner_SW);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.NE, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NE);
            outlineMap.Add(Neighbours.East | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NE);

            // Straight piece for a tile with both North and South neighbours. It is the cell one
            // row below the corner cell, at v 0.5 to 0.75, unturned.
            TileOutlineUV outlineUV_Corner_NS = new TileOutlineUV(new Vector2(0f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.75f - fTexelSize));

            // Every one of the 16 diagonal combinations with North and South, and neither East nor
            // West, maps to the same straight piece.
            outlineMap.Add(Neighbours.North | Neighbours.South, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.AllSouthAndNorth, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.SW, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NE | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.SW, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NE | Neighbours.SW, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.SE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.NW | Neighbours.NE, outlineUV_Corner_NS);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.SW | Neighbours.SE, outlineUV_Corner_NS);

            // The north-south cell with its corners cycled one place, a quarter turn, so the same
            // straight piece runs east to west.
            TileOutlineUV outlineUV_Corner_Cross = new TileOutlineUV(new Vector2(0.25f - fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.25f - fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0f - fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0f + fTexelSize, 0.75f - fTexelSize));

            // The 16 masks with East and West, and neither North nor South, all use the turned
            // straight piece.
            outlineMap.Add(Neighbours.East | Neighbours.West, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.AllEastAndWest, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.SW, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Corner_Cross);
            outlineMap.Add(Neighbours.East | Neighbours.West | Neighbours.SE, outlineUV_Corner_Cross);

            // Two different cells: the bottom-left cell of the atlas (u and v from 0 to 0.25) and
            // the top-right cell (u and v from 0.75 to 1).
            TileOutlineUV outlineUV_Square_N = new TileOutlineUV(new Vector2(0 + fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Square_S = new TileOutlineUV(new Vector2(0.75f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 1 - fTexelSize));

            // For South plus East, only the SE diagonal decides the picture. The eight masks with
            // SE take Square_N and the eight without it take Square_S. Example: South|East|NW
            // gives Square_S, while South|East|NW|SE gives Square_N.
            outlineMap.Add(Neighbours.South | Neighbours.East, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NE, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.SW, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SW, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.SW | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_N);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SW, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_S);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_N);

            // The same two cells as Square_N and Square_S, with their corners reordered so the
            // pictures face the other diagonal.
            TileOutlineUV outlineUV_Corner_W = new TileOutlineUV(new Vector2(0.25f - fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Corner_S = new TileOutlineUV(new Vector2(1 - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 1 - fTexelSize));

            // For South plus West, only SW decides. Masks with SW take Corner_W and those without
            // take Corner_S. Example: South|West|NE|SE gives Corner_S.
            outlineMap.Add(Neighbours.South | Neighbours.West, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.SE, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.SW, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_W);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NE, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Corner_S);
            outlineMap.Add(Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_S);

            // The two cells again, with orderings that put their pictures toward the north-east.
            TileOutlineUV outlineUV_Corner_N = new TileOutlineUV(new Vector2(0 + fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0 + fTexelSize));

            TileOutlineUV outlineUV_Corner_E = new TileOutlineUV(new Vector2(0.75f + fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 0.75f + fTexelSize));

            // For North plus East, only NE decides. Masks with NE take Corner_N and those without
            // take Corner_E. Example: North|East|NW gives Corner_E.
            outlineMap.Add(Neighbours.North | Neighbours.East, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.SE, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NE | Neighbours.SW, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.NE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NE | Neighbours.SE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.SW, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Corner_N);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.SW, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.SE, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.SW | Neighbours.SE, outlineUV_Corner_E);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Corner_E);

            // The two cells again, ordered for the north-west pair.
            TileOutlineUV outlineUV_Square_SW = new TileOutlineUV(new Vector2(0.25f - fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0.25f - fTexelSize),
                                                                    new Vector2(0.25f - fTexelSize, 0 + fTexelSize),
                                                                    new Vector2(0 + fTexelSize, 0 + fTexelSize));

            TileOutlineUV outlineUV_Square_NE = new TileOutlineUV(new Vector2(1 - fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(1 - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.75f + fTexelSize, 0.75f + fTexelSize));

            // For North plus West, only NW decides. Masks with NW take Square_SW and those without
            // take Square_NE. Example: North|West|NE|SW gives Square_NE.
            outlineMap.Add(Neighbours.North | Neighbours.West, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.SW, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NE, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.SE, outlineUV_Square_NE);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_SW);
            outlineMap.Add(Neighbours.North | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NE);

            // Pictures for three orthogonal neighbours, from cells in the middle columns of the
            // atlas. Each variable fixes its own corner order.
            TileOutlineUV outlineUV_Square_NW = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.75f + fTexelSize));

            TileOutlineUV outlineUV_Square_SE = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.5f - fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.25f + fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.5f - fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.25f + fTexelSize));

            TileOutlineUV outlineUV_Square_SEW = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Square_NNSEW = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize));


            // For North, East and West, the two northern diagonals decide. Both present gives
            // Square_NW, only NE gives NNSEW, only NW gives SEW, and neither gives Square_SE. SW
            // and SE never change the choice. Example: North|East|West|NE|SW gives NNSEW.
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Square_NW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_NW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_NW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West, outlineUV_Square_SE);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NE, outlineUV_Square_NNSEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Square_NNSEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Square_NNSEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW, outlineUV_Square_SEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Square_SEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Square_SEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_SEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NNSEW);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.SW, outlineUV_Square_SE);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.SE, outlineUV_Square_SE);
            outlineMap.Add(Neighbours.North | Neighbours.East | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Square_SE);

            // Pictures for South, East and West, drawn from the same atlas columns in other corner
            // orders.
            TileOutlineUV outlineUV_Square_NNSSEW = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 1 - fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.75f + fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 1 - fTexelSize));

            TileOutlineUV outlineUV_Square_WNNSEW = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.25f + fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.5f - fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.25f + fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.5f - fTexelSize));

            TileOutlineUV outlineUV_Square_WSE = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Square_WNNSSEW = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize));

            // For South, East and West, SW and SE decide. Both present gives NNSSEW, only SW gives
            // WSE, only SE gives WNNSSEW, and neither gives WNNSEW. Example: South|East|West|NW|SE
            // gives WNNSSEW.
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_NNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Square_NNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West, outlineUV_Square_WNNSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SW, outlineUV_Square_WSE);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Square_WSE);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SE, outlineUV_Square_WNNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Square_WNNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_WNNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_WSE);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Square_WSE);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Square_WNNSSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW, outlineUV_Square_WNNSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE, outlineUV_Square_WNNSEW);
            outlineMap.Add(Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Square_WNNSEW);

            // Pictures for North, South and East.
            TileOutlineUV outlineUV_Square_NW_SE = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0.75f + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.75f),
                                                                        new Vector2(0.25f + fTexelSize, 1),
                                                                        new Vector2(0.5f - fTexelSize, 1));

            TileOutlineUV outlineUV_Square_NE_SW = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.5f - fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.5f - fTexelSize));

            TileOutlineUV outlineUV_Square_SE_SW = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Square_SE_NW = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize));

            // For North, South and East, NE and SE decide. Both present gives NW_SE, only NE gives
            // SE_NW, only SE gives SE_SW, and neither gives NE_SW. Example: North|South|East|NW|SW
            // gives NE_SW.
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NW_SE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NW_SE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_NW_SE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SE, outlineUV_Square_NW_SE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East, outlineUV_Square_NE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NE, outlineUV_Square_SE_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE, outlineUV_Square_SE_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NE | Neighbours.SW, outlineUV_Square_SE_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.SE, outlineUV_Square_SE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.SW | Neighbours.SE, outlineUV_Square_SE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SE, outlineUV_Square_SE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_SE_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_SE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW | Neighbours.SW, outlineUV_Square_NE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.NW, outlineUV_Square_NE_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.SW, outlineUV_Square_NE_SW);

            // Pictures for North, South and West.
            TileOutlineUV outlineUV_Square_NSW_Diagonals = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0.75f + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.75f + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 1 - fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 1 - fTexelSize));

            TileOutlineUV outlineUV_Square_NSW = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.5f - fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.5f - fTexelSize));

            TileOutlineUV outlineUV_Square_NSW_SW = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Square_NSW_NW = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.5f + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.75f - fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.75f - fTexelSize));

            // For North, South and West, NW and SW decide. Both present gives Diagonals, only NW
            // gives NSW_NW, only SW gives NSW_SW, and neither gives NSW. Example:
            // North|South|West|NE|SE gives NSW.
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NSW_Diagonals);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Square_NSW_Diagonals);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Square_NSW_Diagonals);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Square_NSW_Diagonals);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West, outlineUV_Square_NSW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.SE, outlineUV_Square_NSW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW, outlineUV_Square_NSW_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Square_NSW_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Square_NSW_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.SW, outlineUV_Square_NSW_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Square_NSW_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Square_NSW_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Square_NSW_NW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Square_NSW_SW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NE, outlineUV_Square_NSW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Square_NSW);

            // All four use the cell at u 0.25 to 0.5, v 0.5 to 0.75, each with a different corner
            // order.
            TileOutlineUV outlineUV_Cross_NoNE = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Cross_NoNW = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.5f + fTexelSize));

            TileOutlineUV outlineUV_Cross_NoSE = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.75f - fTexelSize));

            TileOutlineUV outlineUV_Cross_NoSW = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.5f + fTexelSize),
                                                                    new Vector2(0.25f + fTexelSize, 0.75f - fTexelSize),
                                                                    new Vector2(0.5f - fTexelSize, 0.75f - fTexelSize));

            // With all four orthogonal neighbours and exactly three diagonals, each of the four
            // possible masks gets its own ordering of that cell.
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineUV_Cross_NoNE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineUV_Cross_NoNW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineUV_Cross_NoSE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineUV_Cross_NoSW);

            // Two cells serve the two-diagonal cases. The first four variables use u 0.5 to 0.75,
            // v 0 to 0.25; the NW and SW border variables use u and v 0.25 to 0.5.
            TileOutlineUV outlineUV_Square_NEBorder = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Square_SWEBorder = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0.25f - fTexelSize),
                                                                            new Vector2(0.5f + fTexelSize, 0.25f - fTexelSize),
                                                                            new Vector2(0.75f - fTexelSize, 0 + fTexelSize),
                                                                            new Vector2(0.5f + fTexelSize, 0 + fTexelSize));

            TileOutlineUV outlineUV_Square_SEBorder = new TileOutlineUV(new Vector2(0.75f - fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.75f - fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f + fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Square_SEBorder2 = new TileOutlineUV(new Vector2(0.5f + fTexelSize, 0.25f - fTexelSize),
                                                                            new Vector2(0.5f + fTexelSize, 0 + fTexelSize),
                                                                            new Vector2(0.75f - fTexelSize, 0.25f - fTexelSize),
                                                                            new Vector2(0.75f - fTexelSize, 0 + fTexelSize));


            TileOutlineUV outlineUV_Square_NWBorder = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.5f - fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.5f - fTexelSize));

            TileOutlineUV outlineUV_Square_SWBorder = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.25f + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.5f - fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.5f - fTexelSize));

            // With all four orthogonal neighbours, diagonal pairs on one side (NW|NE, SW|SE,
            // NE|SE, NW|SW) use the first cell in four orderings. The crossed pairs NW|SE and
            // NE|SW use the second cell.
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.NE, outlineUV_Square_NEBorder);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SW | Neighbours.SE, outlineUV_Square_SWEBorder);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SE, outlineUV_Square_SEBorder);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SW, outlineUV_Square_SEBorder2);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW | Neighbours.SE, outlineUV_Square_SWBorder);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE | Neighbours.SW, outlineUV_Square_NWBorder);

            // One cell, at u 0.25 to 0.5 and v 0 to 0.25, in four corner orders for the
            // single-diagonal cases.
            TileOutlineUV outlineUV_Cross_OnlySW = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0 + fTexelSize));

            TileOutlineUV outlineUV_Cross_OnlySE = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Cross_OnlyNW = new TileOutlineUV(new Vector2(0.25f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.25f - fTexelSize));

            TileOutlineUV outlineUV_Cross_OnlyNE = new TileOutlineUV(new Vector2(0.5f - fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.5f - fTexelSize, 0.25f - fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0 + fTexelSize),
                                                                        new Vector2(0.25f + fTexelSize, 0.25f - fTexelSize));

            // All four orthogonal neighbours plus exactly one diagonal; each diagonal gets its own
            // ordering.
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NE, outlineUV_Cross_OnlyNE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.NW, outlineUV_Cross_OnlyNW);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SE, outlineUV_Cross_OnlySE);
            outlineMap.Add(Neighbours.North | Neighbours.South | Neighbours.East | Neighbours.West | Neighbours.SW, outlineUV_Cross_OnlySW);

            // The cell at u 0 to 0.25, v 0.25 to 0.5, used when no orthogonal neighbour is in the
            // set.
            TileOutlineUV outlineBase = new TileOutlineUV(new Vector2(0 + fTexelSize, 0.25f + fTexelSize),
                                                            new Vector2(0.25f - fTexelSize, 0.25f + fTexelSize),
                                                            new Vector2(0 + fTexelSize, 0.5f - fTexelSize),
                                                            new Vector2(0.25f - fTexelSize, 0.5f - fTexelSize));

            // All 16 masks without an orthogonal neighbour map here, so a tile touching the set
            // only at its corners gets the same outline as an isolated tile.
            outlineMap.Add(Neighbours.None, outlineBase);
            outlineMap.Add(Neighbours.NE, outlineBase);
            outlineMap.Add(Neighbours.NW, outlineBase);
            outlineMap.Add(Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.SW, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NE | Neighbours.SW, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.NE, outlineBase);
            outlineMap.Add(Neighbours.SW | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NE | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.SW, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.NE | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.NE | Neighbours.SW, outlineBase);
            outlineMap.Add(Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.SW | Neighbours.SE, outlineBase);
            outlineMap.Add(Neighbours.NW | Neighbours.NE | Neighbours.SW | Neighbours.SE, outlineBase);

            // Used for the mask with all four orthogonal neighbours and no diagonals.
            TileOutlineUV outlineUV_Cross = new TileOutlineUV(new Vector2(0.5f, 0.75f),
                                                                new Vector2(0.75f, 0.75f),
                                                                new Vector2(0.5f, 1),
                                                                new Vector2(0.75f, 1));
            outlineMap.Add(Neighbours.Cross, outlineUV_Cross);

            // Entry for a tile whose eight neighbours are all in the set, using the cell at u 0.75
            // to 1, v 0 to 0.25.
            outlineMap.Add(Neighbours.All, new TileOutlineUV(new Vector2(0.75f + fTexelSize, 0 + fTexelSize),
                                                                new Vector2(1f - fTexelSize, 0 + fTexelSize),
                                                                new Vector2(0.75f + fTexelSize, 0.25f - fTexelSize),
                                                                new Vector2(1f - fTexelSize, 0.25f - fTexelSize)));
        }

        /// <summary>
        /// Advances one frame of the outline pulse. Example with speed 5 and magnitude 0.75: the
        /// value rises to 0.75 at t≈0.31 and falls back to 0 near t≈0.63. There the sine turns
        /// negative, the count goes up and the curve is mirrored, so the second hump runs to about
        /// 1.26 seconds.
        /// </summary>
        private void PulsatingEffect() {
            if (currentPulseCount < maxPulses) {
                pulseTimeElapsed += Time.deltaTime;
                // Multiplying by the sign flag makes this read as −sin after each flip, keeping
                // the humps positive.
                float pulseCopyMag = Mathf.Sin(pulseTimeElapsed * pulseSpeed * pulseNegativeMultiplier) * pulseMagnitude;

                // overcomplicate the math so pulse is full opacity at 0 only once because this if block has issue
                // the reason: https://forum.unity.com/threads/since-mathf-sin-is-floating-pt-arithmetic-mathf-sin-100-00000001.828478/  
                if (pulseCopyMag < 0f) {
                    // Because sin(−x) = −sin(x), flipping the multiplier makes next frame's value
                    // positive again. This frame still has a negative value.
                    currentPulseCount++;
                    pulseNegativeMultiplier *= -1f;

                    // When the last pulse finishes, SetPulsatingEffect(false) clears the flag and
                    // the counters. Update then no longer calls this method.
                    if (currentPulseCount >= maxPulses) {
                        SetPulsatingEffect(false);
                    }
                }

                // During a hump with defaults, the alpha goes 1 → 0.25 → 1.
                var opacity = 1.0f - pulseCopyMag;
                var newOutlineColor = new Color(startOutlineColor.r, startOutlineColor.g, startOutlineColor.b, opacity);
                // Material returns the first material, so only the move layer's outline changes.
                layerMeshRenderer.material.SetColor(OutlineColorID, newOutlineColor);
            }
        }

        /// <summary>
        /// Resets the counters and restores the original outline colour before setting the flag.
        /// Calling it with true starts a fresh run of maxPulses pulses. Calling it with false stops
        /// the effect with the colour back at startOutlineColor.
        /// </summary>
        public void SetPulsatingEffect(bool isPulsating) {
            currentPulseCount = 0;
            pulseNegativeMultiplier = 1;
            pulseTimeElapsed = 0;

            layerMeshRenderer.material.SetColor(OutlineColorID, startOutlineColor);
            this.isPulsating = isPulsating;
        }

        /// <summary>
        /// Rebuilds all eight submeshes from scratch. Layers not filled here end up empty, so only
        /// this highlight type and the area of effect stay visible. OnTileSetChanged must have run
        /// first, since this call needs highlightUVs and the grid size.
        /// </summary>
        public void UpdateHighlights(MoveSet moveSet, HighlightType highlightType, MoveSet areaOfEffect) {
            //highlightUVs gets rekt, so gotta populate it BEFORE we rekt mesh triangles
            layerMesh.mesh.GetUVs(1, highlightUVs);

            // One fresh index list per layer. A layer that gets no tiles is set to an empty list
            // at the end, which hides it.
            List<int>[] layerTriangles = new List<int>[LayerCount];
            for (int i = 0; i < LayerCount; ++i) {
                layerTriangles[i] = new List<int>();
            }

            // The callback is run once for each entry of the move set. A `return` inside it skips
            // only the current tile.
            moveSet.ForEach((tile, actionType, distance) => {
                // Tiles with all eight neighbours in the set are skipped, so only the border band
                // of the set is drawn.
                if (!AtEdgeInMoveset(tile, moveSet))
                    return;

                // The switch picks both the target layer and the action types that are drawn for
                // this highlight type.
                switch (highlightType) {
                    case HighlightType.Friendly:
                        // Friendly highlights accept InRange, Attack, Interact and Revive, and
                        // draw on the move layer.
                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Interact || actionType == ActionType.Revive) {
                            AddTileTriangles(moveSet, tile, layerTriangles[LayerMove], highlightUVs);
                        }
                        break;
                    case HighlightType.Hostile:
                        // Hostile highlights accept InRange, Attack and Enemy, and draw on the
                        // attack layer.
                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Enemy) {
                            AddTileTriangles(moveSet, tile, layerTriangles[LayerAttack], highlightUVs);
                        }
                        break;
                    case HighlightType.Ability:
                        // Tiles inside the area of effect are left out of the range layer, so only
                        // the area-of-effect layer outlines them.
                        if (areaOfEffect != null && areaOfEffect.IsValidMoveOrAction(tile)) return;

                        // Ability highlights accept InRange, Attack and Interact, and draw on the
                        // ability-range layer.
                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Interact) {
                            AddTileTriangles(moveSet, tile, layerTriangles[LayerAbilityRange], highlightUVs);
                        }
                        break;
                    case HighlightType.NPCInteract:
                        // NPC interaction shows InRange tiles only.
                        if (actionType == ActionType.InRange) {
                            AddTileTriangles(moveSet, tile, layerTriangles[LayerNPCInteraction], highlightUVs);
                        }
                        break;
                    case HighlightType.ElvenKingShockwave:
                        // This type also shows InRange tiles only, on its own layer and with its
                        // own material.
                        if (actionType == ActionType.InRange) {
                            AddTileTriangles(moveSet, tile, layerTriangles[LayerElvenKingShockwave], highlightUVs);
                        }
                        break;
                }
            });

            // This pass runs after the range pass, and all submeshes share one vertex and UV set.
            // So a tile drawn in both passes shows the outline UVs computed here.
            if (areaOfEffect != null) {
                areaOfEffect.ForEach((tile, type, distance) => {
                    if (!AtEdgeInMoveset(tile, areaOfEffect))
                        return;

                    // The mask is computed against the area of effect itself, so its outline
                    // follows its own shape.
                    AddTileTriangles(areaOfEffect, tile, layerTriangles[LayerAreaOfEffect], highlightUVs);
                });
            }

            // Each layer's triangles replace the previous ones in that submesh.
            for (int i = 0; i < LayerCount; ++i) {
                layerMesh.mesh.SetTriangles(layerTriangles[i].ToArray(), i);
            }

            // Writes the edited outline UVs back to channel 1. Tiles not drawn this time keep
            // older UVs but have no triangles.
            layerMesh.mesh.SetUVs(1, highlightUVs);
        }

        /// <summary>
        /// Merges several move sets into one before outlining them, so overlapping or touching
        /// ranges share one border instead of each getting its own outline.
        /// </summary>
        public void UpdateHighlights(List<MoveSet> moveSets, HighlightType highlightType, MoveSet areaOfEffect) {
            //highlightUVs gets rekt, so gotta populate it BEFORE we rekt mesh triangles
            layerMesh.mesh.GetUVs(1, highlightUVs);

            List<int>[] layerTriangles = new List<int>[LayerCount];
            for (int i = 0; i < LayerCount; ++i) {
                layerTriangles[i] = new List<int>();
            }

            // The merged set borrows the first set's Walker. An empty list makes moveSets[0] throw
            // ArgumentOutOfRangeException.
            MoveSet compoundMoveSet = new MoveSet(moveSets[0].Walker);
            for (int i = 0; i < moveSets.Count; i++) {
                // Each tile is added as a move and as an Interact action with its distance, so the
                // original action types are not carried into the merged set.
                moveSets[i].ForEach((tile, actionType, distance) => {
                    compoundMoveSet.AddMove(tile, distance);
                    compoundMoveSet.AddAction(tile, ActionType.Interact, distance);
                });
            }

            // From here on, the method matches the single-set overload, but the edge tests and
            // masks use the merged set.
            compoundMoveSet.ForEach((tile, actionType, distance) => {
                if (!AtEdgeInMoveset(tile, compoundMoveSet))
                    return;

                switch (highlightType) {
                    case HighlightType.Friendly:
                        // The same type filters as the single-set overload, applied to the action
                        // types that the merged set reports.
                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Interact || actionType == ActionType.Revive) {
                            AddTileTriangles(compoundMoveSet, tile, layerTriangles[LayerMove], highlightUVs);
                        }
                        break;
                    case HighlightType.Hostile:
                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Enemy) {
                            AddTileTriangles(compoundMoveSet, tile, layerTriangles[LayerAttack], highlightUVs);
                        }
                        break;
                    case HighlightType.Ability:
                        // Tiles inside the area of effect are again left to the area-of-effect
                        // layer.
                        if (areaOfEffect != null && areaOfEffect.IsValidMoveOrAction(tile)) return;

                        if (actionType == ActionType.InRange || actionType == ActionType.Attack || actionType == ActionType.Interact) {
                            AddTileTriangles(compoundMoveSet, tile, layerTriangles[LayerAbilityRange], highlightUVs);
                        }
                        break;
                    case HighlightType.NPCInteract:
                        if (actionType == ActionType.InRange) {
                            AddTileTriangles(compoundMoveSet, tile, layerTriangles[LayerNPCInteraction], highlightUVs);
                        }
                        break;
                    case HighlightType.ElvenKingShockwave:
                        if (actionType == ActionType.InRange) {
                            AddTileTriangles(compoundMoveSet, tile, layerTriangles[LayerElvenKingShockwave], highlightUVs);
                        }
                        break;
                }
            });

            // The area of effect is drawn after the merged set, so its UVs win on any tile that
            // both passes draw.
            if (areaOfEffect != null) {
                areaOfEffect.ForEach((tile, type, distance) => {
                    if (!AtEdgeInMoveset(tile, areaOfEffect))
                        return;

                    AddTileTriangles(areaOfEffect, tile, layerTriangles[LayerAreaOfEffect], highlightUVs);
                });
            }

            // Each layer's triangles replace the previous ones in that submesh.
            for (int i = 0; i < LayerCount; ++i) {
                layerMesh.mesh.SetTriangles(layerTriangles[i].ToArray(), i);
            }

            // The edited outline UVs are written back to channel 1.
            layerMesh.mesh.SetUVs(1, highlightUVs);
        }

        /// <summary>
        /// Hides every layer by emptying the submeshes. Vertices and UVs stay, so the next
        /// UpdateHighlights can draw without a rebuild.
        /// </summary>
        public void Clear() {
            var triangles = new int[0];
            for (int i = 0; i < LayerCount; ++i) {
                layerMesh.mesh.SetTriangles(triangles, i);
            }
            // Markers are cleared only when a TileMarkers component is assigned.
            tileMarkers?.Clear();
        }

        /// <summary>
        /// Clears the markers only. Mesh highlights and their fade stay as they are.
        /// </summary>
        public void ClearMarkers() {
            tileMarkers?.Clear();
        }
    }
}
