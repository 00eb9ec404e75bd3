/*
 * Wraps one card GameObject and drives its grab, click and UI components. Each static Build method
 * goes through BuildCard, which finds or adds a Grabbable and a CardUIBase and starts the UI
 * hidden, so callers must call Show. Each Build method then adds or hides parts for its own use.
 * SetAbility and CloneCardUIModel fill a cached CardUIModel. That model drives rendering,
 * grabbability and the Is* properties. OnActionCardGrab copies a hand card's model and pose onto a
 * separate action card, hides the hand card and hands the ability to the
 * GrabbableActionableCardBase component.
 */
using Boardgame.BoardEntities;
using Fidelity.UnityMisc;
using Prototyping;
using System;
using UnityEngine;

namespace Boardgame.Cards
{
    /// <summary>
    /// The constructor is private, so instances come only from the static Build methods; each
    /// instance keeps references to the components of one card GameObject.
    /// </summary>
    public class Card
    {
        public Grabbable Grabbable { get; private set; }
        public GameObject GameObject { get; private set; }
        public Transform Transform { get; private set; }
        public GrabbableActionableCardBase GrabbableActionCard { get; private set; }
        public ClickableButton ClickableButton { get; private set; }
        /// <summary>
        /// Set to -1 for every card not built by BuildCardOnHand; hand cards keep the index passed
        /// in, which also goes into the GameObject name, e.g. index 2 gives "Card_2".
        /// </summary>
        public int indexInHand { get; private set; }
        private CardUIBase cardUI;
        /// <summary>
        /// Created on the first SetAbility or CloneCardUIModel call and then reused; while it is
        /// null the Is* properties report false.
        /// </summary>
        private CardUIModel lastCardUiModel;
        
        public enum CardType
        {
            ActionCrad,
            CardOnHand,
            ButtonCard,
            InspectorCard
        }
        
        /// <summary>
        /// The T component is found or added on the same GameObject and given the game context; the
        /// card has no hand index (-1).
        /// </summary>
        public static Card BuildActionCard<T>(GameObject cardGO, GameContext gameContext) where T : GrabbableActionableCardBase
        {
            var card = BuildCard(cardGO, -1, null);
            card.GrabbableActionCard = cardGO.ComponentOrCreate<T>();
            card.GrabbableActionCard.gameContext = gameContext;
            cardGO.name = "Card_Action";

            return card;
        }

        public static Card BuildCardOnHand(GameObject cardGO, int index, CardHandView.OnGrabCard onGrabCard)
        {
            cardGO.name = $"Card_{index}";
            return BuildCard(cardGO, index, onGrabCard);
        }

        /// <summary>
        /// Hides the CardTargetPointer child under the Grabbable and routes clicks on the added
        /// ClickableButton to onClick.
        /// </summary>
        public static Card BuildButtonCard(GameObject cardGO, Action onClick)
        {
            var card = BuildCard(cardGO, -1, null);
            card.ClickableButton = cardGO.ComponentOrCreate<ClickableButton>();
            card.Grabbable.ComponentInChildren<CardTargetPointer>().gameObject.SetActive(false);
            card.ClickableButton.clickCallback = onClick;
            cardGO.name = "Card_Button";
            return card;
        }

        /// <summary>
        /// Hides the target pointer; if a Card3dUI sits on the Grabbable's GameObject it is made
        /// touchable by hand tracking. It is named like a button card.
        /// </summary>
        public static Card BuildShopCard(GameObject cardGO)
        {
            var card = BuildCard(cardGO, -1, null);
            card.Grabbable.ComponentInChildren<CardTargetPointer>().gameObject.SetActive(false);
            if (card.Grabbable.TryGetComponent(out Card3dUI cardPrepareOpenUi))
            {
                cardPrepareOpenUi.IsHandTrackingTouchable = true;
            }

            cardGO.name = "Card_Button";

            return card;
        }

