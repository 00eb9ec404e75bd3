/*
 * Holds a grid of tiles placed at a local position and tile size, and answers board questions:
 * converting positions to tile coordinates, heights and flags, whether walls block a step, line of
 * sight, and reachable moves. FloodFill is a breadth-first search that asks a caller predicate
 * what each neighbouring tile means and only continues through tiles the predicate lets it pass.
 * GetMoves plugs movement, blocking and action rules into FloodFill and fills a MoveSet as a side
 * effect of the predicate. GetFirstFound runs a similar ring-by-ring search to find a free
 * placement. FloodFill keeps its queue in the pendingMovesToVisit field, which it clears at the
 * start of every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Board
{
    public class TileSet
    {
        /// <summary>
        /// Height added once to the start of a sightline in IsTileVisible, so the ray runs from
        /// 0.75 above the viewer's tile to 0.75 above the target's tile.
        /// </summary>
        private const float visibleTileHeightMargin = 0.75f;

        /// <summary>
        /// Indexed [x, y]: dimension 0 is X and dimension 1 is Y. Grid Y maps to local Z in every
        /// position conversion below.
        /// </summary>
        private Data.Tile[,] tiles;

        public int SizeX { get { return tiles.GetLength(0); } }

        public int SizeY { get { return tiles.GetLength(1); } }

        public Data.IntPoint2D Size { get { return new Data.IntPoint2D(tiles.GetLength(0), tiles.GetLength(1)); } }

        public UnityEngine.Vector3 Position { get; private set; }
        public float TileSize { get; private set; }

        public float MaxWalkableHeightDifference { get; private set; }
        public Data.IntPoint2D MinCoordinate => new Data.IntPoint2D(0, 0);
        /// <summary>
        /// Inclusive upper corner; a 10 by 8 grid gives (9, 7).
        /// </summary>
        public Data.IntPoint2D MaxCoordinate => new Data.IntPoint2D(SizeX- 1, SizeY- 1);

        public TileSet(Data.Tile[,] tiles, UnityEngine.Vector3 position, float tileSize, float maxWalkableHeightDifference)
        {
            this.tiles = tiles;
            this.Position = position;
            this.TileSize = tileSize;
            this.MaxWalkableHeightDifference = maxWalkableHeightDifference;
        }

        /// <summary>
        /// Subtracts the grid origin, divides by tile size and rounds, so the nearest tile centre
        /// wins; local X becomes tile x, local Z becomes tile y, and height is ignored. Example:
        /// Position (0,0,0), TileSize 2, localPos (3.2, 0, 4.9) gives (1.6, 2.45), which rounds to
        /// (2, 2). The result is not range checked, so callers use TileExist before indexing with
        /// it.
        /// </summary>
        public Data.IntPoint2D GetTileCoordinatesAtLocalPos(Vector3 localPos)
        {
            var result = (localPos - this.Position) / this.TileSize;

            return new Data.IntPoint2D(Mathf.RoundToInt(result.x), Mathf.RoundToInt(result.z));
        }

        /// <summary>
        /// Tile under a pointer plus where inside that tile it lies, with each axis running from 0
        /// at one edge to 1 at the other.
        /// </summary>
        public struct TileHoverData
        {
            public Data.IntPoint2D tile;
            public UnityEngine.Vector2 normalizedCoordsInsideTile;
        }

        /// <summary>
        /// Rounds exactly as GetTileCoordinatesAtLocalPos does. The leftover after rounding is the
        /// offset from the tile centre, between -0.5 and 0.5 tile units, and adding 0.5 maps it to
        /// 0 to 1. Example: a scaled x of 1.6 picks tile 2, leaves -0.4 and yields 0.1, which is
        /// near the tile's low-x edge.
        /// </summary>
        public TileHoverData GetTileHoverData(Vector3 localPos)
        {
            TileHoverData tileHoverData = new TileHoverData();

            var result = (localPos - this.Position) / this.TileSize;

            var tileX = Mathf.RoundToInt(result.x);
            var tileY = Mathf.RoundToInt(result.z);

            var normalizedInsideTileX = result.x - tileX;
            var normalizedInsideTileY = result.z - tileY;

            normalizedInsideTileX += 0.5f;
            normalizedInsideTileY += 0.5f;

            tileHoverData.tile = new Data.IntPoint2D(tileX, tileY);
            tileHoverData.normalizedCoordsInsideTile = new UnityEngine.Vector2(normalizedInsideTileX, normalizedInsideTileY);

            return tileHoverData;
        }

        /// <summary>
        /// Lowest height in the inclusive rectangle. Tiles are indexed directly, so the rectangle
        /// must lie inside the grid; if min is above max on Y the loops never run and
        /// float.MaxValue is returned.
        /// </summary>
        public float GetMinHeight(Data.TileRect from)
        {
            float result = float.MaxValue;

            Data.IntPoint2D p = from.min;

            // Rows advance on Y, and X is reset to from.min.x at the start of every row.
            for (; p.y <= from.max.y; ++p.y)
            {
                for (p.x = from.min.x; p.x <= from.max.x; ++p.x)
                {
                    var tileHeight = this.tiles[p.x, p.y].height;
                    if (tileHeight < result)
                    {
                        result = tileHeight;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan as GetMinHeight, keeping the highest value; an empty range returns
        /// float.MinValue.
        /// </summary>
        public float GetMaxHeight(Data.TileRect from)
        {
            float result = float.MinValue;

            Data.IntPoint2D p = from.min;

            for (; p.y <= from.max.y; ++p.y)
            {
                for (p.x = from.min.x; p.x <= from.max.x; ++p.x)
                {
                    var tileHeight = this.tiles[p.x, p.y].height;
                    if (tileHeight > result)
                    {
                        result = tileHeight;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tile centre in local space: X and Z come from the grid coordinates, Y is the tile height
        /// raised by 0.04. Example: Position (5,0,5), TileSize 1, tile (2,3) with height 1 gives
        /// (7, 1.04, 8).
        /// </summary>
        public UnityEngine.Vector3 GetLocalPosForTile(Data.IntPoint2D p)
        {
            return new UnityEngine.Vector3(p.x * this.TileSize + this.Position.x, this.GetTileHeight(p.x, p.y) + 0.04f, p.y * this.TileSize + this.Position.z);
        }

        /// <summary>
        /// Fractional grid coordinates keep their fraction in X and Z, while the height comes from
        /// the tile found by casting to int. Example: (2.7, 3.2) takes the height of tile (2, 3).
        /// </summary>
        public UnityEngine.Vector3 GetLocalPosForTile(Vector2 p)
        {
            return new UnityEngine.Vector3(p.x * this.TileSize + this.Position.x, this.GetTileHeight((int)p.x, (int)p.y) + 0.04f, p.y * this.TileSize + this.Position.z);
		}

		/// <summary>
		/// Bounds check against 0 and SizeX/SizeY, exclusive at the top.
		/// </summary>
		public bool TileExist(Data.IntPoint2D tile)
		{
			return tile.x >= 0 && tile.y >= 0 && tile.x < this.SizeX && tile.y < this.SizeY;
		}

		/// <summary>
		/// Checks only the two corners, so it assumes min is not above max on either axis.
		/// </summary>
		public bool TilesExist(Data.TileRect tileRect)
		{
			return tileRect.min.x >= 0 && tileRect.min.y >= 0 && tileRect.max.x < this.SizeX && tileRect.max.y < this.SizeY;
		}

		public bool TileExist(int x, int y)
        {
            return x >= 0 && y >= 0 && x < this.SizeX && y < this.SizeY;
        }

        /// <summary>
        /// Indexes directly; coord must be inside the grid.
        /// </summary>
        public bool BlocksView(Data.IntPoint2D coord)
        {
            return this.tiles[coord.x, coord.y].BlocksView();
        }

        /// <summary>
        /// Unlike GetTileHeight and BlocksView, this returns null for coordinates outside the grid
        /// instead of indexing.
        /// </summary>
        public Data.Tile GetTile(Data.IntPoint2D coord)
        {
            if (!this.TileExist(coord)) { return null; }

            return this.tiles[coord.x, coord.y];
        }

        public Data.Tile GetTile(int x, int y)
        {
            if (!this.TileExist(x, y)) { return null; }

            return this.tiles[x, y];
        }

        /// <summary>
        /// Out-of-grid tiles are false through short-circuit before the array is read; otherwise
        /// the Walkable bit must be set and the BlocksWalking bit clear.
        /// </summary>
        internal bool IsTileWalkable(Data.IntPoint2D tile)
        {
            return
                this.TileExist(tile) &&
                ( (this.tiles[tile.x, tile.y].flags & Data.TileFlags.Walkable) != 0
                    && (this.tiles[tile.x, tile.y].flags & Data.TileFlags.BlocksWalking) == 0);
        }

        internal bool IsTileWalkable(int x, int y)
        {
            return
                this.TileExist(x, y) &&
                ( (this.tiles[x, y].flags & Data.TileFlags.Walkable) != 0
                    && (this.tiles[x, y].flags & Data.TileFlags.BlocksWalking) == 0);
        }

        /// <summary>
        /// True if any bit of the mask is set. Indexes directly, so x and y must be inside the
        /// grid.
        /// </summary>
        internal bool HasTileFlag(int x, int y, int flag)
        {
            return (this.tiles[x, y].flags & flag) != 0;
        }

        /// <summary>
        /// Clears every bit of the mask and leaves the other bits as they were.
        /// </summary>
        public void UnsetTileFlag(int x, int y, int flags)
        {
            this.tiles[x, y].flags &= ~flags;
        }

        /// <summary>
        /// Sets every bit of the mask and leaves the other bits as they were.
        /// </summary>
        public void SetTileFlag(int x, int y, int flags)
        {
            this.tiles[x, y].flags |= flags;
        }

        public float GetTileHeight(Data.IntPoint2D tile)
        {
            return this.tiles[tile.x, tile.y].height;
        }

        public float GetTileHeight(int x, int y)
        {
            return this.tiles[x, y].height;
        }

        public void UpdateTileHeight(int x, int y, float newHeight)
        {
            this.tiles[x, y].localPos.y = newHeight;
    }

        /// <summary>
        /// Searches ring by ring outward from origin.min for an anchor where a rectangle of
        /// origin's size is accepted. A candidate succeeds only when pred returns CanMoveTo and
        /// boardModel.IsWalkable agrees. Every other candidate, whatever pred said, is still
        /// recorded and expanded in the next ring, and the origin itself is never tested. Returns
        /// false with (0, 0) when nothing is found within maxSteps rings.
        /// </summary>
        public bool GetFirstFound(Data.TileRect origin, int maxSteps, Func<Data.TileRect, TileState> pred, out Data.IntPoint2D firstFreeTile, BoardModel boardModel)
        {
            var _core = this.GetTile(origin.min);

            // Reused buffer sized to the eight offsets; GetValidMoveToNeighbours throws if it is
            // shorter than 8.
            var _neighbours = new Data.Tile[TileSet.tileNeightboutCoordinates.Length];

            // Ring number of the tiles being examined; the first neighbours of the origin are ring
            // 1.
            int _stepCount = 1;

            // Doubles as the visited set, keyed by the candidate's rectangle. It is seeded with
            // the origin so the search never steps back onto it.
            Dictionary<Data.TileRect, Data.FloodFillStep> moves = new Dictionary<Data.TileRect, Data.FloodFillStep>
            {
                {
                    origin,
                    new Data.FloodFillStep(origin.min, 0, false)
                }
            };

            // Visited test builds the rectangle anchored at the tile with origin's size, matching
            // how keys are added below.
            Func<Data.Tile, bool> notVisited = (tile) => !moves.ContainsKey(new Data.TileRect(tile.gridPos, origin.Size));

            Data.Tile[] _currentTileSet = { _core };
            List<Data.Tile> _nextTileSet = new List<Data.Tile>();

            do
            {
                for (int i = 0; i < _currentTileSet.Length; ++i)
                {
                    int validNeighboursCount;

                    {
                        // Only the first validNeighboursCount entries of the buffer are filled for
                        // this tile; later entries are left over from earlier calls.
                        validNeighboursCount = this.GetValidMoveToNeighbours(_currentTileSet[i].gridPos, _neighbours, notVisited);
                    }

                    for (int j = 0; j < validNeighboursCount; ++j)
                    {
                        var candidate = _neighbours[j];
                        // Each neighbour is tried as the min corner of a rectangle the size of
                        // origin.
                        var candidateRect = new Data.TileRect(candidate.gridPos, origin.Size);
                        TileState pr = pred(candidateRect);

                        if (pr == TileState.CanMoveTo && boardModel.IsWalkable(candidateRect))
                        {
                            firstFreeTile = candidate.gridPos;
                            return true;
                        }
                        else
                        {
                            // Recording the rectangle here, before the next tile's neighbours are
                            // gathered, means a tile bordering two tiles of the same ring is
                            // queued only once.
                            moves.Add(candidateRect, new Data.FloodFillStep(candidateRect.min, _stepCount, false));
                            _nextTileSet.Add(candidate);
                        }
                    }
                }

                // No unvisited tiles were reached, so the search stops before using up its steps.
                if (_nextTileSet.Count == 0)
                {
                    break;
                }

                _currentTileSet = _nextTileSet.ToArray();

                _nextTileSet.Clear();

                // Counts rings. Because this is a do-while, ring 1 is always searched, even when
                // maxSteps is 0; maxSteps 3 searches rings 1, 2 and 3.
                _stepCount++;

            } while (_stepCount <= maxSteps);


            // Placeholder output for the failure case; callers should rely on the false return.
            firstFreeTile = new Data.IntPoint2D(0, 0);
            return false;
        }

        /// <summary>
        /// Queued tile in FloodFill: its anchor, step count from the origin, and the state the
        /// predicate gave it. It is passed back to the predicate as the from argument when its own
        /// neighbours are expanded.
        /// </summary>
        public struct CandidateTile
        {
            public Data.IntPoint2D position { get; private set; }
            public int distance { get; private set; }

            public TileState fromTileState { get; private set; }

            public CandidateTile(Data.IntPoint2D position, int distance, TileState fromTileState) : this()
            {
                this.position = position;
                this.distance = distance;
                this.fromTileState = fromTileState;
            }
        }

        /// <summary>
        /// In FloodFill, CanMoveTo and CanMoveThrough let the search go on past a tile, while
        /// Invalid and EndsMovement stop it there. GetMoves returns CanMoveThrough for tiles
        /// occupied by teammates, which it crosses without recording a move.
        /// </summary>
        public enum TileState
        {
            Invalid,
            EndsMovement,
            CanMoveTo,
            CanMoveThrough,
        }

        /// <summary>
        /// Breadth-first flood from origin.min. The predicate is first asked about the origin at
        /// distance 0, with a placeholder CanMoveTo candidate as from; Invalid or EndsMovement
        /// there stops everything. Each neighbour of a dequeued tile is then offered with distance
        /// one higher. It is queued only when accepted and its distance is below maxDistance. With
        /// maxDistance 2, distance-1 tiles are queued and distance-2 tiles are offered but never
        /// expanded. Results are gathered only through the predicate's side effects.
        /// </summary>
        public void FloodFill(Data.TileRect origin, int maxDistance, Func<CandidateTile, Data.IntPoint2D, int, TileState> pred)
        {
            CandidateTile core = new CandidateTile(origin.min, 0, TileState.CanMoveTo);

            core = new CandidateTile(origin.min, 0, pred(core, origin.min, 0));

            if (core.fromTileState == TileState.EndsMovement || core.fromTileState == TileState.Invalid)
                return;

            // Neighbour buffer of eight, reused for every dequeued tile.
            var neighbours = new Data.Tile[TileSet.tileNeightboutCoordinates.Length];

            int candidatesCount;
            // Read head into pendingMovesToVisit; the list works as the queue, and -1 means the
            // origin is being expanded.
            int nextTileIterationIndex = -1;

            // Tiles are marked visited only when queued, so a rejected tile stays unvisited and
            // may be offered again from another neighbour with a different from tile and distance.
            bool[,] visitedTiles = new bool[this.SizeX, this.SizeY];

            Func<Data.Tile, bool> notVisited = (tile) =>
            {
                Data.IntPoint2D tilePos = tile.gridPos;

                return !visitedTiles[tilePos.x, tilePos.y];
            };

            // Marks the origin so no neighbour ever offers it back to the predicate.
            visitedTiles[origin.min.x, origin.min.y] = true;

            this.pendingMovesToVisit.Clear();

            do
            {
                // Reads core.position as the centre tile and keeps only neighbours not yet marked
                // visited.
                candidatesCount = GetValidMoveToNeighbours(core.position, neighbours, notVisited);

                for (int i = 0; i < candidatesCount; ++i)
                {
                    var candidate = neighbours[i];

                    var distance = core.distance + 1;

                    TileState pr = pred(core, candidate.gridPos, distance);

                    if (pr == TileState.CanMoveTo || pr == TileState.CanMoveThrough)
                    {
                        // Tiles at the limit were still offered to the predicate above but are not
                        // queued, so nothing beyond maxDistance is ever reached.
                        if (distance < maxDistance)
                        {
                            this.pendingMovesToVisit.Add(new CandidateTile(candidate.gridPos, distance, pr));
                            visitedTiles[candidate.gridPos.x, candidate.gridPos.y] = true;
                        }
                        else
                            continue;
                    }
                    else
                        continue;
                }

                // Advances the read head; the loop ends once every queued tile has been expanded.
                if (++nextTileIterationIndex < this.pendingMovesToVisit.Count)
                {
                    core = this.pendingMovesToVisit[nextTileIterationIndex];
                    continue;
                }
                else
                    break;

            } while (nextTileIterationIndex < this.pendingMovesToVisit.Count);
        }

        /// <summary>
        /// Queue shared by all FloodFill calls on this instance and cleared at the start of each
        /// call, so a FloodFill started from inside a predicate would empty the outer call's queue.
        /// </summary>
        private List<CandidateTile> pendingMovesToVisit = new List<CandidateTile>();

        /// <summary>
        /// True if any tile in the inclusive rectangle has any of the given bits. Tiles are indexed
        /// directly, so the rectangle must be inside the grid.
        /// </summary>
        private bool HasTileFlag(Data.TileRect rect, int flags)
        {
            for (int x = rect.min.x; x <= rect.max.x; ++x)
            {
                for (int y = rect.min.y; y <= rect.max.y; ++y)
                {
                    if (this.HasTileFlag(x, y, flags))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the moves and adjacent actions for walker, whose footprint is origin, within
        /// maxRange steps. The FloodFill predicate shifts the footprint to each candidate anchor.
        /// It rejects or stops on walls, height steps, flags and occupants, records a move with its
        /// distance, and adds Attack, Interact or Revive actions on tiles next to pieces beside the
        /// new footprint. The MoveSet is filled only inside that predicate.
        /// </summary>
        public Data.MoveSet GetMoves(BoardEntities.Piece walker, Data.TileRect origin, int maxRange, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            List<BoardEntities.Piece> adjacentPieces = new List<BoardEntities.Piece>();

            Data.MoveSet moveSet = new Data.MoveSet(in origin);
            var targetRect = origin;

            var originSize = origin.Size;

            List<Data.IntPoint2D> borderTiles = new List<Data.IntPoint2D>();

            // Taken once before the flood and used by every diagonal step check in the predicate.
            var piecePositionMap = pieceAndTurnController.GetAllPiecePositions();

            FloodFill(origin, maxRange, (from, position, distance) =>
            {
                // A position already recorded as a move or an action ends the path, so an action
                // tile found from an earlier neighbour is never turned into a move.
                if (moveSet.IsValidMoveOrAction(position))
                {
                    return TileState.EndsMovement;
                }

                // Only diagonal steps, where both coordinates change, go through
                // MoveSet.IsValidMove.
                if (from.position.x != position.x
                    && from.position.y != position.y
                    && !moveSet.IsValidMove(walker, from.position, position, piecePositionMap))
                {
                    return TileState.EndsMovement;
                }


                // Height step between the tile left and the tile entered. Example:
                // MaxWalkableHeightDifference 0.5, heights 1.0 and 1.6, difference 0.6, so the
                // path ends here.
                if (Mathf.Abs(this.GetTile(from.position).height - this.GetTile(position).height) > this.MaxWalkableHeightDifference)
                {
                    return TileState.EndsMovement;
                }

                // Shifts the walker's whole footprint so the checks below cover every tile a
                // multi-tile piece would stand on.
                targetRect = origin.GetMoveTo(position);

                // HasTileFlag returns true if any tile matches, so a footprint counts as walkable
                // when at least one of its tiles carries the Walkable bit.
                var walkable = HasTileFlag(targetRect, Data.TileFlags.Walkable);
                var interactable = HasTileFlag(targetRect, Data.TileFlags.Interactable);
                var interacted = HasTileFlag(targetRect, Data.TileFlags.InteractableStackable);

                if (!walkable)
                {
                    return TileState.Invalid;
                }

                // Interactable tiles without the InteractableStackable bit cannot be entered and
                // are not expanded.
                if (interactable && !interacted)
                {
                    return TileState.Invalid;
                }

                // Walls are tested only between the two anchor tiles, not for every tile of the
                // footprint.
                if (this.WallInTheWayOfMove(from.position, position))
                {
                    return TileState.EndsMovement;
                }



                // Reset for each candidate, since the predicate runs once per offered tile.
                bool blockedByTeam = false;
                bool blockedByEnemy = false;
                adjacentPieces.Clear();

                foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                {
                    if (piece == walker)
                        continue;

                    // An adjacent piece is kept for the action pass unless a wall lies between the
                    // footprint's anchor and the piece's anchor. The two snake boss ids are kept
                    // even through walls. Kept pieces skip the occupancy checks below.
                    if (targetRect.IsAdjacent(piece.gridPos))
                    {
                        if (!(this.WallInTheWayOfMove(targetRect.min, piece.gridPos.min)
                            && piece.boardPieceId != DataKeys.BoardPieceId.SnakeBoss
                            && piece.boardPieceId != DataKeys.BoardPieceId.SnakeTailBoss))
                        {
                            adjacentPieces.Add(piece);
                            continue;
                        }
                    }

                    // Pieces that neither touch nor overlap the footprint play no part in this
                    // move.
                    if (targetRect.IsDisjoint(piece.gridPos))
                        continue;

                    if (piece.IsInteractable())
                    {
                        // An interactable occupant blocks unless pieces may stand on top of it.
                        blockedByEnemy = !piece.GetInteractable().pieceCanStandOnTopOfMe;
                    }
                    else if (piece.IsNPC())
                    {
                        // NPCs and Team.None pieces always block as enemies, so the move ends
                        // here.
                        blockedByTeam = false;
                        blockedByEnemy = true;
                    }
                    else if (piece.Team == BoardEntities.Team.None)
                    {
                        blockedByTeam = false;
                        blockedByEnemy = true;
                    }
                    else
                    {
                        // A same-team occupant lets the walker pass through without stopping; any
                        // other team blocks.
                        var pieceTeam = piece.Team;
                        var walkerTeam = walker.Team;
                        blockedByEnemy = pieceTeam != walkerTeam;
                        blockedByTeam = pieceTeam == walkerTeam;

                        // A non-downed player walker gets an Attack action on a confused
                        // non-player occupant's anchor, recorded at this candidate's distance.
                        if (piece.IsConfused() && walker.IsPlayer() && !walker.IsDowned() && !piece.IsPlayer())
                        {
                            moveSet.AddAction(piece.gridPos.min, Data.ActionType.Attack, distance);
                        }
                    }
                }

                // Checked before the team case, so an enemy occupant ends the move even when
                // blockedByTeam is also set.
                if (blockedByEnemy)
                {
                    return TileState.EndsMovement;
                }

                if (blockedByTeam)
                {
                    return TileState.CanMoveThrough;
                }

                // Logs the walker's object name and the rectangle when its anchor is already an
                // action; the move is still added.
                if (moveSet.IsAction(targetRect.min))
                {
                    Debug.LogWarning(walker?.GameObject.name + " " + targetRect.ToString());
                }


                // The footprint is recorded as a move before its neighbours are turned into
                // actions.
                moveSet.AddMove(targetRect, distance);

                // Turns each piece collected as adjacent into at most one action type; continue
                // drops the piece with no action.
                foreach (var neighbourPiece in adjacentPieces)
                {
                    var actionType = Data.ActionType.None;

                    // Interactables give Interact unless pieces may stand on them, they already
                    // show the interacted visual state, or they refuse this walker.
                    if (neighbourPiece.IsInteractable())
                    {
                        actionType = Data.ActionType.Interact;

                        var neighbourInteractable = neighbourPiece.GetInteractable();

                        if (neighbourInteractable.pieceCanStandOnTopOfMe)
                        {
                            continue;
                        }

                        var visualState = neighbourPiece.PieceVisualState;

                        if (visualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted))
                        {
                            continue;
                        }

                        if (!neighbourInteractable.CanInteract(walker))
                        {
                            continue;
                        }
                    }
                    else if (neighbourPiece.IsNPC())
                    {
                        // NPCs give Interact only while their CanInteract is true.
                        actionType = Data.ActionType.Interact;

                        if (!neighbourPiece.MyNPC.CanInteract)
                        {
                            continue;
                        }
                    }

                    else
                    {
                        // A downed walker gets no attack or revive action against an ordinary
                        // piece.
                        if (walker.IsDowned())
                            continue;

                        // Revive needs the same team plus a neighbour that can be downed and is
                        // downed. The check that the walker is not downed always holds here after
                        // the return above.
                        var isRevive = walker.Team == neighbourPiece.Team && !walker.IsDowned() && neighbourPiece.IsDownable() && neighbourPiece.IsDowned();

                        // Team.None props can be attacked. Any other Team.None piece gives no
                        // action at all.
                        if (neighbourPiece.HasPieceType(DataKeys.PieceType.Prop) && neighbourPiece.Team == BoardEntities.Team.None)
                        {
                            actionType = Data.ActionType.Attack;
                        }
                        else if ((neighbourPiece.Team == BoardEntities.Team.None))
                        {
                            continue;
                        }
                        else if (walker.Team != neighbourPiece.Team)
                        {
                            actionType = Data.ActionType.Attack;
                        }
                        else if (isRevive)
                        {
                            actionType = Data.ActionType.Revive;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Pieces that cannot be targeted give no action at all.
                    if (neighbourPiece.CanBeTargeted())
                    {
                        if (actionType == Data.ActionType.Attack)
                        {
                            // Attacks need the target to be visible in fog of war.
                            if (!boardModel.IsVisibleInFogOfWar(neighbourPiece.gridPos, false))
                                continue;
                        }

                        // Outside PVP mode, Team.Two walkers never get actions against props.
                        if (GameHub.GetGameMode != GameHub.GameMode.PVP)
                        {
                            if (walker?.Team == BoardEntities.Team.Two && neighbourPiece.IsProp())
                                continue;
                        }

                        // Cleared before each piece because GetAdjacentTiles appends to it.
                        borderTiles.Clear();
                        if (targetRect.IsAdjacentActionPossible(neighbourPiece.gridPos, pieceAndTurnController, boardModel))
                        {
                            targetRect.GetAdjacentTiles(neighbourPiece.gridPos, borderTiles);

                            for (int i = 0, count = borderTiles.Count; i < count; i++)
                            {
                                Data.IntPoint2D borderTile = borderTiles[i];

                                if (!moveSet.IsAction(borderTile))
                                {
                                    if (moveSet.IsMove(borderTile))
                                    {
                                        Debug.LogWarning(walker?.GameObject.name + " " + borderTile.ToString());
                                    }

                                    // Action tiles use from.distance, the step count of the tile
                                    // the search came from, and a tile that is already an action
                                    // keeps its first action type.
                                    moveSet.AddAction(borderTile, actionType, from.distance);
                                }
                            }
                        }
                    }
                }

                // At full range the footprint is still a move, but the path stops so the flood
                // expands no further.
                if (distance == maxRange)
                {
                    return TileState.EndsMovement;
                }

                return TileState.CanMoveTo;
            });

            return moveSet;
        }

        /// <summary>
        /// Unpacks the points for the coordinate overload.
        /// </summary>
        public bool WallInTheWayOfMove(Data.IntPoint2D from, Data.IntPoint2D to)
        {
            return WallInTheWayOfMove(from.x, from.y, to.x, to.y);
        }

        /// <summary>
        /// Tile flags N, S, E and W mark a wall on that side of a tile, with N toward +y and E
        /// toward +x. Only the signs of dx and dy count, so the size of the step does not matter,
        /// and dx = dy = 0 is never blocked. A cardinal step is blocked only by the wall on the
        /// from tile's side facing the move.
        /// </summary>
        public bool WallInTheWayOfMove(int fromX, int fromY, int toX, int toY)
        {
            const int walkLeft = Data.TileFlags.W;
            const int walkRight = Data.TileFlags.E;
            const int walkUp = Data.TileFlags.N;
            const int walkDown = Data.TileFlags.S;

            // Example: from (3,3) to (2,4) gives dx -1, dy 1, which is the up-left diagonal.
            int dx = toX - fromX;
            int dy = toY - fromY;

            //Check cardinal directions first.
            bool cardinalMoveUp = dx == 0 && dy > 0;
            bool cardinalMoveDown = dx == 0 && dy < 0;
            bool cardinalMoveLeft = dx < 0 && dy == 0;
            bool cardinalMoveRight = dx > 0 && dy == 0;

            // All four wall flags of the from tile are read once and shared by the cardinal and
            // diagonal checks.
            bool hasUpWall = HasTileFlag(fromX, fromY, walkUp);
            bool hasDownWall = HasTileFlag(fromX, fromY, walkDown);
            bool hasLeftWall = HasTileFlag(fromX, fromY, walkLeft);
            bool hasRightWall = HasTileFlag(fromX, fromY, walkRight);

            if (cardinalMoveRight && hasRightWall)
                return true;

            if (cardinalMoveLeft && hasLeftWall)
                return true;

            if (cardinalMoveUp && hasUpWall)
                return true;

            if (cardinalMoveDown && hasDownWall)
                return true;


            // Orthogonal neighbours of the from tile, whose walls can cut the corner of a diagonal
            // step.
            var upPosX = fromX;
            var upPosY = fromY + 1;
            var downPosX = fromX;
            var downPosY = fromY - 1;
            var leftPosX = fromX - 1;
            var leftPosY = fromY;
            var rightPosX = fromX + 1;
            var rightPosY = fromY;

            //Check Diagonals
            bool diagonalMoveUpLeft = dy > 0 && dx < 0;
            bool diagonalMoveDownLeft = dy < 0 && dx < 0;
            bool diagonalMoveUpRight = dy > 0 && dx > 0;
            bool diagonalMoveDownRight = dy < 0 && dx > 0;

            // For (3,3) to (2,4): blocked if (3,3) has both N and W walls, if (3,3) has no N wall
            // but (3,4) has a W wall, or if (3,3) has no W wall but (2,3) has an N wall.
            if (diagonalMoveUpLeft)
            {
                //Wall top left corner and we're going for it
                if (hasUpWall && hasLeftWall)
                    return true;

                //Wall on tile above diagonally
                if (!hasUpWall && HasTileFlag(upPosX, upPosY, walkLeft))
                    return true;

                //Wall on tile left diagonally
                if (!hasLeftWall && HasTileFlag(leftPosX, leftPosY, walkUp))
                    return true;
            }

            if (diagonalMoveDownLeft)
            {
                //Wall bottom left corner and we're going for it
                if (hasDownWall && hasLeftWall)
                    return true;

                //Wall on tile below diagonally
                if (!hasDownWall && HasTileFlag(downPosX, downPosY, walkLeft))
                    return true;

                //Wall on tile left diagonally
                if (!hasLeftWall && HasTileFlag(leftPosX, leftPosY, walkDown))
                    return true;
            }

            if (diagonalMoveUpRight)
            {
                //Wall top right corner and we're going for it
                if (hasUpWall && hasRightWall)
                    return true;

                //Wall on tile above diagonally
                if (!hasUpWall && HasTileFlag(upPosX, upPosY, walkRight))
                    return true;

                //Wall on tile right diagonally
                if (!hasRightWall && HasTileFlag(rightPosX, rightPosY, walkUp))
                    return true;
            }

            if (diagonalMoveDownRight)
            {
                //Wall bottom right corner and we're going for it
                if (hasDownWall && hasRightWall)
                    return true;

                //Wall on tile below diagonally
                if (!hasDownWall && HasTileFlag(downPosX, downPosY, walkRight))
                    return true;

                //Wall on tile right diagonally
                if (!hasRightWall && HasTileFlag(rightPosX, rightPosY, walkDown))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the Bresenham line from from to to. A view-blocking tile at either end hides the
        /// target at once. The ray starts at the viewer's height plus visibleTileHeightMargin and
        /// climbs by equal steps to the target's height plus the margin, and each tile entered must
        /// not rise above it. Example: heights 0 and 2 over a 5-tile line give a step of 0.5, and
        /// tiles 1 to 4 are compared with 1.25, 1.75, 2.25 and 2.75. Non-player viewers are also
        /// stopped by blocked diagonal steps and MagicWall pieces.
        /// </summary>
        public bool IsTileVisible(BoardEntities.Piece viewer, Data.IntPoint2D from, Data.IntPoint2D to, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // A null viewer is treated like a non-player and gets the extra checks.
            bool viewerIsPlayer = viewer != null && viewer.IsPlayer();

            var tileList = Data.IntPoint2D.Bresenhams(from, to);

            // A line of zero or one tile, such as from equal to to, is always visible.
            if (tileList.Length <= 1)
                return true;

            var visibleRayHeightDelta = 0f;
            var current = new Data.IntPoint2D();
            var next = new Data.IntPoint2D();

            {
                var checkTile = this.tiles[from.x, from.y];

                if (checkTile.BlocksView())
                    return false;

                visibleRayHeightDelta = checkTile.height;

                checkTile = this.tiles[to.x, to.y];

                if (checkTile.BlocksView())
                    return false;

                // Height change per step along the line, so the ray reaches the target's height
                // exactly on the last tile.
                var _step = (checkTile.height - visibleRayHeightDelta) / (float)(tileList.Length - 1);

                visibleRayHeightDelta += visibleTileHeightMargin;

                current = tileList[0];

                for (int i = 1, count = tileList.Length; i < count; ++i)
                {
                    checkTile = this.tiles[current.x, current.y];

                    var dpos = tileList[i] - tileList[i - 1];

                    if (!viewerIsPlayer)
                    {
                        {
                            if (dpos.x != 0 && dpos.y != 0)
                            {
                                // Non-player viewers cannot see across a diagonal step that
                                // IsAdjacentActionPossible rejects, with its last argument false.
                                if (!new Data.TileRect(tileList[i - 1]).IsAdjacentActionPossible(new Data.TileRect(tileList[i]), pieceAndTurnController, boardModel, false))
                                    return false;
                            }
                        }
                    }

                    // current is the tile being left, so the origin is checked first and the
                    // target never gets here.
                    if (checkTile.BlocksView() && checkTile.gridPos != to)
                        return false;

                    if (viewerIsPlayer == false)
                    {
                        // Only the tile being left is searched for a piece, so a MagicWall piece
                        // on the target tile itself does not hide it.
                        var pieceOnTile = pieceAndTurnController.FindPieceWithPosition(current);
                        if (pieceOnTile != null)
                        {
                            if (pieceOnTile.HasPieceType(DataKeys.PieceType.MagicWall))
                                return false;
                        }
                    }

                    current = tileList[i];

                    visibleRayHeightDelta += _step;

                    var nextTileHeight = this.tiles[current.x, current.y].height;

                    // The ray has been raised by one step for the tile just entered, which is then
                    // compared with that tile's height; this includes the target.
                    if (visibleRayHeightDelta < nextTileHeight)
                    {
                        //Treat this as invisible, doesn't actually have to be true. 
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Visible if any tile of the source rectangle sees the target, trying X in the outer loop
        /// and Y in the inner loop and stopping at the first success.
        /// </summary>
        public bool IsTileVisible(BoardEntities.Piece viewer, Data.TileRect from, Data.IntPoint2D to, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            var pos = from.min;

            for (; pos.x <= from.max.x; ++pos.x)
            {
                for (pos.y = from.min.y; pos.y <= from.max.y; ++pos.y)
                {
                    if (this.IsTileVisible(viewer, pos, to, pieceAndTurnController, boardModel))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Visible if the single source tile sees any tile of the target rectangle, stopping at the
        /// first success.
        /// </summary>
        public bool IsTileVisible(BoardEntities.Piece viewer, Data.IntPoint2D from, Data.TileRect to, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            var pos = to.min;

            for (; pos.x <= to.max.x; ++pos.x)
            {
                for (pos.y = to.min.y; pos.y <= to.max.y; ++pos.y)
                {
                    if (this.IsTileVisible(viewer, from, pos, pieceAndTurnController, boardModel))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries each target tile against the whole source rectangle through the overload above, so
        /// the worst case runs one line check per source-target pair.
        /// </summary>
        public bool IsTileVisible(BoardEntities.Piece viewer, Data.TileRect from, Data.TileRect to, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            var pos = to.min;

            for (; pos.x <= to.max.x; ++pos.x)
            {
                for (pos.y = to.min.y; pos.y <= to.max.y; ++pos.y)
                {
                    if (this.IsTileVisible(viewer, from, pos, pieceAndTurnController, boardModel))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the Bresenham line and returns the last tile reached before a step the tile
        /// itself forbids, or a tile holding any piece, or an interactable tile. Example: from
        /// (0,0) to (3,0) with a piece on (2,0) returns (1,0); if the first step is blocked, from
        /// is returned.
        /// </summary>
        public Data.IntPoint2D WalkAlongLine(Data.IntPoint2D from, Data.IntPoint2D to, PieceAndTurnController pieceAndTurnController)
        {
            var tileList = Data.IntPoint2D.Bresenhams(from, to);

            var currentTile = tileList[0];

            for (int i = 1, count = tileList.Length; i < count; ++i)
            {
                var tile = this.tiles[currentTile.x, currentTile.y];

                Data.IntPoint2D direction = tileList[i] - tileList[i - 1];

                if (!tile.CanMoveToNeighbour(this.tiles, direction))
                    return currentTile;

                if (pieceAndTurnController.FindPieceWithPosition(tileList[i], PieceAndTurnController.SearchPiece.All) != null)
                    return currentTile;

                if (this.tiles[tileList[i].x, tileList[i].y].IsInteractable())
                {
                    return currentTile;
                }

                currentTile = tileList[i];
            }

            return currentTile;
        }

        /// <summary>
        /// Cardinal offsets come first, then diagonals, and this order decides the order in which a
        /// tile's neighbours enter the search queues.
        /// </summary>
        private static readonly Data.IntPoint2D[] tileNeightboutCoordinates =
        {
            new Data.IntPoint2D(0, -1),
            new Data.IntPoint2D(0, 1),
            new Data.IntPoint2D(1, 0),
            new Data.IntPoint2D(-1, 0),
            new Data.IntPoint2D(1, 1),
            new Data.IntPoint2D(1, -1),
            new Data.IntPoint2D(-1, 1),
            new Data.IntPoint2D(-1, -1)
        };

        /// <summary>
        /// Fills the caller's buffer with the neighbours the centre tile's CanMoveToNeighbour
        /// allows and the predicate accepts, then returns how many there are. The centre tile must
        /// exist, because GetTile's result is used without a null check. Entries past the count are
        /// left over from earlier calls.
        /// </summary>
        public int GetValidMoveToNeighbours(Data.IntPoint2D tile, Data.Tile[] neighbours, Func<Data.Tile, bool> predicate)
        {
            if (neighbours.Length < 8)
            {
                throw new System.ArgumentException("Tile array not large enough");
            }

            int validNeighboursCount = 0;

            var tileCore = this.GetTile(tile);

            int candidateCount = tileNeightboutCoordinates.Length;

            for (int i = 0; i < candidateCount; ++i)
            {
                if (tileCore.CanMoveToNeighbour(this.tiles, tileNeightboutCoordinates[i]))
                {
                    var tilePos = tile + tileNeightboutCoordinates[i];

                    var tileCandidate = this.GetTile(tilePos);


                    if (predicate(tileCandidate))
                    {
                        neighbours[validNeighboursCount++] = tileCandidate;
                    }
                }
            }

            return validNeighboursCount;
        }

        /// <summary>
        /// Tries offsets in the order NearbyTileIterator yields them and returns the first walkable
        /// tile, so that order settles ties. Returns IntPoint2D.Invalid when no offset gives a
        /// walkable tile.
        /// </summary>
        public Data.IntPoint2D FindClosestWalkableTile(Data.IntPoint2D point)
        {
            foreach (var candidateOffset in Data.IntPoint2D.NearbyTileIterator())
            {
                Data.IntPoint2D targetTile = point + candidateOffset;
                if (this.IsTileWalkable(targetTile))
                {
                    return targetTile;
                }
            }

            return Data.IntPoint2D.Invalid;
        }

		public override string ToString()
		{
			return "TileSet with size x: " + SizeX + ", y: " + SizeY;
		}

	}
}
