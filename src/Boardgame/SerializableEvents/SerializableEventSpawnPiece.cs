/*
 * Carries one or more piece spawn requests plus a delay between spawns, writes them to a binary
 * stream and reads them back, and builds a BoardgameActionSpawnPiece on the context's piece
 * spawner when at least one entry is valid. After the base header the layout is the entry count,
 * each entry's own serialized form, then the delay as a float. ShouldUpdateFogOfWar reports
 * whether any entry affects fog of war.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSpawnPiece : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }
        
        /// <summary>
        /// The private setter limits assignment to the constructors and ReadFrom; the multi-entry
        /// constructor stores the caller's list itself, so later changes to that list show up here.
        /// </summary>
        public List<PieceSpawnSettings> spawnSettings { get; private set; }

        private float delayBetweenSpawns;
        
        public SerializableEventSpawnPiece() : base(Type.SpawnPiece, -1) { }

        /// <summary>
        /// Wraps the single entry in a one-element list and uses no delay between spawns.
        /// </summary>
        public SerializableEventSpawnPiece(PieceSpawnSettings spawnSettings) : base(Type.SpawnPiece, -1)
        {
            spawnSettings.IsValid();
            List<PieceSpawnSettings> settings = new List<PieceSpawnSettings>(1) {spawnSettings};
            this.spawnSettings = settings;
            delayBetweenSpawns = 0;
        }
            
        public SerializableEventSpawnPiece(List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawns) : base(Type.SpawnPiece, -1)
        {
            // CheckSpawnSettingsAreValidOrThrow runs on every entry before the list is stored.
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                spawnSettings[i].CheckSpawnSettingsAreValidOrThrow();    
            }
            this.spawnSettings = spawnSettings;
            this.delayBetweenSpawns = delayBetweenSpawns;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(spawnSettings.Count);
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                spawnSettings[i].SerializeTo(binaryWriter);    
            }
            binaryWriter.Write(delayBetweenSpawns);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            int spawnSettingsCount = binaryReader.ReadInt32();
            // With one byte assumed per entry, the capacity is clamped to the bytes left in a
            // seekable stream, so a corrupt huge count cannot preallocate a huge list; the loop
            // still tries to read every claimed entry.
            spawnSettings = new List<PieceSpawnSettings>(CapacityFor(binaryReader, spawnSettingsCount, 1));
            for (int i = 0; i < spawnSettingsCount; i++)
            {
                spawnSettings.Add(PieceSpawnSettings.DeserializeFrom(binaryReader));    
            }
            delayBetweenSpawns = binaryReader.ReadSingle();
        }

        /// <summary>
        /// Turns a count read from the stream into a bounded initial size. A negative count throws
        /// InvalidDataException, and a non-seekable stream gets the count back unchanged. Otherwise
        /// the result is the smaller of the count and the remaining bytes divided by bytesPerItem.
        /// Example: a count of 1000 with 40 bytes left gives 40 when bytesPerItem is 1, and 3 when
        /// it is 12.
        /// </summary>
        private static int CapacityFor(BinaryReader reader, int count, int bytesPerItem)
        {
            if (count < 0)
                throw new InvalidDataException("Negative count: " + count);
            Stream stream = reader.BaseStream;
            if (!stream.CanSeek)
                return count;
            long available = System.Math.Max(0L, (stream.Length - stream.Position) / bytesPerItem);
            return (int)System.Math.Min(count, available);
        }

        public override BoardgameAction CreateBoardgameAction() {
            // Returns null instead of an action when no entry passes IsValid, which includes an
            // empty list.
            if (IsValidAction()) {
                return new BoardgameActionSpawnPiece(gameContext, gameContext.pieceSpawner, spawnSettings, delayBetweenSpawns, RandomSeed);
            }
            return null;
        }

        public override bool IsValidAction()
        {
            // Counts the valid entries but only checks for at least one; invalid entries stay in
            // the list and are still handed to the action.
            int numberOfValidSettings = 0;
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                if (spawnSettings[i].IsValid())
                {
                    numberOfValidSettings++;
                }
            }
            return numberOfValidSettings > 0;
        }

        public bool ShouldUpdateFogOfWar() 
        {
            // Stops at the first entry that reports a fog-of-war update; an empty list returns
            // false.
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                if (spawnSettings[i].UpdatesFogOfWar(gameContext.gameDataAPI))
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SpawnSettings numPiecesToSpawn (").Append(")\n");
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                // The null-conditional prints an empty slot for a null entry instead of throwing.
                stringBuilder.AppendLine(i + ":     " + spawnSettings[i]?.ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
