using Boardgame.Audio;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using UnityEngine;

namespace Boardgame.NonVR.CardShop
{
    /// <summary>
    /// Gamepad navigation over the shop grid, hand, action buttons, party view and popups, tracked
    /// as a selection context instead of EventSystem navigation.
    /// </summary>
    public class NonVrCardShopController : CardShopController
    {
        /*
         * For purposes of gamepad control, it would be necessary to implement a custom selection
         * behaviour that supports navigating between cards - cards do not explicitly support any
         * navigation behavior, as they are not buttons. Further, there are two card hands, forming
         * a literal grid to navigate, that don't even have a common ancestor. Thus, rather than
         * customize the behaviour of the EventSystem, an alternative solution is to use a tiered
         * state to manage the gamepad state, and control the in-game cursor instead.
         */
        private enum CardShopSelectionContext
        {
            /// <summary>
            /// None stands for the quit/continue action button row, not for "nothing selected".
            /// </summary>
            None = 0,
            ShopCards,
            HandCards,
            PartyView,
            SaveView,
            QuitView,
        }

        private bool inGamepadMode = false;
        private CardShopSelectionContext currentSelectionContext;
        private CardShopSelectionContext previousSelectionContext;
        /// <summary>
        /// Last card context (shop or hand) that the action buttons go back to.
        /// </summary>
        private CardShopSelectionContext cachedCardSelectionContext;

        private int selectedShopCardColumn;
        private int selectedShopCardRow;
        private int selectedHandCardIndex;
        private int selectedActionButtonIndex;

        /// <summary>
        /// Quit sits at index 0 and continue at index 1, so left/right on the action row steps this
        /// index by the direction.
        /// </summary>
        private const int quitActionButtonIndex = 0;
        private const int continueActionButtonIndex = 1;

        private NonVrCardShopView NonVrShopView => view as NonVrCardShopView;

        private bool IsActive => view.isActiveAndEnabled;

        private bool InGamepadMode
        {
            get => inGamepadMode;
            set
            {
                inGamepadMode = value;
                NonVrShopView.InGamepadMode = value;
                NonVrShopView.saveViewController.InGamepadMode = value;
            }
        }

        /// <summary>
        /// The previous context is not overwritten while leaving the party view or a popup, so
        /// closing them returns to the card or button context the player came from.
        /// </summary>
        private CardShopSelectionContext CurrentSelectionContext
        {
            get => currentSelectionContext;
            set
            {
                if (currentSelectionContext != CardShopSelectionContext.PartyView && !InAnyPopupContext)
                {
                    previousSelectionContext = currentSelectionContext;
                }
                currentSelectionContext = value;

                // Keep track of cached cards, which navigation through the action buttons will focus
                // on when that menu is closed.
                if (value == CardShopSelectionContext.ShopCards || value == CardShopSelectionContext.HandCards)
                {
                    cachedCardSelectionContext = value;
                }
            }
        }

        private bool InAnyPopupContext => currentSelectionContext == CardShopSelectionContext.SaveView ||
            currentSelectionContext == CardShopSelectionContext.QuitView;

        private int lastNavigationDirectionX = 1;

        /// <summary>
        /// Subscribes to shared input events; the matching removals are in OnDestroy, except the
        /// lambda open handlers.
        /// </summary>
        public NonVrCardShopController(CardShopViewBase view) : base(view) 
        {
            NonVrInput.Instance.InputSystem.Menu.navigate.performed += HandleNavigateInput;
            NonVrInput.Instance.InputSystem.Menu.submit.performed += HandleConfirmInput;
            NonVrInput.Instance.InputSystem.Menu.cancel.performed += HandleCancelInput;
            NonVrInput.Instance.InputSystem.Menu.info.performed += TogglePartyMenu;
            NonVrInput.Instance.InputSystem.Menu.changeTab.performed += HandleChangePreviewInput;

            NonVrInput.Instance.NavigationStyleResetsSelection += ApplyGamepadSelection;
            NonVrInput.Instance.NavigationStyleClearsSelection += ClearSelection;

            NonVrShopView.saveViewController.onSaveViewOpened += () => OnSubViewOpen(CardShopSelectionContext.SaveView);
            NonVrShopView.saveViewController.onSaveViewClosed += OnSubViewClose;

            NonVrShopView.leaveGameDialogController.onQueryViewOpened += () => OnSubViewOpen(CardShopSelectionContext.QuitView);
            NonVrShopView.leaveGameDialogController.onQueryViewClosed += OnSubViewClose;

            // Set beforehand so the first setter call records ShopCards as the previous context
            // too.
            previousSelectionContext = CardShopSelectionContext.ShopCards;
            CurrentSelectionContext = CardShopSelectionContext.ShopCards;
        }

