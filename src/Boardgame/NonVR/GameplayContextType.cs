/*
 * Gameplay contexts; Cards is pinned to 3, so the value 2 is unused.
 */
namespace Boardgame.NonVR
{
    public enum GameplayContextType
    {
        None,
        Board,
        Cards = 3,
        Party,
        Dice,
        OnlyCommon,
        NPCBasic,
        NPCCards,
        PVPShop = 100
    }
}
