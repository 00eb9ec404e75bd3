/*
 * Shows the players in the room as a paged list, four to a page, with mute and block buttons for
 * each player. It also has a block confirmation dialog, an optional invite button and a spinner
 * while the block list loads. Rows come from a fixed pool in the page data: AssignEntry moves one
 * from freeEntries into activePlayerEntries, keyed by actor number, and RemoveRemotePlayer returns
 * it. RefreshPlayerListOrder then decides which rows sit on the current page and where. Avatar
 * ready and removed events add and remove players, and EnterState switches between hidden, list,
 * block dialog and popup-covered. Blocking is offered only after AddBlockingFeature supplies a
 * block manager.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Interaction;
using Fidelity.Localization;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class PlayerListMenuPage : IPlayerMenuPage
    {
	    /// <summary>
	    /// Names are cut to this many characters, e.g. a 20-character name keeps its first 16.
	    /// </summary>
	    private const int NAME_CUTOFF_LENGTH = 16;
	    /// <summary>
	    /// Serves as both the number of cached slot positions and the page size used for
	    /// pagination.
	    /// </summary>
	    private const int MAX_SLOTS_PER_PAGE = 4;

        private readonly PlayerListMenuPageData data;
        private readonly MuteManager muteManager;
        private readonly MultiplayerIntegrationManager multiplayerIntegrationManager;
        private readonly AvatarHandler avatarHandler;
        private readonly PlayerManager playerManager;
        private readonly Locale locale;

        private BlockManager blockManager;
        private DebugMenu debugMenu;

        private int localPlayerActorNumber;

        /// <summary>
        /// HiddenByPopup keeps the page visible but turns off every button while the exit popup
        /// covers it.
        /// </summary>
        private enum State
        {
	        Hidden,
	        PlayerList,
	        BlockDialog,
	        HiddenByPopup
        }

        private State state;
	    /// <summary>
	    /// The state before the latest EnterState call; SetPageHiddenByPopup(false) returns to it.
	    /// </summary>
	    private State previousState;

        // Key is actor number of Photon Player
        private Dictionary<int, PlayerEntryData> activePlayerEntries;
        /// <summary>
        /// Rows not assigned to any player; the local player's row never comes back here, because
        /// only remote players are removed.
        /// </summary>
        private List<PlayerEntryData> freeEntries;

        /// <summary>
        /// Stored in a freed row's actorNumber; the mute and block handlers ignore rows at or below
        /// it.
        /// </summary>
        private const int EMPTY = -1;

        // Cached at the start. Index is equal to entry index in data.playerEntries array
        private Vector3[] slotPositions;

        /// <summary>
        /// Zero-based; UpdatePagination clamps it and OnMenuClosed resets it to 0.
        /// </summary>
        private int currentPage = 0;
        private int pagesCount = 0;

        /// <summary>
        /// Actor number chosen by OnBlockPlayerPressed, read when BlockDialog is entered and when
        /// it is confirmed.
        /// </summary>
        private int blockDialogTarget;
        /// <summary>
        /// Decided when the dialog opens: true if the target was not yet blocked, so Confirm
        /// blocks, otherwise it unblocks.
        /// </summary>
        private bool dialogWillBlock;
        
        public PlayerListMenuPage(PlayerListMenuPageData data,
			AvatarHandler avatarHandler,
			PlayerManager playerManager,
			MuteManager muteManager,
	        DebugMenu debugMenu,
            MultiplayerIntegrationManager multiplayerIntegrationManager = null)
        {
            this.data = data;

            this.avatarHandler = avatarHandler;
            this.playerManager = playerManager;
            this.muteManager = muteManager;
            this.multiplayerIntegrationManager = multiplayerIntegrationManager;
            
            locale = Locale.Instance;
            
            this.debugMenu = debugMenu;

            // Avatar events are subscribed before the list is built, so later arrivals are picked
            // up through OnAvatarReady.
            avatarHandler.OnAvatarReady += OnAvatarReady;
            avatarHandler.OnAvatarRemoved += OnAvatarRemoved;

            localPlayerActorNumber = playerManager.LocalPlayerActorNumber;

            SetupPlayerList();

            // Runs after SetupPlayerList because EnterState loops over activePlayerEntries, which
            // SetupPlayerList creates.
            EnterState(State.Hidden);

            // Debug elements are registered under the type name so Stop can remove them all with
            // that same name.
            string name = GetType().Name;
            debugMenu.AddTextBox("General", "Player List", name);
            debugMenu.AddButton("General", "Add fake player", () =>
            {
	            int playerActorNumber = playerManager.DebugAddNewFakePlayer();
	            AddRemotePlayer(playerActorNumber);
	            RefreshPlayerListOrder();
            }, name);
            debugMenu.AddButton("General", "Remove fake player", () =>
            {
	            // A list row is removed only when the player manager reports that it removed a
	            // fake player.
	            if (playerManager.DebugRemoveLastFakePlayer(out int playerActorNumber))
	            {
		            RemoveRemotePlayer(playerActorNumber);
		            RefreshPlayerListOrder();
	            }
            }, name);
        }

        /// <summary>
        /// Before this call RefreshBlockButton keeps block buttons hidden; this call shows them for
        /// remote rows with their current state, while the local row's block button stays hidden.
        /// </summary>
        public void AddBlockingFeature(BlockManager blockManager)
        {
            this.blockManager = blockManager;

            blockManager.OnPlayerBlockedByLocalPlayerUpdate += OnPlayerBlockedUpdate;

            foreach (KeyValuePair<int, PlayerEntryData> pair in activePlayerEntries)
            {
                if (pair.Key != localPlayerActorNumber)
                {
                    RefreshBlockButton(pair.Value);
                }
            }
        }

        public void Stop()
        {
	        // Uses the same type-name key that the constructor registered the debug elements
	        // under.
	        debugMenu.ClearDebugElementsFrom(GetType().Name);

	        avatarHandler.OnAvatarReady -= OnAvatarReady;
	        avatarHandler.OnAvatarRemoved -= OnAvatarRemoved;
            if (blockManager != null)
            {
                blockManager.OnPlayerBlockedByLocalPlayerUpdate -= OnPlayerBlockedUpdate;
            }
        }

		//
		// Runtime
		//

		public void Tick()
        {
            // The spinner turns at -250 degrees per second about its local z axis, e.g. -5 degrees
            // in a 0.02 s frame. Its active flag is set only in EnterState.
            if (data.loadingBlockListParent.activeSelf)
			{
                data.loadingSymbol.Rotate(-1 * new Vector3(0, 0, 250) * Time.deltaTime, Space.Self);
			}
        }

        public void Show()
        {
            EnterState(State.PlayerList);
        }

        public void Hide()
        {
            EnterState(State.Hidden);
        }

        public void OnMenuClosed()
        {
	        // Closing the menu sends the list back to its first page.
	        currentPage = 0;
	        RefreshPlayerListOrder();
        }

        private void EnterState(State newState)
        {
	        // previousState is overwritten on every call, including the restore itself.
	        previousState = state;
            state = newState;

            bool hidden = state == State.Hidden;

            // pageRoot stays active in every state but Hidden, so a page covered by the popup
            // remains on screen.
            data.pageRoot.SetActive(!hidden);
            
            data.blockDialogParent.SetActive(state == State.BlockDialog);

            // The spinner shows only while the page is visible, a block manager is set and its
            // blocked list has not loaded yet.
            data.loadingBlockListParent.SetActive(!hidden && blockManager != null && !blockManager.HasLoadedBlockedList);

            switch (state)
            {
                case State.PlayerList:
                    // The block dialog's buttons are not touched here; blockDialogParent above is
                    // already inactive outside BlockDialog.
                    SetPlayerListButtonsEnabled(true);
                    break;

                case State.BlockDialog:
                    // Needs a block manager, which is only reachable through block buttons that
                    // RefreshBlockButton shows when one is set. An already-blocked target gets the
                    // Unblock text.
                    bool isAlreadyBlocked = blockManager.HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(blockDialogTarget));
                    dialogWillBlock = !isAlreadyBlocked;
                    data.blockPlayerName.text = playerManager.GetPlayerName(blockDialogTarget);
                    data.blockText.text = dialogWillBlock ? locale.GetString("Parea/HandMenu/Block") : locale.GetString("Parea/HandMenu/Unblock");
                    SetPlayerListButtonsEnabled(false);
                    SetBlockDialogButtonsEnabled(true);
                    break;

                case State.HiddenByPopup:
                    // Both button sets go dark so nothing behind the popup can be pressed.
                    SetPlayerListButtonsEnabled(false);
                    SetBlockDialogButtonsEnabled(false);
                    break;
            }
        }

        private void SetPlayerListButtonsEnabled(bool enabled)
        {
            foreach (KeyValuePair<int, PlayerEntryData> pair in activePlayerEntries)
            {
                PlayerEntryData entry = pair.Value;
                entry.blockSelectable.IsInteractable = enabled;
                entry.muteSelectable.IsInteractable = enabled;
            }

            // The invite button is optional, so it is toggled only when inviteParent is assigned.
            if (data.inviteParent != null)
            {
                data.inviteSelectable.IsInteractable = enabled;
            }

            data.pageUpSelectable.IsInteractable = enabled;
            data.pageDownSelectable.IsInteractable = enabled;
        }
        
        private void SetBlockDialogButtonsEnabled(bool enabled)
        {
	        data.blockDialogConfirmSelectable.IsInteractable = enabled;
	        data.blockDialogCancelSelectable.IsInteractable = enabled;
        }

		//
		// Player List Logic
		//

		private void OnAvatarReady(PlayerData player)
        {
            // Only networked avatars created by another actor are listed, keyed by the creator's
            // actor number.
            if (player.isNetworked == true && player.photonView.CreatorActorNr != localPlayerActorNumber)
            {
                AddRemotePlayer(player.photonView.CreatorActorNr);
                RefreshPlayerListOrder();
            }
        }

        private void OnAvatarRemoved(PlayerData player)
        {
            if (player.photonView.CreatorActorNr != localPlayerActorNumber)
            {
                // RemoveRemotePlayer ignores actor numbers that have no row.
                RemoveRemotePlayer(player.photonView.CreatorActorNr);
                RefreshPlayerListOrder();
            }
        }

        private void SetupPlayerList()
        {
            activePlayerEntries = new Dictionary<int, PlayerEntryData>();
            // Slots are capped at four, e.g. 6 rows give 4 slots; the positions are read before
            // RefreshPlayerListOrder moves any row.
            slotPositions = new Vector3[Math.Min(data.playerEntries.Length, MAX_SLOTS_PER_PAGE)];
            // freeEntries starts with every row in array order, so the local player below takes
            // the first row.
            freeEntries = new List<PlayerEntryData>(data.playerEntries);

            for (int i = 0; i < slotPositions.Length; i++)
            {
                slotPositions[i] = data.playerEntries[i].transform.localPosition;
            }

            // Setting up local player
            PlayerEntryData localPlayerEntry = AssignEntry(playerManager.LocalPlayerActorNumber);

            string localPlayerName = playerManager.GetPlayerName(playerManager.LocalPlayerActorNumber);
            // The local player's name is cut to NAME_CUTOFF_LENGTH characters just like remote
            // names.
            localPlayerEntry.playerName.text = localPlayerName.Substring(0, Mathf.Min(localPlayerName.Length, NAME_CUTOFF_LENGTH));

            // The actual mute button
            localPlayerEntry.muteSelectable.gameObject.SetActive(true);
            // The local row's mute button toggles the local player's own mute, and its block
            // button is hidden.
            localPlayerEntry.muteSelectable.AddOnClicked(OnMuteSelfPressed);
            RefreshMuteButton(localPlayerEntry, muteManager.IsPlayerMuted(localPlayerActorNumber));
            // Additional UI element pointing to blocking
            localPlayerEntry.blockSelectable.gameObject.SetActive(false);

            // Setting up free entries
            foreach (PlayerEntryData playerEntry in freeEntries)
            {
                playerEntry.gameObject.SetActive(false);
                // Only the rows still free get the remote handlers. Each lambda captures its row
                // and reads actorNumber on click, so a reused row acts on the player it currently
                // holds.
                playerEntry.blockSelectable.AddOnClicked(() => OnBlockPlayerPressed(playerEntry));
                playerEntry.blockSelectable.gameObject.SetActive(true);
                playerEntry.muteSelectable.AddOnClicked(() => OnMuteButtonPressed(playerEntry));
                playerEntry.muteSelectable.gameObject.SetActive(true);
            }

            // Adding all the remote players that was already in the room 
            foreach (PlayerData avatar in avatarHandler.ActiveAvatars)
            {
                // Players whose avatars are already active are added here, so they are listed even
                // though they arrived before this page existed.
                if (avatar.photonView.OwnerActorNr != localPlayerActorNumber)
                {
                    AddRemotePlayer(avatar.photonView.CreatorActorNr);
                }
            }
            
            RefreshPlayerListOrder();
            
            // Dialog, invite and pagination buttons are wired once here and stay wired for the
            // page's lifetime.
            data.blockDialogConfirmSelectable.AddOnClicked(OnBlockDialogConfirmPressed);
            data.blockDialogCancelSelectable.AddOnClicked(OnBlockDialogCancelPressed);
            if (data.inviteParent != null)
            {
	            data.inviteSelectable.AddOnClicked(OnInviteButtonPressed);
            }

             //Pagination
             data.pageUpSelectable.AddOnClicked(OnPageUpPressed);
             data.pageDownSelectable.AddOnClicked(OnPageDownPressed);
        }

        private void OnPageDownPressed()
        {
            //Formula for how many pages we have is ceil(actualValue / pageSize))
            currentPage++;
            // The new page number is clamped in UpdatePagination, and the down button is only
            // shown when a later page exists.
            RefreshPlayerListOrder();
        }

        private void OnPageUpPressed()
        {
            // The up button is only shown when currentPage is above 0.
            currentPage--;
            RefreshPlayerListOrder();
        }

        private void UpdatePagination()
        {
            // The page count comes from the player manager's count, not from the number of rows in
            // activePlayerEntries.
            int playerCount = playerManager.PlayerCount;

            // E.g. 5 players give 5 / 4 = 1.25, rounded up to 2 pages. A currentPage of 2 is then
            // clamped to 1 by the line below.
            pagesCount = Mathf.CeilToInt(playerCount / (float)MAX_SLOTS_PER_PAGE);
            //Math trick 1: cast to float for CeilToInt to work
            //Math trick 2: use the playerCount to validate the currentPage index
            currentPage = Mathf.Min(pagesCount - 1, currentPage);

            // With 2 pages on page 0, only the down button shows; on page 1, only the up button.
            bool pagesButtonsVisible = pagesCount > 1;
            data.paginationButtonsRoot.SetActive(pagesButtonsVisible);

            if (pagesButtonsVisible)
            {
	            data.pageDownSelectable.gameObject.SetActive(currentPage < pagesCount - 1);
	            data.pageUpSelectable.gameObject.SetActive(currentPage > 0);
            }
        }

        private PlayerEntryData AssignEntry(int playerActorNumber)
        {
            // Takes the first free row. The List indexer throws when none is free, and
            // Dictionary.Add throws if the actor number already has a row, so the pool size limits
            // how many players can be listed.
            PlayerEntryData entry = freeEntries[0];

            freeEntries.RemoveAt(0);
            activePlayerEntries.Add(playerActorNumber, entry);

            // The row is activated at once; RefreshPlayerListOrder hides it if it is not on the
            // current page.
            entry.gameObject.SetActive(true);
            entry.actorNumber = playerActorNumber;

            return entry;
        }

        private void RefreshPlayerListOrder()
        {
            UpdatePagination();
            
            int slotIndex = 0;

            int playerCounter = 0;
            foreach (int actorNumber in activePlayerEntries.Keys)
            {
                PlayerEntryData entry = activePlayerEntries[actorNumber];

	            // Rows are counted in the dictionary's enumeration order. With currentPage 1, rows
	            // 0 to 3 are hidden and rows 4 to 7 fill slots 0 to 3.
	            if (playerCounter / MAX_SLOTS_PER_PAGE != currentPage)
                {
                    entry.gameObject.SetActive(false);
                }
                else
                {
                    entry.gameObject.SetActive(true);
                    entry.transform.localPosition = slotPositions[slotIndex];
                    slotIndex++;
                }

                playerCounter++;
            }

            if (data.inviteParent != null)
            {
	            // The invite button shows only when an integration manager exists and reports that
	            // an invite is possible.
	            if (multiplayerIntegrationManager != null && multiplayerIntegrationManager.CanInvitePlayer())
	            {
		            data.inviteParent.SetActive(true);
	            }
	            else
	            {
		            data.inviteParent.SetActive(false);
	            }
            }
        }

        private void AddRemotePlayer(int playerActorNumber)
        {
            PlayerEntryData entry = AssignEntry(playerActorNumber);
            string playerName = playerManager.GetPlayerName(playerActorNumber);
            string trimmedPlayerName = playerName.Substring(0, Mathf.Min(playerName.Length, NAME_CUTOFF_LENGTH));
            entry.playerName.text = trimmedPlayerName;
            
            // The mute and block icons start from the managers' current state for this player.
            RefreshMuteButton(entry, muteManager.IsPlayerMuted(playerActorNumber));
            RefreshBlockButton(entry);
        }

        private void RemoveRemotePlayer(int otherPlayerActorNumber)
        {
	        if (activePlayerEntries.TryGetValue(otherPlayerActorNumber, out PlayerEntryData entry))
	        {
		        // The freed row is marked EMPTY so a click on it afterwards is ignored by the
		        // handlers.
		        activePlayerEntries.Remove(otherPlayerActorNumber);
		        entry.gameObject.SetActive(false);
		        entry.actorNumber = EMPTY;
		        freeEntries.Add(entry);
	        }
        }

        private void OnMuteButtonPressed(PlayerEntryData playerEntry)
        {
            int actorNumber = playerEntry.actorNumber;

            if (actorNumber > EMPTY)
            {
                // Holds the new muted value, the opposite of the current one; the icon below
                // re-reads the manager instead of using it.
                bool wasMutedByTheUser = !muteManager.IsPlayerMuted(actorNumber);

                muteManager.SetPlayerMuted(actorNumber, wasMutedByTheUser, "MutedByManager", true);
                
                RefreshMuteButton(playerEntry, muteManager.IsPlayerMuted(actorNumber));
            }
        }

        private void OnBlockPlayerPressed(PlayerEntryData playerEntry)
        {
            if (playerEntry.actorNumber > EMPTY)
            {
                // The target is stored before EnterState, since entering BlockDialog reads it to
                // build the dialog text.
                blockDialogTarget = playerEntry.actorNumber;
                EnterState(State.BlockDialog);
            }
        }

        private void OnBlockDialogConfirmPressed()
        {
	        // Acts on the choice fixed when the dialog opened. This method does not touch the icon
	        // itself; RefreshBlockButton runs from OnPlayerBlockedUpdate.
	        if (dialogWillBlock)
	        {
		        blockManager.BlockPlayer(blockDialogTarget);
	        }
	        else
	        {
		        blockManager.UnblockPlayer(blockDialogTarget);
	        }
	        
            EnterState(State.PlayerList);
        }

        private void OnBlockDialogCancelPressed()
        {
            // Cancel goes back to the list without calling the block manager.
            EnterState(State.PlayerList);
        }

        private void OnPlayerBlockedUpdate(int targetActorNumber, bool blocked)
        {
	        // Only players with a row are refreshed; the icon is re-read from the block manager.
	        if (activePlayerEntries.TryGetValue(targetActorNumber, out PlayerEntryData entry))
	        {
		        RefreshBlockButton(entry);
	        }
        }

        private void OnMuteSelfPressed()
        {
            // Toggles the local player's mute, then colors the local row's icon from the manager's
            // resulting state.
            muteManager.SetPlayerMuted(playerManager.LocalPlayerActorNumber, !muteManager.IsPlayerMuted(playerManager.LocalPlayerActorNumber), "MutedByManager", true);
            RefreshMuteButton(activePlayerEntries[playerManager.LocalPlayerActorNumber], muteManager.IsPlayerMuted(playerManager.LocalPlayerActorNumber));
        }

        private void RefreshMuteButton(PlayerEntryData playerEntry, bool muted)
        {
            // A muted player's icon uses pressedColor, otherwise defaultColor.
            playerEntry.muteIcon.color = muted ? playerEntry.pressedColor : playerEntry.defaultColor; 
        }

        private void RefreshBlockButton(PlayerEntryData playerEntry)
        {
	        if (blockManager != null)
	        {
		        playerEntry.blockSelectable.gameObject.SetActive(true);
		        // The blocked check looks the player up by the id from GetPlayerId, while
		        // BlockPlayer and UnblockPlayer are called with the actor number.
		        bool blocked = blockManager.HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(playerEntry.actorNumber));
		        playerEntry.blockIcon.color = blocked ? playerEntry.pressedColor : playerEntry.defaultColor;
	        }
	        else
	        {
		        playerEntry.blockSelectable.gameObject.SetActive(false);
	        }
        }

        private void OnInviteButtonPressed()
        {
	        // Without an integration manager the button does nothing.
	        if (multiplayerIntegrationManager != null)
	        {
		        multiplayerIntegrationManager.ShowPlatformInvitePanel();
	        }
        }

        public void SetPageHiddenByPopup(bool hidden)
        {
	        // E.g. in BlockDialog, true enters HiddenByPopup with previousState BlockDialog; false
	        // then re-enters BlockDialog and rebuilds its text.
	        if (hidden)
	        {
		        EnterState(State.HiddenByPopup);
	        }
	        else
	        {
		        EnterState(previousState);
	        }
        }
    }
}
