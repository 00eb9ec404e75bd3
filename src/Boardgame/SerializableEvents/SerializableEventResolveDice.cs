/*
 * Carries a chosen dice outcome and a fake-throw flag for a piece under the DebugResolveDice type.
 * Only the master client may send it, and only in turn. The outcome is written as an int and the
 * flag as a bool, in that order, and CreateBoardgameAction returns null, so receiving it builds no
 * action.
 */
using Boardgame.BoardgameActions;
using System.IO;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventResolveDice : SerializableEvent
    {
        public Dice.Outcome outcome = new Dice.Outcome();
        public bool useFakeThrow = false;

        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => true;


        public SerializableEventResolveDice() : base(Type.DebugResolveDice) { }

        public SerializableEventResolveDice(int pieceId, Dice.Outcome mockedOutcome, bool useFakeThrow) :
            base(Type.DebugResolveDice, pieceId)
        {
            outcome = mockedOutcome;
            this.useFakeThrow = useFakeThrow;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);

            binaryWriter.Write((int)outcome);
            binaryWriter.Write(useFakeThrow);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);

            outcome = (Dice.Outcome)binaryReader.ReadInt32();
            useFakeThrow = binaryReader.ReadBoolean();
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            return null;
        }

        public override string ToString()
        {
            // Clears the inherited stringBuilder first so text from an earlier call is not kept;
            // the result shows the type and outcome but not useFakeThrow.
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventResolveDice(type: ").Append(type);
            stringBuilder.Append(", value: ").Append(outcome).Append(")");
            return stringBuilder.ToString();
        }
    }
}
