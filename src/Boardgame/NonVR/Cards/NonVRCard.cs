/*
 * Wraps a card GameObject together with its CardUIBase and NonVRCardInteraction components so that
 * hand, shop and received-card views can share one card model. The three public factories all go
 * through BuildCard, and they differ only in the GameObject name and the hand index they set.
 * SetAbility refreshes a single cached CardUIModel, decides from it whether the card can be
 * grabbed, and then renders it. GetAbility and GetAbilityKey read that cached model, so they
 * return null or Invalid until SetAbility has been called at least once.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.NonVR.Ui;
using Fidelity.UnityMisc;
using UnityEngine;

using DataKeys;

namespace Boardgame.NonVR.Cards
{
    public class NonVRCard
    {
        public GameObject GameObject { get; private set; }
        public RectTransform Transform { get; private set; }
        public NonVRCardInteraction CardInteraction { get; private set; }
        /// <summary>
        /// Holds the position in the hand for hand cards; shop and received cards store -1.
        /// </summary>
        public int indexInHand { get; private set; }
        /// <summary>
        /// Null until the first SetAbility; after that the same instance is updated in place on
        /// every call.
        /// </summary>
        public CardUIModel lastCardUiModel { get; private set; }

        CardUIBase cardUI;

        public static NonVRCard BuildCardOnHand(GameObject cardGO, int index)
        {
            cardGO.name = $"Card_{index}";

            NonVRCard card = BuildCard(cardGO, indexInHand: index);
            // Hand cards have their interaction hover and click sounds reset to default.
            card.CardInteraction.onHoverSound = default;
            card.CardInteraction.onClickSound = default;

            return card;
        }

        public static NonVRCard BuildShopCard(GameObject cardGO)
        {
            NonVRCard card = BuildCard(cardGO, indexInHand: -1);

            cardGO.name = $"Card_Button";

            return card;
        }

        public static NonVRCard BuildReceived(GameObject cardGO)
        {
            NonVRCard card = BuildCard(cardGO, indexInHand: -1);
            cardGO.name = $"ReceivedCard_View";

            return card;
        }

        private static NonVRCard BuildCard(GameObject cardGO, int indexInHand)
        {
            var cardUI = Find.ComponentOrCreate<CardUIBase>(cardGO);
            var cardInteraction = Find.ComponentOrCreate<NonVRCardInteraction>(cardGO);
            // A new card starts out grabbable and hidden; SetAbility recalculates grabbability and
            // SetVisible shows the card.
            cardInteraction.isGrabbable = true;
            cardUI.Show(false);

            return new NonVRCard
            {
                CardInteraction = cardInteraction,
                cardUI = cardUI,
                GameObject = cardGO,
                Transform = cardGO.transform as RectTransform,
                indexInHand = indexInHand
            };
        }

       

        public void SetVisible(bool visible)
        {
            cardUI.Show(visible);
        }

        public void SetAbility(Inventory.Item inventoryItem, CardCategory cardCategory, Piece piece = null)
        {
            UpdateLastCardUIModel(inventoryItem, cardCategory, piece);
            // For example, a card that is not replenishing or disabled, whose ability is not
            // usableWhenDowned, on a downed piece, cannot be grabbed; with a null piece the same
            // card is grabbable.
            CardInteraction.isGrabbable = !lastCardUiModel.isReplenishing &&
                                          !lastCardUiModel.isDisabled &&
                                          (lastCardUiModel.ability.usableWhenDowned || piece == null || !piece.IsDowned());

            cardUI.RenderAsAbility(lastCardUiModel);
        }

        private void UpdateLastCardUIModel(Inventory.Item inventoryItem, CardCategory cardCategory, Piece piece)
        {
            if (lastCardUiModel == null)
                lastCardUiModel = new CardUIModel();

            // The ability is looked up again from the item's key on each call rather than kept
            // from an earlier call.
            lastCardUiModel.ability = AbilityFactory.GetAbility(inventoryItem.abilityKey);
            lastCardUiModel.isReplenishable = inventoryItem.IsReplenishable;
            lastCardUiModel.isReplenishing = inventoryItem.IsReplenishing;
            lastCardUiModel.isDisabled = inventoryItem.IsDisabled;
            lastCardUiModel.cardCategory = cardCategory;
            lastCardUiModel.piece = piece;
        }

        public AbilityKey GetAbilityKey()
        {
            Ability ability = GetAbility();
            // Returns Invalid when no model has been set or the model holds no ability.
            return ability != null ? ability.abilityKey : AbilityKey.Invalid;
        }

        public Ability GetAbility()
        {
            return lastCardUiModel?.ability;
        }
    }
}
