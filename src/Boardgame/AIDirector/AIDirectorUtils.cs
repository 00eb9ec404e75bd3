/*
 * Helper types for the AI director: a repeating pace sequence built from dread-level settings, a
 * group of pieces located by their mean position, a spawn area with per-zone counters and a binary
 * save format, and a set of such areas that hands out random free tiles. PacingPattern is filled
 * once in its constructor and then read in a loop through Next, with spike entries spliced in at
 * the read cursor. SpawnZoneSet draws a zone at random and then a tile within it. Each candidate
 * tile is checked against the transient board state passed by ref, and that state can also be
 * marked occupied as tiles are handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Data;
using GameData = Data.GameData;
using UnityEngine;
using Utils;

namespace Boardgame.AIDirector
{
	/// <summary>
	/// Cyclic list of pace values; index is the position of the entry Next will return, starting at
	/// 0.
	/// </summary>
	public class PacingPattern
	{
		public List<float> pacePattern;
		public int index;

		/// <summary>
		/// Returns the entry at the cursor and advances it, wrapping to the start, so reading a
		/// 3-entry pattern five times yields entries 0,1,2,0,1. The pattern must hold at least one
		/// entry, or the first read is out of range.
		/// </summary>
		public float Next()
		{
			float ret = pacePattern[index];

			index++;
			if (index >= pacePattern.Count)
			{
				index = 0;
			}

			return ret;
		}

		/// <summary>
		/// Lays down four padding-then-standard pairs in turn. With a padding length of 2 and a
		/// standard length of 4, the pattern is 0,0,m1,m2,m3,m1 repeated four times, 24 entries in
		/// all, where m1 to m3 are the first three segment multipliers.
		/// </summary>
		public PacingPattern(DreadLevelsData CurrentDreadLevel)
		{
			pacePattern = new List<float>();

			AddPaddingSegment(CurrentDreadLevel);
			AddStandardSegment(CurrentDreadLevel);

			AddPaddingSegment(CurrentDreadLevel);
			AddStandardSegment(CurrentDreadLevel);

			AddPaddingSegment(CurrentDreadLevel);
			AddStandardSegment(CurrentDreadLevel);

			AddPaddingSegment(CurrentDreadLevel);
			AddStandardSegment(CurrentDreadLevel);
		}

		/// <summary>
		/// Appends one entry per step of the standard length, cycling through the multipliers by
		/// step modulo 3; a length of 0 appends nothing.
		/// </summary>
		public void AddStandardSegment(DreadLevelsData CurrentDreadLevel)
		{
			int ii;
			for (ii = 0; ii< CurrentDreadLevel.PacingStandardSegmentLength; ii++)
			{
				int offset = ii % 3;
				float pace = 0;

				if (offset == 0)
				{
					pace = CurrentDreadLevel.PacingStandardSegmentOneMultiplier;
				}
				else if (offset == 1)
				{
					pace = CurrentDreadLevel.PacingStandardSegmentTwoMultiplier;
				}
				else if (offset == 2)
				{
					pace = CurrentDreadLevel.PacingStandardSegmentThreeMultiplier;
				}
				else if (offset == 3)
				{
					pace = CurrentDreadLevel.PacingStandardSegmentFourMultiplier;
				}
				else if (offset == 4)
				{
					pace = CurrentDreadLevel.PacingStandardSegmentFiveMultiplier;
				}

				pacePattern.Add(pace);
			}
		}

		/// <summary>
		/// Appends paddingLength zero entries between standard segments; a length of zero or less
		/// adds nothing.
		/// </summary>
		public void AddPaddingSegment(DreadLevelsData CurrentDreadLevel)
		{
			int ii;
			int paddingLength = CurrentDreadLevel.PacingPaddingSegmentLength;

			for (ii = 0; ii < paddingLength; ii++)
			{
				pacePattern.Add(0);
			}
		}

		/// <summary>
		/// Inserts PacingSpikeSegmentLength entries of -1 at the cursor, so they are the very next
		/// values Next returns, after which the pattern resumes where it was. Because every
		/// inserted entry is equal, inserting each one at the same index gives the same result as
		/// inserting them as a block.
		/// </summary>
		public void InsertSpikeSegment(DreadLevelsData CurrentDreadLevel)
		{
			int ii;
			for (ii = 0; ii < CurrentDreadLevel.PacingSpikeSegmentLength; ii++)
			{
				pacePattern.Insert(index, -1);
			}
		}
	}

	/// <summary>
	/// Group of pieces handled as one unit; Size is the piece count.
	/// </summary>
	public class PlayerBlob
	{
		public List<Piece> Pieces;
		
		public int Size => Pieces.Count;

		public Vector3 GetWorldPosition()
		{
			Vector3 result = Vector3.zero;

			for (int i = 0; i < Pieces.Count; i++)
			{
				result += Pieces[i].GameObject.transform.position;
			}

			// Mean of the piece positions, e.g. pieces at x=0 and x=4 give x=2. With no pieces
			// this divides by zero and every component comes out NaN.
			result /= Pieces.Count;

			return result;
		}
	}

	/// <summary>
	/// One spawn area of the level: its zone and tile rectangle, discovery and trigger flags, spawn
	/// budget, difficulty counters and cached distance data. Only the fields written by SerializeTo
	/// survive a save; the rest come back at their defaults.
	/// </summary>
	public class SpawnZone : IGameStateSerializable
	{
		public int Index;
		public LayerCake.Zone Zone;
		public TileRect TileRect;
		public string SpawnDebugMessage;

		public bool Discovered;
		public bool HasTriggered;
		public bool AlwaysSpikeZone;
		public SpawnZoneTag spawnZoneTag;

		public int SpikeZoneMaxBudget;
		public int SpentSpawnBudget;
		public int RegularSpawnsCounter;
		public int DynamicSpawnsCounter;
		
		// these are monster difficulty counters
		public int numEasyEnemies;
		public int numMediumEnemies;
		public int numStrongEnemies;
		public bool wasTriggeredPostDifficultySpike;
		
		// Auxiliary data for spawn strategies etc
		private Vector3 minTileWorldPos = default;
		public int LastSeenRoundIndex = -1;
		public float ClosestPlayerBlobDistance = -1.0f;
		public int ClosestPlayerBlobPlayerCount = -1;
		public int numStepsToEntrance = -1;
		public int NumStepsToExit = -1;

		/// <summary>
		/// TileRect is taken from the zone here, so after a load it is rebuilt from the
		/// deserialized zone rather than read from the stream.
		/// </summary>
		public SpawnZone(int index, LayerCake.Zone zone)
		{
			this.Index = index;
			this.Zone = zone;
			this.TileRect = zone.TileRect;
		}

		/// <summary>
		/// Sorts a piece into a band by power index, with the two config limits as inclusive upper
		/// bounds. With an easy limit of 2 and a medium limit of 5, power 2 counts as easy, 3 to 5
		/// as medium and 6 as strong.
		/// </summary>
		public void CountPiece(PieceConfigData pieceConfig)
		{
			if (pieceConfig.PowerIndex <= GameData.AIDirectorConfig.EasyEnemiesMaxPowerIndex)
			{
				this.numEasyEnemies++;
			}

			if (pieceConfig.PowerIndex > GameData.AIDirectorConfig.EasyEnemiesMaxPowerIndex
			    && pieceConfig.PowerIndex <= GameData.AIDirectorConfig.MediumEnemiesMaxPowerIndex)
			{
				this.numMediumEnemies++;
			}

			if (pieceConfig.PowerIndex > GameData.AIDirectorConfig.MediumEnemiesMaxPowerIndex)
			{
				this.numStrongEnemies++;
			}
		}
		
		/// <summary>
		/// Inclusive bounds test against the zone's bounding box, not TileRect: with min (2,3) and
		/// max (5,6), tile (5,6) is inside and (6,4) is outside.
		/// </summary>
		public bool ContainsTile(IntPoint2D tile)
		{
			var min = Zone.boundingBox.min;
			var max = Zone.boundingBox.max;

			if (min.x > tile.x || max.x < tile.x)
			{
				return false;
			}

			if (min.y > tile.y || max.y < tile.y)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Mainly for debugging
		/// </summary>
		public List<IntPoint2D> GetAllFreeTiles(ref Board.TransientBoardState boardState)
		{
			// Collects the tiles of TileRect that pass the level-entry spawn check, without
			// marking any of them occupied.
			var ret = new List<IntPoint2D>();

			foreach (var point in TileRect.Points)
			{
				if (boardState.CanSpawn(point, Board.TransientBoardState.Flag.LevelEntry))
				{
					ret.Add(point);
				}
			}

			return ret;	
		}

		/// <summary>
		/// The write order is the save format and must match DeserializeFrom field for field; the
		/// tag is written as Int32. SpawnDebugMessage, the spawn counters and the position cache
		/// are not written.
		/// </summary>
		public void SerializeTo(GameStateBinaryWriter writer)
		{
			writer.Write(Index);
			
			writer.Serialize(Zone);
			
			writer.Write(Discovered);
			writer.Write(HasTriggered);

			writer.Write(AlwaysSpikeZone);
			
			writer.Write(SpikeZoneMaxBudget);
			writer.Write(SpentSpawnBudget);

			writer.Write(LastSeenRoundIndex);
			
			writer.Write(ClosestPlayerBlobDistance);
			writer.Write(ClosestPlayerBlobPlayerCount);
			
			writer.Write(numStepsToEntrance);
			writer.Write(NumStepsToExit);

			writer.Write(numEasyEnemies);
			writer.Write(numMediumEnemies);
			writer.Write(numStrongEnemies);
			writer.Write(wasTriggeredPostDifficultySpike);
			writer.Write((Int32) spawnZoneTag);
		}

		/// <summary>
		/// Reads in the order SerializeTo wrote. Object initializer members are evaluated in
		/// textual order, which keeps the reads aligned, so changing either method alone shifts
		/// every later field.
		/// </summary>
		public static SpawnZone DeserializeFrom(System.IO.BinaryReader binaryReader)
		{
			int index = binaryReader.ReadInt32();
			var zone = LayerCake.Zone.DeserializeFrom(binaryReader);

			var ret = new SpawnZone(index, zone)
			{
				Discovered = binaryReader.ReadBoolean(),
				HasTriggered = binaryReader.ReadBoolean(),
				AlwaysSpikeZone = binaryReader.ReadBoolean(),

				SpikeZoneMaxBudget = binaryReader.ReadInt32(),
				SpentSpawnBudget = binaryReader.ReadInt32(),

				LastSeenRoundIndex = binaryReader.ReadInt32(),
				ClosestPlayerBlobDistance = binaryReader.ReadSingle(),
				ClosestPlayerBlobPlayerCount = binaryReader.ReadInt32(),
				
				numStepsToEntrance = binaryReader.ReadInt32(),
				NumStepsToExit = binaryReader.ReadInt32(),
				numEasyEnemies = binaryReader.ReadInt32(),
				numMediumEnemies = binaryReader.ReadInt32(),
				numStrongEnemies = binaryReader.ReadInt32(),
				wasTriggeredPostDifficultySpike = binaryReader.ReadBoolean(),
				spawnZoneTag = (SpawnZoneTag) binaryReader.ReadInt32()
				
			};

			return ret;
		}
		
		/// <summary>
		/// Computes the position of TileRect.min once and caches it in minTileWorldPos, whose zero
		/// default stands for not yet computed; a tile whose position is exactly zero is therefore
		/// looked up again on every call.
		/// </summary>
		public Vector3 GetMinTileWorldPos(BoardModel boardModel)
		{
			if (minTileWorldPos.Equals(default(Vector3)))
			{
				minTileWorldPos = boardModel.GetLocalPosForTile(TileRect.min);
			}

			return minTileWorldPos;
		}
	}

	/// <summary>
	/// Wraps a list of spawn zones. Set must be called before Count, the indexer or any lookup, and
	/// it keeps the caller's list itself, so later changes to that list show through.
	/// </summary>
	public class SpawnZoneSet
	{
		private List<SpawnZone> spawnZones;

		public void Set(List<SpawnZone> spawnZones)
		{
			this.spawnZones = spawnZones;
		}

		public int Count => spawnZones.Count;

		public SpawnZone this[int i] => spawnZones[i];

		/// <summary>
		/// The count is read once before the loop, so zones the action appends are not visited.
		/// </summary>
		public void ForEachSpawnZone(Action<SpawnZone> action)
		{
			int count = spawnZones.Count;
			for (int i = 0; i < count; i++)
			{
				action(spawnZones[i]);
			}
		}

		/// <summary>
		/// Picks a random zone and looks for a free tile in it, for up to 98 attempts, and returns
		/// IntPoint2D.Invalid if every attempt fails; a zone with no free tile costs one attempt.
		/// </summary>
		public IntPoint2D GetRandomFreeTile(IRnd rnd, AIDirectorContext context, ref Board.TransientBoardState boardState, bool autoMarkAsOccupied = false)
		{
			int attemptCount = 99;

			// Pre-decrement: attemptCount runs 98, 97 … 1 inside the loop, giving 98 attempts
			// rather than 99.
			while (--attemptCount > 0)
			{
				int randomIndex = rnd.Range(0, spawnZones.Count);
				
				IntPoint2D tile = GetRandomFreeTile(spawnZones[randomIndex], rnd, context, ref boardState, autoMarkAsOccupied);
				// Checks the tile again only when the inner call has not already marked it
				// occupied (autoMarkAsOccupied).
				if (tile.IsValid && (autoMarkAsOccupied || boardState.CanSpawn(tile, Board.TransientBoardState.Flag.LevelEntry)))
				{
					return tile;
				}
			}

			return IntPoint2D.Invalid;
		}

		/// <summary>
		/// Tests the zone's tiles in random order without repeats, as a partial Fisher–Yates
		/// shuffle, and returns the first valid tile that passes the spawn check, or Invalid when
		/// none does. Each tile is checked at most once.
		/// </summary>
		public IntPoint2D GetRandomFreeTile(SpawnZone inZone, IRnd rnd, AIDirectorContext context, ref Board.TransientBoardState boardState, bool autoMarkAsOccupied = false)
		{
			var tiles = new List<IntPoint2D>();
			foreach (var point in inZone.TileRect.Points)
			{
				tiles.Add(point);
			}
			
			for (int i = 0, n = tiles.Count; i < n; ++i)
			{
				// Picks among the tiles not yet tested, which sit at positions i onward.
				int j = rnd.Range(i, n);
				if (tiles[j].IsValid && boardState.CanSpawn(tiles[j], Board.TransientBoardState.Flag.LevelEntry))
				{
					// Marking here lets back-to-back calls on the same board state hand out
					// different tiles.
					if (autoMarkAsOccupied)
					{
						boardState.MarkTileAsOccupied(tiles[j]);
					}
					return tiles[j];
				}

				// A rejected tile is swapped into slot i, outside the range later picks draw from,
				// so it is not tested again.
				var temp = tiles[j];
				tiles[j] = tiles[i];
				tiles[i] = temp;
			}
			
			return IntPoint2D.Invalid;
		}

		/// <summary>
		/// Forwards to the board state taken by ref, so the mark is made on the caller's state.
		/// </summary>
		public void MarkTileAsOccupied(IntPoint2D tile, AIDirectorContext context, ref Board.TransientBoardState boardState)
		{
			boardState.MarkTileAsOccupied(tile);
		}

		public int GetNumberOfSpawnableTiles()
		{
			return 0;
		}

		public int GetNumberOfSpawnableTiles(SpawnZone inZone)
		{
			return 0;
		}
	}
}
