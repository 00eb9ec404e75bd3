/*
 * Shows one buyable shop card as a 2D card and mirrors purchase state onto its visuals and buy
 * button. Initialize must run before the ability, key or preview members are used, because it
 * builds the card they read. A consumed card hides its visuals, clears the populated flag and
 * becomes unselectable. An unavailable card is only dimmed to half alpha.
 */
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using Boardgame.NonVR.Cards;
using UnityEngine;

namespace Boardgame.NonVR.CardShop
{
    public class NonVrCardShopCardSlot : CardShopCardSlotBase
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Card2DGUI card2DGui;
        [SerializeField]
        private GameObject visualElements;

        /// <summary>
        /// A slot counts as displayed only while it is active and enabled, its visuals are active
        /// in the hierarchy and it is still selectable. A consumed slot is therefore never
        /// displayed.
        /// </summary>
        public bool IsDisplayed => isActiveAndEnabled && visualElements.activeInHierarchy && IsSelectable;
        private NonVRCard card;

        public void Initialize()
        {
            card = NonVRCard.BuildShopCard(card2DGui.gameObject);
            card.SetVisible(true);

            // Every slot starts out of preview, which also clears the buy button's preview flag.
            SetIsPreview(false);
        }

        public override DataKeys.AbilityKey CardAbilityKey => card.GetAbilityKey();
        public override void SetCardVisible(bool cardVisible)
        {
            visualElements.SetActive(cardVisible);
        }

        public override void SetCardAbility(DataKeys.AbilityKey abilityKey, ICardCategoryProvider cardCategoryProvider)
        {
            CardCategory cardCategory = cardCategoryProvider.GetCardCategory(abilityKey);

            Item item = new Item
            {
                abilityKey = abilityKey
            };

            // Only the ability key is set on the item, and no piece is attached.
            card.SetAbility(item, cardCategory, piece: null);
        }

        public override void SetCardConsumed(bool cardConsumed)
        {
            // SetCardConsumed(false) shows the card and makes it selectable again but does not
            // repopulate it.
            visualElements.SetActive(!cardConsumed);

            if (cardConsumed)
            {
                SetPopulated(false);
            }
            IsSelectable = !cardConsumed;
        }

        public override void SetCardAvailableToPlayer(bool isCardAvailableToPlayer)
        {
            base.SetCardAvailableToPlayer(isCardAvailableToPlayer);

            canvasGroup.alpha = isCardAvailableToPlayer ? 1.0f : 0.5f;
        }

        public bool ContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            // While the visuals are hidden, a point inside the card's rect still misses.
            return visualElements.activeInHierarchy && ((RectTransform)card2DGui.transform).ContainsScreenPoint(screenPoint, camera);
        }

        public override void SetIsPreview(bool isPreview)
        {
            card2DGui.RenderAsInactive(isPreview);
            buyButton.SetIsPreviewed(isPreview);
            base.SetIsPreview(isPreview);
        }
    }
}
