/*
 * Chooses which lamp zones of a level get a lamp and what type each lamp is. Both public methods
 * pick a fraction, ask the ZoneSet for a randomized subset of Lamp zones whose rect passes the 1x1
 * spawn check with the LevelEntry flag, then draw a lamp type per zone from a weighted pool built
 * by GetLampTypes and mark that piece's footprint occupied. GetLampsToSpawnOnNewLevel returns
 * spawn settings and updates the caller's board state through ref. SpawnZoneObjectsToLevel spawns
 * the pieces through the PieceSpawner and returns the updated state.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;
using Utils;


namespace Boardgame.LayerCake
{
	public static class ZoneSpawner
	{
		public static List<PieceSpawnSettings> GetLampsToSpawnOnNewLevel(ZoneSet zoneSet, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState, IRnd rng, LevelSequence.GameType gameType)
		{
			List<PieceSpawnSettings> lampsToSpawnSettings = new List<PieceSpawnSettings>();

			// Default fraction range is 0.2 to 0.8; RatKing narrows it to 0.3 to 0.7, and Desert
			// and Town narrow it to 0.27 to 0.32.
			float portionMinPercentage = 0.2f;
			float portionMaxPercentage = 0.8f;

			if (gameType == LevelSequence.GameType.RatKing)
			{
				portionMinPercentage = 0.30f;
				portionMaxPercentage = 0.70f;
			}

			if (gameType == LevelSequence.GameType.Desert)
			{
				portionMinPercentage = 0.27f;
				portionMaxPercentage = 0.32f;
			}
			
			if (gameType == LevelSequence.GameType.Town)
			{
				portionMinPercentage = 0.27f;
				portionMaxPercentage = 0.32f;
			}

			// Scales rng.Value into the chosen range. Example: 0.5 gives 0.5*0.6+0.2 = 0.5 with
			// the defaults, and 0.5*0.05+0.27 = 0.295 for Desert.
			float portion = rng.Value * (portionMaxPercentage - portionMinPercentage) + portionMinPercentage;
			// A lambda cannot capture a ref parameter, so the spawn filter reads this local
			// instead of boardState.
			TransientBoardState state = boardState;
			Zone[] selectedZones =
				zoneSet.GetRandomizedSubset(
					portion, 
					ZoneType.Lamp,
					(TileRect rect) => state.CanSpawn1x1InAny(rect, TransientBoardState.Flag.LevelEntry),
					rng);
			// Returning here also skips the rng draw inside GetLampTypes, so seeded runs use one
			// fewer value when no zone is selected.
			if (selectedZones.Length == 0) return lampsToSpawnSettings;
			
			DataKeys.BoardPieceId[] lampTypes = GetLampTypes(rng, gameType);
			foreach (var zone in selectedZones)
			{
				// Repeated entries in lampTypes set the odds of each lamp type.
				DataKeys.BoardPieceId id = lampTypes[rng.Range(0, lampTypes.Length)];
				var pos = zone.centerWorldTile;
				var pieceConfig = pieceConfigProvider.GetPieceConfig(id, MotherbrainGlobalVars.CurrentConfig);
				// The occupied rect uses the zone centre tile and the piece config's TileSize, so
				// later spawn checks see the piece's full footprint.
				var tileRect = new TileRect(pos, pieceConfig.TileSize);
				boardState.MarkTileRectAsOccupied(tileRect);
				lampsToSpawnSettings.Add(new PieceSpawnSettings(id, Team.None)
						.SetSpawnTile(pos));
			}

			return lampsToSpawnSettings;
		}
		
		public static TransientBoardState SpawnZoneObjectsToLevel(
			ZoneSet zoneSet, PieceSpawner pieceSpawner, IPieceConfigProvider pieceConfigProvider, TransientBoardState boardState, IRnd rng, LevelSequence.GameType gameType)
		{
			// Unlike the method above, the fraction is the raw rng value with no game-type range,
			// and the type comes from RandomElement.
			float portion = rng.Value;
			Zone[] selectedZones =
				zoneSet.GetRandomizedSubset(
					portion, 
					ZoneType.Lamp,
					(TileRect rect) => boardState.CanSpawn1x1InAny(rect, TransientBoardState.Flag.LevelEntry), 
					rng);
			// With no selected zone the state comes back unchanged.
			if (selectedZones.Length == 0) return boardState;
			
			DataKeys.BoardPieceId[] lampTypes = GetLampTypes(rng, gameType);
			foreach (var zone in selectedZones)
			{
				DataKeys.BoardPieceId id = rng.RandomElement(lampTypes);
				var pos = zone.centerWorldTile;
				var pieceConfig = pieceConfigProvider.GetPieceConfig(id, MotherbrainGlobalVars.CurrentConfig);
				var tileRect = new TileRect(pos, pieceConfig.TileSize);
				boardState.MarkTileRectAsOccupied(tileRect);
				pieceSpawner.SpawnNewPiece(new PieceSpawnSettings(id, Team.None)
					.SetSpawnTile(pos));
			}

			// Callers should take the marked state from this return value.
			return boardState;
		}

		private static DataKeys.BoardPieceId[] GetLampTypes(IRnd rng, LevelSequence.GameType gameType)
		{
			// One rng value is drawn on every call, even for Forest, Desert and Town, whose pools
			// do not depend on it; RatKing and the fallback pick a pool by thresholds on it.
			var rand = rng.Value;

			if (gameType == LevelSequence.GameType.RatKing)
			{
				// Heavily weighted towards oil and gas lamps.
				if (rand < .125f) return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.WaterLamp, };
				
				// Reached for RatKing when rand is from 0.125 up to 0.3: 10 of 12 entries are
				// GasLamp.
				if (rand < 0.3f) return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.WaterLamp, };
				
				// RatKing at 0.3 or above: 4 oil, 6 gas, 1 vortex and 1 water out of 12.
				return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.WaterLamp, };
			}

			if (gameType == LevelSequence.GameType.Forest)
			{
				// Forest: 3 oil, 2 ice, 3 vortex, 1 gas and 1 water out of 10.
				return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.WaterLamp, };
			}

			if (gameType == LevelSequence.GameType.Desert)
			{
				// Super heavily weighted towards oil and ice lamps.
				return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.GasLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.WaterLamp, };
			}

			if (gameType == LevelSequence.GameType.Town)
			{
				// Somewhat equal weighting, with some biome paint over.
				return new DataKeys.BoardPieceId[] {
						DataKeys.BoardPieceId.WaterLamp,
						DataKeys.BoardPieceId.WaterLamp,
						DataKeys.BoardPieceId.WaterLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.VortexLamp,
						DataKeys.BoardPieceId.IceLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp,
						DataKeys.BoardPieceId.OilLamp, };
			}

			// Game types not handled above use thresholds of 0.1, 0.2 and 0.3; below 0.1, 5 of 7
			// entries are OilLamp.
			if (rand < 0.1f) return new DataKeys.BoardPieceId[] {
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.VortexLamp,
					DataKeys.BoardPieceId.WaterLamp, };
			
			// From 0.1 up to 0.2, 5 of 7 entries are IceLamp.
			if (rand < 0.2f) return new DataKeys.BoardPieceId[] {
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.VortexLamp,
					DataKeys.BoardPieceId.WaterLamp, };
			
			// From 0.2 up to 0.3, 5 of 7 entries are GasLamp.
			if (rand < 0.3f) return new DataKeys.BoardPieceId[] {
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.VortexLamp,
					DataKeys.BoardPieceId.WaterLamp, };
			
			// At 0.3 or above: 3 each of oil, gas and ice, plus one vortex and one water, out of
			// 11.
			return new DataKeys.BoardPieceId[] {
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.OilLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.GasLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.IceLamp,
					DataKeys.BoardPieceId.VortexLamp,
					DataKeys.BoardPieceId.WaterLamp, };
		}
	}
}
