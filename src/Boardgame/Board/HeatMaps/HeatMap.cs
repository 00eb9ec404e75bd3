/*
 * A grid of per-tile step counts (tileValues) and scores (tileScores), where -1 means out of
 * bounds or not reached, with queries on top of it. Range and min/max queries read single tiles or
 * whole rectangles, and MoveTowardsMin and MoveTowardsMax step a rectangle one neighbour at a
 * time. Breadth-first searches find the nearest tile or rectangle that meets a condition. FindPath
 * walks tileScores downhill to a score-0 tile and then drops trailing tiles that hold pieces. Both
 * arrays are allocated once in the constructor, and Clear resets them to -1.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Utils;
namespace Boardgame.Board.HeatMaps;
public class HeatMap
{
	/// <summary>
	/// Clear sets this to false; nothing in this class sets it to true.
	/// </summary>
	public bool isPopulated;

	public int[,] tileValues { get; }

	public int[,] tileScores { get; }

	public int SizeX => tileValues.GetLength(0);

	public int SizeY => tileValues.GetLength(1);

	public IntPoint2D Size => new IntPoint2D(SizeX, SizeY);

	public HeatMap(int sizeX, int sizeY)
	{
		tileValues = new int[sizeX, sizeY];
		tileScores = new int[sizeX, sizeY];
		Clear();
	}

	/// <summary>
	/// Coordinates outside the grid return -1, the same value as an unreached tile, so callers can
	/// treat both alike.
	/// </summary>
	public int GetHeatValue(IntPoint2D tile)
	{
		if (tile.x >= 0 && tile.x < SizeX && tile.y >= 0 && tile.y < SizeY)
		{
			return tileValues[tile.x, tile.y];
		}
		return -1;
	}

	public int GetHeatValue(int x, int y)
	{
		return GetHeatValue(new IntPoint2D(x, y));
	}

	public int GetSteps(int x, int y)
	{
		return GetHeatValue(x, y);
	}

	public int GetHeatScore(int x, int y)
	{
		if (x >= 0 && x < SizeX && y >= 0 && y < SizeY)
		{
			return tileScores[x, y];
		}
		return -1;
	}

	/// <summary>
	/// Skips unreached tiles, so one reached tile is enough for a non-negative result; -1 means no
	/// tile in the rectangle was reached.
	/// </summary>
	public int GetMinHeatValue(TileRect rect)
	{
		bool anyReached = false;
		int minHeatValue = int.MaxValue;
		foreach (IntPoint2D point in rect.Points)
		{
			if (GetHeatValue(point) > -1)
			{
				anyReached = true;
				minHeatValue = Math.Min(minHeatValue, GetHeatValue(point));
			}
		}
		if (!anyReached)
		{
			return -1;
		}
		return minHeatValue;
	}

	/// <summary>
	/// Unreached or off-grid tiles count as -1 here rather than being skipped, and an empty
	/// rectangle returns int.MinValue.
	/// </summary>
	public int GetMaxHeatValue(TileRect rect)
	{
		int maxHeatValue = int.MinValue;
		foreach (IntPoint2D point in rect.Points)
		{
			maxHeatValue = Math.Max(maxHeatValue, GetHeatValue(point));
		}
		return maxHeatValue;
	}

	/// <summary>
	/// Scans row by row, so results are ordered by y, then x. Unless includeOccupied is set, a tile
	/// also needs a non-negative score, for example one reached with 3 steps but scored -1 is left
	/// out.
	/// </summary>
	public List<IntPoint2D> GetTilesInRange(int minSteps, int maxSteps, bool includeOccupied = false)
	{
		List<IntPoint2D> tilesInRange = new List<IntPoint2D>();
		for (int i = 0; i < SizeY; i++)
		{
			for (int j = 0; j < SizeX; j++)
			{
				int heatValue = GetHeatValue(j, i);
				if (heatValue >= minSteps && heatValue <= maxSteps && (includeOccupied || GetHeatScore(j, i) >= 0))
				{
					tilesInRange.Add(new IntPoint2D(j, i));
				}
			}
		}
		return tilesInRange;
	}

	/// <summary>
	/// Returns the first neighbour rectangle, in GetNeighbouringTiles order, whose lowest reached
	/// value is below the current one (for example 4 beats 5), not the lowest of all; otherwise
	/// returns the input unchanged.
	/// </summary>
	public TileRect MoveTowardsMin(TileRect rect, Func<TileRect, bool> pred = null)
	{
		IntPoint2D[] neighbouringTiles = rect.min.GetNeighbouringTiles();
		int minHeatValue = GetMinHeatValue(rect);
		IntPoint2D size = rect.Size;
		foreach (IntPoint2D neighbour in neighbouringTiles)
		{
			TileRect tileRect = new TileRect(neighbour, size);
			int neighbourMinHeatValue = GetMinHeatValue(tileRect);
			// A neighbour with no reached tile (-1) never wins, even though -1 is numerically
			// smaller.
			if (neighbourMinHeatValue >= 0 && neighbourMinHeatValue < minHeatValue && (pred == null || pred(tileRect)))
			{
				return tileRect;
			}
		}
		return rect;
	}

	public TileRect MoveTowardsMax(TileRect rect, Func<TileRect, bool> pred = null)
	{
		IntPoint2D[] neighbouringTiles = rect.min.GetNeighbouringTiles();
		int maxHeatValue = GetMaxHeatValue(rect);
		IntPoint2D size = rect.Size;
		foreach (IntPoint2D neighbour in neighbouringTiles)
		{
			TileRect tileRect = new TileRect(neighbour, size);
			if (GetMaxHeatValue(tileRect) > maxHeatValue && (pred == null || pred(tileRect)))
			{
				return tileRect;
			}
		}
		return rect;
	}

	public void Clear()
	{
		Util.Memset(tileValues, -1);
		Util.Memset(tileScores, -1);
		isPopulated = false;
	}

	/// <summary>
	/// The start tile is tested first. After that, a breadth-first search over walkable, reached
	/// tiles returns the first one whose value lies in [minRange, maxRange] and that passes pred.
	/// </summary>
	public bool FindClosestTileWithinHeatRange(IntPoint2D startFrom, int minRange, int maxRange, BoardModel boardModel, out IntPoint2D result, Func<IntPoint2D, int, bool> pred)
	{
		if (IsInRange(GetHeatValue(startFrom), minRange, maxRange) && (pred == null || pred(startFrom, GetHeatValue(startFrom))))
		{
			result = startFrom;
			return true;
		}
		HashSet<IntPoint2D> visited = new HashSet<IntPoint2D>();
		List<IntPoint2D> frontier = new List<IntPoint2D>();
		int nextIndex = 0;
		IntPoint2D[] neighbours = new IntPoint2D[8];
		frontier.Add(startFrom);
		visited.Add(startFrom);
		while (nextIndex < frontier.Count)
		{
			frontier[nextIndex++].GetNeighbouringTiles(neighbours);
			for (int i = 0; i < neighbours.Length; i++)
			{
				IntPoint2D neighbour = neighbours[i];
				if (neighbour.x < 0 && neighbour.y < 0 && neighbour.x >= SizeX && neighbour.y >= SizeY)
				{
					continue;
				}
				if (visited.Contains(neighbour))
				{
					continue;
				}
				visited.Add(neighbour);
				int heatValue = GetHeatValue(neighbour);
				if (heatValue == -1 || !boardModel.IsWalkable(neighbour))
				{
					continue;
				}
				// Tiles rejected by pred are not added to the frontier, so the search does not
				// expand past them.
				if (pred != null && !pred(neighbour, heatValue))
				{
					continue;
				}
				if (IsInRange(heatValue, minRange, maxRange))
				{
					result = neighbour;
					return true;
				}
				frontier.Add(neighbour);
				// Stops once more than 50 tiles have been visited, which bounds the cost; the
				// method then reports failure even if a match exists further away.
				if (visited.Count > 50)
				{
					break;
				}
			}
		}
		result = IntPoint2D.Invalid;
		return false;
	}

	private bool IsInRange(int value, int min, int max)
	{
		if (value >= min)
		{
			return value <= max;
		}
		return false;
	}

	/// <summary>
	/// Breadth-first search over rectangles the same size as the target, keyed by their min corner.
	/// It returns the first in-bounds rectangle with at least one reached tile.
	/// </summary>
	public bool FindClosestNonOccupiedDestination(TileRect targetDestination, out TileRect closestNonOccupied)
	{
		if (GetMinHeatValue(targetDestination) >= 0)
		{
			closestNonOccupied = targetDestination;
			return true;
		}
		HashSet<IntPoint2D> visited = new HashSet<IntPoint2D>();
		List<TileRect> frontier = new List<TileRect>();
		TileRect[] neighbourRects = new TileRect[8];
		int nextIndex = 0;
		frontier.Add(targetDestination);
		visited.Add(targetDestination.min);
		while (nextIndex < frontier.Count)
		{
			frontier[nextIndex++].GetNeighbouringTiles(neighbourRects);
			for (int i = 0; i < neighbourRects.Length; i++)
			{
				TileRect tileRect = neighbourRects[i];
				// The whole rectangle must fit on the grid; for a 2x2 rectangle, max.x must be
				// below SizeX.
				if (tileRect.min.x >= 0 && tileRect.min.y >= 0 && tileRect.max.x < SizeX && tileRect.max.y < SizeY && !visited.Contains(tileRect.min))
				{
					if (GetMinHeatValue(tileRect) >= 0)
					{
						closestNonOccupied = tileRect;
						return true;
					}
					visited.Add(tileRect.min);
					frontier.Add(tileRect);
				}
			}
		}
		closestNonOccupied = TileRect.Invalid;
		return false;
	}

	/// <summary>
	/// Greedy descent: each step moves to the neighbour with the lowest non-negative score and ends
	/// early on a score-0 tile, so the result depends only on local scores and is at most maxSteps
	/// long.
	/// </summary>
	public List<IntPoint2D> FindPath(IntPoint2D startPos, int maxSteps, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, bool allowedToStandOnGoldPiles = false, AILogger logger = null)
	{
		// Already on a score-0 tile, so there is nothing to walk.
		if (GetHeatScore(startPos.x, startPos.y) == 0)
		{
			return new List<IntPoint2D>(0);
		}
		TileSet tileSet = boardModel.tileSet;
		List<IntPoint2D> path = new List<IntPoint2D>();
		IntPoint2D currentTile = startPos;
		for (int i = 0; i < maxSteps; i++)
		{
			IntPoint2D nextTile = currentTile;
			// Ceiling that any real score is expected to beat; if no candidate passes, nextTile
			// stays currentTile and the walk ends.
			int bestScore = 9999;
			foreach (IntPoint2D offset in HeatMapFactory.neighbours)
			{
				IntPoint2D candidate = currentTile + offset;
				int heatScore = GetHeatScore(candidate.x, candidate.y);
				if (heatScore <= -1 || tileSet.WallInTheWayOfMove(currentTile, candidate))
				{
					continue;
				}
				// A diagonal move is allowed only if at least one of the two orthogonal tiles it
				// passes between has a non-negative score.
				if (offset.x != 0 && offset.y != 0)
				{
					int sideScoreA = GetHeatScore(currentTile.x, candidate.y);
					int sideScoreB = GetHeatScore(candidate.x, currentTile.y);
					if (sideScoreA <= -1 && sideScoreB <= -1)
					{
						continue;
					}
				}
				if (heatScore == 0)
				{
					nextTile = candidate;
					// Forces the outer loop to end after this goal tile is added to the path.
					i = maxSteps;
					break;
				}
				if (heatScore < bestScore)
				{
					bestScore = heatScore;
					nextTile = candidate;
				}
			}
			if (currentTile == nextTile)
			{
				break;
			}
			currentTile = nextTile;
			path.Add(currentTile);
		}
		logger?.LogPathFindingFullPath(path);
		// Trims the path from the end until its last tile is empty, a portal, or a gold pile when
		// allowed, so the piece never ends its move on another piece.
		while (path.Count > 0)
		{
			BoardEntities.Piece piece = pieceAndTurnController.FindPieceWithPosition(path[path.Count - 1], PieceAndTurnController.SearchPiece.All);
			bool isValidEndpoint = piece != null && piece.boardPieceId == DataKeys.BoardPieceId.Portal;
			isValidEndpoint |= piece != null && allowedToStandOnGoldPiles && piece.boardPieceId == DataKeys.BoardPieceId.GoldPile;
			if (piece == null || isValidEndpoint)
			{
				break;
			}
			path.RemoveAt(path.Count - 1);
		}
		logger?.LogPathFindingNumSteps(path.Count);
		return path;
	}
}