        private void OnDestroy()
        {
            NonVrInput.Instance.InputSystem.Menu.navigate.performed -= HandleNavigateInput;
            NonVrInput.Instance.InputSystem.Menu.submit.performed -= HandleConfirmInput;
            NonVrInput.Instance.InputSystem.Menu.cancel.performed -= HandleCancelInput;
            NonVrInput.Instance.InputSystem.Menu.info.performed -= TogglePartyMenu;
            NonVrInput.Instance.InputSystem.Menu.changeTab.performed -= HandleChangePreviewInput;

            NonVrInput.Instance.NavigationStyleResetsSelection -= ApplyGamepadSelection;
            NonVrInput.Instance.NavigationStyleClearsSelection -= ClearSelection;

            NonVrShopView.saveViewController.onSaveViewClosed -= OnSubViewClose;
            NonVrShopView.leaveGameDialogController.onQueryViewClosed -= OnSubViewClose;
        }

        private void HandleNavigateInput(Vector2 input)
        {
            if (!IsActive)
            {
                return;
            }
            // Rounding counts deflections past half, e.g. 0.7 becomes 1.
            int directionX = Mathf.RoundToInt(input.x);
            int directionY = Mathf.RoundToInt(input.y);

            if (directionX != 0)
            {
                // Remembered so later vertical moves search shop columns toward the last
                // horizontal heading.
                lastNavigationDirectionX = (int)Mathf.Sign(directionX);
            }

            // Snaps the player back to the card shop selection context from closeup card menu, or
            // hides any menu active on navigate input when the card menu is available.
            if (lockNavigateCardHandsButtons)
            {
                if (CurrentSelectionContext == CardShopSelectionContext.ShopCards ||
                    CurrentSelectionContext == CardShopSelectionContext.HandCards)
                {
                    // While card navigation is locked, any card context is forced onto the action
                    // buttons.
                    CurrentSelectionContext = CardShopSelectionContext.None;
                }
            }

            switch (CurrentSelectionContext)
            {
                case CardShopSelectionContext.None:
                    {
                        // Only horizontal input moves along the action row.
                        if (NonVrShopView.IsLeaveDialogOpen || directionX == 0)
                        {
                            return;
                        }

                        bool quitActionsEnabled = IsAnyQuitActionButtonAvailable();
                        bool continueActionsEnabled = IsAnyContinueActionButtonAvailable();
                        int potentialIndex = selectedActionButtonIndex + directionX;

                        // With no action button usable, horizontal input goes straight back into
                        // the cards.
                        if (!quitActionsEnabled && !continueActionsEnabled)
                        {
                            // In this case, the action menu has been closed off,
                            // we are navigating into "closeup" mode
                            SwitchToContextWithDirection(cachedCardSelectionContext, directionX, 0);
                        }
                        else if (potentialIndex < GetFirstAvailableActionButtonIndex())
                        {
                            // Left navigation on quit button, so switch to hand cards/shop cards
                            SwitchToContextWithDirection(cachedCardSelectionContext, -1, 0);
                        }
                        else if (potentialIndex > GetLastAvailableActionButtonIndex())
                        {
                            // Right navigation on continue button, so switch to the opposite side cards
                            SwitchToContextWithDirection(cachedCardSelectionContext, 1, 0);
                        }
                        else
                        {
                            selectedActionButtonIndex = potentialIndex;
                        }
                        break;
                    }

                case CardShopSelectionContext.ShopCards:
                    {
                        if (directionX == 0 && directionY == 0)
                        {
                            return;
                        }

                        // Navigation left/right: try to find the next available shop card, or wrap
                        // the player into the hand cards if they cannot find one.
                        if (directionX != 0)
                        {
                            if (NonVrShopView.TryGetNextValidShopColumn(
                                    selectedShopCardColumn, selectedShopCardRow, directionX,
                                    out int validShopColumn))
                            {
                                selectedShopCardColumn = validShopColumn;
                            }
                            else
                            {
                                SwitchToContextWithDirection(
                                    CardShopSelectionContext.None, directionX, 0);
                            }
                        }
                        else if (directionY != 0)
                        {
                            // Rows are counted top to bottom while positive Y means up, so up
                            // input lowers the row index.
                            int nextRowIndex = selectedShopCardRow - directionY;
                            // Moving vertically past the first or last shop row enters the hand
                            // cards.
                            if (nextRowIndex < 0 || nextRowIndex >= NonVrShopView.ShopCardsRows)
                            {
                                // Vertical navigation: if the next row in the currently selected
                                // direction does not exist, switch to the oppposite hand cards.
                                SwitchToContextWithDirection(
                                    CardShopSelectionContext.HandCards, 0, directionY);
                            }
                            else
                            {
                                selectedShopCardRow = nextRowIndex;
                                // The new row may hold no card at the current column, so look for
                                // the nearest valid one.
                                EnsureValidShopCardSelected(lastNavigationDirectionX, directionY);
                            }
                        }
                        break;
                    }

                case CardShopSelectionContext.HandCards:
                    {
                        if (directionX == 0 && directionY == 0)
                        {
                            return;
                        }

                        if (directionX != 0)
                        {
                            int newHandCardIndex = selectedHandCardIndex + directionX;

                            // Navigation wraps the user around with left/right navigation.
                            // It can be assumed that there are always at least two cards in hand.
                            if (newHandCardIndex >= NonVrShopView.CardsInHand)
                            {
                                SwitchToContextWithDirection(CardShopSelectionContext.None, 1, 0);
                            }
                            else if (newHandCardIndex < 0)
                            {
                                SwitchToContextWithDirection(CardShopSelectionContext.None, -1, 0);
                            }
                            else
                            {
                                selectedHandCardIndex = newHandCardIndex;
                            }
                        }
                        // Navigation down (up with reversed control scheme) into shop cards, if
                        // any are actually available to navigate to.
                        else if (directionY != 0)
                        {
                            // Vertical input stays in the hand when the shop has no card to land
                            // on.
                            if (NonVrShopView.AreAnyShopCardsAvailable())
                            {
                                SwitchToContextWithDirection(
                                    CardShopSelectionContext.ShopCards, 0, directionY);
                            }
                        }
                        break;
                    }

                case CardShopSelectionContext.PartyView:
                    {
                        if (directionX != 0)
                        {
                            NonVrShopView.NonVrPlayerPartyView.ChangePlayerSelectionByDelta(directionX);
                        }
                        else if (directionY != 0)
                        {
                            NonVrShopView.NonVrPlayerPartyView.ChangePopupSelectionByDelta(directionY);
                        }
                        break;
                    }

                case CardShopSelectionContext.SaveView:
                    {
                        if (directionX != 0)
                        {
                            // The save view only takes horizontal input, and handles its own
                            // selection, so nothing is reapplied here.
                            NonVrShopView.saveViewController.HandleNavigateInput(directionX);
                        }
                        return;
                    }

                case CardShopSelectionContext.QuitView:
                    {
                        // No customizable Gamepad navigation inputs yet
                        return;
                    }
            }

            // Popup contexts have already returned; every other context refreshes hover and
            // close-up here.
            ApplyGamepadSelection();
        }

