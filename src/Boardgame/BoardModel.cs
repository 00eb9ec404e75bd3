/*
 * Gives game code one board-level entry point over the current TileSet, combining tile data with
 * piece lookups from the piece and turn controller, the fog of war and a separately injected tile
 * effects model. SetData must run before most queries, since they read tileSet directly; ClearData
 * nulls it again. Spawn searches, movement ranges, flood fills and visibility checks are handed to
 * TileSet, often with this model passed back in. Tile-effect layer checks are evaluated against
 * the controller's current round.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boardgame.AIDirector;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Prototyping;
using UnityEngine;
using Utils;

namespace Boardgame
{
  public class BoardModel
  {
    private const string LOG_TAG = "BoardModel";
    
    /// <summary>
    /// Null until SetData and again after ClearData; the three derived properties below read
    /// through it, so they fail while it is unset.
    /// </summary>
    public TileSet tileSet { get; private set; }
    public float tileW { get { return tileSet.TileSize; } }
    public float offX { get { return tileSet.Position.x; } }
    public float offZ { get { return tileSet.Position.z; } }
    public LevelHeatMaps levelHeatMaps { get; private set; }
    
    private readonly FogOfWar fogOfWar;
    private readonly PieceAndTurnController pieceAndTurnController;
    private readonly TileHighlightController tileHighlightController;

    /// <summary>
    /// Injected through SetTileEffectsModel rather than the constructor; serialization, round end,
    /// the layer methods and UpdateFogOfWar dereference it directly, and only ClearData tolerates
    /// null.
    /// </summary>
    private TileEffectsModel tileEffectsModel;

    public IntPoint2D assignedSpawnTile;
    public float assignedSpawnRotation;

    public BoardModel(
      FogOfWar fogOfWar,
      PieceAndTurnController pieceAndTurnController,
      TileHighlightController tileHighlightController)
    {
      this.fogOfWar = fogOfWar;
      this.pieceAndTurnController = pieceAndTurnController;
      this.tileHighlightController = tileHighlightController;
    }

    public void SetData(TileSet data)
    {
      tileSet = data;
      // The fog receives the vision-blocking pieces as they are at this call, together with the
      // new tile set.
      fogOfWar.SetTileSet(tileSet, pieceAndTurnController.GetVisionBlockingPieces());

      // Heat maps are rebuilt for the new dimensions on every call, and are handed this model
      // after tileSet has already been replaced.
      levelHeatMaps = new LevelHeatMaps(
          data.SizeX,
          data.SizeY,
          pieceAndTurnController,
          this);
      // The highlight controller may be null and is only notified when present.
      tileHighlightController?.OnTileSetUpdated();

      RG.Log(LOG_TAG, "BoardModel.SetData ==> " + (tileSet != null ? tileSet.ToString() : "tileset is null"));
    }

    public void SetTileEffectsModel(TileEffectsModel tileEffectsModel)
    {
      this.tileEffectsModel = tileEffectsModel;
    }

    public TileEffectsModel GetTileEffectsModel()
    {
      return tileEffectsModel;
    }

    public HeatMap CreateHeatMap()
    {
      return new HeatMap(tileSet.SizeX, tileSet.SizeY);
    }

    public void ClearData()
    {
      // Heat maps and fog keep their last state; only the effects and the tile set reference are
      // cleared.
      tileEffectsModel?.Clear();
      tileSet = null;
    }

    public void SerializeTileEffects(BinaryWriter binaryWriter)
    {
      // Writing goes through a decorated game-state writer, whereas UpdateTileEffectsFrom hands
      // the raw reader straight to the effects model.
      var byteWriterGameState = GameStateBinaryWriter.GetDecoratedWriter(binaryWriter);
      //In multiplayer game we must send tiles not dispersed
      tileEffectsModel.SerializeTo(byteWriterGameState);
    }

    public void UpdateTileEffectsFrom(BinaryReader binaryReader)
    {
      tileEffectsModel.DeserializeFrom(binaryReader);
    }

    public void OnEndRound()
    {
      // A transient snapshot of the board and pieces is built at each round end and given to the
      // effects model.
      var boardState = TransientBoardState.CreateTransientBoardState(this, pieceAndTurnController);
      tileEffectsModel.OnEndRound(boardState);
    }

    public bool ContainsLayer(TileEffect effectType, TileRect tileRect)
    {
      // Presence is tested against the current round from the turn controller.
      return tileEffectsModel.Contains(effectType, tileRect, pieceAndTurnController.CurrentRound);
    }

    public bool ContainsLayer(TileEffect effectType, IntPoint2D pos)
    {
      return ContainsLayer(effectType, new TileRect(pos));
    }

    public IntPoint2D GetGridDimension()
    {
      return tileSet.Size;
    }

    public bool TileExist(IntPoint2D tile)
    {
      return tileSet.TileExist(tile);
    }

    public bool TileExist(int x, int y)
    {
      return tileSet.TileExist(x, y);
    }

    /// <summary>
    /// Returns false at the first point missing from the tile set, and true only when every point
    /// exists.
    /// </summary>
    public bool TileExist(TileRect tiles)
    {
      foreach (var tile in tiles.Points)
      {
        if (!TileExist(tile))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Bounds are inclusive: a rect from (2,3) to (3,4) checks four tiles.
    /// </summary>
    public bool IsWalkable(TileRect tileRect)
    {
      for (var x = tileRect.min.x; x <= tileRect.max.x; x++)
      {
        for (var y = tileRect.min.y; y <= tileRect.max.y; y++)
        {
          if (!IsWalkable(new IntPoint2D(x, y)))
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Unlike CanPieceMoveToPosition, an occupying piece only blocks here when it is a magic wall;
    /// any other piece leaves the tile walkable.
    /// </summary>
    public bool IsWalkable(IntPoint2D tile)
    {
      if (tileSet.IsTileWalkable(tile) == false)
        return false;

      var pieceInTile = pieceAndTurnController.FindPieceWithPosition(tile);
      if (pieceInTile == null)
        return true;

      return pieceInTile.HasPieceType(DataKeys.PieceType.MagicWall) == false;
    }


    public float GetTileHeightDifference(IntPoint2D tile1, IntPoint2D tile2)
    {
      // Takes the absolute value, so argument order does not matter: heights 1.5 and 0.5 give 1.0.
      return Mathf.Abs(tileSet.GetTile(tile1).height - tileSet.GetTile(tile2).height);
    }

    public bool IsInteractable(IntPoint2D tile)
    {
      // Existence is checked first, so the flag lookup only sees tiles in the set.
      return tileSet.TileExist(tile) && tileSet.HasTileFlag(tile.x, tile.y, TileFlags.Interactable);
    }

    public bool IsInteractableStackable(IntPoint2D tile)
    {
      return tileSet.TileExist(tile) && tileSet.HasTileFlag(tile.x, tile.y, TileFlags.InteractableStackable);
    }

    public bool IsEntrance(IntPoint2D tile)
    {
      var pieceInTile = pieceAndTurnController.FindPieceWithPosition(tile);
      return pieceInTile != null && pieceInTile.HasPieceType(DataKeys.PieceType.LevelEntrance);
    }

    /// <summary>
    /// Scans x-major, then y, and returns the first tile whose own IsInteractable holds. Missing
    /// tiles are skipped, and a miss yields IntPoint2D.Invalid.
    /// </summary>
    public bool ContainInteractableTiles(TileRect tileRect, out IntPoint2D interactableTile)
    {
      for (var x = tileRect.min.x; x <= tileRect.max.x; x++)
      {
        for (var y = tileRect.min.y; y <= tileRect.max.y; y++)
        {
          if (tileSet.TileExist(x, y))
          {
            IntPoint2D point = new IntPoint2D(x, y);
            if (tileSet.GetTile(point).IsInteractable())
            {
              interactableTile = point;
              return true;
            }
          }
        }
      }
      interactableTile = IntPoint2D.Invalid;
      return false;
    }

    public bool ContainInteractableTiles(TileRect tileRect)
    {
      return ContainInteractableTiles(tileRect, out IntPoint2D interactableTile);
    }

    public void UnsetTileFlag(IntPoint2D tile, int flag)
    {
      tileSet.UnsetTileFlag(tile.x, tile.y, flag);
    }

    public void SetTileFlag(IntPoint2D tile, int newFlag)
    {
      tileSet.SetTileFlag(tile.x, tile.y, newFlag);
    }

    /// <summary>
    /// Single entry point that sets or clears the flag depending on shouldSet.
    /// </summary>
    public void SetTileFlag(int x, int y, int flag, bool shouldSet)
    {
      if (shouldSet)
        tileSet.SetTileFlag(x, y, flag);
      else
        tileSet.UnsetTileFlag(x, y, flag);
    }

    public void UpdateTileHeight(IntPoint2D tile, float newHeight)
    {
      tileSet.UpdateTileHeight(tile.x, tile.y, newHeight);
    }

    /// <summary>
    /// Collects points that allow a level-entry spawn and whose walking distance from center is at
    /// most distance, sorted nearest first.
    /// </summary>
    public List<IntPoint2D> FindAllFreeSpawnPointsInside(IntPoint2D center, int distance, ref TransientBoardState boardState)
    {
      // Step counts from the center, limited to distance; the filter below treats step values of
      // -1 or less as unreachable.
      var heatmap = levelHeatMaps.GetSimpleMoveSteps(center.x, center.y, distance);

      List<IntPoint2D> result = new List<IntPoint2D>();
      var pointToCheck = new IntPoint2D(0, 0);
      // One bucket per step count from 0 to distance; a bucket stays null until a point lands in
      // it.
      List<IntPoint2D>[] orderedListOfPointsToInclude = new List<IntPoint2D>[distance + 1];

      // The scanned square has side 2*distance+1, for example 5x5 around the center for distance
      // 2; walking distance then prunes it.
      var d_minX = center.x - distance;
      var d_maxX = center.x + distance;

      var d_minY = center.y - distance;
      var d_maxY = center.y + distance;

      for (var y = d_minY; y <= d_maxY; y++)
      {
        for (var x = d_minX; x <= d_maxX; x++)
        {
          pointToCheck.x = x;
          pointToCheck.y = y;
          if (!boardState.CanSpawn(pointToCheck, TransientBoardState.Flag.LevelEntry))
            continue;
          var stepValue = heatmap.GetSteps(x, y);
          // Besides dropping unreachable tiles, this keeps stepValue a valid index into the
          // distance+1 buckets.
          if (stepValue <= -1 || stepValue > distance)
            continue;

          if (orderedListOfPointsToInclude[stepValue] == null)
          {
            orderedListOfPointsToInclude[stepValue] = new List<IntPoint2D>();
          }
          orderedListOfPointsToInclude[stepValue].Add(pointToCheck);
        }
      }

      // Concatenating the buckets in order gives nearest-first output; within a bucket, points
      // keep the row-by-row scan order, y first, then x.
      for (var i = 0; i <= distance; i++)
      {
        if (orderedListOfPointsToInclude[i] != null)
        {
          var orderedPoints = orderedListOfPointsToInclude[i];
          for (var j = 0; j < orderedPoints.Count; j++)
          {
            result.Add(orderedPoints[j]);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns position unchanged when boardState allows a spawn there with filterFlags. Otherwise
    /// it returns the first rect within maxDistance that passes the same check, or
    /// TileRect.Invalid.
    /// </summary>
    public TileRect TryFindFreeSpawnPoint(TileRect position, int maxDistance, TransientBoardState boardState, TransientBoardState.Flag filterFlags = TransientBoardState.Flag.LevelEntry)
    {
      if (!boardState.CanSpawn(position, filterFlags))
      {
        var moveTo = position;
        bool foundFreeRect = false;

        // The intention is that this method should only be called for positions where
        // the movement is used as parameter. This is done to avoid the additional
        // performance cost of calling a method `CanPieceMoveToPosition` that
        // performs the same type of checks as this method.
        if (tileSet.GetFirstFound(position, maxDistance, r =>
          {

            if (!boardState.CanSpawn(r, filterFlags))
            {
              return TileSet.TileState.Invalid;
            }

            return TileSet.TileState.CanMoveTo;
          }, out IntPoint2D moveToPointInSet, this))
        {
          // The found point is applied to the original rect through GetMoveTo.
          moveTo = moveTo.GetMoveTo(moveToPointInSet);
          foundFreeRect = true;
        }

        if (foundFreeRect)
        {
          return moveTo;
        }
        else
        {
          return TileRect.Invalid;
        }
      }
      return position;
    }

    /// <summary>
    /// Live-board variant: it checks against current pieces instead of a snapshot, and keeps the
    /// rect's size at the found point.
    /// </summary>
    public TileRect TryFindFreeSpawnPoint(TileRect position, int maxDistance)
    {
      if (!CanPieceMoveToPosition(position, isSpawning: true))
      {
        if (GetClosestFreeTileTo(position, maxDistance, out IntPoint2D pointFound, isSpawning: true))
        {
          return new TileRect(pointFound, position.Size);
        }
        else
        {
          return TileRect.Invalid;
        }
      }
      return position;
    }

    /// <summary>
    /// Bounds are inclusive. Tiles absent from the set are skipped, so only existing tiles can
    /// reject the rect. An existing tile blocks when it lacks the Walkable flag or, unless
    /// ignorePieces is set, when a piece other than walker occupies it.
    /// </summary>
    public bool CanPieceMoveToPosition(TileRect rect, Piece walker = null, bool isSpawning = false, bool ignorePieces = false)
    {
      for (var x = rect.min.x; x <= rect.max.x; x++)
      {
        for (var y = rect.min.y; y <= rect.max.y; y++)
        {
          if (TileExist(x, y))
          {
            if (!tileSet.HasTileFlag(x, y, TileFlags.Walkable))
              return false;

            IntPoint2D intPoint2D = new IntPoint2D(x, y);
            var pieceInTile = pieceAndTurnController.FindPieceWithPosition(intPoint2D);

            if (!ignorePieces && pieceInTile != walker && pieceInTile != null)
            {
              Interactable _interactable = pieceInTile.GetInteractable();
              // The only occupant that can be shared is an interactable that allows standing on
              // top of it, and only when the walker is a player; with a null walker every occupant
              // blocks.
              bool _restOnInteractable = _interactable != null && _interactable.pieceCanStandOnTopOfMe && walker != null && walker.IsPlayer();
              // While spawning, a Portal occupant blocks even if it would otherwise allow standing
              // on it.
              if (!_restOnInteractable || (isSpawning && pieceInTile.boardPieceId == DataKeys.BoardPieceId.Portal))
                return false;
            }
          }
        }
      }
      return true;
    }

    public IntPoint2D GetRandomFreeTile(IRnd rnd)
    {
      var randomTile = IntPoint2D.Invalid;
      // Takes up to 200 random samples; if none is free, the result stays IntPoint2D.Invalid.
      var tries = 200;
      for (int i = 0; i < tries; i++)
      {
        // Each axis scales rnd.Value by the board size and truncates toward zero.
        var tile = new IntPoint2D((int)(rnd.Value * tileSet.SizeX), (int)(rnd.Value * tileSet.SizeY));
        var tileRect = new TileRect(tile);
        // No walker is passed, so any occupying piece rejects the sample.
        if (CanPieceMoveToPosition(tileRect))
        {
          randomTile = new IntPoint2D(tileRect.min.x, tileRect.min.y);
          break;
        }
      }
      return randomTile;
    }

    public Vector3 GetLocalPosForTile(IntPoint2D p)
    {
      return tileSet.GetLocalPosForTile(p);
    }

    public bool CanSeeTile(Piece piece, IntPoint2D from, IntPoint2D to)
    {
      return tileSet.IsTileVisible(piece, from, to, pieceAndTurnController, this);
    }

    public bool CanSeeTile(Piece piece, TileRect from, IntPoint2D to)
    {
      return tileSet.IsTileVisible(piece, from, to, pieceAndTurnController, this);
    }

    public bool CanSeeTile(Piece piece, IntPoint2D from, TileRect to)
    {
      return tileSet.IsTileVisible(piece, from, to, pieceAndTurnController, this);
    }

    public bool CanSeeTile(Piece piece, TileRect from, TileRect to)
    {
      return tileSet.IsTileVisible(piece, from, to, pieceAndTurnController, this);
    }

    public IntPoint2D GetTileCoordinatesAtLocalPos(Vector3 localPos)
    {
      return tileSet.GetTileCoordinatesAtLocalPos(localPos);
    }

    public TileSet.TileHoverData GetTileHoverData(Vector3 localPos)
    {
      return tileSet.GetTileHoverData(localPos);
    }

    public Tile GetTile(IntPoint2D tile)
    {
      return tileSet.GetTile(tile);
    }

    public MoveSet GetMovesInRange(Piece piece)
    {
      // Interactable pieces get no move set, so callers must handle null.
      if (piece.IsInteractable())
      {
        return null;
      }
      return GetMovesInRange(piece.gridPos, piece.GetMoveRange(), piece);
    }

    public MoveSet GetMovesInRange(TileRect startRect, int maxSteps, Piece walker)
    {
      if (walker != null)
      {
        // A downed player's range is replaced with exactly 1, whether the piece's own range was
        // larger or smaller.
        if (walker.IsPlayer() && walker.HasEffectState(DataKeys.EffectStateType.Downed))
        {
          maxSteps = 1; // Downed get 1 step
        }
      }

      return tileSet.GetMoves(walker, startRect, maxSteps, pieceAndTurnController, this);
    }

    public bool GetClosestFreeTileTo(TileRect origin, int maxSteps, out IntPoint2D result, bool isSpawning = false)
    {
      // The search passes no walker, so every occupied tile fails; isSpawning adds the Portal rule
      // from CanPieceMoveToPosition.
      System.Func<TileRect, TileSet.TileState> comparer =
        r =>
        {
          return CanPieceMoveToPosition(r, null, isSpawning)
              ? TileSet.TileState.CanMoveTo
              : TileSet.TileState.Invalid;
        };

      if (tileSet.GetFirstFound(origin, maxSteps, comparer, out result, this))
        return true;
      return false;
    }

    public void FloodFill(TileRect movingRect, int maxDistance, System.Func<IntPoint2D, int, bool> pred)
    {
      // Adapts the bool predicate to TileState; the candidate tile argument from TileSet is not
      // passed on.
      tileSet.FloodFill(movingRect, maxDistance,
          (candidateTile, point, distance) =>
          {
            var result = pred(point, distance);
            return result ? TileSet.TileState.CanMoveTo : TileSet.TileState.Invalid;
          });
    }

    public void GetWalkableTiles(TileRect from, int maxDistance, List<IntPoint2D> tilesFound)
    {
      // Every visited point is appended and the callback always continues, so the result is
      // bounded only by maxDistance and TileSet's own traversal. The caller's list is not cleared
      // first.
      tileSet.FloodFill(
          from,
          maxDistance,
          (f, point, distance) =>
          {
            var orgTile = GetTile(f.position);
            var foundTile = GetTile(point);
            tilesFound.Add(point);
            return TileSet.TileState.CanMoveTo;
          });
    }

    /// <summary>
    /// The query gets this model's tileSet and heat maps, but uses the controller and board model
    /// passed as arguments rather than this instance's fields.
    /// </summary>
    public BoardQuery CreateBoardQuery(int pieceId, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, IRnd rnd)
    {
      return new BoardQuery(
          tileSet,
          pieceId,
          levelHeatMaps,
          pieceAndTurnController,
          boardModel,
          rnd);
    }

    public bool IsVisibleInFogOfWar(TileRect gridPos, bool ignoreDarkness = false)
    {
      return fogOfWar.IsVisibleInFogOfWar(gridPos, ignoreDarkness);
    }

    public bool IsVisibleInFogOfWar(IntPoint2D tile, bool ignoreDarkness = false)
    {
      return fogOfWar.IsVisibleInFogOfWar(tile.x, tile.y, ignoreDarkness);
    }

    public bool IsVisibleInFogOfWarIgnoreDarkness(IntPoint2D tile)
    {
      return fogOfWar.IsVisibleInFogOfWar(tile.x, tile.y, true);
    }

    public bool IsVisibleInFogOfWarIgnoreDarkness(TileRect rect)
    {
      return fogOfWar.IsVisibleInFogOfWar(rect, true);
    }

    public bool IsPlayerVisibleFromTile(IntPoint2D tile)
    {
      // Answers with the fog's waking-up-monster check for that tile.
      return fogOfWar.IsWakingUpMonster(tile.x, tile.y);
    }

    /// <summary>
    /// Returns every tile within range steps of pos on both axes, centre excluded, without any
    /// bounds or existence check. Range 1 gives the 8 surrounding tiles and range 2 gives 24; a
    /// range of 0 or less returns an empty list.
    /// </summary>
    public List<IntPoint2D> GetAoeTiles(IntPoint2D pos, int range)
    {
      var result = new List<IntPoint2D>();
      for (var x = 0; x <= range; x++)
      {
        for (var y = 0; y <= range; y++)
        {
          if (x == 0 && y == 0)
            continue;

          var pointA = new IntPoint2D(pos.x + x, pos.y + y);
          var pointB = new IntPoint2D(pos.x - x, pos.y + y);
          var pointC = new IntPoint2D(pos.x + x, pos.y - y);
          var pointD = new IntPoint2D(pos.x - x, pos.y - y);
          // Mirroring produces duplicates when x or y is 0, for example (pos.x, pos.y+1) twice, so
          // each point is added only if absent. The linear Contains makes this quadratic in the
          // result size.
          if (!result.Contains(pointA))
            result.Add(pointA);
          if (!result.Contains(pointB))
            result.Add(pointB);
          if (!result.Contains(pointC))
            result.Add(pointC);
          if (!result.Contains(pointD))
            result.Add(pointD);
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the eight surrounding tiles clipped to the board rectangle, so (0,0) yields three.
    /// Only coordinate bounds are checked, not TileExist.
    /// </summary>
    public List<IntPoint2D> GetNeighborTiles(IntPoint2D pos)
    {
      var neighbours = new List<IntPoint2D>();
      neighbours.Add(new IntPoint2D(pos.x, pos.y + 1));
      neighbours.Add(new IntPoint2D(pos.x, pos.y - 1));
      neighbours.Add(new IntPoint2D(pos.x + 1, pos.y));
      neighbours.Add(new IntPoint2D(pos.x - 1, pos.y));

      neighbours.Add(new IntPoint2D(pos.x - 1, pos.y + 1));
      neighbours.Add(new IntPoint2D(pos.x + 1, pos.y + 1));
      neighbours.Add(new IntPoint2D(pos.x - 1, pos.y - 1));
      neighbours.Add(new IntPoint2D(pos.x + 1, pos.y - 1));

      List<IntPoint2D> validNeigbours = new List<IntPoint2D>();
      for (int i = 0; i < neighbours.Count; i++)
      {
        if (neighbours[i].x >= 0 && neighbours[i].x < tileSet.SizeX && neighbours[i].y >= 0 && neighbours[i].y < tileSet.SizeY)
        {
          validNeigbours.Add(neighbours[i]);
        }
      }
      return validNeigbours;
    }
    
    public void UpdateFogOfWar(bool forceUpdate = false)
    {
      // While AIDirector2 is enabled, the update happens only when forced.
      if (AIDirector2.IsEnabled && forceUpdate == false)
        return;
      
      fogOfWar.UpdateVisibility(tileSet, pieceAndTurnController, this);
      // Effect visibility is refreshed after the fog has been recomputed.
      tileEffectsModel.UpdateVisibilityForAllTileEffects();
    }

    public void UpdateTileEffectsVisibility()
    {
      tileEffectsModel.UpdateVisibilityForAllTileEffects();
    }

    public void AddTileLayer(TileEffect type, TileRect rect)
    {
      tileEffectsModel.AddTileAttrib(
        type,
        rect,
        pieceAndTurnController.CurrentRound,
        this);
    }

    public void AddInfiniteTileLayer(TileEffect type, TileRect rect)
    {
      // Passes the fixed value 99999 where AddTileLayer passes the current round.
      tileEffectsModel.AddTileAttrib(
        type,
        rect,
        99999,
        this);
    }

    public TileEffectState GetTileEffectState(IntPoint2D tile)
    {
      return tileEffectsModel.GetTileEffectState(tile);
    }

    public void ForEachTileEffect(System.Action<IntPoint2D, TileEffect> pred)
    {
      tileEffectsModel.ForEachTileEffect(pred);
    }

    public Dictionary<IntPoint2D, int> FindInterconnectedTilesInLayer(TileEffect type, TileRect rect)
    {
      // Uses the current round, as the other layer queries do.
      return tileEffectsModel.FindInterconnectedTilesInLayer(
        type, 
        rect, 
        pieceAndTurnController.CurrentRound);
    }

    public void RemoveTileLayer(TileEffect type, IntPoint2D tile)
    {
      tileEffectsModel.RemoveTileAttrib(type, tile);
    }
  }
}
