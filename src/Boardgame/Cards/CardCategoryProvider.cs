/*
 * Maps an ability key to the kind of card it is shown on. The exploding-lamp placeholder key
 * always gives a lamp holder. Any other key is looked up in the card configs of the current global
 * config. There, a card whose class restriction is None counts as a chest card and any restricted
 * card counts as a class card. A key with no config yields CardCategory.None.
 */
using DataKeys;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardCategoryProvider : ICardCategoryProvider {
        private readonly ICardConfigProvider cardConfigProvider;

        public CardCategoryProvider(ICardConfigProvider cardConfigProvider) {
            this.cardConfigProvider = cardConfigProvider;
        }

        public CardCategory GetCardCategory(AbilityKey abilityKey) {
            if (abilityKey == AbilityKey.ExplodingLampPlaceholder) {
                return CardCategory.LampHolder;
            }
            if (TryGetCardConfigByAbilityKey(abilityKey, out CardConfigData cardConfigDto)) {
                return GetCategoryFromBoardPieceId(cardConfigDto.ClassRestriction);
            }
            return CardCategory.None;
        }

        private bool TryGetCardConfigByAbilityKey(AbilityKey key, out CardConfigData cardConfigDto) {
            return cardConfigProvider.FindCardConfig(MotherbrainGlobalVars.CurrentConfig, key, out cardConfigDto);
        }

        private CardCategory GetCategoryFromBoardPieceId(BoardPieceId boardPieceId) {
            switch (boardPieceId) {
                case BoardPieceId.None:
                    return CardCategory.ChestCard;
                default:
                    return CardCategory.ClassCard;
            }
        }
    }
}
