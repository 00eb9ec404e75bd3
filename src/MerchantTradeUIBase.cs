using Boardgame;
using Boardgame.Cards;
using UnityEngine;

/// <summary>
/// Base contract for merchant trade overlays, shared by the flat-screen and VR views.
/// </summary>
public abstract class MerchantTradeUIBase : MonoBehaviour, INPCView
{
    /// <summary>
    /// Main init function. Will load all resources needed and bind all events.
    /// </summary>
    public abstract void Init(GameContext gameContext, System.Action cancelTrade);

    /// <summary>
    /// Will show the UI.
    /// </summary>
    /// <param name="requestedCard"></param>
    /// <param name="offeredCards"></param>
    public abstract void OnTradeInteractionStarted(DataKeys.AbilityKey requestedCard,
                                                   DataKeys.AbilityKey[] offeredCards, LevelMerchant merchant,
                                                   PlayerId currentTradingPlayerId);

    /// <summary>
    /// Will hide the UI.
    /// </summary>
    public abstract void Hide(bool playAnimation = true);

    /// <summary>
    /// Call this method with the held ability for highlighting the hovered ability.
    /// </summary>
    /// <param name="cardHeld"></param>
    public abstract void OnHeldCardChanged(DataKeys.AbilityKey cardHeld);

    public abstract Transform GetCardTradeTransform();

    /// <summary>
    /// Called when the UI holder (camera anchor) has been tilted for VR
    /// </summary>
    public abstract void OnVRCameraTilted(float tiltAngle);

    /// <summary>
    /// Will be called when the merchant has been interacted with
    /// </summary>
    public virtual bool TryAccept()
    {
        // By default nothing is accepted, and the call reports false.
        return false;
    }

    /// <summary>
    /// Checks if you can close with the current state and accepts all trades that you are already involved in
    /// </summary>
    public virtual bool TryClose()
    {
        // By default closing is refused, and the call reports false.
        return false;
    }

    /// <summary>
    /// Enable or disable highlight in the confirm button
    /// </summary>
    public virtual void SetAcceptButtonHighlight(bool isHighlighted)
    {
        
    }
    
    // Visuals for the arrange UI
    // Instant
    public abstract void ArrangeOfferedCards();
}
