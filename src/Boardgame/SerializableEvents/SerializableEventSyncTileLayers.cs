using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    /// <summary>
    /// Master-client event carrying the board's tile effects as a byte block prefixed by its
    /// length.
    /// </summary>
    class SerializableEventSyncTileLayers : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return false; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        private byte[] tileEffectState;
        
        public SerializableEventSyncTileLayers() : base(Type.SyncTileLayers, -1) { }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);

            //We have to write the length of of the binary serialized board.
            //But we don't know this until we have written it.
            //Therefore we write an arbitrary 4 bytes in to the data stream at the start point
            //And remember that position
            var stream = binaryWriter.BaseStream;
            // Remembers where the length placeholder starts, so the real length can be written
            // back over it.
            var startPoint = stream.Position;
            // A four-byte placeholder is needed because the length is only known after the data is
            // written.
            binaryWriter.Write(0) ;

            //then write the board data
            gameContext.boardModel.SerializeTileEffects(binaryWriter);


            //Then we remember where we finished
            var endPoint = stream.Position;
            
            //then we go back to the point we started from
            stream.Seek(startPoint - endPoint, SeekOrigin.Current);
            
            //Then we write the length of the section of the serialized data we have just written out
            binaryWriter.Write((int)(endPoint - startPoint));

            //And then we go back to the end point
            stream.Seek(endPoint, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the length, then takes that many bytes. The length counts the four-byte prefix as
        /// well as the data.
        /// </summary>
        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            int dataLength = binaryReader.ReadInt32();
            tileEffectState = binaryReader.ReadBytes(CapacityFor(binaryReader, dataLength, 1));
        }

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
            // The update applies only in the playing state. Otherwise it is logged as an error and
            // dropped.
            if (gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PlayingState)
                gameContext.boardModel.UpdateTileEffectsFrom(new BinaryReader(new MemoryStream(tileEffectState)));
            else
                Prototyping.RG.LogError("Trying to sync tile effects on board while not in playing state.");
            return null;
        }

        public override string ToString() => $"{nameof( SerializableEventSyncTileLayers )}";
    }
}
