/*
 * Coordinates the card hand, the hand menu and character select each frame, so they open and close
 * around one another. Tick first opens or closes the card hand. In VR it then shows or hides the
 * hand menu from hand pose and game state; on desktop the Z key toggles the menu. After that it
 * brings back character select when the menu is closed, and turns a pending report request into
 * the party page. Character select calls pass through this class so the other panels are hidden
 * when selection starts.
 */
using Boardgame.Data;
using Boardgame.UserAdjustableSettings;

using UnityEngine;

public class HandInterfaceManager : ICharacterSelectController
{
    public enum HandType { Left, Right }

    private readonly HandMenuController handMenuController;
    private readonly CardHandController cardHandController;
    private readonly CharacterSelectController characterSelectController;
    private readonly GameStateMachine gameStateMachine;

    /// <summary>
    /// The controllers come from the caller; this class only keeps references to them.
    /// </summary>
    public HandInterfaceManager
    (
        HandMenuController handMenuController,
        CardHandController cardHandController,
        CharacterSelectController characterSelectController,
        GameStateMachine gameStateMachine
    )
    {
        this.handMenuController = handMenuController;
        this.cardHandController = cardHandController;
        this.characterSelectController = characterSelectController;
        this.gameStateMachine = gameStateMachine;

        // hack
        cardHandController.SetMenuButtonCallback(() => 
        {
            cardHandController.HideCardHandAndCardInHand();
            handMenuController.Show(handMenuController.GetHandToShowAt(), false);
        });
    }
    public void Tick()
    {
        // An open card hand is only ever closed here. A new display only opens when neither the
        // hand menu nor character select is up.
        if (cardHandController.CardhandIsOpen())
        {
            if (cardHandController.ShouldClose())
            {
                cardHandController.HideCardHand();
            }
        }
        else if (!handMenuController.IsShowing && !characterSelectController.IsCharacterSelectionActive)
        {
            CardHandView.Display displayToShow = cardHandController.GetDisplayToShow();
            if (displayToShow != CardHandView.Display.None)
            {
                cardHandController.Show(displayToShow);
            }
        }

        // In VR the menu appears on its own only when the game state allows it and the hand pose
        // lets it be visible.
        if (Prototyping.RG.VrMode)
        {
            if (!handMenuController.IsShowing && CanShowHandMenuByItself())
            {
                if (handMenuController.CanBeVisible())
                {
                    handMenuController.Show(handMenuController.GetHandToShowAt(), false);
                }
            }

            // Don't hide the hand menu if required to show kicked player stats
            bool hideHandMenu = !handMenuController.playerPageController.showKickButtonHighlight;

            // The menu is hidden only when every guard agrees: no character select, no pending
            // report, no kick highlight, and a hand pose that no longer lets the menu be visible.
            if (!characterSelectController.IsCharacterSelectionActive && 
                !handMenuController.UserReportIntent && 
                handMenuController.IsShowing          && 
                hideHandMenu                        &&
                !handMenuController.CanBeVisible())
            {
                handMenuController.Hide();
            }
        }
        else
        {
            // On desktop, Z toggles the menu at the camera. The key is ignored while a modal text
            // input is open or the menu is locked.
            if (Input.GetKeyUp(KeyCode.Z))
            {
                if (!Prototyping.RG.HasModalTextInput && !handMenuController.IsLocked)
                {
                    if (!handMenuController.IsShowing)
                    {
                        handMenuController.Show(UserSettings.Hand.Camera, false);
                    }
                    else
                    {
                        handMenuController.Hide();
                    }
                }
            }
        }

        // Character select comes back once the hand menu closes, if selection is still active but
        // not visible.
        if(!handMenuController.IsShowing && characterSelectController.IsCharacterSelectionActive && !characterSelectController.IsCharacterSelectionVisible)
        {
            characterSelectController.Show();
        }

        // A report request is used up once: the party page opens and the flag is cleared, so this
        // block runs for a single frame.
        if (handMenuController.UserReportIntent)
        {
            UserSettings.Hand handToShowAt = handMenuController.GetHandToShowAt();
            handMenuController.ShowPartyView(handToShowAt, false);
            handMenuController.UserReportIntent = false;

            if (characterSelectController.IsCharacterSelectionActive)
            {
                characterSelectController.Hide();
            }

            if (cardHandController.CardhandIsOpen())
            {
                // Hide when in hand because the controller will become very confused and with cardhand menu open, the player will not be able to perform actions.
                // This would be confusing for the player.
                cardHandController.HideCardHand();
            }
        }
    }

    /// <summary>
    /// True when the menu should appear without any player action. That covers playing with no
    /// pieces of one's own and no open card hand or selection. It also covers team select, either
    /// post-game state, and a PVP game or shop phase where the local player has no team.
    /// </summary>
    private bool CanShowHandMenuByItself() 
    {
        GameStates gameState = gameStateMachine.GetCurrentGameState();

        if (gameState == GameStates.PlayingState && !cardHandController.CardhandIsOpen() && !gameStateMachine.pieceAndTurnController.PlayerHasPieces(PlayerHub.MyPlayerID) && !characterSelectController.IsCharacterSelectionActive) 
        {
            return true;
        }
        else if (
            gameState == GameStates.TeamSelect || 
            gameState == GameStates.PostGameState ||
            gameState == GameStates.PVPPostGameState ||
            gameState == GameStates.PlayingState && PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) == Boardgame.BoardEntities.Team.None && GameHub.IsPVPGameType ||
            gameState == GameStates.PVPShoppingState && PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) == Boardgame.BoardEntities.Team.None) 
        {
            return true;
        }
            
        return false;
    }

    // ICharacterSelectController
    public void SelectCharacter(DataKeys.BoardPieceId piece) => characterSelectController.SelectCharacter(piece);
    /// <summary>
    /// Character select gets OnShowHandMenuClicked as its callback. The hand menu and card hand are
    /// both closed so selection has the hands to itself.
    /// </summary>
    public void ShowCharacterSelect(IntPoint2D spawnTile, float rotation, int dreadModeId, Transform levelSpawnRoot, int heroSelectionOrder)
    {
        characterSelectController.PrepareAndShow(spawnTile, rotation, dreadModeId, levelSpawnRoot, heroSelectionOrder, OnShowHandMenuClicked);
        handMenuController.Hide();
        cardHandController.HideCardHand();
    }

    /// <summary>
    /// Leaves selection for the menu, which always opens on the left hand here.
    /// </summary>
    private void OnShowHandMenuClicked()
    {
        if (characterSelectController.IsCharacterSelectionActive)
        {
            characterSelectController.Hide();
        }
        handMenuController.Show(UserSettings.Hand.LeftHand, false);
    }

    /// <summary>
    /// Empty; nothing is refreshed here.
    /// </summary>
    public void RefreshPartyDisplay(bool forceInstantUpdate = false) { }

    /// <summary>
    /// The left hand also counts a visible character select; the right hand checks only the menu
    /// and the card hand.
    /// </summary>
    public bool IsOpenOnHand(HandType handType)
    {
        bool isOpen;
        if (handType == HandType.Left) 
        {
            isOpen = characterSelectController.IsCharacterSelectionVisible || handMenuController.IsOpenOnLeft() || cardHandController.LeftCardhandIsOpen();
        }
        else 
        {
            isOpen = handMenuController.IsOpenOnRight() || cardHandController.RightCardhandIsOpen();
        }
        return isOpen;
    }


}
