/*
 * Serializable record of one static board piece: its piece id, its static-piece hash and the tiles
 * it covers, with the tile array empty rather than null by default.
 */
using System;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.LayerCake
{
	[Serializable]
	public class LevelStaticBoardPiece
	{
		public DataKeys.BoardPieceId boardPieceId;
		public int staticBoardPieceHash;

		public IntPoint2D[] coveringTiles = new IntPoint2D[0];

	}
}