        private void SwitchToContextWithDirection(
            CardShopSelectionContext newContext, int directionX, int directionY)
        {
            // Every context change is ignored while card navigation is locked.
            if (lockNavigateCardHandsButtons)
            {
                return;
            }

            // Unhighlight hand cards when they are no longer selected
            if (currentSelectionContext != newContext &&
                currentSelectionContext == CardShopSelectionContext.HandCards)
            {
                NonVrShopView.SetHoveredCustomerCardIndex(-1, false);
            }

            switch (newContext)
            {
                case CardShopSelectionContext.None:
                    {
                        int potentialIndex = selectedActionButtonIndex;
                        bool switchToValidButton = false;

                        // Coming in from the right lands on the last usable button, coming in from
                        // the left on the first.
                        if (directionX < 0)
                        {
                            int lastAvailableActionIndex = GetLastAvailableActionButtonIndex();
                            if (lastAvailableActionIndex >= 0)
                            {
                                potentialIndex = lastAvailableActionIndex;
                                switchToValidButton = true;
                            }
                        }
                        else if (directionX > 0)
                        {
                            int firstAvailableActionIndex = GetFirstAvailableActionButtonIndex();
                            if (firstAvailableActionIndex >= 0)
                            {
                                potentialIndex = firstAvailableActionIndex;
                                switchToValidButton = true;
                            }
                        }

                        // Checking the current context prevents infinite recursion
                        if (!switchToValidButton &&
                            currentSelectionContext != CardShopSelectionContext.None)
                        {
                            // We have fully closed off the action menu, so stay in the
                            // current context.
                            SwitchToContextWithDirection(
                                currentSelectionContext, directionX, directionY);
                            // As there are no irregular scenarios so far, no need to refresh selection
                            return;
                        }
                        selectedActionButtonIndex = potentialIndex;
                        break;
                    }

                case CardShopSelectionContext.HandCards:
                    {
                        // Going from shop to hand keeps the horizontal position as a fraction,
                        // e.g. column 2 of 4 with 6 hand cards gives round(0.5*6)=3.
                        if (directionY != 0 &&
                            CurrentSelectionContext == CardShopSelectionContext.ShopCards)
                        {
                            float percentage = (float)selectedShopCardColumn /
                                NonVrShopView.ShopCardsColumns;

                            // Clamped because rounding can reach CardsInHand itself.
                            selectedHandCardIndex = Mathf.Min(
                                NonVrShopView.CardsInHand - 1,
                                Mathf.RoundToInt(percentage * NonVrShopView.CardsInHand));
                        }
                        else if (directionX < 0)
                        {
                            // Entering from the right picks the last hand card, from the left the
                            // first.
                            selectedHandCardIndex = NonVrShopView.CardsInHand - 1;
                        }
                        else if (directionX > 0)
                        {
                            selectedHandCardIndex = 0;
                        }
                        break;
                    }

                case CardShopSelectionContext.ShopCards:
                    {
                        // If we are exiting the hand cards from below, reset the card row position
                        // so that the post-navigated-to context resets its position to the bottom.
                        if (directionY < 0)
                        {
                            selectedShopCardRow = 0;
                        }
                        else if (directionY > 0)
                        {
                            selectedShopCardRow = NonVrShopView.ShopCardsRows - 1;
                        }

                        // Switching between shop/hand cards and the buttons...
                        if (directionY != 0 &&
                            CurrentSelectionContext == CardShopSelectionContext.HandCards)
                        {
                            // Hand index maps to a column by fraction, e.g. hand card 1 of 4 with
                            // 5 columns gives round(0.25*5)=1.
                            float percentage = (float)selectedHandCardIndex / NonVrShopView.CardsInHand;
                            int shopCardsColumns = NonVrShopView.ShopCardsColumns;

                            // This clamp allows the value ShopCardsColumns itself;
                            // EnsureValidShopCardSelected below resolves it to a real column.
                            selectedShopCardColumn = Mathf.Min(
                                shopCardsColumns, Mathf.RoundToInt(percentage * shopCardsColumns));
                        }
                        // Position of shop card on further left/right navigation will always be
                        // picked. In the rare case that there are no shop cards in that row,
                        // the default picked is the hand card 
                        else if (directionX < 0)
                        {
                            if (NonVrShopView.TryGetLastValidShopColumn(
                                selectedShopCardRow, out int validLeftColumn))
                            {
                                selectedShopCardColumn = validLeftColumn;
                            }
                        }
                        else if (directionX > 0 && NonVrShopView.TryGetFirstValidShopColumn(
                            selectedShopCardRow, out int validRightColumn))
                        {
                            selectedShopCardColumn = validRightColumn;
                        }

                        EnsureValidShopCardSelected(lastNavigationDirectionX, directionY);
                        break;
                    }

                case CardShopSelectionContext.PartyView:
                    {
                        break;
                    }

                case CardShopSelectionContext.SaveView:
                case CardShopSelectionContext.QuitView:
                    {
                        break;
                    }
            }

            // Assigned last so the branches above can still read the context being left.
            CurrentSelectionContext = newContext;
        }

