/*
 * Works out which board piece ids stand for the level entrance, the level exit and the
 * end-of-level chest under a game config. It scans every BoardPieceId value and keeps those whose
 * piece config lists the wanted PieceType. It drops the invisible entrance and exit variants and
 * caches the first remaining match of each kind. The getters return these cached ids, or the
 * invisible ids when asked for them.
 */
using System;
using System.Collections.Generic;

namespace Boardgame.LayerCake
{
	public class POISpawnHelper : IPOISpawnHelper
	{
		private readonly IPieceConfigProvider pieceConfigProvider;
		/// <summary>
		/// Built once and shared by all instances, in the order Enum.GetValues returns, so "first
		/// match" below means first in that order.
		/// </summary>
		private static readonly DataKeys.BoardPieceId[] boardPieceIdEnums = (DataKeys.BoardPieceId[])Enum.GetValues(typeof(DataKeys.BoardPieceId));

		private GameConfigType gameConfigType;
		private DataKeys.BoardPieceId endChest;
		private DataKeys.BoardPieceId exit;
		private DataKeys.BoardPieceId entrance;

		public POISpawnHelper(IPieceConfigProvider pieceConfigProvider, GameConfigType gameConfigType)
		{
			this.pieceConfigProvider = pieceConfigProvider;
			UpdatePOIsToSpawnForAdventure(gameConfigType);
		}

		public void UpdatePOIsToSpawnForAdventure(GameConfigType newGameConfigType)
		{
			// The scan only runs when the config type changes; a repeat call with the same type
			// keeps the cached ids.
			if (newGameConfigType == gameConfigType) return;
			gameConfigType = newGameConfigType;
			List<DataKeys.BoardPieceId> entrances = FindAllPiecesOfType(DataKeys.PieceType.LevelEntrance);
			entrances.Remove(DataKeys.BoardPieceId.LevelEntranceInvisible);
			// Throws ArgumentOutOfRangeException if no visible entrance is configured for this
			// config type; the same holds for the exit and the chest below.
			entrance = entrances[0];

			List<DataKeys.BoardPieceId> exits = FindAllPiecesOfType(DataKeys.PieceType.LevelExit);
			exits.Remove(DataKeys.BoardPieceId.LevelExitInvisible);
			exit = exits[0];

			List<DataKeys.BoardPieceId> endChests = FindAllPiecesOfType(DataKeys.PieceType.EndLevelChest);
			endChest = endChests[0];
		}

		public DataKeys.BoardPieceId GetEndChest()
		{
			return endChest;
		}

		public DataKeys.BoardPieceId GetLevelEntrance(bool levelEntranceIsInvisible)
		{
			if (!levelEntranceIsInvisible)
				return entrance;
			return DataKeys.BoardPieceId.LevelEntranceInvisible;
		}

		public DataKeys.BoardPieceId GetLevelExit(bool levelExitIsInvisible)
		{
			if (!levelExitIsInvisible)
				return exit;
			return DataKeys.BoardPieceId.LevelExitInvisible;
		}


		private List<DataKeys.BoardPieceId> FindAllPiecesOfType(DataKeys.PieceType pieceType)
		{
			List<DataKeys.BoardPieceId> found = new List<DataKeys.BoardPieceId>();
			
			for (int i = 0; i < boardPieceIdEnums.Length; i++)
			{
				DataKeys.BoardPieceId id = boardPieceIdEnums[i];
				
				// Ids with no config for the current config type make the out overload return
				// false and are skipped.
				if (pieceConfigProvider.GetPieceConfig(id,gameConfigType, out PieceConfigData data) && HasPieceType(data, pieceType))
					found.Add(id);
			}
			return found;
		}

		private bool HasPieceType(PieceConfigData dto, DataKeys.PieceType pieceType)
		{
			// A config with no PieceType array counts as having no types.
			if (dto.PieceType == null)
				return false;

			for (int i = 0; i < dto.PieceType.Length; i++)
			{
				if (dto.PieceType[i] == pieceType)
					return true;
			}
			return false;
		}
	}
}
