/*
 * Master-client event, allowed out of turn, that plays an ambient event chosen by index. The index
 * is its only payload, written as one int after the base. Creating the action plays the event
 * right away through the ambient event controller, using the event's RandomSeed.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializeableEventPlayAmbientEvent : SerializableEvent
    {
        private int ambientEventIndex;

        public override bool IsAllowedOutOfTurn
        {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient
        {
            get { return true; }
        }

        public SerializeableEventPlayAmbientEvent() : base(Type.PlayAmbientEvent)
        {
        }

        public SerializeableEventPlayAmbientEvent(int ambientEventIndex) : base(Type.PlayAmbientEvent)
        {
            this.ambientEventIndex = ambientEventIndex;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            base.WriteTo(writer);
            writer.Write(ambientEventIndex);
        }

        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);
            ambientEventIndex = reader.ReadInt32();
        }
        
        public override BoardgameAction CreateBoardgameAction()
        {
            // Playing happens as a side effect of this call, so each call plays the event once
            // more.
            gameContext.ambientEventController.PlayEvent(RandomSeed, ambientEventIndex);

            // No need for a BoardgameAction.
            return null;
        }

        public override string ToString()
        {
            return string.Format("SerializeableEventPlayAmbientEvent(ambientEventIndex: {0})", ambientEventIndex);
        }
    }
}
