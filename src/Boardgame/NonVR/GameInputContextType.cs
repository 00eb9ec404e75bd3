/*
 * Input contexts that select which controls apply: menus, several gameplay modes including NPC
 * ones, or the console.
 */
namespace Boardgame.NonVR
{
    public enum GameInputContextType
    {
        None,
        Menus,
        Gameplay_Interactions,
        Gameplay_FixedCamera,
        Gameplay_PartyUI,
        Gameplay_Cards,
        Gameplay_RollDie,
        Gameplay_OnlyCommon,
        Gameplay_NPC_Basic,
        Gameplay_NPC_Cards,
        Console
    }
}
