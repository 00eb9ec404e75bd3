/*
 * Holds a serializable copy of a scene PlaceholderObject's role flags, POI type, local position
 * and Y rotation, so placement data can be kept without the scene object. GetSpawnTile turns that
 * data into a board tile for a given piece. It reads the piece's footprint from the piece config
 * and picks the matching size. GetPieceCenterPosition and Get2x2offset then shift the stored
 * position to the footprint's center, and the TileSet maps that position to tile coordinates.
 * SnappedRotationY gives the stored rotation rounded to a multiple of 90 degrees.
 */
using System;
using Boardgame.Board;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.LayerCake
{
	[Serializable]
	public class LevelPlaceHolderObject
	{
		public bool isPOI;
		public bool isExit;
		public bool isEntrance;

		/// <summary>
		/// This is placed in the center and its the eye that blinks. For the Desert Wizard level.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("isDesertWizardBossEye")]
		public bool isDesertWizardBossEyeCenter;
		/// <summary>
		/// These are evenly distributed around the arena at the edge.
		/// </summary>
		public bool isDesertWizardBossEyeCorner;
		public bool isTownBossWall;
		public bool isElvenKingThrone;
		public bool isElvenKingHandSmashPosition;
		public bool isElvenKingHandChargePosition;
		public bool allowEntryPoints = true;
		public bool allowExitPoints = true;
		public DataKeys.BoardPieceId replaceWithBoardPiece;
		public PlaceholderObject.POIType poiType = PlaceholderObject.POIType.combined_TR;
		public Vector3 localPosition;
		public float localRotationY;
		Vector3 topRightOffset = new Vector3(0.5f, 0, 0.5f);
		Vector3 bottomRightOffset = new Vector3(0.5f, 0, -0.5f);
		Vector3 topLeftOffset = new Vector3(-0.5f, 0, 0.5f);
		Vector3 bottomLeftOffset = new Vector3(-0.5f, 0, -0.5f);
		/// <summary>
		/// Leaves every field at its initializer, so both entry and exit points are allowed and the
		/// POI type is combined_TR.
		/// </summary>
		public LevelPlaceHolderObject()
		{
		}

		/// <summary>
		/// Copies field by field; the source's rotationY becomes localRotationY.
		/// </summary>
		public LevelPlaceHolderObject(PlaceholderObject placeholderObject)
		{
			isPOI = placeholderObject.isPOI;
			allowEntryPoints = placeholderObject.allowEntryPoints;
			allowExitPoints = placeholderObject.allowExitPoints;
			isExit = placeholderObject.isExit;
			isEntrance = placeholderObject.isEntrance;
			isDesertWizardBossEyeCenter = placeholderObject.isDesertWizardBossEyeCenter;
			isDesertWizardBossEyeCorner = placeholderObject.isDesertWizardBossEyeCorner;
			isTownBossWall = placeholderObject.isTownBossWall;
			isElvenKingThrone = placeholderObject.isElvenKingThrone;
			isElvenKingHandSmashPosition = placeholderObject.isElvenKingHandSmashPosition;
			isElvenKingHandChargePosition = placeholderObject.isElvenKingHandChargePosition;
			replaceWithBoardPiece = placeholderObject.replaceWithBoardPiece;
			poiType = placeholderObject.poiType;
			localPosition = placeholderObject.localPosition;
			localRotationY = placeholderObject.rotationY;
		}

		public IntPoint2D GetSpawnTile(DataKeys.BoardPieceId forPiece, TileSet tileSet, IPieceConfigProvider pieceConfigProvider)
		{
			// The footprint is always read from the Elven game config, whatever config the level
			// uses.
			IntPoint2D tileSize = pieceConfigProvider.GetPieceConfig(forPiece, GameConfigType.Elven).TileSize;
			PlaceholderObject.Size itemSize = PlaceholderObject.Size.oneByOne;
			// Only 1x1 and 2x2 footprints are handled; any other size throws
			// NotImplementedException before any tile lookup.
			if (tileSize.Equals(2, 2))
				itemSize = PlaceholderObject.Size.twoByTwo;
			else if (!tileSize.Equals(1, 1))
				throw new System.NotImplementedException("Have not implemented spawning of pieces not of itemSize 1x1 or 2x2");

			Vector3 centerPos = GetPieceCenterPosition(itemSize);

			if (itemSize == PlaceholderObject.Size.oneByOne)
				return tileSet.GetTileCoordinatesAtLocalPos(centerPos);

			// Example: a combined_TR placeholder at (3,0,3) has its center at (3.5,0,3.5), and
			// this shift moves it to (3.3,0,3.3). The point then sits clearly inside one tile
			// rather than on the edge between tiles.
			centerPos -= new Vector3(0.2f, 0f, 0.2f); //for 2x2, move to avoid the handling of float rounding errors

			return tileSet.GetTileCoordinatesAtLocalPos(centerPos);//for 2x2, center should also avoid the handling of float rounding errors
		}

		public Vector3 GetPieceCenterPosition(PlaceholderObject.Size itemSize)
		{
			if (itemSize == PlaceholderObject.Size.oneByOne)//small item
				return localPosition;

			if (itemSize == PlaceholderObject.Size.twoByTwo)//medium item
				return localPosition + Get2x2offset();

			// Any size other than 1x1 or 2x2 falls back to the top-right offset. GetSpawnTile
			// never reaches this path, because it throws first.
			return localPosition + topRightOffset; //large item
		}

		private Vector3 Get2x2offset()
		{
			// The POI type says which quadrant of the 2x2 block the placeholder's own tile fills.
			// Each offset moves half a unit toward the block's center, for example combined_BL
			// gives (-0.5,0,-0.5). An unmatched type uses the top-right offset.
			if (poiType == PlaceholderObject.POIType.combined_TR)
				return topRightOffset;
			else if (poiType == PlaceholderObject.POIType.combined_BR)
				return bottomRightOffset;
			else if (poiType == PlaceholderObject.POIType.combined_TL)
				return topLeftOffset;
			else if (poiType == PlaceholderObject.POIType.combined_BL)
				return bottomLeftOffset;
			return topRightOffset;
		}

		public float SnappedRotationY
		{
			// Example: 134/90 is about 1.49, which rounds to 1 and gives 90. 225/90 is 2.5, and
			// Mathf.Round rounds halves to even, so it gives 2 and then 180. Negative angles stay
			// negative, for example -90.
			get { return Mathf.Round(localRotationY / 90f) * 90; }
		}
	}
}
