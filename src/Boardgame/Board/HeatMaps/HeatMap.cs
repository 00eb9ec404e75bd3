using System;
using System.Collections.Generic;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Utils;
namespace Boardgame.Board.HeatMaps;
/// <summary>
/// Per-tile step counts (tileValues) and scores (tileScores); -1 marks an unreached tile, and
/// out-of-bounds reads also return -1.
/// </summary>
public class HeatMap
{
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

	public int GetMinHeatValue(TileRect rect)
	{
		bool flag = false;
		int num = int.MaxValue;
		foreach (IntPoint2D point in rect.Points)
		{
			// Unreached tiles are ignored; if none of the rect is reached the result is -1 rather
			// than int.MaxValue.
			if (GetHeatValue(point) > -1)
			{
				flag = true;
				num = Math.Min(num, GetHeatValue(point));
			}
		}
		if (!flag)
		{
			return -1;
		}
		return num;
	}

	public int GetMaxHeatValue(TileRect rect)
	{
		int val = int.MinValue;
		foreach (IntPoint2D point in rect.Points)
		{
			// Out-of-bounds and unreached tiles contribute -1, so a rect with nothing reached
			// yields -1.
			val = Math.Max(val, GetHeatValue(point));
		}
		return val;
	}

	public List<IntPoint2D> GetTilesInRange(int minSteps, int maxSteps, bool includeOccupied = false)
	{
		List<IntPoint2D> list = new List<IntPoint2D>();
		for (int i = 0; i < SizeY; i++)
		{
			for (int j = 0; j < SizeX; j++)
			{
				int heatValue = GetHeatValue(j, i);
				// A negative score excludes the tile unless includeOccupied is set.
				if (heatValue >= minSteps && heatValue <= maxSteps && (includeOccupied || GetHeatScore(j, i) >= 0))
				{
					list.Add(new IntPoint2D(j, i));
				}
			}
		}
		return list;
	}