        /// <summary>
        /// Besides hiding the target pointer, turns off the Collider on the Grabbable's GameObject.
        /// </summary>
        public static Card BuildNpcUiCard(GameObject cardGO)
        {
            var card = BuildCard(cardGO, -1, null);
            var cardTargetPointer = card.Grabbable.ComponentInChildren<CardTargetPointer>();
            cardTargetPointer.gameObject.SetActive(false);
            card.Grabbable.ComponentOnGameObject<Collider>().enabled = false;
            cardTargetPointer.gameObject.SetActive(false);
            cardGO.name = "Card_Button";
            return card;
        }
        
        public static Card BuildInspectorCard(GameObject cardGO)
        {
            cardGO.name = "InspectorCard";
            return BuildCard(cardGO, -1, null);
        }

        /// <summary>
        /// Shared by every Build method: the card can be grabbed but not thrown and is excluded
        /// from serialization, and its UI starts hidden.
        /// </summary>
        private static Card BuildCard(GameObject cardGO, int indexInHand, CardHandView.OnGrabCard onGrabCard)
        {
            var grabbable = cardGO.ComponentOrCreate<Grabbable>();
            grabbable.isGrabbable = true;
            grabbable.isThrowable = false;
            grabbable.serialize = false;

            var cardUI = cardGO.ComponentOrCreate<CardUIBase>();
            cardUI.Show(false);

            var card = new Card
            {
                Grabbable = grabbable,
                cardUI = cardUI,
                GameObject = grabbable.gameObject,
                Transform = grabbable.transform,
                indexInHand = indexInHand
            };
            // The lambda captures the wrapper, so a grab hands onGrabCard this Card object rather
            // than the raw GameObject.
            grabbable.OverrideObjectToGrab = () => onGrabCard(card);

            return card;
        }

        private Card() { }

        public void Show(bool show)
        {
            cardUI.Show(show);
        }

        /// <summary>
        /// Rebuilds the cached model from the inventory item, then blocks grabbing while the card
        /// is replenishing or disabled. For example, isReplenishing true and isDisabled false give
        /// isGrabbable false.
        /// </summary>
        public void SetAbility(Boardgame.BoardEntities.Inventory.Item inventoryItem, CardCategory cardCategory, Piece piece = null)
        {
            UpdateLastCardUIModel(inventoryItem, cardCategory, piece);

            Grabbable.isGrabbable = !lastCardUiModel.isReplenishing && !lastCardUiModel.isDisabled;
            cardUI.RenderAsAbility(lastCardUiModel);
        }

        /// <summary>
        /// Reads the cached model, so it must follow SetAbility or CloneCardUIModel; before either
        /// runs the model is null.
        /// </summary>
        public DataKeys.AbilityKey GetAbility()
        {
            return lastCardUiModel.ability.abilityKey;
        }
		
        public void ShowCancel(bool cancel)
        {
            cardUI.RenderAsCancel(cancel);
        }

        public void ShowAsPutbackInHand(bool showAsPutBack)
        {
            cardUI.RenderAsPutBackInHand(showAsPutBack);
        }

        public void ShowAsSelected(bool isSelected)
        {
            cardUI.RenderAsSelectedInHand(isSelected);
        }

        public void ShowUI(bool show)
        {
            cardUI.ShowUI(show);
        }

        public void ShowAsInActive(bool isInactive)
        {
            cardUI.RenderAsInactive(isInactive);
        }

        public bool IsReplenishable => lastCardUiModel != null && lastCardUiModel.isReplenishable;
        public bool IsReplenishing => lastCardUiModel != null && lastCardUiModel.isReplenishing;
        public bool IsDisabled => lastCardUiModel != null && lastCardUiModel.isDisabled;

        /// <summary>
        /// Set-only; the value goes to the transform of the UI component.
        /// </summary>
        public Vector3 LocalPosition
        {
            set => cardUI.transform.localPosition = value;
        }

