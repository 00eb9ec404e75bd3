/*
 * Describes a rectangular region of the level in tile space, with a type, a name, a world-space
 * center and inclusive tile bounds. CreateFromGameObject builds one from a scaled marker
 * GameObject. It reads the object's x/z extent and maps its inset corners to tiles through the
 * TileSet. SerializeTo and DeserializeFrom write and read the type, the bounds and the center in
 * one fixed order. The name and the distance fields are not part of that data.
 */
using Utils; using Prototyping;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Board;
using System;
using System.IO;

namespace Boardgame.LayerCake
{
	[Serializable]
	public class Zone : IGameStateSerializable
	{
		public string name;
		public ZoneType type;

		/// <summary>
		/// inclusive bounds for this zone. In world tile space with origo at the lower left corner.
		/// </summary>
		public BoundingBox2D boundingBox;
		public TileRect TileRect => boundingBox.ToTileRect();

		public Vector3 centerWorldPosition;
		public int NumTiles => boundingBox.width * boundingBox.height;
		public IntPoint2D centerWorldTile => boundingBox.Center;
		/// <summary>
		/// Both distances start at -1 and are not written by SerializeTo, so a deserialized zone
		/// has -1 again.
		/// </summary>
		public float distanceToEntrance = -1;
		public float distanceToExit = -1;

		public Zone(BoundingBox2D boundingBox, string name, Vector3 centerWorldPosition, ZoneType type)
		{
			this.boundingBox = boundingBox;
			this.name = name;
			this.centerWorldPosition = centerWorldPosition;
			this.type = type;
		}

		public static Zone CreateFromGameObject(GameObject zoneGameObject, ZoneType type, ref TileSet tileSet)
		{
			string name = zoneGameObject.name;
			Transform t = zoneGameObject.transform;
			Vector3 lScale = t.localScale;
			Vector3 worldPos = t.position;
			Quaternion worldRot = t.rotation;
			// The zone is taken to be centered on the object's position, with its footprint from
			// the x and z scale; y is fixed and plays no part in the bounds.
			Vector3 halfSize = new Vector3(lScale.x * 0.5f, 1, lScale.z * 0.5f);

			// Rotation is only logged; the bounds are still built axis-aligned from the scale.
			if (worldRot != Quaternion.identity)
			{
				RG.Log("General", "DiscoverZones: WARNING!!! gameobject " + name + " has a been rotated. Spawned objects may end up in bad places!");
			}
			Vector3 lower = worldPos - halfSize;
			Vector3 upper = worldPos + halfSize;
			// The corners are pulled 0.2 inward so that edges on tile borders map to tiles inside
			// the zone. Example: position (2,0,2) with scale (2,1,2) gives corners (1,1) and (3,3)
			// in x/z, which become (1.2,1.2) and (2.8,2.8).
			Vector3 offset = new Vector3(0.2f, 0, 0.2f);

			lower += offset;
			upper -= offset;

			IntPoint2D fromTile = tileSet.GetTileCoordinatesAtLocalPos(lower);
			IntPoint2D toTile = tileSet.GetTileCoordinatesAtLocalPos(upper);
			// A 1x1 marker is forced to a single tile whatever the two corner lookups returned.
			if (lScale.x == 1 && lScale.z == 1)
			{
				toTile = fromTile;
			}
			BoundingBox2D bounds = new BoundingBox2D(fromTile, toTile);

			// The center is the midpoint of the first and last tiles' positions, not the
			// GameObject's own position.
			Vector3 worldFrom = tileSet.GetLocalPosForTile(fromTile);
			Vector3 worldTo = tileSet.GetLocalPosForTile(toTile);
			Vector3 worldCenter = worldFrom + (worldTo - worldFrom) * 0.5f;

			return new Zone(bounds, name, worldCenter, type);
		}

		/// <summary>
		/// Writes one int for the type, four ints for min.x, min.y, max.x and max.y, then three
		/// floats for the center. DeserializeFrom must read in exactly this order.
		/// </summary>
		public void SerializeTo(GameStateBinaryWriter writer)
		{
			writer.Write((int)type);
			writer.Write(boundingBox.min.x);
			writer.Write(boundingBox.min.y);
			writer.Write(boundingBox.max.x);
			writer.Write(boundingBox.max.y);
			writer.Write(centerWorldPosition.x);
			writer.Write(centerWorldPosition.y);
			writer.Write(centerWorldPosition.z);
		}
		public static Zone DeserializeFrom(BinaryReader reader)
		{
			ZoneType type = (ZoneType)reader.ReadInt32();
			// C# evaluates the initializer and argument reads left to right, so the reads match
			// the write order: min x, min y, max x, max y.
			BoundingBox2D spawnZoneBB = new BoundingBox2D
			{
				min = new IntPoint2D(reader.ReadInt32(), reader.ReadInt32()),
				max = new IntPoint2D(reader.ReadInt32(), reader.ReadInt32()),
			};
			Vector3 centerWorldPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			// The name was never written, so every deserialized zone gets this fixed name.
			return new Zone(spawnZoneBB, "deserializedZone", centerWorldPosition, type);
		}
	}
}
