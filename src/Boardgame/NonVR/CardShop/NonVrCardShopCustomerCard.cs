/*
 * Shows one of the player's hand cards with a sell button, keeping its own populated, preview,
 * availability and price state instead of inheriting it. Initialize must run first, because the
 * card built there backs CardAbilityKey and SetCardAbility. The click callback is wrapped so it
 * fires only while the card is available. Making the card unavailable both disables and hides the
 * sell button.
 */
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using Boardgame.NonVR.Cards;
using UnityEngine;

namespace Boardgame.NonVR.CardShop
{
    public class NonVrCardShopCustomerCard : MonoBehaviour, ICardShopCardSlot
    {
        [SerializeField]
        private NonVrCardShopButton sellButton;
        [SerializeField]
        private Card2DGUI card2DGui;
        [SerializeField]
        private GameObject visualElements;

        private NonVRCard card;
        private bool isPopulated;
        private bool isPreview;

        public bool IsPreview => isPreview;
        public bool IsCardAvailableToPlayer { get; private set; }
        public bool IsPopulated => isPopulated;

        public int CardPrice { get; private set; }
        public int Index { get; set; }

        public void Initialize()
        {
            card = NonVRCard.BuildShopCard(card2DGui.gameObject);
            card.SetVisible(true);
        }

        public DataKeys.AbilityKey CardAbilityKey => card.GetAbilityKey();
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetCardVisible(bool cardVisible)
        {
            visualElements.SetActive(cardVisible);
        }

        public void SetCardAbility(DataKeys.AbilityKey abilityKey, ICardCategoryProvider cardCategoryProvider)
        {
            CardCategory cardCategory = cardCategoryProvider.GetCardCategory(abilityKey);

            Item item = new Item
            {
                abilityKey = abilityKey
            };

            card.SetAbility(item, cardCategory, null);
        }

        public void SetCardConsumed(bool cardConsumed)
        {
            // Unlike the shop slot, consuming a hand card deactivates the whole object, including
            // the sell button, and leaves isPopulated unchanged.
            gameObject.SetActive(!cardConsumed);
        }

        public void SetPopulated(bool populated)
        {
            isPopulated = populated;
        }

        public void SetButtonClickedCallback(System.Action<ICardShopCardSlot> callback)
        {
            sellButton.SetButtonClickedCallback(() =>
            {
                // Availability is checked at click time, not when the callback is registered, so
                // later availability changes apply without registering the callback again.
                if (IsCardAvailableToPlayer)
                {
                    callback(this);
                }
            });
        }

        public void SetButtonVisible(bool buttonVisible)
        {
            sellButton.SetButtonVisible(buttonVisible);
        }

        public void SetCardPrice(int price)
        {
            CardPrice = price;
            sellButton.SetPriceLabel(price);
        }

        public void SetCardAvailableToPlayer(bool isCardAvailableToPlayer)
        {
            IsCardAvailableToPlayer = isCardAvailableToPlayer;
            // Enabling goes through SetButtonEnabled, so a preview flag set earlier still blocks
            // clicks after the card becomes available again.
            sellButton.SetButtonEnabled(isCardAvailableToPlayer);

            if (!isCardAvailableToPlayer)
            {
                // Becoming available again does not show the button; a separate
                // SetButtonVisible(true) call is needed.
                sellButton.SetButtonVisible(false);
            }
        }

        public void SetIsPreview(bool isPreview)
        {
            card2DGui.RenderAsInactive(isPreview);
            sellButton.SetIsPreviewed(isPreview);
            // The button's preview flag also gates interactability, so a previewed card cannot be
            // sold even while available.
            this.isPreview = isPreview;
        }

        public void SetButtonHighlightState(bool highlighted)
        {
            sellButton.SetHighlightedState(highlighted);
        }
    }
}