	public TileRect MoveTowardsMin(TileRect rect, Func<TileRect, bool> pred = null)
	{
		// Tries the neighbours of the min corner in order and takes the first strictly lower one,
		// not the lowest.
		IntPoint2D[] neighbouringTiles = rect.min.GetNeighbouringTiles();
		int minHeatValue = GetMinHeatValue(rect);
		IntPoint2D size = rect.Size;
		IntPoint2D[] array = neighbouringTiles;
		foreach (IntPoint2D intPoint2D in array)
		{
			TileRect tileRect = new TileRect(intPoint2D, size);
			int minHeatValue2 = GetMinHeatValue(tileRect);
			if (minHeatValue2 >= 0 && minHeatValue2 < minHeatValue && (pred == null || pred(tileRect)))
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
		IntPoint2D[] array = neighbouringTiles;
		foreach (IntPoint2D intPoint2D in array)
		{
			TileRect tileRect = new TileRect(intPoint2D, size);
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
	/// Breadth-first search outward from startFrom over walkable reached tiles; tiles failing pred
	/// are not expanded through.
	/// </summary>
	public bool FindClosestTileWithinHeatRange(IntPoint2D startFrom, int minRange, int maxRange, BoardModel boardModel, out IntPoint2D result, Func<IntPoint2D, int, bool> pred)
	{
		if (IsInRange(GetHeatValue(startFrom), minRange, maxRange) && (pred == null || pred(startFrom, GetHeatValue(startFrom))))
		{
			result = startFrom;
			return true;
		}
		HashSet<IntPoint2D> hashSet = new HashSet<IntPoint2D>();
		List<IntPoint2D> list = new List<IntPoint2D>();
		int num = 0;
		IntPoint2D[] array = new IntPoint2D[8];
		list.Add(startFrom);
		hashSet.Add(startFrom);
		while (num < list.Count)
		{
			list[num++].GetNeighbouringTiles(array);
			IntPoint2D[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				IntPoint2D item = array2[i];
				if (item.x < 0 && item.y < 0 && item.x >= SizeX && item.y >= SizeY)
				{
					continue;
				}
				if (hashSet.Contains(item))
				{
					continue;
				}
				hashSet.Add(item);
				int heatValue = GetHeatValue(item);
				if (heatValue == -1 || !boardModel.IsWalkable(item))
				{
					continue;
				}
				if (pred != null && !pred(item, heatValue))
				{
					continue;
				}
				if (IsInRange(heatValue, minRange, maxRange))
				{
					result = item;
					return true;
				}
				list.Add(item);
				// Caps the search once more than 50 tiles have been visited, so distant matches
				// may be missed.
				if (hashSet.Count > 50)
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

	public bool FindClosestNonOccupiedDestination(TileRect targetDestination, out TileRect closestNonOccupied)
	{
		if (GetMinHeatValue(targetDestination) >= 0)
		{
			closestNonOccupied = targetDestination;
			return true;
		}
		HashSet<IntPoint2D> hashSet = new HashSet<IntPoint2D>();
		List<TileRect> list = new List<TileRect>();
		TileRect[] array = new TileRect[8];
		int num = 0;
		list.Add(targetDestination);
		hashSet.Add(targetDestination.min);
		while (num < list.Count)
		{
			// Breadth-first over same-sized rects; a rect counts as free once any of its tiles has
			// a non-negative heat value.
			list[num++].GetNeighbouringTiles(array);
			TileRect[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				TileRect tileRect = array2[i];
				if (tileRect.min.x >= 0 && tileRect.min.y >= 0 && tileRect.max.x < SizeX && tileRect.max.y < SizeY && !hashSet.Contains(tileRect.min))
				{
					if (GetMinHeatValue(tileRect) >= 0)
					{
						closestNonOccupied = tileRect;
						return true;
					}
					hashSet.Add(tileRect.min);
					list.Add(tileRect);
				}
			}
		}
		closestNonOccupied = TileRect.Invalid;
		return false;
	}

	public List<IntPoint2D> FindPath(IntPoint2D startPos, int maxSteps, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, bool allowedToStandOnGoldPiles = false, AILogger logger = null)
	{
		// A score of 0 marks the goal, so standing on it needs no path.
		if (GetHeatScore(startPos.x, startPos.y) == 0)
		{
			return new List<IntPoint2D>(0);
		}
		TileSet tileSet = boardModel.tileSet;
		List<IntPoint2D> list = new List<IntPoint2D>();
		IntPoint2D intPoint2D = startPos;
		for (int i = 0; i < maxSteps; i++)
		{
			IntPoint2D intPoint2D2 = intPoint2D;
			int num = 9999;
			IntPoint2D[] array = HeatMapFactory.neighbours;
			foreach (IntPoint2D intPoint2D3 in array)
			{
				IntPoint2D intPoint2D4 = intPoint2D + intPoint2D3;
				int heatScore = GetHeatScore(intPoint2D4.x, intPoint2D4.y);
				if (heatScore <= -1 || tileSet.WallInTheWayOfMove(intPoint2D, intPoint2D4))
				{
					continue;
				}
				// A diagonal step is rejected only when both orthogonal tiles it cuts past are
				// unreached.
				if (intPoint2D3.x != 0 && intPoint2D3.y != 0)
				{
					int heatScore2 = GetHeatScore(intPoint2D.x, intPoint2D4.y);
					int heatScore3 = GetHeatScore(intPoint2D4.x, intPoint2D.y);
					if (heatScore2 <= -1 && heatScore3 <= -1)
					{
						continue;
					}
				}
				// Reaching a score-0 tile ends the walk at once.
				if (heatScore == 0)
				{
					intPoint2D2 = intPoint2D4;
					i = maxSteps;
					break;
				}
				if (heatScore < num)
				{
					num = heatScore;
					intPoint2D2 = intPoint2D4;
				}
			}
			// No neighbour was taken, so the walk is stuck.
			if (intPoint2D == intPoint2D2)
			{
				break;
			}
			intPoint2D = intPoint2D2;
			list.Add(intPoint2D);
		}
		logger?.LogPathFindingFullPath(list);
		// Trims trailing tiles held by pieces so the path ends on a free tile; portals, and gold
		// piles when allowed, are valid endpoints.
		while (list.Count > 0)
		{
			BoardEntities.Piece piece = pieceAndTurnController.FindPieceWithPosition(list[list.Count - 1], PieceAndTurnController.SearchPiece.All);
			bool flag = piece != null && piece.boardPieceId == DataKeys.BoardPieceId.Portal;
			flag |= piece != null && allowedToStandOnGoldPiles && piece.boardPieceId == DataKeys.BoardPieceId.GoldPile;
			if (piece == null || flag)
			{
				break;
			}
			list.RemoveAt(list.Count - 1);
		}
		logger?.LogPathFindingNumSteps(list.Count);
		return list;
	}
}
