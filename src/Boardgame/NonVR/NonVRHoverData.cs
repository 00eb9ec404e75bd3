/*
 * Describes the tile under the cursor and caches its board-local position. Reset, which the
 * constructor also runs, stores an invalid tile. Validity also requires the tile to exist in the
 * board model.
 */
using Boardgame.Data;
using UnityEngine;
using static Boardgame.Board.TileSet;

namespace Boardgame.NonVR
{
	public class NonVRHoverData
	{
		readonly BoardModel boardModel;

		public TileHoverData Data { get; private set; }

		public Vector3 Position { get; private set; }
		public bool IsInteractive { get; private set; }
		public bool IsStaticBoardPiece { get; private set; }

		public NonVRHoverData(BoardModel boardModel)
		{
			this.boardModel = boardModel;
			Reset();
		}

		public void Set(TileHoverData data, bool isInteractive = false, bool isStaticBoardPiece = false)
		{
			Position = boardModel.GetLocalPosForTile(data.tile);
			Data = data;
			IsInteractive = isInteractive;
			IsStaticBoardPiece = isStaticBoardPiece;
		}

		public void Reset()
		{
			Data = new TileHoverData { tile = IntPoint2D.Invalid, normalizedCoordsInsideTile = Vector2.zero };
			Position = Vector3.zero;
			IsInteractive = false;
			IsStaticBoardPiece = false;
		}

		public bool IsValid => Data.tile.IsValid && boardModel.TileExist(Data.tile);
		/// <summary>
		/// Walkability is checked only after the tile is known to exist.
		/// </summary>
		public bool IsValidAndWalkable => IsValid && boardModel.IsWalkable(Data.tile);
	}
}
