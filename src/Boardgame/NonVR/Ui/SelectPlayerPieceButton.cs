/*
 * A button for one player piece that shows the piece's portrait and passes its network ID to the
 * click callback. A null piece hides the button. The gameplay next and previous card-hand inputs
 * click this button when its navigateDirection is 1 or -1 respectively. Those inputs are
 * subscribed in OnEnable and removed in OnDisable, only in play mode.
 */
using System;
using Boardgame.BoardEntities;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.NonVR.Ui {
public class SelectPlayerPieceButton : NonVrButton {
    public void SetPieceAndPortrait(Piece sourcePiece, PieceAndTurnController pieceAndTurnController, CosmeticsArtConfig cosmeticsArtConfig, int navigateDirection)
    {
        bool hasPiece = sourcePiece != null;
        base.gameObject.SetActive(hasPiece);
        if (!hasPiece)
        {
            return;
        }
        PortraitSetting portraitSetting = PortraitSetting.GetForPiece(sourcePiece, pieceAndTurnController, cosmeticsArtConfig);
        this.portrait.SetPortrait(portraitSetting, cosmeticsArtConfig);
        this.pieceId = sourcePiece.networkID;
        this.navigateDirection = navigateDirection;
    }

    public void SetChecked(bool state)
    {
        this.portrait.SetCheckmarkVisible(state);
    }

    public void SetButtonClickedCallback(Action<int> callback)
    {
        // pieceId is read at click time, so a later SetPieceAndPortrait changes the ID that is
        // passed.
        base.clickCallback = delegate
        {
            callback(this.pieceId);
        };
    }

    private void OnNavigateCardHand(int navigate)
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!Application.IsPlaying(this))
        {
            return;
        }
        // The input map is fetched once NonVrInput exists. If it does not exist yet, no input is
        // subscribed during this enable.
        if (this.input == null && SingleInstanceBehavior<NonVrInput>.GetInstance() != null)
        {
            this.input = SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.GameplayCommon;
        }
        if (this.input != null)
        {
            this.input.nextCardHand.performed += this.OnNavigateNextCardHand;
            this.input.previousCardHand.performed += this.OnNavigatePreviousCardHand;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (Application.IsPlaying(this) && this.input != null)
        {
            this.input.nextCardHand.performed -= this.OnNavigateNextCardHand;
            this.input.previousCardHand.performed -= this.OnNavigatePreviousCardHand;
        }
    }

    private void OnNavigatePreviousCardHand()
    {
        if (this.navigateDirection == -1)
        {
            Action onClick = this.clickCallback;
            if (onClick == null)
            {
                return;
            }
            onClick.Invoke();
        }
    }

    private void OnNavigateNextCardHand()
    {
        if (this.navigateDirection == 1)
        {
            Action onClick = this.clickCallback;
            if (onClick == null)
            {
                return;
            }
            onClick.Invoke();
        }
    }

    public int pieceId;

    public NonVrPlayerPortrait portrait;

    /// <summary>
    /// Stays 0 until SetPieceAndPortrait sets it, and 0 matches neither card-hand input.
    /// </summary>
    private int navigateDirection;

    private InputSystem.GameplayCommonInputs input;
}
}