        /// <summary>
        /// Guarantees a valid shop card selection, and updates the index of that
        /// selection if the requested behavior is not currently available.
        /// Directional parameters define a checking priority, searching in that
        /// direction first.
        /// </summary>
        private void EnsureValidShopCardSelected(int checkDirectionX, int checkDirectionY)
        {
            // Without a vertical direction there is no row order to search, so the selection stays
            // as it is.
            if (checkDirectionY == 0)
            {
                return;
            }

            // Starts at the current row and moves away from the input direction, through every row
            // up to the grid edge.
            for (int row = selectedShopCardRow; row >= 0 && row < NonVrShopView.ShopCardsRows;
                row -= checkDirectionY)
            {
                if (NonVrShopView.TryGetNearestValidShopColumn(
                    selectedShopCardColumn, row, checkDirectionX, out int validColumn))
                {
                    selectedShopCardColumn = validColumn;
                    selectedShopCardRow = row;
                    return;
                }
            }

            // If the user was previously in shop cards, and there were none available for the
            // shop content, we should get the user into card closeup mode.
            // This can be initiated from the action buttons (quit or continue)
            if (currentSelectionContext == CardShopSelectionContext.ShopCards)
            {
                SwitchToContextWithDirection(
                    CardShopSelectionContext.HandCards, 0, checkDirectionY);
            }
        }

