/*
 * Pairs a fog update with a list of pieces to spawn. It is sent only by the master client and
 * allowed out of turn. The action it creates receives the list, the piece spawner and the event's
 * RandomSeed.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventUpdateFogAndSpawn : SerializableEvent
    {
        public List<PieceSpawnSettings> spawnSettings;
        public override bool IsAllowedOutOfTurn => true;

        public override bool OnlyAllowedToBeSentByMasterClient => true;

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool HasAIDirectorSpawns => spawnSettings != null && spawnSettings.Count > 0;

        public SerializableEventUpdateFogAndSpawn() : base(Type.UpdateFogAndSpawn)
        {
            spawnSettings = new List<PieceSpawnSettings>();
        }

        public SerializableEventUpdateFogAndSpawn(List<PieceSpawnSettings> piecesToSpawn) : base(Type.UpdateFogAndSpawn) {
            // Keeps the caller's list itself, so later changes to that list show up in the event.
            spawnSettings = piecesToSpawn;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            // Format: the count as an int, then each setting in its own serialized form.
            binaryWriter.Write(spawnSettings.Count);
            for (int i = 0; i < spawnSettings.Count; i++)
            {
                spawnSettings[i].SerializeTo(binaryWriter);
            }
        }
        
        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            var count = binaryReader.ReadInt32();
            // A negative count is rejected; zero yields an empty list.
            if (count < 0)
            {
                throw new InvalidDataException("Invalid spawn settings count: " + count);
            }
            spawnSettings = new List<PieceSpawnSettings>();
            for (int i = 0; i < count; i++)
            {
                spawnSettings.Add(PieceSpawnSettings.DeserializeFrom(binaryReader));
            }
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            return new BoardgameActionUpdateFogAndSpawn(gameContext.pieceSpawner, spawnSettings, gameContext, RandomSeed);
        }
    }
}
