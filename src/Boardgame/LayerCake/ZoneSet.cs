/*
 * Keeps a list of Zones and answers type-filtered queries on it. Each query returns a new array,
 * and an optional predicate on the zone's TileRect can narrow it further. GetRandomizedSubset
 * shuffles the matches with the given random source and keeps a fraction of them. Zones can also
 * be appended, or removed by type.
 */
using System;
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.Board;
using UnityEngine;
using Utils;

namespace Boardgame.LayerCake
{
	public class ZoneSet
	{
		List<Zone> data = new List<Zone>();

		/// <summary>
		/// Copies the array's elements into the set's own list; a null array gives an empty set.
		/// </summary>
		public ZoneSet(Zone[] zones)
		{
			if (zones == null)
				return;

			for (int i = 0; i < zones.Length; i++)
				data.Add(zones[i]);
		}

		/// <summary>
		/// Keeps the passed list itself rather than a copy, so adding or removing zones through
		/// either reference changes both; null leaves the set empty.
		/// </summary>
		public ZoneSet(List<Zone> zones)
		{
			if (zones != null)
				data = zones;
		}

		private List<Zone> GetZoneSubset(ZoneType zoneType, Func<TileRect, bool> pred = null)
		{
			var results = new List<Zone>(data.Count);
			foreach (var zone in data)
			{
				if (data != null)
				{
					var isRightType = zone.type == zoneType;

					// The predicate only runs for zones of the requested type, and gets the zone's
					// bounds as a TileRect.
					if (isRightType && pred != null)
						isRightType = pred(zone.boundingBox.ToTileRect());

					if (isRightType)
					{
						results.Add(zone);
					}
				}
			}
			return results;
		}
		public Zone[] GetZonesByType(ZoneType zoneType, Func<TileRect, bool> pred = null)
		{
			List<Zone> results = GetZoneSubset(zoneType, pred);
			return results.ToArray();
		}

		public Zone[] GetSpawnZones(Func<TileRect, bool> pred = null)
		{
			return GetZonesByType(ZoneType.SpawnZone, pred);
		}

		/// <summary>
		/// subset is clamped to 0..1; a subset of 0, or no matching zones, returns an empty array.
		/// </summary>
		public Zone[] GetRandomizedSubset(float subset, ZoneType zoneType, Func<TileRect, bool> pred, IRnd rng)
		{
			var results = GetZoneSubset(zoneType, pred);

			subset = Mathf.Clamp01(subset);
			//clamp the subset values
			if (results.Count == 0 || subset == 0)
				return Array.Empty<Zone>();

			// Which zones survive depends on the order rng produces here.
			rng.DeterministicShuffle(ref results);

			// Example: with 5 matches and subset 0.5, cutFirst is floor(4*0.5)=2 and cutCount is
			// 2. Indices 2 and 3 are removed and three zones remain. The last shuffled zone is
			// never cut, so any positive subset keeps at least one; subset 1 keeps all.
			int cutFirst = Mathf.FloorToInt((results.Count - 1) * subset); // index of first element to be cut
			int cutCount = results.Count - 1 - cutFirst;

			results.RemoveRange(cutFirst, cutCount);

			return results.ToArray();
		}

		private void AddZone(Zone zone)
		{
			data.Add(zone);
		}

		public void AddZones(Zone[] zones)
		{
			for (int i = 0; i < zones.Length; i++)
				AddZone(zones[i]);
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not shift items that are still to be checked;
		/// returns how many zones were removed.
		/// </summary>
		public int RemoveZones(ZoneType type)
		{
			int removedCount = 0;
			for (int i = data.Count - 1; i >= 0; i--)
			{
				if (data[i].type == type)
				{
					removedCount++;
					data.RemoveAt(i);
				}
			}
			return removedCount;
		}

		public int Length => data.Count;
		/// <summary>
		/// Returns a new array, so changing it does not change the set.
		/// </summary>
		public Zone[] ToArray() { return data.ToArray(); }
	}
}
