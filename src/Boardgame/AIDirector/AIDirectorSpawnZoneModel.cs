/*
 * Keeps one SpawnZone per spawn zone of the current level and sorts them, on demand, into sets:
 * visible, newly discovered, not visible and never seen. OnNewLevel rebuilds the zone array and
 * gives each zone its step distances from the level heat maps. ProcessZonesVisibilityChanged then
 * reclassifies every zone against fog-of-war visibility, replacing all four sets, which the
 * getters hand out. Only the zone array is saved and loaded. The four sets stay null until the
 * first visibility pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.LayerCake;

namespace Boardgame.AIDirector
{
    public class AIDirectorSpawnZoneModel : IGameStateSerializable
    {
        /// <summary>
        /// Starts empty rather than null, so the loops and list capacities work before any level is
        /// loaded.
        /// </summary>
        private SpawnZone[] spawnZones = new SpawnZone[0];
        private SpawnZoneSet visibleZones;
        private SpawnZoneSet newlyTriggeredZones;
        private SpawnZoneSet nonVisibleZones;
        private SpawnZoneSet nonDiscoveredZones;
        
        /// <summary>
        /// Replaces the whole zone array, so zones from the previous level are dropped. The
        /// visibility sets are left untouched until the next visibility pass.
        /// </summary>
        public void OnNewLevel(GameContext context, ZoneSet zoneSet, LevelHeatMaps levelHeatmaps)
        {
            Zone[] zones = zoneSet.GetSpawnZones(null);
            int zoneCount = zones.Length;
            spawnZones = new SpawnZone[zoneCount];
            for (int i = 0; i < zoneCount; i++)
            {
                TileRect tileRect = zones[i].TileRect;
                // The loop position i is passed in together with the zone, in the order
                // GetSpawnZones returned them.
                spawnZones[i] = new SpawnZone(i, zones[i]);
                // Each zone gets the fewest heat-map steps from any of its tiles to the level
                // entry and to the level exit.
                LevelHeatMaps.AreaResult area = levelHeatmaps.GetAreaStepsToEntryAndExit(tileRect);
                spawnZones[i].numStepsToEntrance = area.minStepsToEntry;
                spawnZones[i].NumStepsToExit = area.minStepsToExit;
            }
        }

        public void OnLevelEnded()
        {
        }
        
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            // A null array is written as a count of 0.
            int zoneCount = spawnZones == null ? 0 : spawnZones.Length;
            writer.Write(zoneCount);
            // DeserializeFrom reads the count first and then one SpawnZone per entry, so this
            // write must stay in step with SpawnZone.DeserializeFrom.
            writer.Write((IGameStateSerializable[]) spawnZones);
        }

        /// <summary>
        /// Only the zone array is restored. The visibility sets keep whatever they held until
        /// ProcessZonesVisibilityChanged runs again.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            int zoneCount = reader.ReadInt32();
            spawnZones = new SpawnZone[zoneCount];
            for (int i = 0; i < zoneCount; i++)
            {
                spawnZones[i] = SpawnZone.DeserializeFrom(reader);
            }
        }

        /// <summary>
        /// Gives each visible zone a weight by its position, so the order of the zones affects the
        /// result. Example: visible zones with Index 3 then 5 give 2 + 3*10 + 5*20 = 132. Before
        /// the first visibility pass the result is 0.
        /// </summary>
        public int GetVisibleZonesHash()
        {
            int visibleZonesCount = visibleZones == null ? 0 : visibleZones.Count; 
            int result = visibleZonesCount;
            for (int i = 0; i < visibleZonesCount; i++)
            {
                int stupidMultiplier = (i + 1) * 10;
                result += visibleZones[i].Index * stupidMultiplier;
            }
            
            return result;
        }

        public void ProcessZonesVisibilityChanged(GameContext context)
        {
            // If no calculator is returned, every zone falls into the not-visible set below.
            VisibilityCalculator visibilityCalculator = FogOfWar.GetFogOfWarVisibilityCalculator(context.pieceAndTurnController, context.boardModel, 30);
            int currentRound = context.pieceAndTurnController.CurrentRound;

            List<SpawnZone> visibleZonesList = new List<SpawnZone>(spawnZones.Length);
            List<SpawnZone> newlyFoundSpawnZones = new List<SpawnZone>(spawnZones.Length);
            List<SpawnZone> nonVisibleZonesList = new List<SpawnZone>(spawnZones.Length);
            List<SpawnZone> nonDiscoveredZonesList = new List<SpawnZone>(spawnZones.Length);
            
            // New set objects are made on every call, so callers holding an older set keep the old
            // snapshot.
            visibleZones = new SpawnZoneSet();
            newlyTriggeredZones = new SpawnZoneSet();
            nonVisibleZones = new SpawnZoneSet();
            nonDiscoveredZones = new SpawnZoneSet();
            
            for (int i = 0; i < spawnZones.Length; ++i)
            {
                if (visibilityCalculator != null && visibilityCalculator.IsVisible(spawnZones[i].TileRect, false))
                {
                    spawnZones[i].LastSeenRoundIndex = currentRound;
                    visibleZonesList.Add(spawnZones[i]);
                    // Discovered is set only once, so a zone shows up in the newly discovered set
                    // just on the pass where it first becomes visible.
                    if (!spawnZones[i].Discovered)
                    {
                        spawnZones[i].Discovered = true;
                        newlyFoundSpawnZones.Add(spawnZones[i]);
                    }
                }
                else
                {
                    nonVisibleZonesList.Add(spawnZones[i]);
                }
                
                // This test uses LastSeenRoundIndex rather than Discovered, so a zone seen on this
                // pass has just been stamped with the current round.
                if (spawnZones[i].LastSeenRoundIndex < 0)
                {
                    nonDiscoveredZonesList.Add(spawnZones[i]);
                }
            }

            newlyTriggeredZones.Set(newlyFoundSpawnZones);
            visibleZones.Set(visibleZonesList);
            nonVisibleZones.Set(nonVisibleZonesList);
            nonDiscoveredZones.Set(nonDiscoveredZonesList);
        }

        /// <summary>
        /// Returns the live array, so changes to its elements change the model.
        /// </summary>
        public SpawnZone[] GetAllZones()
        {
            return spawnZones;
        }

        /// <summary>
        /// Builds a new list on each call, in zone-array order. It is empty if no zone has the tag.
        /// </summary>
        public List<SpawnZone> GetZonesWithTag(SpawnZoneTag tag)
        {
            List<SpawnZone> results = new List<SpawnZone>();
            for (int i = 0; i < spawnZones.Length; i++)
            {
                if (spawnZones[i].spawnZoneTag == tag)
                    results.Add(spawnZones[i]);
            }

            return results;
        }

        /// <summary>
        /// Holds only the zones first seen on the latest visibility pass, not every discovered
        /// zone.
        /// </summary>
        public SpawnZoneSet GetNewlyDiscoveredSpawnZones()
        {
            return newlyTriggeredZones;
        }

        public SpawnZoneSet GetVisibleSpawnZones()
        {
            return visibleZones;
        }

        public SpawnZoneSet getNonVisibleSpawnZones()
        {
            return nonVisibleZones;
        }

        public SpawnZoneSet GetNonDiscoveredSpawnZones()
        {
            return nonDiscoveredZones;
        }
    }
}