        private void HandleConfirmInput()
        {
            if (!IsActive)
            {
                return;
            }

            switch (currentSelectionContext)
            {
                case CardShopSelectionContext.ShopCards:
                    {
                        // If hitting the buy button results in removing the card from the shop,
                        // move the user into the closeup menu.
                        if (NonVrShopView.TryGetShopSlotAtCoordinate(
                            selectedShopCardColumn, selectedShopCardRow, out var shopSlot))
                        {
                            // Buying may consume the slot, so a valid card is looked for again
                            // afterwards.
                            OnCardBuyButtonClicked(shopSlot);

                            // Move focus to bottom row if our purchase results in 
                            // the top row candidate no longer being available, or
                            // move focus to top row when bottom row candidate
                            // is no longer available.
                            int preferredCheckDirection = 
                                (selectedShopCardRow >= NonVrShopView.ShopCardsRows - 1) ? 1 : -1;

                            EnsureValidShopCardSelected(lastNavigationDirectionX, preferredCheckDirection);
                            ApplyGamepadSelection();
                        }
                        break;
                    }

                case CardShopSelectionContext.HandCards:
                    {
                        // GetHandCardAtIndex can return null, and then confirm does nothing.
                        NonVrCardShopCustomerCard cardToSell = NonVrShopView.GetHandCardAtIndex(selectedHandCardIndex);
                        if (cardToSell != null)
                        {
                            OnCardSellButtonClicked(cardToSell);

                            // Update the next highlighted index based on what the available hand
                            // card count is changing to
                            int handCardCount = NonVrShopView.CardsInHand;
                            // With the hand sold empty, focus moves to the shop cards.
                            if (handCardCount <= 0)
                            {
                                SwitchToContextWithDirection(
                                    CardShopSelectionContext.ShopCards, -1, 0);
                            }
                            else if (selectedHandCardIndex >= handCardCount - 1)
                            {
                                selectedHandCardIndex = handCardCount - 2;
                            }
                        }
                        break;
                    }

                case CardShopSelectionContext.PartyView:
                    NonVrShopView.NonVrPlayerPartyView.HandleConfirmInput();
                    break;

                case CardShopSelectionContext.SaveView:
                    NonVrShopView.saveViewController.HandleConfirmInput();
                    break;
            }
        }

        private void HandleCancelInput()
        {
            if (IsActive)
            {
                switch (currentSelectionContext)
                {
                    case CardShopSelectionContext.PartyView:
                        // Malformed behavior since we toggled the party menu from partially
                        // inside the card shop so if we want to "cancel" from there we must
                        // close the party menu - No reason to lock this input
                        if (NonVrShopView.NonVrPlayerPartyView.TryClosePopup())
                        {
                            TogglePartyMenu();
                        }
                        break;

                    case CardShopSelectionContext.SaveView:
                        NonVrShopView.saveViewController.HandleCancelInput();
                        break;

                    case CardShopSelectionContext.QuitView:
                        NonVrShopView.leaveGameDialogController.TryForceClose();
                        break;
                }
            }
        }

        private void TogglePartyMenu()
        {
            // The party menu cannot be opened or closed over the save or quit popup.
            if (!IsActive || InAnyPopupContext)
            {
                return;
            }

            if (currentSelectionContext == CardShopSelectionContext.PartyView)
            {
                // Goes back to the context before the party view; the setter does not overwrite
                // the previous context when leaving it.
                CurrentSelectionContext = previousSelectionContext;
            }
            else
            {
                CurrentSelectionContext = CardShopSelectionContext.PartyView;

                // Hovering over supply/hand cards is not possible while party menu is open
                NonVrShopView.SetHoveredCustomerCardIndex(-1, false);
            }
            // Read back from the field so closing and opening both report the real outcome.
            bool partyMenuSelected = currentSelectionContext == CardShopSelectionContext.PartyView;
            NonVrShopView.NonVrPlayerPartyView.SetWhetherSelectedInControllerMode(partyMenuSelected);
          
            ApplyGamepadSelection();
        }

