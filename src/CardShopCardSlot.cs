/*
 * Runs one shop slot that shows a physical card with its cost sign, buy and lock buttons,
 * can't-afford sign and coin particles. SetCard, SetBuyButton and SetLockButton each store their
 * object and subscribe to its grabbable's local touch event. Each touch handler updates its own
 * flag, then shows the buttons only while any of the three objects is touched and the card is
 * affordable. The buy button is scaled up under hand tracking and rescaled when the tracking type
 * changes. OnDestroy removes the subscriptions made by whichever setters have run.
 */
using Boardgame.Cards;
using UnityEngine;

public class CardShopCardSlot : CardShopCardSlotBase
{
    [HideInInspector] public Card card;
    [HideInInspector] public GameObject cantAffordSign;
    [HideInInspector] public GameObject coinParticles;

    private Prototyping.Grabbable buyButtonGrabbable;
    private Prototyping.Grabbable lockButtonGrabbable;

    private bool isTouchingBuyButton = false;
    private bool isTouchingLockButton = false;
    private bool isTouchingCard = false;
    
    /// <summary>
    /// Touching any one of the three keeps the buttons shown, so moving the hand from card to
    /// button keeps them visible as long as the two touches overlap.
    /// </summary>
    private bool IsTouchingSlot => isTouchingCard || isTouchingBuyButton || isTouchingLockButton;

    private bool usingHandTracking = false;
    /// <summary>
    /// Multiplies the buy button's local scale when hand tracking turns on and divides it when
    /// tracking turns off, e.g. a scale of 1 becomes 1.3 and returns to 1.
    /// </summary>
    private const float handTrackingButtonScaleUp = 1.3f;

    public void SetCard(Card card)
    {
        this.card = card;
        // Clears touch state from the previous card; each call adds one subscription, and
        // OnDestroy removes it only from the card held at that time.
        isTouchingCard = false;
        this.card.Grabbable.OnLocalTouchStatusChanged += OnCardTouchChanged;
    }
    
    public void SetBuyButton(CardShopBuyButton buyButton)
    {
        this.buyButton = buyButton;
        buyButtonGrabbable = buyButton.GetComponent<Prototyping.Grabbable>();
        isTouchingBuyButton = false;
        buyButtonGrabbable.OnLocalTouchStatusChanged += OnBuyButtonTouchChanged;
        // Subscribed here with the buy button, so OnDestroy removes it under the same
        // buyButtonGrabbable check.
        MotherbrainGlobalVars.OnControllerTrackingTypeChanged += OnControllerTrackingTypeChanged;

        // Applies the mode in force at setup; later switches go through
        // OnControllerTrackingTypeChanged.
        if (MotherbrainGlobalVars.IsUsingHandTracking())
        {
            buyButton.transform.localScale *= handTrackingButtonScaleUp;
        }
    }

    public void SetLockButton(CardShopLockButton lockButton)
    {
        this.lockButton = lockButton;
        isTouchingLockButton = false;
        lockButtonGrabbable = lockButton.GetComponent<Prototyping.Grabbable>();
        lockButtonGrabbable.OnLocalTouchStatusChanged += OnLockButtonTouchChanged;
    }

    private void OnLockButtonTouchChanged(Prototyping.Grabbable who, Prototyping.HandId handId, bool isLocalTouched)
    {
        isTouchingLockButton = isLocalTouched;
        SetButtonVisible(IsTouchingSlot && IsCardAvailableToPlayer);
    }

    private void OnBuyButtonTouchChanged(Prototyping.Grabbable who, Prototyping.HandId handId, bool isLocalTouched)
    {
        isTouchingBuyButton = isLocalTouched;
        SetButtonVisible(IsTouchingSlot && IsCardAvailableToPlayer);
    }

    private void OnCardTouchChanged(Prototyping.Grabbable who, Prototyping.HandId handId, bool isLocalTouched)
    {
        isTouchingCard = isLocalTouched;
        SetButtonVisible(IsTouchingSlot && IsCardAvailableToPlayer);
    }

    private void OnControllerTrackingTypeChanged()
    {
        // No buy button exists until SetBuyButton has run or one is assigned in the inspector.
        if (buyButton == null)
        {
            return;
        }
        // Scales relative to the current size, so the button returns to its start size only when
        // events alternate between modes; two hand-tracking events in a row give 1 to 1.3 to 1.69.
        if (MotherbrainGlobalVars.IsUsingHandTracking())
        {
            buyButton.transform.localScale *= handTrackingButtonScaleUp;
        }
        else
        {
            buyButton.transform.localScale /= handTrackingButtonScaleUp;
        }
    }

    public override DataKeys.AbilityKey CardAbilityKey => card.GetAbility();

    public override void SetCardVisible(bool cardVisible)
    {
        costSign.gameObject.SetActive(cardVisible);
        buyButton.gameObject.SetActive(cardVisible);
        card.GameObject.SetActive(cardVisible);
        // Shown only for a visible card the player can't afford; hiding the card always hides the
        // sign.
        cantAffordSign.gameObject.SetActive(cardVisible && !IsCardAvailableToPlayer);
        coinParticles.gameObject.SetActive(cardVisible);
    }

    public override void SetCardAvailableToPlayer(bool isCardAvailableToPlayer)
    {
        base.SetCardAvailableToPlayer(isCardAvailableToPlayer);
        // The base call first updates IsCardAvailableToPlayer and the buy button; the sign then
        // follows the new value even while the card is hidden.
        cantAffordSign.gameObject.SetActive(!isCardAvailableToPlayer);
    }

    public void TriggerBuyVFX()
    {
        // Skipped when no particle object has been assigned.
        if (coinParticles != null)
        {
            coinParticles.GetComponent<ParticleSystem>().Play();
        }
    }

    /// <summary>
    /// This slot takes its ability from the card through CardAbilityKey, so the key passed here is
    /// not stored.
    /// </summary>
    public override void SetCardAbility(DataKeys.AbilityKey abilityKey, ICardCategoryProvider cardCategoryProvider)
    {
    }

    public override void SetCardConsumed(bool cardConsumed)
    {
        // A consumed slot is hidden and marked unpopulated; un-consuming only reactivates the
        // object and leaves IsPopulated unchanged.
        gameObject.SetActive(!cardConsumed);
        if (cardConsumed)
        {
            SetPopulated(false);
        }
    }

    private void OnDestroy()
    {
        if (card != null)
        {
            card.Grabbable.OnLocalTouchStatusChanged -= OnCardTouchChanged;
        }
        if (buyButtonGrabbable != null)
        {
            buyButtonGrabbable.OnLocalTouchStatusChanged -= OnBuyButtonTouchChanged;
            MotherbrainGlobalVars.OnControllerTrackingTypeChanged -= OnControllerTrackingTypeChanged;
        }

        if (lockButtonGrabbable != null)
        {
            lockButtonGrabbable.OnLocalTouchStatusChanged -= OnLockButtonTouchChanged;
        }
    }
    
    /// <summary>
    /// Clears all touch flags, hides the buttons and leaves preview mode; the card and the event
    /// subscriptions stay in place.
    /// </summary>
    public void Reset()
    {
        isTouchingCard = false;
        isTouchingLockButton = false;
        isTouchingBuyButton = false;
        SetButtonVisible(false);
        SetIsPreview(false);
    }
}
