using Boardgame.Cards;
using Boardgame.Sequence;
using System;
using UnityEngine;
using DataKeys;
using Boardgame.BoardEntities;

/// <summary>
/// Controls a player's card hands: when cards may be played, sold, traded or trashed, and which
/// piece's hand is shown.
/// </summary>
public interface ICardHandController
{
    /// <summary>
    /// Whether the player's card hand is open.
    /// </summary>
    bool CardhandIsOpen();
    
    /// <summary>
    /// Whether the player's left card hand is open.
    /// </summary>
    bool LeftCardhandIsOpen();
    
    /// <summary>
    /// Whether the player's right card hand is open.
    /// </summary>
    bool RightCardhandIsOpen();

    int CardsInHandCount { get; }

    void DisablePlayingCards();

    void DisableSellingCards();

    void DisableTradingCards();

    void EnablePlayingCards();

    /// <summary>
    /// The transform marks where a card is dropped to sell it; EnableTradingCards takes the trade
    /// drop point in the same way.
    /// </summary>
    void EnableSellingCards(Transform sellCardTransform);

    void EnableTradingCards(Transform tradeCardTransform);

    void CancelCardGrab();

    Card GetActionCard();

    void HideCardHandAndCardInHand();

    /// <summary>
    /// Shows another piece's inventory instead of the active one.
    /// </summary>
    void OverridePieceInventory(int pieceIdToTrack);

    /// <summary>
    /// showWithX defaults to false and only affects how trashing is shown.
    /// </summary>
    void SetEnableTrashingCards(bool allowed, bool showWithX = false);

    /// <summary>
    /// While set, the filter decides whether a dropped card is accepted during onboarding.
    /// </summary>
    void SetOnboardingDropCardFilter(Func<GrabbableActionableCardBase.DropCardInfo, bool> filter);

    void OnInventoryUpdated(int pieceId);

    void Tick();

    bool IsCurrentActiveHand(int pieceId);

    /// <summary>
    /// Stays in force until ResetActiveHandOverride is called.
    /// </summary>
    void OverrideActiveHand(int pieceId);

    void ResetActiveHandOverride();

    void DisableTurnMarker();

    void EnableTurnMarker();

    /// <summary>
    /// Set up per game; TearDownGameDependencies releases what this binds to the board.
    /// </summary>
    void InitializeForGame(Boardgame.BoardModel boardModel);

    void TearDownGameDependencies();
}
