/*
 * Holds the director's saved state: zone activation flags, unspent budget per tag, the spatial
 * pacing array and its index, and several counters and modes. SerializeTo writes these fields in a
 * fixed order, and DeserializeFrom must read them in the very same order and with the same types.
 * Enums are stored as ints, and collections are written as a count followed by their entries.
 * currentDifficultyAdjustmentForCrossover is not in the stream, so loading leaves it as it was.
 */
using System.Collections.Generic;
using System.IO;

namespace Boardgame.AIDirector
{
    public class AIDirectorStateData : IGameStateSerializable
    {
        public bool hasPlayersActivatedZone2;
        public bool hasPlayersActivatedZone2Inner;
        public Dictionary<SpawnZoneTag, int> unspentBudget = new Dictionary<SpawnZoneTag, int>();

        public float[] spatialPacingArray = new float[0];
        public int spatialPacingArrayIndex;
        /// <summary>
        /// Starts out true for new state. After loading it takes the saved value.
        /// </summary>
        public bool difficultySpikeLock = true;
        public int zonesConverted;
        public int spentSpawnBudgetPointsCounter;
        public AIDirectorController2.DirectorMode directorMode;
        public int challengePointsToSpawn;
        public float currentDifficultyAdjustmentForCrossover;
        
        /// <summary>
        /// Negative values reduce the running total.
        /// </summary>
        public void AddSpentSpawnBudget(int spentPoints)
        {
            spentSpawnBudgetPointsCounter += spentPoints;
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(hasPlayersActivatedZone2);
            writer.Write(hasPlayersActivatedZone2Inner);
            
            writer.Debug("unspentBudget: Dictionary<SpawnZoneTag, int>");
            writer.Write(unspentBudget.Count);
            foreach (KeyValuePair<SpawnZoneTag, int> kvp in unspentBudget)
            {
                // The tag is written as an int, followed by its budget value.
                writer.Write((int) kvp.Key);
                writer.Write(kvp.Value);
            }
            
            writer.Debug("float[] spatialPacingArray");
            // The length comes first, so the reader can size the array before reading the floats.
            writer.Write(spatialPacingArray.Length);
            for (int i = 0; i < spatialPacingArray.Length; i++)
            {
                writer.Write(spatialPacingArray[i]);
            }
            writer.Debug("------");
            
            writer.Write(spatialPacingArrayIndex);
            writer.Write(difficultySpikeLock);
            writer.Write(zonesConverted);
            writer.Write(spentSpawnBudgetPointsCounter);
            writer.Write((int) directorMode);
            writer.Write(challengePointsToSpawn);
        }

        public void DeserializeFrom(BinaryReader reader)
        {
            hasPlayersActivatedZone2 = reader.ReadBoolean();
            hasPlayersActivatedZone2Inner = reader.ReadBoolean();
            
            int unspentBudgetLength = reader.ReadInt32();
            // Existing entries are cleared first, so the dictionary ends up holding only the
            // loaded pairs.
            unspentBudget.Clear();
            for (int i = 0; i < unspentBudgetLength; i++)
            {
                // C# evaluates arguments from left to right, so the key is read before the value,
                // as they were written. A repeated key makes Dictionary.Add throw.
                unspentBudget.Add((SpawnZoneTag)reader.ReadInt32(), reader.ReadInt32());
            }
            
            int spatialPacingArrayLength = reader.ReadInt32();
            spatialPacingArray = new float[spatialPacingArrayLength];
            for (int i = 0; i < spatialPacingArrayLength; i++)
            {
                spatialPacingArray[i] = reader.ReadSingle();
            }

            spatialPacingArrayIndex = reader.ReadInt32();
            difficultySpikeLock = reader.ReadBoolean();
            zonesConverted = reader.ReadInt32();
            spentSpawnBudgetPointsCounter = reader.ReadInt32();
            // The raw int is cast without a range check, so an unknown value becomes an undefined
            // enum member.
            directorMode = (AIDirectorController2.DirectorMode) reader.ReadInt32();
            challengePointsToSpawn = reader.ReadInt32();
        }
    }
}
