/*
 * Holds the state and button wiring shared by card shop slots and leaves the card display to
 * subclasses. It keeps the price, availability, populated and preview flags. It passes clicks from
 * the buy and lock buttons to callbacks that the caller supplies, and the buy callback fires only
 * while the card is affordable. Availability also drives the buy button: SetCardAvailableToPlayer
 * enables it, and when the card is unaffordable it hides both buttons.
 */
using System;
using Boardgame.Cards;
using UnityEngine;

public abstract class CardShopCardSlotBase : MonoBehaviour, ICardShopCardSlot
{
    [SerializeField] public CardShopCostSign costSign;
    [HideInInspector] public int cost;
    [SerializeField] protected CardShopButtonBase buyButton;
    [SerializeField] protected CardShopLockButtonBase lockButton;
    
    private bool isPopulated = false;
    protected bool isPreview = false;
    
    public bool IsPopulated => isPopulated;
    public bool IsPreview => isPreview;

    public bool IsCardAvailableToPlayer { get; private set; }
    
    public bool IsSelectable { get; set; }
    
    public int CardPrice => cost;

    public int Index { get; set; }
    
    public abstract DataKeys.AbilityKey CardAbilityKey { get; }
    
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetPopulated(bool populated)
    {
        isPopulated = populated;
    }
    
    public void SetButtonClickedCallback(Action<CardShopCardSlotBase> callback)
    {
        // Availability is checked at click time, so a later SetCardAvailableToPlayer(false) blocks
        // buying without registering the callback again.
        buyButton.SetButtonClickedCallback(() =>
        {
            if (IsCardAvailableToPlayer)
            {
                callback.Invoke(this);
            }
        });
    }

    public void SetLockButtonClickedCallback(Action<int> callback)
    {
        // Registering a lock callback is what activates the lock button.
        lockButton.gameObject.SetActive(true);
        lockButton.SetButtonClickedCallback(() =>
        {
            // Index is read at click time, so a slot that is reindexed later reports its new
            // index.
            callback.Invoke(Index);
        });
    }

    public void SetButtonEnabled(bool buttonEnabled)
    {
        buyButton.SetButtonEnabled(buttonEnabled);
    }

    public void SetButtonVisible(bool buttonVisible)
    {
        buyButton.SetButtonVisible(buttonVisible);
        // The lock button may be absent here, but SetLockButtonClickedCallback and SetIsLocked
        // require it to be set.
        if (lockButton != null)
        {
            lockButton.SetButtonVisible(buttonVisible);
        }
    }

    public abstract void SetCardVisible(bool cardVisible);

    public virtual void SetCardPrice(int price)
    {
        cost = price;
        // Puts sprite 0 before the price in the cost text, so a price of 5 shows the sprite tag
        // followed by 5.
        costSign.text.text = string.Format("<sprite=0> {0}", price);
        buyButton.SetPriceLabel(price);
    }

    public virtual void SetCardAvailableToPlayer(bool isCardAvailableToPlayer)
    {
        IsCardAvailableToPlayer = isCardAvailableToPlayer;
        SetButtonEnabled(isCardAvailableToPlayer);
        // Becoming available only enables the button and leaves it hidden; in CardShopCardSlot it
        // appears on the next touch change.
        if (!isCardAvailableToPlayer)
        {
            SetButtonVisible(false);
        }
    }

    public void SetIsLocked(bool isLocked)
    {
        lockButton.SetIsLocked(isLocked);
    }

    public abstract void SetCardAbility(DataKeys.AbilityKey abilityKey, ICardCategoryProvider cardCategoryProvider);

    public abstract void SetCardConsumed(bool cardConsumed);   

    public virtual void SetIsPreview(bool isPreview)
    {
        this.isPreview = isPreview;
    }

    public void SetButtonHighlightState(bool highlighted)
    {
        buyButton.SetHighlightedState(highlighted);
    }
}
