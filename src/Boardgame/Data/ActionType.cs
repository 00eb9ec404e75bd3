/*
 * Action kinds, from None through attack, interact and revive to Unavailable and Invalid.
 */
using Boardgame.BoardEntities;

namespace Boardgame.Data
{
    public enum ActionType
    {
        None,
        Attack,
        AttackBack,
        Interact,
        Revive,
        InRange,
        Enemy,
        Unavailable,
        Invalid
    }
}
