/*
 * Card categories; None is the first value and therefore the default.
 */
namespace Boardgame.Cards
{
    public enum CardCategory
    {
        None,
        ChestCard,
        ClassCard,
        LampHolder
    }
}
