/*
 * Carries the start of a turn for one piece together with a nextRound int. It writes that int
 * after the base header and builds a BoardgameActionStartTurn from the piece id, nextRound, the
 * context and the seed.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartTurn : SerializableEvent 
    {
        public override bool IsAllowedOutOfTurn {
            get { return false; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        public override bool IsStartingAction {
            get { return true; }
        }

        private int nextRound;

        /// <summary>
        /// The base gets -1 and nextRound stays 0 until ReadFrom fills them from the stream.
        /// </summary>
        public SerializableEventStartTurn() : base(Type.StartTurn, -1) { }

        public SerializableEventStartTurn(int pieceId, int nextRound) : base(Type.StartTurn, pieceId)
        {
            this.nextRound = nextRound;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(nextRound);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            // Reads exactly the one int that WriteTo added, which keeps the stream aligned for
            // whatever follows.
            nextRound = binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() =>
            new BoardgameActionStartTurn(pieceId, nextRound, gameContext, RandomSeed);

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventStartTurn(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId).Append(")");
            return stringBuilder.ToString();
        }
    }
}
