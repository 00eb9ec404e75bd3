/*
 * Payload-free event, allowed out of turn and from any client, that creates a player hub update
 * action seeded with the event's RandomSeed.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventUpdateGameHub : SerializableEvent {

        public override bool IsAllowedOutOfTurn
        {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient { get { return false; } }

        public SerializableEventUpdateGameHub() : base(Type.UpdateGameHub){ }

        /// <summary>
        /// Both overrides only forward to the base, so the wire form is the base event alone.
        /// </summary>
        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardGameActionUpdatePlayerHub(gameContext, RandomSeed);
        }
    }
}
