/*
 * Declares an effect that adds nothing, so it inherits all behaviour from GameplaySequence.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class Enrage : GameplaySequence
    {
    }
}
