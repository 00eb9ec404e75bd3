/*
 * An immutable-shaped snapshot of board occupancy, mapping each occupied tile to flags derived
 * from the piece on it. Movement and spawn checks combine the tile set's walkability with this
 * lookup. Filter flags let a caller treat some occupants as absent, so a tile counts as free when
 * its occupant shares any bit with the filter. Because this is a struct holding a Dictionary
 * reference, copies share one lookup, and the Mark methods on any copy affect all of them.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
namespace Boardgame.Board;
public struct TransientBoardState
{
	[Flags]
	public enum Flag
	{
		Player = 1,
		Team2 = 2,
		Team1 = 8,
		Door = 0x10,
		Pickup = 0x20,
		CanStandOnMe = 0x40,
		Poi = 0x80,
		LevelEntry = 0x100,
		LevelExit = 0x200,
		TileEffect = 0x400,
		Piece = 0x800,
		LimitArena = 0x1000,
		LimitArenaHint = 0x2000,
		/// <summary>
		/// Combines Door, Pickup, Poi, LevelEntry and LevelExit.
		/// </summary>
		Interactable = 0x3B0,
		All = 0x3FFF,
		Invalid = 0,
		IsEnemy = Team2
	}

	private TileSet tileSet;

	private Dictionary<int, Flag> pieceLookup;

	public TileSet TileSet => tileSet;

	/// <summary>
	/// Every result includes Flag.Piece, so a piece's flags are never 0 even when no other bit
	/// applies.
	/// </summary>
	public static Flag PieceToFlag(Piece piece)
	{
		Flag flag = 0;
		if (piece.IsPlayer())
		{
			flag |= Flag.Player;
		}
		if (piece.Team == Team.One)
		{
			flag |= Flag.Team1;
		}
		if (piece.Team == Team.Two)
		{
			flag |= Flag.Team2;
		}
		if (piece.IsInteractable())
		{
			Interactable interactable = piece.GetInteractable();
			switch (interactable.type)
			{
			case Interactable.Type.TownBreakableWall:
			case Interactable.Type.Door:
				flag |= Flag.Door;
				break;
			case Interactable.Type.LevelEntrance:
				flag |= Flag.LevelEntry;
				break;
			case Interactable.Type.LevelExit:
				flag |= Flag.LevelExit;
				break;
			default:
				flag |= Flag.Poi;
				break;
			}
			if (interactable.type == Interactable.Type.Door)
			{
				flag |= Flag.Door;
			}
			if (interactable.type == Interactable.Type.GoldPile)
			{
				flag |= Flag.Pickup;
			}
			if (interactable.pieceCanStandOnTopOfMe)
			{
				flag |= Flag.CanStandOnMe;
			}
			if (interactable.type == Interactable.Type.LevelEntrance)
			{
				flag |= Flag.CanStandOnMe | Flag.LevelEntry;
			}
			if (interactable.type == Interactable.Type.LevelExit)
			{
				flag |= Flag.LevelExit;
			}
		}
		return flag | Flag.Piece;
	}

	public static Flag TileEffectToInt(TileEffect tileEffect)
	{
		Flag flag = Flag.TileEffect;
		if (tileEffect == TileEffect.LimitArena)
		{
			flag |= Flag.LimitArena;
		}
		else if (tileEffect == TileEffect.LimitArenaHint)
		{
			flag |= Flag.LimitArenaHint;
		}
		return flag;
	}

	/// <summary>
	/// An empty tile, or a tile with only a tile effect (plain or limit-arena), can always be stood
	/// on. Otherwise the occupant must share a bit other than TileEffect with the allowed set, for
	/// example Piece|Team1 against an allowed set containing Team1 returns true.
	/// </summary>
	public static bool CanStandOn(Flag piece, Flag flagsAllowedToStandOn)
	{
		if (piece == 0)
		{
			return true;
		}
		if (piece == Flag.TileEffect)
		{
			return true;
		}
		if (piece == (Flag.TileEffect | Flag.LimitArena))
		{
			return true;
		}
		if (piece == (Flag.TileEffect | Flag.LimitArenaHint))
		{
			return true;
		}
		if (flagsAllowedToStandOn == 0)
		{
			return false;
		}
		Flag flag = piece & flagsAllowedToStandOn & ~Flag.TileEffect;
		if (flag != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// TileEffect is always included, but CanStandOn masks it out of the overlap, so it alone never
	/// permits standing on a piece.
	/// </summary>
	public static Flag GetPieceAllowedToStandOnFlags(Team team, bool isPlayer, bool canOpenDoors)
	{
		Flag flag = Flag.TileEffect;
		flag |= Flag.Pickup;
		if (isPlayer)
		{
			flag |= Flag.Interactable;
		}
		if (team == Team.One)
		{
			flag |= Flag.Team1;
		}
		if (team == Team.Two)
		{
			flag |= Flag.Team2;
		}
		if (canOpenDoors)
		{
			flag |= Flag.Door;
		}
		return flag;
	}

	public static TransientBoardState CreateTransientBoardState(BoardModel boardModel, PieceAndTurnController pieceAndTurnController, int currentPiece = -1)
	{
		return CreateTransientBoardState(boardModel.tileSet, pieceAndTurnController, currentPiece);
	}

	/// <summary>A state over a tile set that no piece stands on yet, as a level about to be loaded.</summary>
	public static TransientBoardState CreateTransientBoardState(TileSet tileSet)
	{
		return new TransientBoardState { tileSet = tileSet, pieceLookup = new Dictionary<int, Flag>(400) };
	}

	public static TransientBoardState CreateTransientBoardState(TileSet tileSet, PieceAndTurnController pieceAndTurnController, int currentPiece = -1)
	{
		TransientBoardState result = new TransientBoardState
		{
			tileSet = tileSet,
			pieceLookup = new Dictionary<int, Flag>(400)
		};
		foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
		{
			// Skips the moving piece itself, so its own tiles read as free. It also skips dead
			// pieces, unless they are interactables, NPCs or end-level chests.
			if ((currentPiece != -1 && piece.networkID == currentPiece) || (piece.IsDead() && !piece.IsInteractable() && !piece.IsNPC() && !piece.HasPieceType(DataKeys.PieceType.EndLevelChest)))
			{
				continue;
			}
			Flag pieceValue = PieceToFlag(piece);
			if (piece.gridPos.IsOneByOne)
			{
				result.WritePieceToLookup(piece.gridPos.min, pieceValue);
				continue;
			}
			foreach (IntPoint2D point in piece.gridPos.Points)
			{
				result.WritePieceToLookup(point, pieceValue);
			}
		}
		return result;
	}

	/// <summary>
	/// Key packs y into the high bits, for example (3,2) becomes 2*256+3 = 515, so keys stay
	/// distinct while x is below 256. A piece that can be stood on never overwrites an existing
	/// entry, so the other occupant's flags are kept on a shared tile, whichever is written first.
	/// </summary>
	private void WritePieceToLookup(IntPoint2D tile, Flag pieceValue)
	{
		int key = (tile.y << 8) + tile.x;
		if (pieceLookup.ContainsKey(key) && (pieceValue & Flag.CanStandOnMe) != 0)
		{
			return;
		}
		pieceLookup[key] = pieceValue;
	}

	public int Width => tileSet.SizeX;

	public int Height => tileSet.SizeY;

	private bool TileIsFree(IntPoint2D tile, Flag filterFlags)
	{
		if (tileSet.TileExist(tile) && tileSet.IsTileWalkable(tile))
		{
			return !HasPieceAtTile(tile, filterFlags);
		}
		return false;
	}

	private bool HasPieceAtTile(IntPoint2D tile, Flag excludeFlags)
	{
		return HasPieceAtTile(tile.x, tile.y, excludeFlags);
	}

	/// <summary>
	/// A tile whose occupant shares any bit with excludeFlags counts as empty; an excludeFlags
	/// value of 0 means any occupant blocks.
	/// </summary>
	private bool HasPieceAtTile(int x, int y, Flag excludeFlags = 0)
	{
		int key = (y << 8) + x;
		bool result = pieceLookup.ContainsKey(key);
		if (!result || excludeFlags == 0)
		{
			return result;
		}
		pieceLookup.TryGetValue(key, out var value);
		if ((value & excludeFlags) != 0)
		{
			return false;
		}
		return true;
	}

	public bool CanMoveTo(IntPoint2D tile, bool canMoveOnPressurePlates = false, bool ignoreDoors = false)
	{
		Flag filterFlags = (canMoveOnPressurePlates ? Flag.CanStandOnMe : 0);
		filterFlags |= (ignoreDoors ? Flag.Door : 0);
		return TileIsFree(tile, filterFlags);
	}

	/// <summary>
	/// By default a tile holding a level entrance still counts as free to spawn on.
	/// </summary>
	public bool CanSpawn(IntPoint2D tile, Flag filterFlags = Flag.LevelEntry)
	{
		return TileIsFree(tile, filterFlags);
	}

	public bool CanSpawn(TileRect tileRect, Flag filterFlags = Flag.LevelEntry)
	{
		if (tileRect.IsOneByOne)
		{
			return CanSpawn(tileRect.min, filterFlags);
		}
		foreach (IntPoint2D point in tileRect.Points)
		{
			if (!CanSpawn(point, filterFlags))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Succeeds if any single tile of the rectangle is free, unlike CanSpawn, which needs all of
	/// them free.
	/// </summary>
	public bool CanSpawn1x1InAny(TileRect tileRect, Flag filterFlags = Flag.LevelEntry)
	{
		if (tileRect.IsOneByOne)
		{
			return CanSpawn(tileRect.min, filterFlags);
		}
		foreach (IntPoint2D point in tileRect.Points)
		{
			if (CanSpawn(point, filterFlags))
			{
				return true;
			}
		}
		return false;
	}

	public bool CanSpawnTileEffect(IntPoint2D tile)
	{
		return TileIsFree(tile, Flag.Player | Flag.Team2 | Flag.Team1);
	}

	/// <summary>
	/// Every recorded occupant has some bit within All, so only tile existence and walkability
	/// decide.
	/// </summary>
	public bool CanSpawnLimitArenaTileEffect(IntPoint2D tile)
	{
		return TileIsFree(tile, Flag.All);
	}

	public void MarkTileAsUnoccupied(IntPoint2D tile)
	{
		pieceLookup.Remove((tile.y << 8) + tile.x);
	}

	/// <summary>
	/// Overwrites any existing flags with a bare Piece flag, which no filter except one containing
	/// Piece ignores.
	/// </summary>
	public void MarkTileAsOccupied(IntPoint2D tile)
	{
		pieceLookup[(tile.y << 8) + tile.x] = Flag.Piece;
	}

	public void MarkTileAsOccupied(int x, int y)
	{
		pieceLookup[(y << 8) + x] = Flag.Piece;
	}

	public void MarkTileRectAsOccupied(TileRect tileRect)
	{
		if (tileRect.IsOneByOne)
		{
			MarkTileAsOccupied(tileRect.min);
			return;
		}
		foreach (IntPoint2D point in tileRect.Points)
		{
			MarkTileAsOccupied(point);
		}
	}

	/// <summary>
	/// Returns the first offset from NearbyTileIterator that passes CanSpawn with the default
	/// filter, or Invalid if none does.
	/// </summary>
	public IntPoint2D FindClosestSpawnableTile(IntPoint2D point)
	{
		foreach (IntPoint2D offset in IntPoint2D.NearbyTileIterator())
		{
			IntPoint2D tile = point + offset;
			if (CanSpawn(tile))
			{
				return tile;
			}
		}
		return IntPoint2D.Invalid;
	}
}
