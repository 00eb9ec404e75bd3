/*
 * Detox is a GameplaySequence subclass that adds or overrides no members of its own.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using static Boardgame.GameplayEffects.GameplaySequence;

namespace Boardgame.GameplayEffects
{
    public class Detox : GameplaySequence
    {
    }
}
