/*
 * Keeps the heat maps one level needs and fills them through a single shared HeatMapFactory: a
 * cached move map for one piece, a path map toward a target, entry and exit distance maps, and a
 * scratch map. Each update re-attaches the factory, so the scratch map returned by GetPieceMoveMap
 * or GetSimpleMoveSteps is overwritten by the next call that uses it. Entry and exit maps ignore
 * pieces and feed the area and step queries.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.Board.HeatMaps
{
   public class LevelHeatMaps
   {
      private HeatMap levelEntryHeatmap;
      private HeatMap levelExitHeatmap;
      private readonly HeatMap moveHeatMap;
      private int moveMapPieceId;
      private readonly HeatMap pathHeatMap;
      private readonly HeatMap tempHeatMap;

      private readonly HeatMapFactory factory;

      /// <summary>
      /// Set once UpdateEntryExitHeatmaps has filled the entry and exit maps.
      /// </summary>
      public bool Initiated { get; private set; }

      public LevelHeatMaps(int sizeX, int sizeY, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
      {
         levelEntryHeatmap = new HeatMap(sizeX, sizeY);
         levelExitHeatmap = new HeatMap(sizeX, sizeY);
         moveHeatMap = new HeatMap(sizeX, sizeY);
         pathHeatMap = new HeatMap(sizeX, sizeY);
         tempHeatMap = new HeatMap(sizeX, sizeY);
         factory = new HeatMapFactory(pieceAndTurnController,boardModel);
         this.boardModel = boardModel;
      }

      private int maxLevelEntranceSteps = -1;
      private Data.TileRect levelEntry;
      private Data.TileRect levelExit;
      private BoardModel boardModel;

      public void UpdateMoveMapForPiece(Piece p)
      {
         // Uses a fixed range of 20 instead of the piece's own move range, and records the piece's
         // network id so readers of MoveMap can check whose map it is.
         GetPieceMoveMap(p, 20, moveHeatMap);
         moveMapPieceId = p.networkID;
      }

      public HeatMap GetPieceMoveMap(Piece p, int moveRange = -1, HeatMap heatMap = null)
      {
         if(heatMap == null) heatMap = tempHeatMap;
            
         factory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);

         // The whole rect the piece occupies is seeded, so multi-tile pieces spread from every
         // tile they cover.
         factory.AddHotSpot(p.gridPos);

         bool isPlayer = p.IsPlayer();
         bool canOpenDoors = isPlayer || p.GetPieceConfig().CanOpenDoor;

         if (moveRange == -1)
         {
            moveRange = p.GetMoveRange();
         }
         
         factory.UpdateMoveMap(boardModel.tileSet, moveRange, p.Team, isPlayer, canOpenDoors);

         return heatMap;
      }

      public HeatMap MoveMap => moveHeatMap;
      public int MoveMapPieceId => moveMapPieceId;
      public HeatMap LevelEntryHeatmap => levelEntryHeatmap;

      public HeatMapFactory HeatMapFactory => factory;

      /// <summary>
      ///   Creates a path heatmap from the given tile to the given piece position
      /// </summary>
      public HeatMap UpdatePathMap(Piece p, int targetX, int targetY, bool moveToAdjacant = false)
      {
         // Spreads outward from the target with no step limit other than the factory's expansion
         // cap, so tiles get their distance to the target.
         factory.AttachTo(pathHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

         if (moveToAdjacant)
         {
            // The piece's own min tile is treated as free, so the piece standing there does not
            // stop that neighbour from being seeded.
            factory.AddHotSpotNonOccupiedAdjacentTiles(targetX, targetY, boardModel.tileSet, p.gridPos.min);
         }
         else
         {
            factory.AddHotSpot(targetX, targetY);
         }

         bool isPlayer = p.IsPlayer();
         bool canOpenDoors = isPlayer || p.GetPieceConfig().CanOpenDoor;

         factory.UpdateMoveMap(boardModel.tileSet, int.MaxValue, p.Team, isPlayer, canOpenDoors);

         return pathHeatMap;
      }

      public void UpdateEntryExitHeatmaps(TileSet tileSet, Data.TileRect entry, Data.TileRect exit)
      {
         // Clears the cached GetEntranceMaxSteps value, which depends on the entry map rebuilt
         // below.
         maxLevelEntranceSteps = -1;
         levelEntry = entry;
         levelExit = exit;

         // Maps are rebuilt only when the tile set size changed; otherwise AttachTo clears and
         // reuses them.
         if (levelEntryHeatmap.SizeX != tileSet.SizeX ||
             levelEntryHeatmap.SizeY != tileSet.SizeY)
         {
            levelEntryHeatmap = new HeatMap(tileSet.SizeX, tileSet.SizeY);
         }

         if (levelExitHeatmap.SizeX != tileSet.SizeX ||
             levelExitHeatmap.SizeY != tileSet.SizeY)
         {
            levelExitHeatmap = new HeatMap(tileSet.SizeX, tileSet.SizeY);
         }

         factory.AttachTo(levelEntryHeatmap, HeatMapFactory.PieceLookupType.None);

         // An invalid entry or exit rect adds no hotspot, leaving that map without seeded tiles.
         if (!entry.IsInvalid)
         {
            factory.AddHotSpot(entry);
         }

         factory.UpdateMoveMap(tileSet, int.MaxValue, Team.None, true, true);

         factory.AttachTo(levelExitHeatmap, HeatMapFactory.PieceLookupType.None);

         if (!exit.Equals(TileRect.Invalid))
         {
            factory.AddHotSpot(exit);
         }

         factory.UpdateMoveMap(tileSet, int.MaxValue, Team.None, true, true);

         Initiated = true;
      }

      public struct AreaResult
      {
         public int minStepsToEntry;
         public int minStepsToExit;

         public bool IsValid => minStepsToEntry > -1 && minStepsToExit > -1;

         public override string ToString()
         {
            return $"MinStepsTo Entry {minStepsToEntry}, exit {minStepsToExit}";
         }
      }

      public AreaResult GetAreaStepsToEntryAndExit(TileRect area)
      {
         AreaResult result = new AreaResult()
         {
            minStepsToEntry = levelEntryHeatmap.GetMinHeatValue(area),
            minStepsToExit = levelExitHeatmap.GetMinHeatValue(area)
         };
         return result;
      }

      public int GetEntranceToExitMinSteps()
      {
         // Smallest entry-map value inside the exit rect recorded by UpdateEntryExitHeatmaps.
         return levelEntryHeatmap.GetMinHeatValue(levelExit);
      }

      public int GetEntranceMaxSteps()
      {
         // Computed lazily from the entry map and cached until UpdateEntryExitHeatmaps resets it
         // to -1.
         if (maxLevelEntranceSteps == -1)
         {
            var tileRect = new TileRect(0,0,40);
            maxLevelEntranceSteps = levelEntryHeatmap.GetMaxHeatValue(tileRect);
         }

         return maxLevelEntranceSteps;
      }
      
      public HeatMap GetSimpleMoveSteps(int fromX, int fromY, int distance, bool stopAtClosedDoors = true)
      {
         tempHeatMap.Clear();
         // With stopAtClosedDoors only doors are looked up and false is passed for player control
         // and door opening; otherwise no pieces are looked up at all.
         factory.AttachTo(tempHeatMap, stopAtClosedDoors ? HeatMapFactory.PieceLookupType.OnlyDoors : HeatMapFactory.PieceLookupType.None);

         factory.AddHotSpot(fromX, fromY);

         factory.UpdateMoveMap(boardModel.tileSet, distance, Team.None, !stopAtClosedDoors, !stopAtClosedDoors);
         return tempHeatMap;
      }
   }
}
