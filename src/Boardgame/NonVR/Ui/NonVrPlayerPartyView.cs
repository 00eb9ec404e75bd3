/*
 * Shows the party's portraits along the top of the non-VR screen and drives the hover or gamepad
 * popup for each one. Callers such as ShowPlayerInfo, HideAllPlayerInfos and RefreshPartyDisplay
 * only write into displaySlotInfos and set dirtyState. Update then pushes those changes to the
 * frames at most once per frame, unless a caller forces ApplyPortraitUpdates. Update also polls
 * the mouse every frame to open or close the popup through portraitPopupController.
 * Controller-mode methods move selectedPlayerIndex across the active frames and reuse the same
 * popup. Push-to-talk state comes from the user settings and the talk input, and is applied to
 * both the local frames and voiceSettings.
 */
using System.Collections.Generic;
using Fidelity.Singleton;
using Fidelity.Localization;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// Controls character portraits at the top of the non-vr Ui.
    /// Inherits from `BasePlayerPartyView`/
    /// </summary>
    public class NonVrPlayerPartyView : BasePlayerPartyView
    {
        [SerializeField] private UnityEngine.UI.Image metalBarImage;
        [SerializeField] private UnityEngine.UI.HorizontalLayoutGroup partyLayoutGroup;

        [SerializeField] private NonVrPortraitPopupController portraitPopupController;
        [SerializeField] private NonVrPortraitPopup portraitPopup;

        /// <summary>
        /// The popup logic flips CanShow off whenever a popup opens and back on when it closes.
        /// </summary>
        public ShowOnlyInGamepadMode partyViewControlPrompt;

        [SerializeField] private Vector3 defaultPortraitScale = Vector3.one;
        [SerializeField] private Vector3 activePortraitScale = new Vector3(1.5f, 1.5f, 1f);
        /// <summary>
        /// ShowPlayerPopup rescales this to the current Screen.width before using it as a gap from
        /// this view's x position.
        /// </summary>
        [SerializeField] private float minEdgeDistance; // in px at 1920 width

        private CosmeticsArtConfig cosmeticsArtConfig;

        /// <summary>
        /// Passes through to the controller, so it reads the popup object's active state.
        /// </summary>
        public bool IsPopupVisible => portraitPopupController.IsPopupVisible;

        protected struct DisplaySlotInfo
        {
            public PortraitSetting portraitSetting;
            public bool isChecked;
        }

        /// <summary>
        /// Indexed by display slot, one entry per frame in playerFrames. A null portraitSetting
        /// marks an empty slot.
        /// </summary>
        [Tooltip("Individual display infos, in DISPLAY SLOT order")] private DisplaySlotInfo[] displaySlotInfos;

        private int portraitCount;

        private bool initialized;
        /// <summary>
        /// Set by every method that changes slot data. Update clears it by calling
        /// ApplyPortraitUpdates, so many changes in one frame cost one refresh.
        /// </summary>
        private bool dirtyState;
        /// <summary>
        /// While true, mouse hovering no longer moves the popup, and the selection only changes
        /// through ChangePlayerSelectionByDelta.
        /// </summary>
        private bool isActiveInControllerMode;
        /// <summary>
        /// Index into playerFrames of the portrait whose popup was last opened, by mouse or by
        /// controller.
        /// </summary>
        private int selectedPlayerIndex = 0;
        /// <summary>
        /// Refreshed at the start of every mouse poll. It keeps the popup open while the cursor
        /// moves from a portrait onto the popup.
        /// </summary>
        private bool isHoveringPortraitPopup;

        NonVrUserSettingsController userSettings;
        const NonVrSettingType pushToTalkSetting = NonVrSettingType.PushToTalk;
        /// <summary>
        /// Cached from the push-to-talk setting. UpdatePlayerPortraits reapplies it to frames that
        /// become active later.
        /// </summary>
        bool pushToTalkEnabled;
        VoiceSettings voiceSettings;

        [Tooltip("Player portrait frames, in DISPLAY SLOT order")] [SerializeField]
        private NonVrPlayerFrameSimple[] playerFrames;

        private GameContext gameContext;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Idempotent set-up of the slot arrays. Awake, Initialize and UncheckAllPlayers can each
        /// run first, and all of them need displaySlotInfos to exist.
        /// </summary>
        private void Init()
        {
            if (!initialized)
            {
                initialized = true;

                cosmeticsArtConfig = CommonRegistry.Instance.cosmeticsArtConfigRegistry;

                displaySlotInfos = new DisplaySlotInfo[playerFrames.Length];
                portraitCount = playerFrames.Length;
            }
        }

        /// <summary>
        /// Must run once the game context exists. It throws on any platform other than non-VR.
        /// </summary>
        public void Initialize(GameContext gameContext)
        {
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                throw new System.Exception($"Unsupported platform - {MotherbrainGlobalVars.SelectedPlatform}");
            }

            this.gameContext = gameContext;

            Init();
            portraitPopupController.Initialize(gameContext);
            voiceSettings = gameContext.voiceSettings;

            for (int i = 0, count = playerFrames.Length; i < count; i++)
            {
                playerFrames[i].Initialize(gameContext);
            }

            userSettings = gameContext.nonVr.userSettings;
            userSettings.SettingChanged += OnSettingChanged;
            // If the settings are not loaded yet, the SettingChanged subscription above applies
            // push-to-talk once they arrive.
            if (userSettings.AreSettingsLoaded)
                OnSettingChanged(userSettings.Current.GetSetting(pushToTalkSetting));

            NonVrInput.Instance.InputSystem.Common.enableTalking.performed += OnPushToTalkListen;
        }

        /// <summary>
        /// The camera argument is always null here.
        /// </summary>
        void Update()
        {
            SetPlayerPortraitPopupDisplayFromMouse(NonVrInput.MousePosition, null);
            if (dirtyState)
                ApplyPortraitUpdates();
        }

        public void ApplyPortraitUpdates()
        {
            dirtyState = false;
            UpdatePlayerPortraits();
        }

        public int GetPortraitCount()
        {
            return portraitCount;
        }

        /// <summary>
        /// A new local player index changes which slot counts as the client's, so the portraits
        /// must be rebuilt.
        /// </summary>
        public override void SetClientPlayerIndex(int newIndex)
        {
            base.SetClientPlayerIndex(newIndex);
            dirtyState = true;
        }

        public void ShowPrompt(bool show)
        {
            partyViewControlPrompt.CanShow = show;
        }

        /// <summary>
        /// Writes the slot data and also updates the frame right away, including its piece id,
        /// which the popup controller reads later. The bounds check is made on referencedPlayerSlot
        /// against the display slot count.
        /// </summary>
        private void SetPlayerPortrait(int displaySlot, int referencedPlayerSlot, int referencedPlayerPieceIndex,
            int heroPieceNetworkId,
            PortraitSetting newPortrait)
        {
            if (referencedPlayerSlot >= 0 && referencedPlayerSlot < displaySlotInfos.Length)
            {
                displaySlotInfos[displaySlot].portraitSetting = newPortrait;

                var playerFrame = playerFrames[displaySlot];
                playerFrame.SetReferencedPlayerSlot(referencedPlayerSlot);
                playerFrame.SetReferencedPlayerPieceIndex(referencedPlayerPieceIndex);
                playerFrame.PieceId = heroPieceNetworkId;
                playerFrame.SetPortrait(newPortrait, cosmeticsArtConfig);

                dirtyState = true;
            }
        }

        /// <summary>
        /// Rotates display slots so the client's entry comes first. For example, with 4 slots and
        /// clientPlayerInfoIndex 1, slot 3 maps to (3 + 1) % 4 = 0.
        /// </summary>
        private int GetPlayerInfoIndex(int slot)
        {
            return (slot + clientPlayerInfoIndex) % displaySlotInfos.Length;
        }

        /// <summary>
        /// Only the portraits are cleared. Checkmark flags survive, so UncheckAllPlayers is a
        /// separate step.
        /// </summary>
        public override void HideAllPlayerInfos()
        {
            for (int i = 0, count = displaySlotInfos.Length; i < count; i++)
            {
                displaySlotInfos[i].portraitSetting = null;
            }

            dirtyState = true;
        }

        public void SetDisplaySlotIsChecked(int slot, bool state)
        {
            if (slot >= 0 && slot < displaySlotInfos.Length)
            {
                displaySlotInfos[slot].isChecked = state;
                dirtyState = true;
            }
        }

        public void UncheckAllPlayers()
        {
            if (!initialized) Init();

            for (int i = 0, count = displaySlotInfos.Length; i < count; i++)
            {
                displaySlotInfos[i].isChecked = false;
            }

            dirtyState = true;
        }

        public override void ShowPlayerInfo(
            int displaySlot,
            int playerSlot,
            string playerName,
            bool isLocalizedName,
            DataKeys.BoardPieceId heroPieceId,
            int heroPieceNetworkId = -1,
            int playerPieceIndex = 0)
        {
            if (displaySlot < 0 || playerSlot < 0 || !PlayerHub.SlotHasPlayer(playerSlot) && !GameHub.GameModeSkirmish) // The valid check for player slots is before the check for the skirmish game mode, because the slots may be 0 after an online PvE game. We always want the skirmash player count in Skirmish games, though.
                return;

            string filteredName = isLocalizedName ? Singleton<Locale>.Instance.GetString(playerName) : playerName;

            // The name has already been localized at this point, and the setting is built from the
            // real player slot.
            var portraitSetting = PortraitSetting.GetForPlayer(playerSlot, playerPieceIndex, filteredName, heroPieceId, cosmeticsArtConfig);

            // In Skirmish every hero belongs to the local player, so each frame refers to the
            // local slot.
            var referencedPlayerSlot = GameHub.GameModeSkirmish ? PlayerHub.MyPlayerSlot : playerSlot;

            SetPlayerPortrait(displaySlot, referencedPlayerSlot, playerPieceIndex, heroPieceNetworkId, portraitSetting);
        }

        /// <summary>
        /// Clears first so that slots the base layout does not fill again end up empty and get
        /// hidden, rather than keeping stale portraits.
        /// </summary>
        public override void SetupAllPlayerInfosGrouped()
        {
            HideAllPlayerInfos();

            base.SetupAllPlayerInfosGrouped();
        }

        public override void SetupAllPlayerInfosSkirmish(int skirmishPlayerIndex, IReadOnlyList<Boardgame.BoardEntities.Piece> skirmishPlayerPieces)
        {
            HideAllPlayerInfos();

            base.SetupAllPlayerInfosSkirmish(skirmishPlayerIndex, skirmishPlayerPieces);
        }

        /// <summary>
        /// Activates and refreshes each slot that has a portrait, then counts them. The count
        /// drives both the metal bar and the deactivation pass.
        /// </summary>
        private void UpdatePlayerPortraits()
        {
            int inUsePortraits = 0;
            for (int i = 0, count = displaySlotInfos.Length; i < count; i++)
            {
                var displaySlotInfo = displaySlotInfos[i];
                if (displaySlotInfo.portraitSetting != null)
                {
                    var playerFrame = playerFrames[i];
                    playerFrame.gameObject.SetActive(true);
                    playerFrame.SetPortraitCheckmarkVisible(displaySlotInfo.isChecked);
                    playerFrame.SetPortrait(displaySlotInfo.portraitSetting, cosmeticsArtConfig);
                    // Push-to-talk state is only pushed once settings have loaded. Before that,
                    // the settings callback in Initialize takes care of it.
                    if (userSettings != null && userSettings.AreSettingsLoaded)
                        playerFrame.EnablePushToTalkControl(pushToTalkEnabled);

                    inUsePortraits++;
                }
            }

            // The bar spans from the first to the last used portrait. With 3 of 4 in use, the fill
            // is (3 - 1) / (4 - 1) ≈ 0.67. With 1 or 0 in use, the value is 0 or below, which
            // clamps to 0.
            metalBarImage.fillAmount = Mathf.Clamp01((float) (inUsePortraits - 1) / (float) (portraitCount - 1));

            // Turn off the active state of the unused frames
            for (; inUsePortraits < portraitCount; inUsePortraits++)
            {
                // Frames are turned off by count, not by which slots are empty. The layout
                // therefore relies on filled slots being packed from index 0.
                playerFrames[inUsePortraits].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The popup hit test runs before the controller-mode check, because
        /// SetWhetherSelectedInControllerMode reads isHoveringPortraitPopup.
        /// </summary>
        private void SetPlayerPortraitPopupDisplayFromMouse(Vector3 mousePosition, Camera camera)
        {
            isHoveringPortraitPopup = portraitPopupController.PopupContainsScreenPoint(mousePosition, camera);
            if (isActiveInControllerMode)
                return;

            bool isHoveringOverPortrait = false;
            for (int i = 0, count = playerFrames.Length; i < count; i++)
            {
                var playerFrame = playerFrames[i];
                if (!playerFrame.isActiveAndEnabled) break; // Because we're starting with the left most slot, once we find an empty one, there won't be any more to the right.

                if (playerFrame.PortraitContainsScreenPoint(mousePosition, camera))
                {
                    isHoveringOverPortrait = true;
                    selectedPlayerIndex = i;
                    ShowPlayerPopup(playerFrame, true);
                    break;
                }
            }

            // If not hovering over a portrait AND
            // not visible in popup mode AND
            // not hovering over popup menu
            if (!isHoveringOverPortrait && portraitPopupController.IsPopupVisible && !isHoveringPortraitPopup)
            {
                HidePlayerPopup();
            }
        }

        /// <summary>
        /// The minimum edge gap scales with the screen width. For example, if the screen is twice
        /// the reference width, a gap of 100 becomes 200, and the popup's x is capped at this
        /// view's x minus that amount. The popup is hidden without raising onPopupClosed, so
        /// switching portraits does not count as closing. The position is set after
        /// SetPopupFromPlayerFrame, so it replaces the one that call applies.
        /// </summary>
        private void ShowPlayerPopup(NonVrPlayerFrameSimple playerFrame, bool forceInitialize = false)
        {
            Vector3 position = playerFrame.transform.position;
            float minEdgeDistanceInPx = (minEdgeDistance * Screen.width) / NonVrSettings.referenceScreenWidth;
            position.x = Mathf.Min(position.x, transform.position.x - minEdgeDistanceInPx);
            portraitPopupController.SetPopupVisibility(false, false);
            portraitPopupController.SetPopupFromPlayerFrame(playerFrame, forceInitialize);
            portraitPopupController.SetPopupPosition(position);
            portraitPopupController.SetPopupVisibility(true);
            partyViewControlPrompt.CanShow = false;
        }

        private void HidePlayerPopup()
        {
            portraitPopupController.SetPopupVisibility(false);
            partyViewControlPrompt.CanShow = true;
        }

        public bool PortraitContainsScreenPoint(NonVrPlayerPortrait portrait, Vector3 screenPoint, Camera camera)
        {
            return ((RectTransform) portrait.transform).ContainsScreenPoint(screenPoint, camera);
        }

        #region Push-to-Talk

        /// <summary>
        /// Any state above 0 enables push-to-talk. Enabling it mutes the local player until the
        /// talk input opens the mic. Disabling it unmutes the local player.
        /// </summary>
        void OnSettingChanged(NonVrSetting nonVrSetting)
        {
            if (nonVrSetting.type != pushToTalkSetting)
                return;

            bool enable = nonVrSetting.state > 0;
            pushToTalkEnabled = enable;
            Prototyping.RG.Log($"[{GetType().Name}] Enable Push-To-Talk control: {enable}");
            foreach (var frame in playerFrames)
            {
                if (frame != null && frame.IsLocalPlayer)
                    frame.EnablePushToTalkControl(enable);
            }

            // Mute the local player
            var playerSlot = PlayerHub.MyPlayerSlot;
            voiceSettings.MutePlayer(playerSlot, enable);
        }

        /// <summary>
        /// Only the first local frame gets the listen event.
        /// </summary>
        void OnPushToTalkListen(bool listen)
        {
            foreach (var frame in playerFrames)
            {
                if (frame != null && frame.IsLocalPlayer)
                {
                    frame.OnPushToTalkListen(listen);
                    break;
                }
            }

            if (pushToTalkEnabled)
            {
                // With push-to-talk on, the mic is open exactly while the talk input is held.
                voiceSettings.MutePlayer(PlayerHub.MyPlayerSlot, !listen);
            }
            else if (listen)
            {
                // allow for secondary functionality of microphone symbol on this screen
                // if controller input might not be working.
                // sort of similar to the secondary local mute/looping of controller symbols on TV.
                voiceSettings.MutePlayer(PlayerHub.MyPlayerSlot, !voiceSettings.IsPlayerMuted(PlayerHub.MyPlayerSlot));
            }
        }

        #endregion

        /// <summary>
        /// Forcing the layout group to recalculate now moves the neighbouring frames to fit the
        /// enlarged portrait in the same frame, instead of waiting for the next layout pass.
        /// </summary>
        public override void SetActiveSlot(int slotIndex)
        {
            for (int i = 0, count = playerFrames.Length; i < count; i++)
            {
                playerFrames[i].transform.localScale = i == slotIndex ? activePortraitScale : defaultPortraitScale;
            }

            partyLayoutGroup.CalculateLayoutInputHorizontal();
            partyLayoutGroup.SetLayoutHorizontal();
        }

        public void SetWhetherSelectedInControllerMode(bool state)
        {
            if (!isActiveAndEnabled) return;
            bool requiresInitializedSelection = false;
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                requiresInitializedSelection = NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection();
            }

            // Selection mode turns on when the caller asks for it or when the cursor is over the
            // popup. Either way, the current navigation style must need an initialized selection.
            isActiveInControllerMode = (state || isHoveringPortraitPopup) && requiresInitializedSelection;

            if (isActiveInControllerMode)
            {
                // The limit is players times heroes per player. For example, 2 players with 2
                // heroes each gives 4, so a stored index of 5 resets to 0.
                int totalPortraits = PlayerHub.GetNumberOfPlayers() * GameHub.NumHeroesForControlType;
                if (selectedPlayerIndex >= totalPortraits)
                {
                    selectedPlayerIndex = 0;
                }

                ShowPlayerPopup(playerFrames[selectedPlayerIndex], true);
            }
            else if (portraitPopupController.IsPopupVisible && requiresInitializedSelection)
            {
                HidePlayerPopup();
            }

            // The controller picks its first item, or clears its selection, to match this mode.
            portraitPopupController.TrySetControllerMode(isActiveInControllerMode);
        }

        public void ChangePlayerSelectionByDelta(int delta)
        {
            if (!isActiveAndEnabled || !isActiveInControllerMode)
                return;

            int startingIndex = selectedPlayerIndex;
            int totalPortraits = playerFrames.Length;

            bool completed = false;
            while (!completed)
            {
                // Adding totalPortraits keeps the result non-negative for negative steps. For
                // example, index 0 with delta -1 and 4 frames gives (0 - 1 + 4) % 4 = 3. A delta
                // of 0 lands on the start at once and reopens the same popup.
                selectedPlayerIndex = ((selectedPlayerIndex + delta) + totalPortraits) % totalPortraits;
                var playerFrame = playerFrames[selectedPlayerIndex];
                if (startingIndex == selectedPlayerIndex || playerFrame.isActiveAndEnabled) // Because we're starting with the left most slot, once a slot is found to be inactive, all those to the right of it will be inactive as-well. If we've reached our starting point without finding another active slot, nothing should happen.
                {
                    completed = true;
                    ShowPlayerPopup(playerFrame, true);
                }
            }
        }

        public void ChangePopupSelectionByDelta(int delta)
        {
            if (!isActiveAndEnabled || !isActiveInControllerMode)
                return;

            portraitPopupController.ChangeSelectionByDelta(delta);
        }

        public void HandleConfirmInput()
        {
            portraitPopupController.ConfirmSelected();
        }

        /// <summary>
        /// Closing the popup also re-enables the control prompt through HidePlayerPopup.
        /// </summary>
        public bool TryClosePopup()
        {
            if (portraitPopupController.IsPopupVisible)
            {
                HidePlayerPopup();
                return true;
            }

            return true;
        }

        public void SetPopupClosedCallback(System.Action callback)
        {
            portraitPopupController.onPopupClosed += callback;
        }

        public void RemovePopupClosedCallback(System.Action callback)
        {
            portraitPopupController.onPopupClosed -= callback;
        }

        /// <summary>
        /// Fills display slots in three passes. First come the placed hero pieces, in
        /// turn-controller order. Next, during character selection, comes the local player's pick
        /// in progress, which also becomes the enlarged slot. Last come blank portraits for each
        /// connected player's remaining picks. The per-player counts serve as each player's piece
        /// index. For example, with 2 heroes per player, player A owning one piece and player B
        /// none, the slots are A0, A1 (blank), B0 and B1. Changes show on the next Update unless
        /// forceInstantUpdate is set.
        /// </summary>
        public void RefreshPartyDisplay(int currentlyChosenHeroesCount = -1,
            DataKeys.BoardPieceId overrideMySelectedHeroId = DataKeys.BoardPieceId.None,
            bool forceInstantUpdate = false)
        {
            if (gameContext == null)
                return;

            int displayPlayerSlot = 0;

            var playerIds = PlayerHub.GetConnectedPlayerIds();

            // Keys come only from the connected player list. Each owner found in the later passes,
            // including the local player, is looked up with the indexer, so it must appear here.
            Dictionary<PlayerId, int> playerHeroSelectionCounts = new Dictionary<PlayerId, int>();
            for (int i = 0, count = playerIds.Count; i < count; i++)
            {
                playerHeroSelectionCounts.Add(playerIds[i], 0);
            }

            var players = gameContext.pieceAndTurnController.GetPlayerPieces();
            for (int i = 0, count = players.Count; i < count; i++)
            {
                var player = players[i];
                if (gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(player.networkID, out var playerId) &&
                    gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(player.networkID, out var playerSlot))
                {
                    string playerName = PlayerHub.GetFilteredPlayerNickName(playerId);
                    ShowPlayerInfo(
                        displayPlayerSlot, 
                        playerSlot,
                        playerName,
                        false,
                        player.boardPieceId,
                        player.networkID,
                        playerHeroSelectionCounts[playerId]);
                    playerHeroSelectionCounts[playerId] += 1;
                    displayPlayerSlot++;
                }
            }

            if (GlobalCanvasSystem.CurrentState == NonVrCanvasState.CharacterSelection)
            {
                // Runs only while the local player still has picks left. The chosen-hero count
                // becomes the piece index of the slot being edited.
                if (currentlyChosenHeroesCount < GameHub.NumHeroesForControlType) // For participants/JiP:
                {
                    var name = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);
                    ShowPlayerInfo(
                        displayPlayerSlot,
                        PlayerHub.MyPlayerSlot,
                        name,
                        false,
                        overrideMySelectedHeroId,
                        -1,
                        currentlyChosenHeroesCount);
                    SetActiveSlot(displayPlayerSlot);

                    playerHeroSelectionCounts[PlayerHub.MyPlayerID] += 1;
                    displayPlayerSlot++;
                }                
            }

            for (int i = 0, count = playerIds.Count; i < count; i++)
            {
                PlayerId playerId = playerIds[i];
                string playerName = PlayerHub.GetFilteredPlayerNickName(playerId);
                // Players who already have all their heroes shown get 0 here, so the inner loop
                // adds nothing for them.
                int remainingHeroSelectionCountForThisPlayer = GameHub.NumHeroesForControlType - playerHeroSelectionCounts[playerId];
                for (int j = 0; j < remainingHeroSelectionCountForThisPlayer; j++)
                {
                    ShowPlayerInfo(
                        displayPlayerSlot,
                        PlayerHub.GetSlotForPlayer(playerId),
                        playerName,
                        false,
                        DataKeys.BoardPieceId.None,
                        -1,
                        playerHeroSelectionCounts[playerId]);
                    playerHeroSelectionCounts[playerId] += 1;
                    displayPlayerSlot++;
                }
            }

            if (forceInstantUpdate)
                ApplyPortraitUpdates();
        }
    }
}
