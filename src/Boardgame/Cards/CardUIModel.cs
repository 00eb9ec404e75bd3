/*
 * Plain data a card renderer needs: the ability, its category, and the replenishing, replenishable
 * and disabled flags.
 */
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.Cards
{
    public class CardUIModel
    {
        public bool isReplenishing;
        public bool isReplenishable;
        public bool isDisabled;
        public Ability ability;
        public CardCategory cardCategory;
        public BoardEntities.Piece piece;
    }
}
