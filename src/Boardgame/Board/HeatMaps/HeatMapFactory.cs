/*
 * Fills a HeatMap with step counts and weighted movement scores by expanding outward from one or
 * more hotspot tiles, taking the lowest-score queued tile next in the manner of Dijkstra's
 * algorithm. AttachTo must come first: it binds the heat map's arrays, clears them, empties the
 * queue and builds a per-tile occupancy flag and penalty lookup from pieces, doors or nothing.
 * AddHotSpot calls then seed the queue at score 0, and UpdateMoveMap expands it, writing results
 * directly into the attached map. Walls, unwalkable tiles, blocking occupants and diagonal corners
 * restrict the spread.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Utils;
using CopyOf.System.Collections.Generic;

namespace Boardgame.Board.HeatMaps
{
   public class HeatMapFactory
   {
      /// <summary>
      /// Costs added per step before the entered tile's penalty: a free straight neighbour scores 3
      /// and a free diagonal one 4, cheaper than the two straight moves (6) it replaces.
      /// </summary>
      private const int SCORE_STRAIGHT = 3;
      private const int SCORE_DIAGONAL = 4;
      private const int SCORE_ADDIF_PIECE = 2;

      private const int SCORE_ADDIF_TILEEFFECT = 2;

      //Prefer not entering arena anyway
      private const int SCORE_ADDIF_LIMIT_ARENA = 300;

      //Can walk there if we have to, but stay away from flags if possible anyway
      private const int SCORE_ADDIF_LIMIT_ARENA_HINT = 50;

      /// <summary>
      /// Marker stored in tileSteps for tiles found unwalkable, so later visits return at once.
      /// </summary>
      private const int VISITED_INVALID_TILE = -2;

      /// <summary>
      /// Caps the number of dequeued tiles per UpdateMoveMap call, so a search with int.MaxValue
      /// steps still ends after 1600 expansions.
      /// </summary>
      private const int MAX_STEPS = 1600;

      private const TransientBoardState.Flag INVALID_FLAG = (TransientBoardState.Flag) (-1);

      /// <summary>
      /// Eight offsets, orthogonal first then diagonal, used to seed hotspots around a target tile.
      /// </summary>
      public static readonly Data.IntPoint2D[] neighbours =
      {
         new Data.IntPoint2D(-1, 0),
         new Data.IntPoint2D(1, 0),
         new Data.IntPoint2D(0, -1),
         new Data.IntPoint2D(0, 1),
         new Data.IntPoint2D(1, 1),
         new Data.IntPoint2D(-1, -1),
         new Data.IntPoint2D(-1, 1),
         new Data.IntPoint2D(1, -1)
      };

      private readonly PriorityQueue<Data.IntPoint2D, int> toVisit = new PriorityQueue<Data.IntPoint2D, int>(3200);

      /// <summary>
      /// Per-tile occupant and tile-effect flags; Flag.Invalid means nothing on the tile restricts
      /// standing there.
      /// </summary>
      private TransientBoardState.Flag[,] pieceLookup;
      private int[,] additionalPenaltyScore;

      private HeatMap attached;
      private int[,] tileSteps;
      private int[,] tileScores;
      private int sizeX;
      private int sizeY;
      private TileSet tileSet;
      
      private PieceAndTurnController pieceAndTurnController;
      private BoardModel boardModel;

      public HeatMapFactory(PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
      {
         this.pieceAndTurnController = pieceAndTurnController;
         this.boardModel = boardModel;
      }
      
      public enum PieceLookupType
      {
         AllPieces = 0,
         OnlyDoors = 1,
         None = 2
      }

      public void AttachTo(HeatMap heatMap, PieceLookupType pieceLookupType)
      {
         sizeX = heatMap.SizeX;
         sizeY = heatMap.SizeY;
         pieceLookup = new TransientBoardState.Flag[sizeX, sizeY];
         additionalPenaltyScore = new int[sizeX, sizeY];
         attached = heatMap;
         // These alias the heat map's own arrays, so every write below lands in the attached map.
         tileSteps = attached.tileValues;
         tileScores = attached.tileScores;
         attached.Clear();
         toVisit.Clear();

         if (pieceLookupType == PieceLookupType.AllPieces)
         {
            PreparePieceLookupAllPieces();
         }
         else if (pieceLookupType == PieceLookupType.OnlyDoors)
         {
            PreparePieceLookupOnlyClosedDoors();
         }
         else if (pieceLookupType == PieceLookupType.None)
         {
            DontUsePieceLookup();
         }
         else
         {
            throw new NotImplementedException("We need to implement all paths for PieceLookupType");
         }
      }

      private void DontUsePieceLookup()
      {
         pieceLookup.Memset(TransientBoardState.Flag.Invalid);
         additionalPenaltyScore.Memset(0);
      }

      private void PreparePieceLookupOnlyClosedDoors()
      {
         pieceLookup.Memset(TransientBoardState.Flag.Invalid);
         additionalPenaltyScore.Memset(0);

         // Only interactable pieces outside the turn queue whose interactable is a door are
         // recorded; every other tile stays Invalid.
         foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.NonTurnQueue))
         {
            if (!piece.IsInteractable())
               continue;

            var interactable = piece.GetInteractable();

            if (interactable == null)
            {
               continue;
            }
            else if (interactable.type != Interactable.Type.Door)
            {
               continue;
            }

            var door = piece;

            var flag = TransientBoardState.PieceToFlag(door);

            foreach (var tile in door.gridPos.Points)
            {
               pieceLookup[tile.x, tile.y] = flag;
               additionalPenaltyScore[tile.x, tile.y] += SCORE_ADDIF_PIECE;
            }
         }
      }

      private void PreparePieceLookupAllPieces()
      {
         pieceLookup.Memset(TransientBoardState.Flag.Invalid);
         additionalPenaltyScore.Memset(0);

         foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
         {
            var flag = TransientBoardState.PieceToFlag(piece);

            foreach (var tile in piece.gridPos.Points)
            {
               pieceLookup[tile.x, tile.y] = flag;
               additionalPenaltyScore[tile.x, tile.y] += SCORE_ADDIF_PIECE;
            }
         }
         
         // Tile effects are added after pieces so their flags can be combined with an occupant's
         // flag on the same tile.
         boardModel.ForEachTileEffect(AddTileEffectToLookup);
      }

      public void AddHotSpot(int x, int y)
      {
         AddToVisit(x, y, 0);
         // Setting steps and score to 0 makes the hotspot the origin; any later route to it scores
         // higher and is rejected.
         tileSteps[x, y] = 0;
         tileScores[x, y] = 0;
      }

      public void AddHotSpot(TileRect rect)
      {
         foreach (var point in rect.Points)
         {
            AddHotSpot(point.x, point.y);
         }
      }

      /// <summary>
      /// Seeds the walkable neighbours of a target instead of the target itself. A neighbour
      /// qualifies when it is free, when CanStandOn accepts its flag for IsEnemy, or when it equals
      /// tileToConsiderNonOccupied, which LevelHeatMaps passes as the moving piece's own position.
      /// The target gets steps and score 0 but is never queued. Needs AttachTo first, since it
      /// reads the piece lookup.
      /// </summary>
      public void AddHotSpotNonOccupiedAdjacentTiles(int x, int y, TileSet tiles,
         Data.IntPoint2D tileToConsiderNonOccupied)
      {
         foreach (var n in neighbours)
         {
            var adjX = x + n.x;
            var adjY = y + n.y;

            if (!tiles.TileExist(adjX, adjY) || !tiles.IsTileWalkable(adjX, adjY))
               continue;

            var flag = pieceLookup[adjX, adjY];

            if (flag == TransientBoardState.Flag.Invalid ||
                TransientBoardState.CanStandOn(flag, TransientBoardState.Flag.IsEnemy) ||
                new Data.IntPoint2D(adjX, adjY) == tileToConsiderNonOccupied)
            {
               AddHotSpot(adjX, adjY);
            }
         }

         tileSteps[x, y] = 0;
         tileScores[x, y] = 0;
      }

      /// <summary>
      /// A tile whose step count is at least maxSteps is not expanded further; the search goes on
      /// with the other queued tiles.
      /// </summary>
      public void UpdateMoveMap(TileSet tiles, int maxSteps, Team team, bool isPlayerControlled = true,  bool canOpenDoors = true)
      {
         TransientBoardState.Flag pieceFilter = TransientBoardState.GetPieceAllowedToStandOnFlags(team, isPlayerControlled, canOpenDoors);
         tileSet = tiles;
         
         // Each iteration removes the lowest-score queued tile; an empty queue ends the search
         // early.
         for (int i = 0; i < MAX_STEPS; i++)
         {
            if (!toVisit.TryDequeue(out var toVisitQueued, out int toVisitScore))
            {
               break;
            }

            int x = toVisitQueued.x;
            int y = toVisitQueued.y;
            // Reads the tile's current best values rather than the queued score, so an older
            // duplicate queue entry expands with the improved numbers.
            int steps = tileSteps[x, y];
            int currentScore = tileScores[x, y];

            if (steps >= maxSteps)
            {
               continue;
            }

            ProcessTile(x, y, x, y + 1, steps + 1, currentScore + SCORE_STRAIGHT, pieceFilter);
            ProcessTile(x, y, x, y - 1, steps + 1, currentScore + SCORE_STRAIGHT, pieceFilter);
            ProcessTile(x, y, x - 1, y, steps + 1, currentScore + SCORE_STRAIGHT, pieceFilter);
            ProcessTile(x, y, x + 1, y, steps + 1, currentScore + SCORE_STRAIGHT, pieceFilter);

            ProcessTile(x, y, x + 1, y + 1, (steps + 1), currentScore + SCORE_DIAGONAL, pieceFilter, true);
            ProcessTile(x, y, x - 1, y + 1, (steps + 1), currentScore + SCORE_DIAGONAL, pieceFilter, true);
            ProcessTile(x, y, x + 1, y - 1, (steps + 1), currentScore + SCORE_DIAGONAL, pieceFilter, true);
            ProcessTile(x, y, x - 1, y - 1, (steps + 1), currentScore + SCORE_DIAGONAL, pieceFilter, true);
         }

         attached.isPopulated = true;
      }

      void ProcessTile(int fromX, int fromY, int x, int y, int steps, int score, TransientBoardState.Flag pieceFilter, bool isDiagonalMovement = false)
      {
         bool IsValid(int checkX, int checkY)
         {
            // A side tile with no score yet (-1) counts as blocked here, as does one holding an
            // occupant the mover may not stand on.
            if(tileScores[checkX, checkY] == -1)
            {
               return false;
            }
            TransientBoardState.Flag occupationFlags = pieceLookup[checkX, checkY];
            return occupationFlags == TransientBoardState.Flag.Invalid || TransientBoardState.CanStandOn(occupationFlags,pieceFilter);
         } 
         
         if (x < 0 || x >= sizeX || y < 0 || y >= sizeY)
            return;

         if (tileSteps[x, y] == VISITED_INVALID_TILE)
         {
            return;
         }

         if (!tileSet.IsTileWalkable(x, y))
         {
            tileSteps[x, y] = VISITED_INVALID_TILE;
            return;
         }
         
         //Remember to think this way. X will allways go first
         if (tileSet.WallInTheWayOfMove(fromX, fromY, x, y))
         {
            return;
         }

         // A diagonal step is refused only when both tiles it cuts past are blocked; one open side
         // is enough.
         if (isDiagonalMovement && !IsValid(x, fromY) && !IsValid(fromX, y))
         {
            return;
         }

         // Penalty of the entered tile: a straight step from a tile scored 3 onto a door gives 3 +
         // 3 + 2 = 8, onto a LimitArena tile 3 + 3 + 300 = 306.
         score += additionalPenaltyScore[x, y];

         // Equal or worse routes are dropped, which keeps each tile's score the lowest found so
         // far.
         if (tileScores[x, y] != -1 && score >= tileScores[x, y])
         {
            return;
         }
         
         //A Tile that had a steps of -1 meant it was not visited.
         if (tileSteps[x, y] == -1 || steps < tileSteps[x, y])
         {
            tileSteps[x, y] = steps;
         }

         // Steps are already recorded for a blocked occupied tile, so it shows a distance but
         // receives no score and is never expanded.
         TransientBoardState.Flag occupationFlags = pieceLookup[x, y];

         if (occupationFlags != TransientBoardState.Flag.Invalid && !TransientBoardState.CanStandOn(occupationFlags, pieceFilter))
         {
            return;
         }

         tileScores[x, y] = score;

         AddToVisit(x, y, score);
      }

      void AddToVisit(int x, int y, int score)
      {
         toVisit.Enqueue(new Data.IntPoint2D(x, y), score);
      }
      
      /// <summary>
      /// Penalties are exclusive and checked in order: LimitArena adds 300, otherwise
      /// LimitArenaHint 50, otherwise 2, on top of any piece penalty already on the tile.
      /// </summary>
      private void AddTileEffectToLookup( Data.IntPoint2D tile, TileEffect tileEffect)
      {
         TransientBoardState.Flag flagEffect = TransientBoardState.TileEffectToInt(tileEffect);

         // Keeps an occupant's flag by OR-ing the effect into it; a free tile takes the effect
         // flag alone.
         if (pieceLookup[tile.x, tile.y] != TransientBoardState.Flag.Invalid)
         {
            pieceLookup[tile.x, tile.y] |= flagEffect;
         }
         else
         {
            pieceLookup[tile.x, tile.y] = flagEffect;
         }

         if (flagEffect.HasFlag(TransientBoardState.Flag.LimitArena))
         {
            additionalPenaltyScore[tile.x, tile.y] += SCORE_ADDIF_LIMIT_ARENA;
         }
         else if (flagEffect.HasFlag(TransientBoardState.Flag.LimitArenaHint))
         {
            additionalPenaltyScore[tile.x, tile.y] += SCORE_ADDIF_LIMIT_ARENA_HINT;
         }
         else
         {
            additionalPenaltyScore[tile.x, tile.y] += SCORE_ADDIF_TILEEFFECT;
         }
      }
   }
}