        /// <summary>
        /// Uses the visible previous/next piece buttons, and does nothing when the button for that
        /// direction is hidden.
        /// </summary>
        private void HandleChangePreviewInput(float delta)
        {
            // Prevent changing active player when saving pieces, to prevent
            // confusion about which piece is being saved.
            if (!IsActive || NonVrShopView.IsSaveDialogOpen)
            {
                return;
            }

            if (delta < 0.0f)
            {
                if (NonVrShopView.previousPieceSelectButton.isActiveAndEnabled)
                {
                    NonVrShopView.previousPieceSelectButton.CallPointerClick();
                }
            }
            else if (delta > 0.0f)
            {
                if (NonVrShopView.nextPieceSelectButton.isActiveAndEnabled)
                {
                    NonVrShopView.nextPieceSelectButton.CallPointerClick();
                }
            }
        }

        private void ResetSelection()
        {
            selectedShopCardColumn = 0;
            selectedShopCardRow = 0;
            selectedHandCardIndex = 0;
            // Is -1 when no action button is usable, and then no button gets selected.
            selectedActionButtonIndex = GetFirstAvailableActionButtonIndex();

            if (IsActive && inGamepadMode)
            {
                ApplyGamepadSelection();
            }
        }

        /// <summary>
        /// Any call to this switches on gamepad mode, even while the shop is inactive.
        /// </summary>
        private void ApplyGamepadSelection()
        {
            InGamepadMode = true;

            if (!IsActive)
            {
                return;
            }

            // Clears the old selection first so only one hover and close-up stays shown.
            UnselectAll();

            switch (currentSelectionContext)
            {
                case CardShopSelectionContext.None:
                    {
                        if (selectedActionButtonIndex == quitActionButtonIndex)
                        {
                            SelectQuitActionButton();
                        }
                        else if (selectedActionButtonIndex == continueActionButtonIndex)
                        {
                            SelectContinueActionButton();
                        }
                        break;
                    }

                case CardShopSelectionContext.ShopCards:
                    {
                        if (NonVrShopView.TryGetShopSlotAtCoordinate(
                            selectedShopCardColumn, selectedShopCardRow, out var shopSlot))
                        {
                            NonVrShopView.SetHoveredBuyableCardSlot(shopSlot);
                            NonVrShopView.SetCloseUpCard(shopSlot);
                        }
                        break;
                    }

                case CardShopSelectionContext.HandCards:
                    {
                        NonVrShopView.SetHoveredCustomerCardIndex(selectedHandCardIndex, true);
                        NonVrShopView.SetCloseUpCard(
                            NonVrShopView.GetHandCardAtIndex(selectedHandCardIndex));
                        break;
                    }

                case CardShopSelectionContext.PartyView:
                    break;

                case CardShopSelectionContext.SaveView:
                    NonVrShopView.saveViewController.UpdateGamepadSelection();
                    break;

                case CardShopSelectionContext.QuitView:
                    NonVrShopView.popupDefaultSelector.ApplyDefaultSelectable(
                        ignoreSelectedPlatform: false);
                    break;
            }
        }

        private void ClearSelection()
        {
            InGamepadMode = false;
            if (IsActive)
            {
                UnselectAll();
            }
        }

        private void UnselectAll()
        {
            NonVrUiUtils.ClearCurrentSelectedObject();
            NonVrShopView.SetHoveredBuyableCardSlot(null);
            NonVrShopView.SetCloseUpCard(null);
        }

        /// <summary>
        /// Each time the shop opens, the selection starts again from the first positions.
        /// </summary>
        public override void ShowShop(GameStateMachine gameStateMachine)
        {
            base.ShowShop(gameStateMachine);

            ResetSelection();
        }

