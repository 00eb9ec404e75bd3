/*
 * Carries what is needed to start a game: the level sequence, a map from tilemap ids to network
 * ids for static board pieces, the pieces to spawn on the first level and an opaque AI director
 * state blob. WriteTo writes these in that order after the base header, with each collection
 * prefixed by its int count, and ReadFrom reads them back in the same order. CreateBoardgameAction
 * hands all of it, plus the level manager and the random seed, to BoardGameActionStartNewGame.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartNewGame : SerializableEvent
    {
        public LevelSequence levelSequence;

        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        /// <summary>
        /// Starts empty rather than null, so WriteTo writes a zero count when nothing was added.
        /// </summary>
        public Dictionary<int, int> staticBoardPieceIDs = new Dictionary<int, int>();
        public List<PieceSpawnSettings> piecesToSpawnOnFirstLevel = new List<PieceSpawnSettings>();
        /// <summary>
        /// An empty array by default, so WriteTo writes length 0 followed by no bytes.
        /// </summary>
        public byte[] aiDirectorBinaryState = new byte[0];


        public SerializableEventStartNewGame() : base(Type.StartNewGame, -1) { }

        /// <summary>
        /// Sets a different type tag on the base while keeping this class's payload and
        /// serialization.
        /// </summary>
        public SerializableEventStartNewGame(Type type) : base(type, -1) { }
        public SerializableEventStartNewGame(LevelSequence levelSequence) : base(Type.StartNewGame, -1)
        {
            this.levelSequence = levelSequence;
        }        
        
        public SerializableEventStartNewGame(LevelSequence levelSequence, Type type) : base(type, -1)
        {
            this.levelSequence = levelSequence;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);

            // The level sequence is written through the decorated game-state writer, while
            // ReadFrom rebuilds it with the LevelSequence(BinaryReader) constructor, so the two
            // must agree on the format.
            GameStateBinaryWriter.GetDecoratedWriter(binaryWriter).Serialize(levelSequence);

            binaryWriter.Write(staticBoardPieceIDs.Count);
            foreach (var kvp in staticBoardPieceIDs)
            {
                binaryWriter.Write(kvp.Key);
                binaryWriter.Write(kvp.Value);
            }

            binaryWriter.Write(piecesToSpawnOnFirstLevel.Count);
            for (int i = 0; i < piecesToSpawnOnFirstLevel.Count; i++)
            {
                piecesToSpawnOnFirstLevel[i].SerializeTo(binaryWriter);    
            }

            int aiDirectorStateCount = aiDirectorBinaryState.Length;
            binaryWriter.Write(aiDirectorStateCount);
            binaryWriter.Write(aiDirectorBinaryState);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);

            levelSequence = new LevelSequence(binaryReader);

            int numberOfStaticBoardPieceIDS = binaryReader.ReadInt32();
            for (int i = 0; i < numberOfStaticBoardPieceIDS; i++)
            {
                int tilemapId = binaryReader.ReadInt32();
                int networkId = binaryReader.ReadInt32();
                // Dictionary.Add throws ArgumentException if the stream repeats a tilemap id.
                staticBoardPieceIDs.Add(tilemapId, networkId);
            }

            int spawnPerimeterCount = binaryReader.ReadInt32();
            for (int i = 0; i < spawnPerimeterCount; i++)
            {
                PieceSpawnSettings spawnSettings = PieceSpawnSettings.DeserializeFrom(binaryReader);
                piecesToSpawnOnFirstLevel.Add(spawnSettings);
            }
            int aiDirectorStateCount = binaryReader.ReadInt32();
            // The length is clamped to the bytes left in a seekable stream, and ReadBytes can
            // still return fewer bytes if the stream ends early. Example: a declared length of 500
            // with 120 bytes left gives a 120-byte array.
            aiDirectorBinaryState = binaryReader.ReadBytes(CapacityFor(binaryReader, aiDirectorStateCount, 1));
        }

        /// <summary>
        /// A negative count throws InvalidDataException, and a non-seekable stream passes the count
        /// through unchanged. Otherwise the result is capped at the remaining bytes divided by
        /// bytesPerItem.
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

        public override BoardgameAction CreateBoardgameAction() => new BoardgameActions.BoardGameActionStartNewGame(gameContext, aiDirectorBinaryState, levelSequence, staticBoardPieceIDs, piecesToSpawnOnFirstLevel, gameContext.levelManager, RandomSeed);
    }
}
