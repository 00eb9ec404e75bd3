/*
 * Holds a pending player action, either a simple move or a dice-roll ability, until it is
 * confirmed or cancelled. A ShowCancelControls overload records the player, move type and
 * positions and sets the waiting flag. ConfirmAction then sends a move request, CancelAction sends
 * a cancel-ability request carrying the previous position, and grabbing the dice also confirms.
 * Reset clears the player and flag and hides the controls through the subclass's
 * HideCancelControls.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Prototyping;
using UnityEngine;

public abstract class BaseCancelMoveController : StartupBehaviour
{
    public PlayerId playerId;
    protected bool waitingForConfirmation;
    public bool WaitingForConfirmation { get { return waitingForConfirmation; } set { waitingForConfirmation = value; } }
    protected TileRect targetPosition;
    public TileRect TargetPosition { get { return targetPosition; } }
    protected TileRect previousPosition;
    public TileRect PreviousPosition { get { return previousPosition; } }

    public enum MoveType
    {
        SimpleMove,
        DiceRollAbility,
    }
    protected MoveType moveType;
    public MoveType Type { get { return moveType; } }

    protected Dice dice;
    public System.Action onMoveCancelled;

    /// <summary>
    /// The target position, previous position and dice are kept, not cleared.
    /// </summary>
    public void Reset()
    {
        playerId = PlayerId.Invalid;
        waitingForConfirmation = false;
        HideCancelControls();
    }

    protected bool ShouldShowCancelController()
    {
        // Cancel controls are suppressed while onboarding is running.
        return !gameContext.levelManager.IsOnboarding;
    }

    public virtual void ActionConfirmed()
    {
        Reset();
    }

    public virtual void ShowCancelControls(TileRect targetPosition, TileRect previousPosition, PlayerId playerId, bool isControllingPlayer)
    {
        this.playerId = playerId;
        this.moveType = MoveType.SimpleMove;

        this.previousPosition = previousPosition;
        this.targetPosition = targetPosition;
        waitingForConfirmation = true;
    }

    public virtual void ActionCancelled()
    {
        Reset();
    }

    /// <summary>
    /// Only the controlling player's client listens for grabs on the dice. previousPosition is not
    /// set here: it keeps the value from an earlier call or from UpdatePlayerPeiceOrientation, and
    /// it is what CancelAction sends.
    /// </summary>
    public virtual void ShowCancelControls(Dice dice, PlayerId playerId, bool isControllingPlayer)
    {
        this.playerId = playerId;
        this.moveType = MoveType.DiceRollAbility;

        if (isControllingPlayer)
        {
            this.dice = dice;
            dice.GetComponent<Grabbable>().OnGrabStatusChanged += DiceGrabStatusChanged;
        }

        waitingForConfirmation = true;
    }

    /// <summary>
    /// Sends a move of the current piece to the min corner of targetPosition. It does not call
    /// Reset.
    /// </summary>
    public virtual void ConfirmAction()
    {
        waitingForConfirmation = false;
        var currentPiece = gameContext.pieceAndTurnController.CurrentPiece;

        SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateMove(currentPiece.networkID, targetPosition.min, false));
    }

    public virtual void CancelAction()
    {
        // Does nothing unless the dice controller is waiting for a roll.
        if (!gameContext.diceRollingController.WaitingForDiceRoll)
        {
            return;
        }
        var currentPiece = gameContext.pieceAndTurnController.CurrentPiece;

        if (moveType == MoveType.DiceRollAbility)
        {
            // Only PlayerMelee counts as basic here. Grabbing and touches on the dice are then
            // turned off, and the highlight outlines for the current piece are refreshed.
            bool isBasicAbility = gameContext.diceRollingController.UsedAbility == DataKeys.AbilityKey.PlayerMelee;
            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateCancelUseAbility(currentPiece.networkID, isBasicAbility, previousPosition));
            Grabbable diceGrabbable = dice.GetComponent<Grabbable>();
            diceGrabbable.DisableGrabbing = true;
            diceGrabbable.disableTouches = true;
            gameContext.tileHighlightController.UpdatePlayerMoveOutline(currentPiece);
            gameContext.tileHighlightController.UpdateNPCInteractOutline();
            gameContext.tileHighlightController.UpdateElvenKingShockwaveHighLight();
        }
        else
        {
            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateCancelUseAbility(currentPiece.networkID, true, previousPosition));
        }

        // Fires right after the cancel request is sent.
        onMoveCancelled?.Invoke();
    }

    public void UpdatePlayerPeiceOrientation(Piece piece)
    {
        this.previousPosition = piece.gridPos;
    }

    protected virtual void DiceGrabStatusChanged(Grabbable who, HandId handId, bool status)
    {
        // A true status is a grab. It confirms once and then unsubscribes, so later grabs do not
        // send another move.
        if (status)
        {
            ConfirmAction();
            if (dice != null)
            {
                dice.GetComponent<Grabbable>().OnGrabStatusChanged -= DiceGrabStatusChanged;
            }
        }
    }

    public bool HasAttackableTargetInRange(Piece piece, BoardModel boardModel, IntPoint2D newPos)
    {
        return false;
    }

    public abstract void HideCancelControls();
}
