/*
 * Base type for board game actions, each run as a sequential sequence.
 */
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions;

public class BoardgameAction : SequentialSequence
{
}