        /// <summary>
        /// The value is read as Euler angles in degrees and converted to a quaternion.
        /// </summary>
        public Vector3 LocalRotation
        {
            set => cardUI.transform.localRotation = Quaternion.Euler(value);
        }
        
        /// <summary>
        /// Called on the action card, with card being the hand card that is grabbed; it does
        /// nothing unless this card was built as an action card. It renders the hand card's model,
        /// copies its pose, resets scale to one, prepares the grab with that ability, stores the
        /// release callback, then hides the hand card and shows this one in its place.
        /// </summary>
        public void OnActionCardGrab(int pieceId, Card card, GrabbableActionableCardBase.OnCardReleasedDelegate callback)
        {
            if (GrabbableActionCard == null)
                return;
            
            cardUI.RenderAsAbility(card.lastCardUiModel);
            cardUI.ClonePosition(card.cardUI.transform);
            this.cardUI.transform.localScale = Vector3.one;
            this.GrabbableActionCard.PrepareGrabbing(pieceId, card.lastCardUiModel.ability);
            this.GrabbableActionCard.OnCardReleasedCallback = callback;
            card.Show(false);
            Show(true);
        }

        /// <summary>
        /// A variant with no source card: the ability comes from AbilityFactory by key. No model or
        /// pose is copied and no render call is made, so the UI shows whatever it last rendered.
        /// </summary>
        public void OnActionCardGrab(int pieceId, DataKeys.AbilityKey abilityKey, GrabbableActionableCardBase.OnCardReleasedDelegate callback)
        {
            if (GrabbableActionCard == null)
                return;

            var ability = Boardgame.BoardEntities.Abilities.AbilityFactory.GetAbility(abilityKey);
            
            this.GrabbableActionCard.PrepareGrabbing(pieceId, ability);
            this.GrabbableActionCard.OnCardReleasedCallback = callback;
            Show(true);
        }

        public void CloneCardUIModel(CardUIModel cardUIModel)
        {
            // this method is required to copy the UI model from a card on hand to a card for replenishment
            if (lastCardUiModel == null)
            {
                lastCardUiModel = new CardUIModel();
            }
            
            // Copies field by field into this card's own model instance, so later changes to the
            // source model object do not alter it; unlike SetAbility, grabbability is left
            // untouched.
            lastCardUiModel.ability = cardUIModel.ability;
            lastCardUiModel.isReplenishable = cardUIModel.isReplenishable;
            lastCardUiModel.isReplenishing = cardUIModel.isReplenishing;
            lastCardUiModel.isDisabled = cardUIModel.isDisabled;
            lastCardUiModel.cardCategory = cardUIModel.cardCategory;
            lastCardUiModel.piece = cardUIModel.piece;
            cardUI.RenderAsAbility(lastCardUiModel);
        }

        /// <summary>
        /// A no-op for cards without an action component.
        /// </summary>
        public void DisableGrabbableActionCard()
        { 
            if (GrabbableActionCard == null)
                return;
            
            GrabbableActionCard.IsActive = false;
        }

        /// <summary>
        /// Only refreshes the cached model; rendering and grabbability are handled by SetAbility.
        /// </summary>
        private void UpdateLastCardUIModel(Boardgame.BoardEntities.Inventory.Item inventoryItem, CardCategory cardCategory, Piece piece)
        {
            if (lastCardUiModel == null)
            {
                lastCardUiModel = new CardUIModel();
            }
            
            lastCardUiModel.ability = Boardgame.BoardEntities.Abilities.AbilityFactory.GetAbility(inventoryItem.abilityKey);
            lastCardUiModel.isReplenishable = inventoryItem.IsReplenishable;
            lastCardUiModel.isReplenishing = inventoryItem.IsReplenishing;
            lastCardUiModel.isDisabled = inventoryItem.IsDisabled;
            lastCardUiModel.cardCategory = cardCategory;
            lastCardUiModel.piece = piece;
        }
    }
}
