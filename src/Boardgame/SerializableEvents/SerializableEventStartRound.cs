/*
 * Carries a start-of-round signal with no payload beyond the base header, so it defines no WriteTo
 * or ReadFrom of its own and only wraps the context and the random seed into
 * BoardgameActionStartRound.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartRound : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        public SerializableEventStartRound() : base(Type.StartRound, -1) { }

        public override BoardgameAction CreateBoardgameAction() => new BoardgameActions.BoardgameActionStartRound(gameContext, RandomSeed);

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventStartRound(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            return stringBuilder.ToString();
        }
    }
}
