/*
 * Network event with no payload that any client may send out of turn. It serialises only the base
 * fields and yields a BoardgameActionPlayAgain seeded from the event's RandomSeed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventPlayAgain : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;

        public SerializableEventPlayAgain() : base(Type.PlayAgain, -1) { }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPlayAgain(gameContext, RandomSeed);
        }

        public override string ToString() {
            return "SerializableEventPlayAgain";
        }
    }
}
