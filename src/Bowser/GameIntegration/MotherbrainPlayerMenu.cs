/*
 * Builds and runs a player menu that sits on the wrist, starting from a prefab. The constructor
 * makes its own copy of the prefab and fills the header with the room, the player's name and rank,
 * and the player count. It also turns each page data object into a page controller with a side
 * button, and wires the close, exit and exit-popup buttons. ShowPage is the single place where the
 * visible page changes: it hides the old page and button, closes the exit popup, then shows the
 * new page or deactivates the whole menu. Show attaches the menu to the transform passed to
 * SetWristAttachment, Tick forwards to the visible page, and Stop removes page and event hooks.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Interaction;
using Bowser.Menus;
using InspectorToolkit;
using UnityEngine;
using Fidelity.Localization;

namespace Bowser.GameIntegration
{
    public class MotherbrainPlayerMenu : IWristMenuView
    {
        public event OnMenuHiddenHandler OnMenuHidden;
        
        /// <summary>
        /// True from any ShowPage call with a real index until the menu is closed, teleported away
        /// or hidden.
        /// </summary>
        public bool IsVisible => currentPageIndex != HIDDEN;

        private const int HIDDEN = -1;
        
        private readonly MotherbrainPlayerMenuData playerMenuData;
        private readonly Teleport teleport;
        private readonly PlayerManager playerManager;

        private IPlayerMenuTriggerHandler triggerHandler;
        
        private readonly List<IPlayerMenuPage> pages;
        private readonly List<MenuPageSideButton> pageButtons;
        
        /// <summary>
        /// Indexes the pages list, not the pageData array; the two differ when some page data had
        /// no matching page type.
        /// </summary>
        private int currentPageIndex = HIDDEN; //-1 = hidden
        /// <summary>
        /// Remembers the last page shown so that Show reopens it; SetFirstPageToShow can preset it
        /// before the first Show.
        /// </summary>
        private int latestPageIndexDisplayed = HIDDEN;

        [ShowInInspector]
        private Transform wristAttachPoint;

        public MotherbrainPlayerMenu(MotherbrainPlayerMenuData menuPrefab, 
                                     AvatarHandler avatarHandler,
                                     Teleport teleport,
                                     Settings.SettingsManager settingsManager, 
                                     PlayerManager playerManager, 
                                     MuteManager muteManager, 
                                     CameraManager cameraManager,
                                     Action exitBowser,
                                     IPlayerMenuTriggerHandler triggerHandler,
                                     DebugMenu debugMenu,
                                     BowserRoom room = null,
                                     BlockManager blockManager = null,
                                     MultiplayerIntegrationManager multiplayerIntegrationManager = null)
        {
            // The menu works on its own copy of the prefab, kept inactive until Show.
            playerMenuData = UnityEngine.Object.Instantiate(menuPrefab);
            playerMenuData.gameObject.SetActive(false);
            this.teleport = teleport;
            this.playerManager = playerManager;
            this.triggerHandler = triggerHandler;
			var locale = Locale.Instance;
			// With no room the text is cleared; otherwise it is a localized label followed by the
			// private code or the public number.
			if (room == null)
			{
				playerMenuData.roomText.text = string.Empty;
			}
			else if (room.IsPrivate)
			{
				playerMenuData.roomText.text = $"{locale.GetString("Parea/PrivateRoom")} {room.privateRoomCode}";
			} 
			else
			{
				playerMenuData.roomText.text = $"{locale.GetString("Parea/PublicRoom")} {room.publicRoomNumber}";
			}

			playerMenuData.playerNameText.text = playerManager.GetPlayerName(playerManager.LocalPlayerActorNumber);
			playerMenuData.playerRankText.text = playerManager.GetPlayerRank(playerManager.LocalPlayerActorNumber).ToString();
			// The count is filled once here and again whenever a remote player enters or leaves.
			UpdatePlayerCount();

			// OnPlayerListChanged is subscribed here and again further down, so Stop removes each
			// subscription twice to match.
			playerManager.OnRemotePlayerEnterRoom += OnPlayerListChanged;
			playerManager.OnRemotePlayerLeftRoom += OnPlayerListChanged;

			pages = new List<IPlayerMenuPage>();
			// For each entry in pages, holds the index of the pageData entry it came from, so that
			// each side button can be matched to its page.
			var pageDataIndices = new List<int>();

            for (int i = 0; i < playerMenuData.pageData.Length; i++)
            {
                // A null component matches none of the type patterns and falls to the default
                // branch.
                IPlayerMenuPageData page = playerMenuData.pageData[i].GetComponent<IPlayerMenuPageData>();

                switch (page)
                {
                    case PlayerListMenuPageData d:
                        {
                            var playerListPage = new PlayerListMenuPage(d, avatarHandler, playerManager, muteManager, debugMenu, 
                                multiplayerIntegrationManager);
                            // The block button is only offered when a block manager was passed in.
                            if (blockManager != null)
                            {
                                playerListPage.AddBlockingFeature(blockManager);
                            }
                            pages.Add(playerListPage);
                            break;
                        }
                    case TutorialMenuPageData d:
                        {
                            var tutorialPage = new TutorialMenuPage(d);
                            pages.Add(tutorialPage);
                            break;
                        }
                    case SettingsMenuPageData d:
                        {
                            var settingsPage = new SettingsMenuPage(d, settingsManager, cameraManager);
                            pages.Add(settingsPage);
                            break;
                        }
                    default:
                        {
                            // In this branch nothing is added to pages, so this page data is skipped.
                            BowserLog.LogError($"Failed to construct menu page for page data game object {playerMenuData.pageData[i]?.name}, " +
                                $"is the construction logic setup for this page type?", this);
                            // continue skips the two lines after the switch, so pageDataIndices
                            // gets no entry and stays the same length as pages.
                            continue;
                        }
                }

                pageDataIndices.Add(i);
                // Every page starts hidden; only ShowPage makes one visible.
                pages[pages.Count - 1].Hide();
            }

            pageButtons = new List<MenuPageSideButton>();
            // Needs a pageButton in the data for each page data entry, since the button of a
            // page's data entry maps to that page.
            for (int i = 0; i < pages.Count; i++)
            {
                // Copies the loop variable so that each button's lambda keeps its own index
                // instead of the loop's final value.
                int pageIndex = i;
                // Example: pageData holds a player list, an unknown type and settings, so pages
                // has two items and pageDataIndices is [0, 2]; pages[1] then gets pageButtons[2].
                var sideButton = new MenuPageSideButton(playerMenuData.pageButtons[pageDataIndices[i]], () =>
                {
                    ShowPage(pageIndex);
                });
                pageButtons.Add(sideButton);
            }

            teleport.OnPlayerTeleported += OnPlayerTeleported;

			playerManager.OnRemotePlayerEnterRoom += OnPlayerListChanged;
			playerManager.OnRemotePlayerLeftRoom += OnPlayerListChanged;

            // Closing goes through ShowPage(HIDDEN), so pages, buttons and the trigger handler are
            // updated just like any other hide.
            playerMenuData.closeSelectable.AddOnClicked(() =>
            {
                ShowPage(HIDDEN);
            });
            playerMenuData.exitSelectable.AddOnClicked(() =>
            {
                ShowExitBowserPopup(true);
            });
            
            playerMenuData.exitPopupNoSelectable.AddOnClicked(() =>
            {
                ShowExitBowserPopup(false);
            });
            // Yes calls exitBowser directly, without first closing the popup.
            playerMenuData.exitPopupYesSelectable.AddOnClicked(exitBowser);

            ShowPage(HIDDEN);
        }

        public void SetWristAttachment(Transform attachPoint)
        {
            wristAttachPoint = attachPoint;
        }

        /// <summary>
        /// Takes an index into pages; Show uses it unless a page has been displayed since.
        /// </summary>
        public void SetFirstPageToShow(int pageToDisplay)
        {
            latestPageIndexDisplayed = pageToDisplay;
        }

        private void OnPlayerTeleported(Vector3 targetPosition) 
        {
	        // Teleporting closes an open menu; a hidden menu is left alone.
	        if (currentPageIndex != HIDDEN)
	        {
		        ShowPage(HIDDEN);
	        }
        }

        private void OnPlayerListChanged(int actorNumber)
        {
	        UpdatePlayerCount();
        }

        private void UpdatePlayerCount()
        {
	        // Argument 0 is the current player count and argument 1 the maximum, e.g. "3" and "8".
	        playerMenuData.playerCountText.SetTemplateArgument(0, playerManager.PlayerCount.ToString());
	        playerMenuData.playerCountText.SetTemplateArgument(1, playerManager.MaxPlayerCount.ToString());
        }

        public void Show()
        {
            // The menu is parented to the wrist at zero offset and rotation, so SetWristAttachment
            // must have been called for it to follow the wrist.
            playerMenuData.transform.SetParent(wristAttachPoint);
            playerMenuData.transform.localPosition = Vector3.zero;
            playerMenuData.transform.localRotation = Quaternion.identity;
            playerMenuData.transform.gameObject.SetActive(true);
            // Reopens the last displayed page, or page 0 when none has been shown yet.
            if (latestPageIndexDisplayed != HIDDEN)
            {
                ShowPage(latestPageIndexDisplayed);
            }
            else
            {
                ShowPage(0);
            }
        }
        
        public void Hide()
        {
            //Hides the game object and unparents it
            playerMenuData.transform.SetParent(null);
            // ShowPage deactivates the object only if a page was showing; after that, every page
            // gets OnMenuClosed whether or not it was visible.
            ShowPage(HIDDEN);
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].OnMenuClosed();
            }
        }

        public void Tick()
        {
            if (currentPageIndex != HIDDEN)
            {
                // Only the visible page is ticked; hidden pages get no updates.
                pages[currentPageIndex].Tick();
            }
        }

        public void Stop()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Stop();
            }

            // Clearing the event drops every OnMenuHidden listener.
            OnMenuHidden = null;
            teleport.OnPlayerTeleported -= OnPlayerTeleported;
            playerManager.OnRemotePlayerEnterRoom -= OnPlayerListChanged;
            playerManager.OnRemotePlayerEnterRoom -= OnPlayerListChanged;
            playerManager.OnRemotePlayerLeftRoom -= OnPlayerListChanged;
            playerManager.OnRemotePlayerLeftRoom -= OnPlayerListChanged;
        }

        private void ShowPage(int pageToDisplayIndex)
        {
            // Asking for the page already shown does nothing, so a second ShowPage(HIDDEN) fires
            // no OnMenuHidden or trigger callbacks.
            if (currentPageIndex == pageToDisplayIndex)
            {
                //Already showing this
                return;
            }

            int lastIndex = currentPageIndex;
            if (lastIndex != HIDDEN)
            {
                //We were displaying a page previously, so hide it
                pages[lastIndex].Hide();
                // pageButtons is filled in the same order as pages, so the same index picks a
                // page's button.
                pageButtons[lastIndex].Unselect();
            }

            currentPageIndex = pageToDisplayIndex;

            if (pageToDisplayIndex != lastIndex)
            {
                // Runs after currentPageIndex has changed, so it clears the popup flag on the
                // incoming page, not on the one just hidden.
                ShowExitBowserPopup(false);
                if (pageToDisplayIndex == HIDDEN)
                {
                    // Listeners are told before the menu object is deactivated.
                    OnMenuHidden?.Invoke();
                    playerMenuData.gameObject.SetActive(false);
                    triggerHandler.OnPlayerMenuHidden(playerMenuData.transform);
                }
                else
                {
                    //Display the new page
                    latestPageIndexDisplayed = currentPageIndex;
                    // Saving latestPageIndexDisplayed just before this is what lets Show reopen
                    // this page later.
                    pages[pageToDisplayIndex].Show();
                    pageButtons[pageToDisplayIndex].Select();
                    triggerHandler.OnPlayerMenuAppear(playerMenuData.transform);
                }
            }
        }

        private void ShowExitBowserPopup(bool show)
        {
            // Only the visible page is told about the popup; with the menu hidden, only the popup
            // object is toggled.
            if (currentPageIndex != HIDDEN)
            {
                pages[currentPageIndex].SetPageHiddenByPopup(show);
            }
            // The trigger handler gets this call both when the popup opens and when it closes.
            triggerHandler.OnExitBowserPopupAppear(playerMenuData.transform);
            playerMenuData.exitPopup.SetActive(show);
        }

        public delegate void OnMenuHiddenHandler();
    }
}
