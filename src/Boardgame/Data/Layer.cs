/*
 * Named Unity layer indices, each paired with a single-bit mask for physics queries and culling
 * masks.
 */
using UnityEngine;
namespace Boardgame.Data
{
	/// <summary>
	/// Different tile layers
	/// </summary>
	public class Layer
	{
		public const int Default = 0;
		public const int TransparentFX = 1;
		public const int IgnoreRaycast = 2;
		public const int Water = 4;
		public const int UI = 5;
		public const int MiniturePiece = 8;
		public const int LaserPointable = 9;
		public const int TileSupport = 10;
		public const int TileWall = 11;
		public const int TileDoor = 12;
		public const int TileNotWalkable = 17;
		public const int GridGeneratorTile = 18;
		public const int TileStair = 19;
		public const int ProjectedUI = 20;
		public const int LobbyBounds = 21;
		public const int TiltBounds = 28;
		public const int ArContentSpace = 29;
		public const int BowserCollision = 31;

		/// <summary>
		/// Each mask is 1 shifted left by its layer index; TileWallMask is 1 &lt;&lt; 11 = 2048.
		/// Masks can be OR-ed together to test several layers at once.
		/// </summary>
		public const int DefaultMask = 1 << Default;
		public const int TransparentFXMask = 1 << TransparentFX;
		public const int IgnoreRaycastMask = 1 << IgnoreRaycast;
		public const int WaterMask = 1 << Water;
		public const int UIMask = 1 << UI;
		public const int MiniturePieceMask = 1 << MiniturePiece;
		public const int LaserPointableMask = 1 << LaserPointable;
		public const int TileSupportMask = 1 << TileSupport;
		public const int TileWallMask = 1 << TileWall;
		public const int TileDoorMask = 1 << TileDoor;
		public const int TileNotWalkableMask = 1 << TileNotWalkable;
		public const int GridGeneratorTileMask = 1 << GridGeneratorTile;
		public const int TileStairMask = 1 << TileStair;
		public const int ProjectedUIMask = 1 << ProjectedUI;
		public const int LobbyBoundsMask = 1 << LobbyBounds;
		public const int TiltBoundsMask = 1 << TiltBounds;
		/// <summary>
		/// 1 &lt;&lt; 31 lands in the sign bit, so this mask is the negative int -2147483648; it
		/// still sets only bit 31.
		/// </summary>
		public const int BowserCollisionMask = 1 << BowserCollision;
	}
}
