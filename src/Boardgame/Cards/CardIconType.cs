/*
 * Kinds of icon a card can show; None is the default.
 */
namespace Boardgame.Cards
{
    public enum CardIconType
    {
        None,
        Healing,
        CritDamage,
        AreaOfEffect,
        Damage,
        Armor,
        CritAOE
    }
}
