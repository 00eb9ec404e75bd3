/*
 * Drives the desktop (non-VR) lobby menu. It turns requests from LobbyMenuController into
 * visibility, tab state and UI focus for tagged GameObjects. TryInitiate must run first: it
 * collects every tagged child into per-page dictionaries, wires each button and toggle to the
 * shared button callback, and finds the child controllers. InjectContext runs after it, because it
 * relies on lobbyMenuController. Main pages, sub pages, settings and inventory tabs are switched
 * through ShowMainContent and ShowSubContent. After each switch, focus goes to the page's default
 * selectable, unless a news, error or doubles popup is open; that popup then takes focus.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.NonVR;
using Boardgame.NonVR.Save;
using Boardgame.NonVR.Ui;
using Boardgame.NonVR.Ui.Cosmetics;
using Boardgame.NonVR.Ui.Settings;
using Boardgame.Ui.LobbyMenu;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Boardgame.LevelSequence;
using static Boardgame.Ui.LobbyMenu.LobbyMenuController;

/// <summary>
/// Many ILobbyMenuView members are empty or commented as doing nothing. The desktop layout has no
/// counterpart for those VR-style controls.
/// </summary>
public class DesktopLobbyMenuView : MonoBehaviour, ILobbyMenuView
{
	public const string LocalKeyPieces = "Ui/mainMenu/play/settings/pieces";
	
	[Header("NavBar")]
	[SerializeField] private DesktopMenuToggle[] navBarTabs;
	/// <summary>
	/// The array order sets the paging order for ChangeMainContent and the value of
	/// currentMainContentIndex. It is also searched first when picking a default selection.
	/// </summary>
	[SerializeField] private MainContentDefinition[] orderedMainContentDefinitions;
	/// <summary>
	/// Pages listed only here still get a default selection. They are not part of paging, and
	/// FindMainContentIndex leaves the index at -1 for them.
	/// </summary>
	[SerializeField] private MainContentDefinition[] additionalMainContentDefinitions;
	[Header("Subviews")]
	[SerializeField] private NonVrLoadQueryViewController skirmishLoadQueryViewController;
	[SerializeField] private NonVrLoadQueryViewController hostGameLoadQueryViewController;
	[SerializeField] private NonVrMultiplayerSetupViewController hostGamePage;
	[SerializeField] private NonVrMultiplayerSetupViewController quickPlayPage;
	[SerializeField] private SubContentDefinition[] subContentDefinitions;

	[Header("Possibly Temporary")]
	[SerializeField] private GameObject[] shopPages;
	[SerializeField] private TMP_Text selectedHostAdventureText;
	[SerializeField] private TMP_Text selectedQuickPlayAdventureText;
	[SerializeField] private TMP_Text selectedHostControlText;
	[SerializeField] private TMP_Text selectedHostPrivacyText;
	[SerializeField] private TMP_Text selectedSkirmishAdventureText;
	[SerializeField] private TMP_Text selectedSkirmishPlayersText;
	[SerializeField] private TMP_Text selectedHero2Text;
	[SerializeField] private TMP_Text selectedHero3Text;
	[SerializeField] private TMP_Text selectedHero4Text;
	[SerializeField] private TMP_Text playerNameText;

	[Header("Popups, Errors, & Validation")]
	[SerializeField] private MenuPopupContextSwitcher popupContextSwitcher;
	[SerializeField] private NewsFlash.DesktopNewsFlashView newsFlashView;
	[SerializeField] private DefaultSelection newsFlashDefaultSelector;
	[SerializeField] private LocalizedText errorText;
	[SerializeField] private GameObject errorPopup;
	[SerializeField] private CanvasGroup errorPopupGroup;
	[SerializeField] private LocalizedText errorPopupText;
	[SerializeField] private DefaultSelection errorPopupDefaultSelector;
	/// <summary>
	/// Set while an error popup is on screen. SetPopupErrorText then only queues, and CloseError
	/// decides whether to show the next queued text or hide the popup.
	/// </summary>
	private bool errorPopupShown;
	[SerializeField] private GameObject doublesExplanationPopup;
	[SerializeField] private DefaultSelection doublesPopupDefaultSelector;

	[SerializeField] private NonVrButton[] multiplayerButtons;

	[Header("User Details")]
	[SerializeField] private LocalizedText accountIdLocalizedText;
	[SerializeField] private LocalizedText accountNameLocalizedText;
	
	[Header("Version Info")] 
	[SerializeField] private GameObject normalVersionInfoHolder;
	[SerializeField] private VersionInfo[] versionInfos;
	
	[Header("Demo Version")]
	[SerializeField] private GameObject demoVersionInfoHolder;
	
	[SerializeField] private TMP_Text wishlistLinkText;

	private GameContext gameContext;
	private DesktopMenuButton[] buttons;
	private DesktopMenuToggle[] toggles;
	private Action<LobbyMenu.ButtonId> buttonCallback;
	private JoinGamePageNumpadController joinGamePage;
	private LobbyMenuController lobbyMenuController;

	/// <summary>
	/// Pages listed here are skipped when paging with ChangeMainContent.
	/// </summary>
	private List<MenuContent> disabledMainContent = new List<MenuContent>();
	/// <summary>
	/// FIFO of pending popup messages. Index 0 is shown next and removed as soon as it is
	/// displayed.
	/// </summary>
	private List<string> errorPopupTextQueue = new List<string>();

	private NonVrProgressBarController progressionViewController;
	private NonVrCosmeticsViewController inventoryViewController;
	private NonVrSettingsViewController settingsViewController;


	/// <summary>
	/// Index of currentMainContent in orderedMainContentDefinitions, or -1 when the page is not in
	/// that array.
	/// </summary>
	private int currentMainContentIndex;
	private MenuContent currentMainContent = MenuContent.Play;
	/// <summary>
	/// Compared against MenuContent.Error when Back is pressed, so leaving an error page can
	/// restore the sub page beneath it.
	/// </summary>
	private LobbyMenuController.MenuContent previousMainContent = MenuContent.Play;
	
	private LobbyMenuController.ShopSubContent currentShopSubContent;
	private LobbyMenuController.MenuSubContent currentSubPage;
	private LobbyMenuController.MenuSubContent previousSubPage;

	/// <summary>
	/// Null-safe wrapper around the settings controller. Without one, the getter reports None and
	/// the setter is silently ignored.
	/// </summary>
	private LobbyMenuController.SettingsSubContent CurrentSettingsSubContent
	{
		get
		{
			if(settingsViewController != null)
			{
				return settingsViewController.GetCurrentSubContent();
			}

			return LobbyMenuController.SettingsSubContent.None;
		}
		set
		{
			if(settingsViewController != null)
			{
				settingsViewController.SetCurrentSubContent(value);
			}
		}
	}

	/// <summary>
	/// Derived each time from the inventory controller rather than stored. Only None or Items is
	/// ever reported.
	/// </summary>
	private LobbyMenuController.InventorySubContent CurrentInvSubContent
	{
		get
		{
			if(!inventoryViewController.IsViewingSubContent())
			{
				return LobbyMenuController.InventorySubContent.None;
			}

			return LobbyMenuController.InventorySubContent.Items;
		}
	}


	private void Awake()
	{
		bool isDemoVersion = false;
		normalVersionInfoHolder.SetActive(!isDemoVersion);
		demoVersionInfoHolder.SetActive(isDemoVersion);
	}

	/// <summary>
	/// False until TryInitiate has found a progress bar controller. Unity's object bool check
	/// covers both the unassigned and destroyed cases.
	/// </summary>
	public bool IsProgressionPopupOpen
	{
		get
		{
			if (!progressionViewController) return false;
			return progressionViewController.IsEquipPageOpen;
		}
	}

	public bool IsErrorPopupOpen => errorPopupShown;

	public bool IsDoublesExplanationPopupOpen => doublesExplanationPopup.activeInHierarchy;

	// The desktop menu has no dread buttons.
	public int NumDreadButtons => 0;

	/// <summary>
	/// Empty body: this view keeps no per-button dread state to populate.
	/// </summary>
	public void PopulateDreadButton(int index, DreadLevelsData dreadDTO, GameConfigType configType)
	{
		
	}

	public void SetAccountDetails(string accountId, string accountName)
	{
		accountIdLocalizedText.SetTemplateArgument(0, accountId);
		accountNameLocalizedText.SetTemplateArgument(0, accountName);
	}

	/// <summary>
	/// OnButtonCallback is chained after the supplied delegate. Every button click first reaches
	/// the controller's handler, then this view's own Back and CloseError handling.
	/// </summary>
	public void SetButtonCallBack(Action<LobbyMenu.ButtonId> callback)
	{
		buttonCallback = callback;
		buttonCallback += OnButtonCallback;
	}

	public void SetDreadButtonCallback(Action<int, GameConfigType> selectDreadCallback)
	{

	}
	
	/// <summary>
	/// Every version info link gets the same callback, so any of them opens the news.
	/// </summary>
	public void SetNewsButtonCallback(Action callback)
	{
		for (int index = 0, n = versionInfos.Length; index < n; index++)
		{
			versionInfos[index].link.AssignClickCallback(callback);
		}
	}
	
	/// <summary>
	/// A true state means the news has been read, so each unread marker is hidden; false shows them
	/// all.
	/// </summary>
	public void ShowNewsReadState(bool state)
	{
		for (int index = 0, n = versionInfos.Length; index < n; index++)
		{
			VersionInfo v = versionInfos[index];
			GameObject go = v.unreadNewsMarker;
			go.SetActive(!state);
		}
	}

	/// <summary>
	/// Writes straight to the inline error label. Unlike SetPopupErrorText, this text is neither
	/// queued nor animated.
	/// </summary>
	public void SetErrorText(string text)
	{
		errorText.ShowRawText(text);
	}
	
	/// <summary>
	/// Messages arriving while a popup is visible wait in the queue. For example, two errors in a
	/// row: the first shows at once, the second waits for CloseError.
	/// </summary>
	public void SetPopupErrorText(string text)
	{
		errorPopupTextQueue.Add(text);

		if (!errorPopupShown)
		{
			TryShowNextErrorPopup();
		}
	}

	private const float popupMoveDistance = 20.0f;
	private const float popupTransitionTime = 0.2f;
	/// <summary>
	/// Pops the oldest queued message into the popup and plays its entry animation. It returns
	/// false when the queue is empty, which CloseError takes as the signal to hide the popup.
	/// </summary>
	private bool TryShowNextErrorPopup()
	{
		if (errorPopupTextQueue.Count > 0)
		{
			errorPopupShown = true;
			errorPopupText.ShowRawText(errorPopupTextQueue[0]);
			errorPopupTextQueue.RemoveAt(0);
			// The group is first moved up by popupMoveDistance and made transparent. The two
			// tweens then slide it to local Y 0 and fade it in over popupTransitionTime, 0.2
			// seconds.
			errorPopupGroup.transform.localPosition += Vector3.up * popupMoveDistance;
			errorPopupGroup.alpha = 0f;
			errorPopup.SetActive(true);
			LeanTween.moveLocalY(errorPopupGroup.gameObject, 0f, popupTransitionTime);
			LeanTween.alphaCanvas(errorPopupGroup, 1f, popupTransitionTime);
			// Focus is re-applied so that TrySelectPopup moves it onto the error popup's default
			// selectable.
			SelectFirstSubOrMainContentItem();
			return true;
		}
		return false;
	}

	public void SetDoublesExplanationPopupVisiblity(bool visible)
	{
		doublesExplanationPopup.SetActive(visible);
		SelectFirstSubOrMainContentItem();
	}

	/// <summary>
	/// Selection is only refreshed when the switcher reports that the context actually changed.
	/// </summary>
	public void SetWhetherInPopupContext(bool inPopupContext)
	{
		if (popupContextSwitcher.TrySetWhetherInPopupContext(inPopupContext))
		{
			SelectFirstSubOrMainContentItem();
		}
	}

	public void SetMusicVolText(string text)
	{
		// Does nothing
	}

	public void SetRoomCode(string s)
	{
		
	}

	public void SetSelectedDread(string title, string description)
	{
		
	}

	public void SetSoundVolText(string text)
	{
		// Does nothing
	}

	public void UpdateBasementStateText(bool useAR, bool showBasement)
	{
		// Does nothing
	}

	public void UpdateToggleTableTiltButton(bool isToggledOn)
	{
		// Does nothing
	}

	public void UpdateToggleUseVignetteButton(bool isToggledOn)
	{
		// Does nothing
	}

	public void UpdateToggleCrossplayButton(bool isToggledOn)
	{
		// Does nothing
	}

	public void SetVersionText(string text)
	{
		// Does nothing
	}

	public void SetVoiceVolText(string text)
	{
		// Does nothing
	}

	public void SetSelectedLanguageText(string text, string locale)
	{
		// Does nothing
	}

	public void SetSelectedHostAdventureText(string text)
	{
		if (selectedHostAdventureText != null)
		{
			selectedHostAdventureText.text = text;
		}
	}

	public void SetSelectedHostControlText(string text)
	{
		if (selectedHostControlText != null)
		{
			selectedHostControlText.text = text;
		}
	}

	public void PopSelectedHostControlText()
	{
		
	}

	public void SetSelectedHostPrivacyText(string text)
	{
		if (selectedHostPrivacyText != null)
		{
			selectedHostPrivacyText.text = text;
		}
	}

	public void PopSelectedHostPrivacyText()
	{
		
	}

	public void PopSelectedSavePrivacyText()
	{

	}

	public void SetSelectedSkirmishAdventureText(string text)
	{
		if (selectedSkirmishAdventureText != null)
		{
			selectedSkirmishAdventureText.text = text;
		}
	}

	public void SetSelectedSkirmishPlayersText(string text)
	{
		if (selectedSkirmishPlayersText != null)
		{
			selectedSkirmishPlayersText.text = text;
		}
	}

	public void SetSelectedHero2Text(string text)
	{
		if (selectedHero2Text != null)
		{
			selectedHero2Text.text = text;
			// The great-grandparent holds the whole hero row. An empty name hides that row, and
			// any other text shows it. The same rule holds for heroes 3 and 4.
			selectedHero2Text.transform.parent.parent.parent.gameObject.SetActive(text != "");
		}
	}

	public void SetSelectedHero3Text(string text)
	{
		if (selectedHero3Text != null)
		{
			selectedHero3Text.text = text;
			selectedHero3Text.transform.parent.parent.parent.gameObject.SetActive(text != "");
		}
	}

	public void SetSelectedHero4Text(string text)
	{
		if (selectedHero4Text != null)
		{
			selectedHero4Text.text = text;
			selectedHero4Text.transform.parent.parent.parent.gameObject.SetActive(text != "");
		}
	}

	/// <summary>
	/// Tab indices follow the fixed order Play, Progression, Inventory, Shop, Help, Settings,
	/// QuitGame. Any other content returns early and leaves the tab toggles as they were.
	/// </summary>
	public void ShowActiveNavButton(MenuContent content)
	{
		switch (content)
		{
			case MenuContent.Play:
				CurrentlySelectedTab(0);
				break;
			case MenuContent.Progression:
				CurrentlySelectedTab(1);
				break;
			case MenuContent.Inventory:
				CurrentlySelectedTab(2);
				break;
			case MenuContent.Shop:
				CurrentlySelectedTab(3);
				break;
			case MenuContent.Help:
				CurrentlySelectedTab(4);
				break;
			case MenuContent.Settings:
				CurrentlySelectedTab(5);
				break;
			case MenuContent.QuitGame:
				CurrentlySelectedTab(6);
				break;
			default:
				return;
		}
	}

	/// <summary>
	/// The order matters. The old page and any open sub page or tab are closed before the new page
	/// is shown, then the index, focus and nav tab are updated to match. A QuitGame request on a
	/// platform that disallows it returns before anything is hidden, so the current page stays
	/// intact.
	/// </summary>
	public void ShowMainContent(MenuContent mainContent)
	{
		if (mainContent == MenuContent.QuitGame && !CanShowQuitGameView())
		{
			return;
		}

		ClearCurrentSelection();
		
		if(currentMainContent != MenuContent.None)
		{
			ToggleMainContent(currentMainContent, false);
		}

		// An open JoinGame sub page is left as it is when the main page changes.
		if (currentSubPage != MenuSubContent.JoinGame && currentSubPage != MenuSubContent.None)
		{
			ShowSubContent(MenuSubContent.None, false);
		}

		if(CurrentInvSubContent != LobbyMenuController.InventorySubContent.None)
		{
			ShowInventorySubContentTab(LobbyMenuController.InventorySubContent.None, false);
		}

		if(CurrentSettingsSubContent != LobbyMenuController.SettingsSubContent.None)
		{
			ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None, false);
		}

		// Uses lobbyMenuController, so this cannot run before TryInitiate has assigned it.
		lobbyMenuController.progressBarController.UpdateRankDisplayFromSavedRank();

		ToggleMainContent(mainContent, true);
		previousMainContent = currentMainContent;
		currentMainContent = mainContent;
		FindMainContentIndex();
		SelectFirstMainContentItem();
		ShowActiveNavButton(currentMainContent);
	}

	// Forcibly remove the current simulated selection before exiting a menu, in case the input didn't register
	// as it animated, or a menu element otherwise didn't get the chance to deselect it. If it's the wrong
	// element, this won't have any effect, since if our desired next selection has been selected already, it'll
	// stick when we call SelectFirstMainContentItem.
	private void ClearCurrentSelection()
	{
		// Though we're clearing the simulated selection, Unity's actual current selected object might still be
		// there, and isn't cleared when we do this. Make sure we only clear it if it's active.
		NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
	}

	public LobbyMenuController.MenuContent GetMainContent()
	{
		return currentMainContent;
	}
	
	/// <summary>
	/// Linear search, because the page-to-index mapping exists only as the inspector array order.
	/// </summary>
	private void FindMainContentIndex()
	{
		for (int index = 0, n = orderedMainContentDefinitions.Length; index < n; index++)
		{
			if (currentMainContent == orderedMainContentDefinitions[index].pageContent)
			{
				currentMainContentIndex = index;
				return;
			}
		}
		
		currentMainContentIndex = -1;
	}

	/// <summary>
	/// No focus is set when the current navigation style needs no initialized selection, or while a
	/// sub page is open. The sub page handles its own focus through SelectFirstSubContentItem.
	/// </summary>
	private void SelectFirstMainContentItem()
	{
		if(!NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection() 
			|| currentSubPage != MenuSubContent.None)
		{
			return;
		}
		if (TrySelectPopup())
		{
			return;
		}
		// The ordered definitions are searched before the additional ones. The first match wins,
		// even when it has no DefaultSelection.
		for (int index = 0, n = orderedMainContentDefinitions.Length; index < n; index++)
		{
			MainContentDefinition main = orderedMainContentDefinitions[index];
			if (currentMainContent == main.pageContent)
			{
				if (main.defaultSelectableFinder != null)
				{
					main.defaultSelectableFinder.ApplyDefaultSelectable();
				}
				return;
			}
		}

		for (int index = 0, n = additionalMainContentDefinitions.Length; index < n; index++)
		{
			MainContentDefinition main = additionalMainContentDefinitions[index];
			if (currentMainContent == main.pageContent)
			{
				if (main.defaultSelectableFinder != null)
				{
					main.defaultSelectableFinder.ApplyDefaultSelectable();
				}
				return;
			}
		}
	}

	/// <summary>
	/// Priority is news flash, then error popup, then doubles explanation. Only the first open one
	/// receives focus.
	/// </summary>
	private bool TrySelectPopup()
	{
		// Not checking base.isActive* due to this being called while the main menu is transitioning.
		if (newsFlashView.isActiveAndEnabled)
		{
			newsFlashDefaultSelector.ApplyDefaultSelectable();
			return true;
		}
		if (IsErrorPopupOpen)
		{
			errorPopupDefaultSelector.ApplyDefaultSelectable();
			return true;
		}
		if (IsDoublesExplanationPopupOpen)
		{
			doublesPopupDefaultSelector.ApplyDefaultSelectable();
			return true;
		}

		return false;
	}

	public LobbyMenuController.MenuSubContent GetSubContent()
	{
		return currentSubPage;
	}

	public LobbyMenuController.InventorySubContent GetInventorySubContent()
	{
		return CurrentInvSubContent;
	}

	public LobbyMenuController.SettingsSubContent GetSettingsSubContent()
	{
		return CurrentSettingsSubContent;
	}

	private Dictionary<MenuContent, List<LobbyMenuContentTag>> pageItems = new Dictionary<MenuContent, List<LobbyMenuContentTag>>();
	
	/// <summary>
	/// Contents with no tagged items have no dictionary entry, and the call is then a no-op.
	/// </summary>
	private void ToggleMainContent(MenuContent content, bool active)
	{
		if(pageItems.TryGetValue(content, out List<LobbyMenuContentTag> subList))
		{
			for(int index = 0; index < subList.Count; ++index)
			{
				subList[index].gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Only a HostGame page with its own sub page open counts as blocking. Back is then routed to
	/// TryExitSubContent to step back one level.
	/// </summary>
	public bool IsSubContentBlockingExit()
	{
		if (currentSubPage == MenuSubContent.HostGame && hostGamePage.IsSubPageOpen()) return true;
		return false;
	}

	private Dictionary<MenuSubContent, List<LobbyMenuSubContentTag>> subPageItems = new Dictionary<MenuSubContent, List<LobbyMenuSubContentTag>>();
	/// <summary>
	/// Holds the items activated by the last successful ShowSubContent so that the next call can
	/// deactivate exactly those.
	/// </summary>
	private List<LobbyMenuSubContentTag> currentSubPageItems = new List<LobbyMenuSubContentTag>();

	/// <summary>
	/// Nothing happens, not even a change to currentSubPage, when no item is tagged with the
	/// requested sub content. ShowSubContent(MenuSubContent.None) therefore only closes pages if
	/// something is tagged None.
	/// </summary>
	public void ShowSubContent(MenuSubContent subContent, bool isUserInput = true)
	{
		ClearCurrentSelection();
		if(subPageItems.TryGetValue(subContent, out List<LobbyMenuSubContentTag> subList))
		{
			previousSubPage = currentSubPage;
			currentSubPage = subContent;
			for(int index = 0; index < currentSubPageItems.Count; ++index)
			{
				currentSubPageItems[index].gameObject.SetActive(false);
			}
			currentSubPageItems.Clear();
			for(int index = 0; index < subList.Count; ++index)
			{
				subList[index].gameObject.SetActive(true);
				currentSubPageItems.Add(subList[index]);
			}
			SelectFirstSubContentItem();
		}
	}

	/// <summary>
	/// Steps back one level inside the current sub page when it has internal state to undo. Returns
	/// true only when the sub page itself was closed.
	/// </summary>
	public bool TryExitSubContent()
	{
		bool tookActionToExit = false;
		
		switch (currentSubPage)
		{
			case MenuSubContent.Skirmish:
				if (!skirmishLoadQueryViewController.InTopLevelQueryState)
				{
					skirmishLoadQueryViewController.ReturnToQueryState();
				}
				else
				{
					ShowSubContent(MenuSubContent.None);
					tookActionToExit = true;
				}
				break;
			case MenuSubContent.HostGame:
				if (hostGamePage.IsSubPageOpen())
				{
					hostGamePage.StepBackSelection();
				}
				else if (!hostGameLoadQueryViewController.InTopLevelQueryState)
				{
					hostGameLoadQueryViewController.ReturnToQueryState();
				}
				else
				{
					ShowSubContent(MenuSubContent.None);
					tookActionToExit = true;
				}
				break;
			case MenuSubContent.QuickPlay:
				if (quickPlayPage.IsAdventureChosen())
				{
					// step back to adventure slection
					quickPlayPage.StepBackSelection();
				}
				else
				{
					// exit all together
					ShowSubContent(MenuSubContent.None);
					tookActionToExit = true;
				}
				break;
			// Each Back removes one room-code digit. For example, with two digits entered, the
			// first two presses delete digits and the third, finding none left, closes the page.
			case MenuSubContent.JoinGame:
				if(!joinGamePage.TryDeleteLastRoomCodeNumber())
				{
					ShowSubContent(MenuSubContent.None);
					tookActionToExit = true;
				}
				break;
			default:
				ShowSubContent(MenuSubContent.None);
				tookActionToExit = true;
				break;
		}

		return tookActionToExit;
	}

	/// <summary>
	/// SetDoublesExplanationPopupVisiblity already re-applies focus, so focus is refreshed twice
	/// here.
	/// </summary>
	public void HidePopups()
	{
		if (currentMainContent == MenuContent.Progression)
		{
			progressionViewController.HideEquipPage();
		}
		SetDoublesExplanationPopupVisiblity(false);
		SelectFirstSubOrMainContentItem();
	}

	/// <summary>
	/// Unlike the main-content version, this runs even while a sub page is open. It only stops
	/// early for navigation styles that need no initialized selection.
	/// </summary>
	private void SelectFirstSubContentItem()
	{
		if (!NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
		{
			return;
		}
		if (TrySelectPopup())
		{
			return;
		}
		for (int index = 0, n = subContentDefinitions.Length; index < n; index++)
		{
			SubContentDefinition sub = subContentDefinitions[index];
			if (currentSubPage == sub.subPageContent && sub.defaultSelectableFinder != null)
			{
				sub.defaultSelectableFinder.ApplyDefaultSelectable();
				break;
			}
		}
	}
	
	private void SelectFirstSubOrMainContentItem()
	{
		// Not checking base.isActive* to avoid spurious double selection while the main menu isn't active yet.
		if (!isActiveAndEnabled)
		{
			return;
		}
		if (currentSubPage != MenuSubContent.None)
		{
			SelectFirstSubContentItem();
		}
		else
		{
			SelectFirstMainContentItem();
		}
	}

	/// <summary>
	/// Asking for the tab that is already current returns before any page switch. This also covers
	/// None when no settings controller exists.
	/// </summary>
	public void ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent settingsSubContent, bool isUserInput = true)
	{
		if(settingsSubContent == CurrentSettingsSubContent)
		{
			return;
		}

		switch(settingsSubContent)
		{
			case LobbyMenuController.SettingsSubContent.SettingsHostGame:
				ShowSubContent(MenuSubContent.HostGame);
				break;
			case LobbyMenuController.SettingsSubContent.SettingsQuickPlay:
				ShowSubContent(MenuSubContent.QuickPlay);
				break;
			case LobbyMenuController.SettingsSubContent.SettingsSkirmish:
				ShowSubContent(MenuSubContent.Skirmish);
				// The skirmish setup view is reset after its page is shown, so each entry starts
				// from a fresh state.
				lobbyMenuController.skirmishSetupView.ResetView();
				break;
			default:
				break;
		}

		CurrentSettingsSubContent = settingsSubContent;
	}

	/// <summary>
	/// Only None and Items change anything. The tab state is read back from the inventory
	/// controller, so nothing is stored here.
	/// </summary>
	public void ShowInventorySubContentTab(LobbyMenuController.InventorySubContent inventorySubContent, bool isUserInput = true)
	{
		if(inventorySubContent == CurrentInvSubContent)
		{
			return;
		}

		switch (inventorySubContent)
		{
			case LobbyMenuController.InventorySubContent.None:
				inventoryViewController.CloseSubContent();
				break;
			case LobbyMenuController.InventorySubContent.Items:
				inventoryViewController.ShowSelectedSubContent();
				break;
			default:
				break;
		}
	}

	private void InternalButtonClickCallback(LobbyMenu.ButtonId buttonId)
	{
		buttonCallback?.Invoke(buttonId);
	}

	/// <summary>
	/// This must run before any other member that uses the tag dictionaries or child controllers.
	/// GetComponentsInChildren is passed true, so inactive children are collected too.
	/// </summary>
	public void TryInitiate()
	{
		InitDefaultTab(0);
		buttons = gameObject.GetComponentsInChildren<DesktopMenuButton>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			// The id is copied into a variable declared inside the loop. Each lambda then captures
			// its own button's id rather than a shared one.
			LobbyMenu.ButtonId buttonId = buttons[i].buttonId;
			buttons[i].clickCallback = () => InternalButtonClickCallback(buttonId);
		}
		
		toggles = gameObject.GetComponentsInChildren<DesktopMenuToggle>(true);
		for (int i = 0; i < toggles.Length; i++)
		{
			LobbyMenu.ButtonId buttonId = toggles[i].buttonId;
			toggles[i].clickCallback = () => InternalButtonClickCallback(buttonId);
		}
        
		// Every tagged page item is grouped by its tag and deactivated. After this pass,
		// ShowMainContent alone decides what is visible.
		LobbyMenuContentTag[] contentItems = gameObject.GetComponentsInChildren<LobbyMenuContentTag>(true);
		for (int i = 0, n = contentItems.Length; i < n; ++i)
		{
			MenuContent contentTag = contentItems[i].contentTag;
			if(!pageItems.ContainsKey(contentTag))
			{
				pageItems[contentTag] = new List<LobbyMenuContentTag>();
			}
			pageItems[contentTag].Add(contentItems[i]);
			contentItems[i].gameObject.SetActive(false);
		}
		LobbyMenuSubContentTag[] subContentItems = gameObject.GetComponentsInChildren<LobbyMenuSubContentTag>(true);
		for(int i = 0, n = subContentItems.Length; i < n; ++i)
		{
			MenuSubContent subContentTag = subContentItems[i].subContentTag;
			if(!subPageItems.ContainsKey(subContentTag))
			{
				subPageItems[subContentTag] = new List<LobbyMenuSubContentTag>();
			}
			subPageItems[subContentTag].Add(subContentItems[i]);
			subContentItems[i].gameObject.SetActive(false);
		}
		
		// Called before lobbyMenuController is assigned. This works because ShowSubContent and the
		// focus code it reaches do not use that field.
		ShowSubContent(MenuSubContent.None);
		joinGamePage = GetComponentInChildren<JoinGamePageNumpadController>(true);
		joinGamePage.RoomCodeChanged += OnRoomCodeChanged;
		lobbyMenuController = GetComponent<LobbyMenuController>();
		progressionViewController = GetComponentInChildren<NonVrProgressBarController>(true);
		inventoryViewController = GetComponentInChildren<NonVrCosmeticsViewController>(true);
		settingsViewController = GetComponentInChildren<NonVrSettingsViewController>(true);

		if(settingsViewController != null)
		{
			settingsViewController.InitializeLanguages(lobbyMenuController);
		}

		// The selection-reset event is subscribed only on non-VR platforms.
		if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
		{
			NonVrInput.Instance.NavigationStyleResetsSelection += ForceResetUiSelection;
		}
	}

	/// <summary>
	/// While a sub page is open, that page keeps its current focus.
	/// </summary>
	private void ForceResetUiSelection()
	{
		if (currentSubPage == MenuSubContent.None)
		{
			SelectFirstMainContentItem();
		}
	}
	
	public void OnWishlistLinkClicked()
	{
		MotherbrainSteamUtils.OpenSteamAppAndShowDemeoPCPage();
	}

	private void OnButtonCallback(LobbyMenu.ButtonId id)
	{
		switch (id)
		{
			// When leaving an error page, the current sub page is re-shown, which re-activates its
			// items and focus instead of closing it. Otherwise Back either steps back within a
			// blocking HostGame page or closes the sub page.
			case LobbyMenu.ButtonId.Back:
				if(currentMainContent == LobbyMenuController.MenuContent.Error 
				   || previousMainContent == LobbyMenuController.MenuContent.Error)
				{
					ShowSubContent(currentSubPage);
				}
				else if (IsSubContentBlockingExit())
				{
					TryExitSubContent();
				}
				else
				{
					ShowSubContent(MenuSubContent.None);
				}
				break;
			case LobbyMenu.ButtonId.CloseError:
				// The popup is only hidden once the queue is empty. Each CloseError press with
				// messages still waiting swaps in the next one instead.
				if (!TryShowNextErrorPopup())
				{
					errorPopupShown = false;
					errorPopup.SetActive(false);
					SelectFirstSubOrMainContentItem();
				}
				break;
		}
	}

	private void InitDefaultTab(int defaultID)
	{
		if(defaultID < navBarTabs.Length)
		{
			navBarTabs[defaultID].Select();
		}
	}

	/// <summary>
	/// An out-of-range tabID turns every tab off.
	/// </summary>
	private void CurrentlySelectedTab(int tabID)
	{
		for(int i = 0; i < navBarTabs.Length; i++)
		{
			navBarTabs[i].isOn = (i == tabID);
		}
	}

	/// <summary>
	/// Any delta is clamped to a single step, and the index wraps through the ends while skipping
	/// disabled pages. For example, with 7 pages and index 0, a delta of -1 gives (0 + 7 - 1) % 7 =
	/// 6, and a delta of 3 moves only to 1.
	/// </summary>
	public void ChangeMainContent(int pageDelta)
	{
		int direction = Mathf.Clamp(pageDelta,-1,1);
		int n = orderedMainContentDefinitions.Length;
		int nextMainContentIndex = currentMainContentIndex;
		bool findIndex = true;
		while(findIndex)
		{
			// pos modulo to wrap negative values
			nextMainContentIndex = (nextMainContentIndex + n + direction) % n;
			if(!disabledMainContent.Contains(orderedMainContentDefinitions[nextMainContentIndex].pageContent))
			{
				findIndex = false;
			}
		}
		
		MenuContent nextMainContent = orderedMainContentDefinitions[nextMainContentIndex].pageContent;
		ShowMainContent(nextMainContent);
		ShowActiveNavButton(nextMainContent);
	}

	public void EnableJoinGameButton(bool enabled)
	{
		joinGamePage.EnableJoinButton(enabled);
	}

	void ILobbyMenuView.ShowInventorySubContentTab(LobbyMenuController.InventorySubContent content)
	{
		ShowInventorySubContentTab(content);
	}

	/// <summary>
	/// shopPages must hold at least two entries: index 0 is shown for None and index 1 for
	/// Something. A repeated request returns early.
	/// </summary>
	void ILobbyMenuView.ShowShopSubContentTab(LobbyMenuController.ShopSubContent content)
	{
		if(currentShopSubContent == content)
		{
			return;
		}

		switch (content)
		{
			case LobbyMenuController.ShopSubContent.None:
				shopPages[1].SetActive(false);
				shopPages[0].SetActive(true);
				break;
			case LobbyMenuController.ShopSubContent.Something:
				shopPages[0].SetActive(false);
				shopPages[1].SetActive(true);
				break;
		}

		currentShopSubContent = content;
	}

	private void OnRoomCodeChanged(string roomCode)
	{
		lobbyMenuController.SetRoomCode(roomCode);
	}

	public void HideView()
	{

	}

	public void ShowView()
	{
		
	}

	public void SetSelectedQuickPlayAdventureText(string text)
	{
		if (selectedQuickPlayAdventureText != null)
		{
			selectedQuickPlayAdventureText.text = text;
		}
	}

	public void SetSelectedSaveControlText(string text)
	{
		
	}

	public void SetSelectedSavePrivacyText(string text)
	{
		
    }

	public void SetSavePrivacyArrowsActive(bool active)
	{
		
	}

	public void SetSelectedSaveSlotMetaDataText(SaveFileMetaDataCollector metaDataCollector, int saveSlot, bool showPrivacy)
	{
		
	}

	/// <summary>
	/// Needs both gameContext and playerNameText, so it is first called from InjectContext.
	/// </summary>
	public void UpdateUserName()
	{
		playerNameText.text = gameContext.playerDataController.GetPlayerNickName();
	}

	/// <summary>
	/// Uses lobbyMenuController, so it must come after TryInitiate. Both load query controllers
	/// share OnLoadSaveSlot as their load callback.
	/// </summary>
	public void InjectContext(GameContext gameContext)
	{
		this.gameContext = gameContext;
		UpdateUserName();
		lobbyMenuController.skirmishSetupView.InjectContext(gameContext);
		lobbyMenuController.hostSetupView.InjectContext(gameContext);
		lobbyMenuController.quickplaySetupView.InjectContext(gameContext);
		if(settingsViewController != null)
		{
			settingsViewController.InjectContext(gameContext);
		}

		var saveGameManager = gameContext.saveGameManagerHolder;
		Action<int> loadCallback = OnLoadSaveSlot;
		Action<GameType> gameTypeCallback = lobbyMenuController.SetAdventureType;
		
		lobbyMenuController.hostSetupView.SetAdventureSelectedCallback(gameTypeCallback);
		lobbyMenuController.quickplaySetupView.SetAdventureSelectedCallback(gameTypeCallback);
		lobbyMenuController.skirmishSetupView.SetAdventureSelectedCallback(gameTypeCallback);
		
		Action<ControlType> controlTypeCallback = lobbyMenuController.SetControlType;
		lobbyMenuController.hostSetupView.SetControlTypeSelectedCallback(controlTypeCallback);
		
		skirmishLoadQueryViewController.Initialize(saveGameManager, loadCallback);
		hostGameLoadQueryViewController.Initialize(saveGameManager, loadCallback);

		// Every ShowInDemoBase child, inactive ones included, applies its own demo configuration
		// rule.
		ShowInDemoBase[] showInDemos = GetComponentsInChildren<ShowInDemoBase>(true);
		DemoVersionConfiguration demoConfig = gameContext.demoVersionConfig;
		for (int index = 0, n = showInDemos.Length; index < n; index++)
		{
			showInDemos[index].ShowForDemo(demoConfig);
		}
	}
	
	/// <summary>
	/// Loads the slot, then resumes it in the matching mode. Single-player saves start locally, and
	/// any other save hosts a game with the saved adventure and control type. Nothing happens when
	/// loading leaves no active save.
	/// </summary>
	private void OnLoadSaveSlot(int saveSlot)
	{
		var saveGameManager = gameContext.saveGameManagerHolder.instance;
		saveGameManager.LoadFromSlot(saveSlot);
		BaseSaveGame saveGame = saveGameManager.activeSave;
		if (saveGame == null)
		{
			return;
		}

		LevelSequence levelSequence = saveGame.LevelSequence;
		GameType gameType = levelSequence.gameType;
		ControlType controlType = levelSequence.controlType;

		if (levelSequence.IsSinglePlayer)
		{
			// This defaultSelectedCharacterData shouldn't be used, but we guard against nulls, just in case.
			CharacterSelectData[] defaultSelectedCharacterData = new CharacterSelectData[4];
			lobbyMenuController.StartSinglePlayer(defaultSelectedCharacterData, gameType, true);
		}
		else
		{
			lobbyMenuController.HostGame(false, gameType, controlType, true);
		}
	}

	/// <summary>
	/// The same adventure type is pushed into all three setup views so they stay in step. Control
	/// type only exists on the host view.
	/// </summary>
	public void SetSelectedAdventureType(GameType gameType)
	{
		lobbyMenuController.skirmishSetupView.SetSelectedSkirmishAdventureType(gameType);
		lobbyMenuController.hostSetupView.SetSelectedAdventureType(gameType);
		lobbyMenuController.quickplaySetupView.SetSelectedAdventureType(gameType);
	}

	public void SetSelectedControlType(ControlType controlType)
	{
		lobbyMenuController.hostSetupView.SetSelectedControlType(controlType);
	}


	/// <summary>
	/// The warning is appended to every version text, including the copies not shown on screen.
	/// </summary>
	public void AppendValidationWarning(string warningIfInvalid)
	{
		for (int index = 0, n = versionInfos.Length; index < n; index++)
		{
			versionInfos[index].text.AppendToVersion(warningIfInvalid);
		}
	}

	/// <summary>
	/// Despite the name, this only toggles whether the multiplayer buttons are interactable; they
	/// stay visible.
	/// </summary>
	public void SetMultiplayerVisiblityState(bool state)
	{
		for (int index = 0, n = multiplayerButtons.Length; index < n; index++)
		{
			multiplayerButtons[index].interactable = state;
		}
	}

	[Serializable]
	public struct MainContentDefinition
	{
		public MenuContent pageContent;
		public DefaultSelection defaultSelectableFinder;
	}
	
	[Serializable]
	public struct SubContentDefinition
	{
		public MenuSubContent subPageContent;
		public DefaultSelection defaultSelectableFinder;
	}

	[Serializable]
	public struct VersionInfo
	{
		public VersionText text;
		public TextLinkController link;
		public GameObject unreadNewsMarker;
	}

	/// <summary>
	/// Returns false only for the NonVrPlayStation5 platform. There, ShowMainContent ignores
	/// QuitGame requests and the current page stays shown.
	/// </summary>
	private bool CanShowQuitGameView()
	{
		return MotherbrainGlobalVars.SelectedPlatform != MotherbrainPlatform.NonVrPlayStation5;
	}
}