        protected override void PrepareShop(Piece piece)
        {
            base.PrepareShop(piece);

            // An open popup keeps its context; otherwise a new piece begins at the top left shop
            // card.
            if (!InAnyPopupContext)
            {
                selectedShopCardColumn = 0;
                selectedShopCardRow = 0;
                CurrentSelectionContext = CardShopSelectionContext.ShopCards;
                // Searches rightward from column 0 and downward through the rows for the first
                // card.
                EnsureValidShopCardSelected(1, -1);
            }

            if (inGamepadMode)
            {
                ApplyGamepadSelection();
            }
        }

        protected override void PreparePreview(int previewPieceId)
        {
            base.PreparePreview(previewPieceId);

            int handCardCount = NonVrShopView.CardsInHand;
            // Keeps the hand index in range when the previewed piece holds fewer cards, e.g. index
            // 4 with 3 cards becomes 2.
            if (selectedHandCardIndex >= handCardCount)
            {
                selectedHandCardIndex = handCardCount - 1;
            }
            if (inGamepadMode)
            {
                ApplyGamepadSelection();
            }
        }

        protected override void OnPieceInventoryChanged(int pieceID)
        {
            base.OnPieceInventoryChanged(pieceID);

            if (inGamepadMode)
            {
                // Reset the gamepad hover so that the arrow doesn't hover randomly
                // after the buyable card inventory refreshes contents
                NonVrShopView.SetHoveredCustomerCardIndex(-1, false);
                ApplyGamepadSelection();
            }
        }

        private void SelectButton(Ui.NonVrButton button)
        {
            NonVrUiUtils.SetCurrentSelectedObject(button.gameObject);
        }

        /// <summary>
        /// Quit group: leave game dialog or save view, whichever can be selected.
        /// </summary>
        private bool IsAnyQuitActionButtonAvailable()
        {
            return NonVrShopView.showLeaveGameDialogButton.CanSelectInUI ||
                NonVrShopView.showSaveViewButton.CanSelectInUI;
        }

        private void SelectQuitActionButton()
        {
            // Inverts the available/visible order in the NonVrCardShopView's management
            // of the quit/continue state
            if (NonVrShopView.showLeaveGameDialogButton.CanSelectInUI)
            {
                SelectButton(NonVrShopView.showLeaveGameDialogButton);
            }
            else if (NonVrShopView.showSaveViewButton.CanSelectInUI)
            {
                SelectButton(NonVrShopView.showSaveViewButton);
            }
        }

        private bool IsAnyContinueActionButtonAvailable()
        {
            return NonVrShopView.readyToExitButton.CanSelectInUI || 
                NonVrShopView.showDemoCompleteViewButton.CanSelectInUI;
        }

        private void SelectContinueActionButton()
        {
            if (NonVrShopView.readyToExitButton.CanSelectInUI)
            {
                SelectButton(NonVrShopView.readyToExitButton);
            }
            else if (NonVrShopView.showDemoCompleteViewButton.CanSelectInUI)
            {
                SelectButton(NonVrShopView.showDemoCompleteViewButton);
            }
        }

        /// <summary>
        /// Returns quit or continue index, or -1 when neither group has a usable button.
        /// </summary>
        private int GetFirstAvailableActionButtonIndex()
        {
            if (IsAnyQuitActionButtonAvailable())
            {
                return quitActionButtonIndex;
            }
            else if (IsAnyContinueActionButtonAvailable())
            {
                return continueActionButtonIndex;
            }
            return -1;
        }

        private int GetLastAvailableActionButtonIndex()
        {
            if (IsAnyContinueActionButtonAvailable())
            {
                return continueActionButtonIndex;
            }
            else if (IsAnyQuitActionButtonAvailable())
            {
                return quitActionButtonIndex;
            }
            return -1;
        }

        /// <summary>
        /// Subscribed through lambdas, so OnDestroy never removes these open handlers.
        /// </summary>
        private void OnSubViewOpen(CardShopSelectionContext newView)
        {
            CurrentSelectionContext = newView;
            NonVrShopView.shopControlPrompt.CanShow = false;

            if (inGamepadMode)
            {
                // Hovering over supply/hand cards is not possible while party menu is open
                NonVrShopView.SetHoveredCustomerCardIndex(-1, false);
                ApplyGamepadSelection();
            }
        }

        /// <summary>
        /// Closing a popup returns to the context recorded before it opened.
        /// </summary>
        private void OnSubViewClose()
        {
            CurrentSelectionContext = previousSelectionContext;
            NonVrShopView.shopControlPrompt.CanShow = true;

            if (inGamepadMode)
            {
                ApplyGamepadSelection();
            }
        }
    }
}
