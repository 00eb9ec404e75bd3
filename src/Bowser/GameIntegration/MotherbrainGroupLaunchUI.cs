/*
 * Presents the group launch menu and forwards player input to the IGroupLaunchUIEvents listener
 * given to SetListener, while the IGroupLaunchUI callbacks refresh the menu from launch and party
 * state. Start subscribes click handlers, registers each button the confirm popup should block,
 * and builds one MenuPageSideButton per game mode button. It must therefore run before
 * UpdateNewControlType or DisableModeButton. Kick requests go through the confirm popup, which
 * stores its action in onPopupConfirm. End releases the side buttons' materials.
 */
using static Boardgame.LevelSequence;
using Bowser;
using Bowser.GroupLaunchParty;
using Bowser.Interaction;
using Fidelity.Localization;
using Fidelity.Singleton;
using System;
using System.Collections.Generic;
using Mathf = UnityEngine.Mathf;

namespace Bowser.GameIntegration {
    public class MotherbrainGroupLaunchUI : IGroupLaunchUI, ILogicLifecycle<MotherbrainGroupLaunchUI> {
        private readonly MotherbrainGroupLaunchUIData data;
        private readonly GroupLaunchParty.GroupLaunchParty party;
        private readonly Action<ControlType> changeMotherbrainControlType;
        /// <summary>
        /// These buttons are made non-interactable while a popup is open and re-enabled when it
        /// closes.
        /// </summary>
        private readonly List<Selectable3D> buttonsHiddenByPopup = new List<Selectable3D>();
        /// <summary>
        /// The click lambdas read this at click time, so SetListener has to be called before any of
        /// them fire.
        /// </summary>
        private IGroupLaunchUIEvents groupLaunchUIActions;
        private List<MenuPageSideButton> pageButtons;
        private Action onPopupConfirm;

        private enum Popup {
            None,
            StartGroupLaunch,
            CancelGroupLaunch,
            KickPlayer,
        }

        public MotherbrainGroupLaunchUI(MotherbrainGroupLaunchUIData data, GroupLaunchParty.GroupLaunchParty party, Action<ControlType> changeMotherbrainControlType) {
            this.data = data;
            this.party = party;
            this.changeMotherbrainControlType = changeMotherbrainControlType;
        }

        public MotherbrainGroupLaunchUI Start() {
            // Start and cancel call the listener directly, without a popup.
            data.startButton.OnClicked += _ => groupLaunchUIActions.StartGroupLaunch();
            buttonsHiddenByPopup.Add(data.startButton);

            data.cancelButton.OnClicked += _ => groupLaunchUIActions.CancelGroupLaunch();
            buttonsHiddenByPopup.Add(data.cancelButton);

            // Both arrows call the same toggle, so either direction flips between public and
            // private.
            data.publicGameArrowNext.OnClicked += _ => groupLaunchUIActions.TogglePublicGameOption();
            buttonsHiddenByPopup.Add(data.publicGameArrowNext);

            data.publicGameArrowPrevious.OnClicked += _ => groupLaunchUIActions.TogglePublicGameOption();
            buttonsHiddenByPopup.Add(data.publicGameArrowPrevious);

            for (int i = 0; i < data.kickButtons.Length; i++) {
                // index is copied per iteration so each kick lambda targets its own slot. The
                // player name is read when the button is clicked, and confirming calls
                // RemovePlayer with true.
                int index = i;
                Selectable3D kickButton = data.kickButtons[i];
                kickButton.OnClicked += _ => ShowConfirmPopup(Popup.KickPlayer, () => { groupLaunchUIActions.RemovePlayer(index, true); }, party.GetPlayerNameInPartySlot(index));
                buttonsHiddenByPopup.Add(kickButton);
            }

            data.leaveButton.OnClicked += _ => {
                // The local player's slot is looked up at click time, and RemovePlayer gets false
                // here, unlike a kick.
                int partySlotForLocalPlayer = party.GetPartySlotForLocalPlayer();
                groupLaunchUIActions.RemovePlayer(partySlotForLocalPlayer, false);
            };
            buttonsHiddenByPopup.Add(data.leaveButton);
            pageButtons = new List<MenuPageSideButton>();

            for (int i = 0; i < data.gameModeSideButtons.Length; i++) {
                // Button i maps to the ControlType whose value is i, so gameModeSideButtons must
                // follow the enum order. UpdateNewControlType and DisableModeButton use the same
                // index.
                ControlType controlType = (ControlType)i;
                MenuPageSideButton pageButton = new MenuPageSideButton(data.gameModeSideButtons[i], () => changeMotherbrainControlType(controlType)).Start();
                pageButtons.Add(pageButton);
            }

            data.popupConfirmButton.OnClicked += _ => onPopupConfirm?.Invoke();
            // Cancel returns to the None state, which hides the popup and replaces onPopupConfirm
            // with an action that only closes it.
            data.popupCancelButton.OnClicked += _ => ShowConfirmPopup(Popup.None);
            // The menu starts with the popup hidden and all registered buttons interactable.
            ShowConfirmPopup(Popup.None);
            return this;
        }

        public void End() {
            foreach (MenuPageSideButton pageButton in pageButtons)
                pageButton.End();
        }

        /// <summary>
        /// OneHero shows all slots at the four-player anchor. TwoHeroes shows only slots 0 and 1,
        /// plus the two-player message, at its own anchor. Any other value leaves the layout
        /// unchanged. Every side button is then unselected and shown only to the party leader
        /// before the one at index controlType is selected, so exactly one stays selected.
        /// </summary>
        public void UpdateNewControlType(ControlType controlType) {
            switch (controlType) {
                case ControlType.OneHero:
                    foreach (UnityEngine.GameObject playerSlot in data.playerSlots)
                        playerSlot.SetActive(true);
                    data.twoPlayerModeMessage.SetActive(false);
                    data.playerEntriesRoot.transform.position = data.playerEntriesFourPlayerAnchor.position;
                    break;
                case ControlType.TwoHeroes:
                    for (int i = 0; i < data.playerSlots.Length; i++)
                        data.playerSlots[i].SetActive(i < 2);
                    data.twoPlayerModeMessage.SetActive(true);
                    data.playerEntriesRoot.transform.position = data.playerEntriesTwoPlayerAnchor.position;
                    break;
            }

            for (int i = 0; i < pageButtons.Count; i++) {
                pageButtons[i].Unselect();
                data.gameModeSideButtons[i].gameObject.SetActive(party.IsPartyLeaderLocalPlayer);
            }
            pageButtons[(int)controlType].Select();
        }

        /// <summary>
        /// Disable swaps to disabledMaterial and blocks input; the index must lie within
        /// pageButtons.
        /// </summary>
        public void DisableModeButton(ControlType gameMode, bool disable) {
            if (disable) pageButtons[(int)gameMode].Disable();
            else pageButtons[(int)gameMode].Enable();
        }

        /// <summary>
        /// Any popup other than None shows confirmPopup and blocks every registered button; None
        /// hides it, unblocks them and leaves popupText as it was. The stored confirm action closes
        /// the popup before running onConfirm: for a kick on slot 2, confirming hides the popup and
        /// then calls RemovePlayer(2, true).
        /// </summary>
        private void ShowConfirmPopup(Popup popup, Action onConfirm = null, string targetPlayerName = "") {
            data.confirmPopup.SetActive(popup != Popup.None);
            for (int i = 0; i < buttonsHiddenByPopup.Count; i++) buttonsHiddenByPopup[i].IsInteractable = popup == Popup.None;

            switch (popup) {
                case Popup.StartGroupLaunch:
                    data.popupText.text = Singleton<Locale>.Instance.GetString("Parea/GroupLaunch/StartLaunchConfirmation");
                    break;
                case Popup.CancelGroupLaunch:
                    data.popupText.text = Singleton<Locale>.Instance.GetString("Parea/GroupLaunch/CancelLaunchConfirmation");
                    break;
                case Popup.KickPlayer:
                    data.popupText.text = string.Format(Singleton<Locale>.Instance.GetString("Parea/GroupLaunch/KickConfirmation"), targetPlayerName);
                    break;
                default:
                    break;
            }

            onPopupConfirm = () => {
                ShowConfirmPopup(Popup.None);
                onConfirm?.Invoke();
            };
        }

        void IGroupLaunchUI.SetListener(IGroupLaunchUIEvents groupLaunchUIEventsListener) {
            groupLaunchUIActions = groupLaunchUIEventsListener;
        }

        void IGroupLaunchUI.UpdatePublicGameOption(bool publicGame, bool isPartyLeader) {
            data.publicGameArrowNext.gameObject.SetActive(isPartyLeader);
            data.publicGameArrowPrevious.gameObject.SetActive(isPartyLeader);
            // Only the leader gets the arrows; the text uses the public or the private
            // localization key.
            data.publicGameMessage.text = Singleton<Locale>.Instance.GetString(publicGame ? data.publicGameLocalizationKey : data.privateGameLocalizationKey);
        }

        void IGroupLaunchUI.UpdateTimer(float timeInSeconds) {
            // Seconds round up, so 4.2 shows 5 and 0 shows 0; the result is inserted into the
            // localized format string.
            data.timerText.text = string.Format(Singleton<Locale>.Instance.GetString(data.timeLeftLocalizationKey), Mathf.CeilToInt(timeInSeconds));
        }

        void IGroupLaunchUI.OnNewGroupLaunchState(GroupLaunch.GroupLaunchState state, bool isPartyLeader) {
            // The menu shows only in the Starting and CountingDown states.
            data.menuRoot.SetActive(state == GroupLaunch.GroupLaunchState.Starting || state == GroupLaunch.GroupLaunchState.CountingDown);

            // A leader sees the live start button only while CountingDown and disabledStartButton
            // otherwise. Other players see neither, and only the leader sees the cancel button.
            data.startButton.gameObject.SetActive(isPartyLeader && state == GroupLaunch.GroupLaunchState.CountingDown);
            data.disabledStartButton.SetActive(isPartyLeader && state != GroupLaunch.GroupLaunchState.CountingDown);
            data.startButton.IsInteractable = isPartyLeader;

            data.cancelButton.gameObject.SetActive(isPartyLeader);

            // Leaving the launch closes any open popup so the registered buttons are not left
            // blocked.
            if (state == GroupLaunch.GroupLaunchState.NotInGroupLaunch) ShowConfirmPopup(Popup.None);
        }

        void IGroupLaunchUI.OnPartySlotChanged(int slotIndex, bool isSlotEmpty, int playerActorNumber, string playerName, int partyLeaderActorNumber, int localPlayerActorNumber, bool isLocalPlayerInParty) {
            bool isLocalPlayerAPartyLeader = localPlayerActorNumber == partyLeaderActorNumber;
            bool isPlayerAPartyLeader = playerActorNumber == partyLeaderActorNumber;
            // slotIndex indexes playerNameTexts, kickButtons and partyLeaderSymbols, so each array
            // needs an entry per slot. An empty slot shows the localized empty text, and the
            // leader's name gets leaderEntryNameColor. A kick button appears only on an occupied
            // slot, only for a local leader, and never on the local player's own slot.
            data.playerNameTexts[slotIndex].text = isSlotEmpty ? Singleton<Locale>.Instance.GetString(data.emptyPlayerSlotLocalizationKey) : playerName;
            data.playerNameTexts[slotIndex].color = isPlayerAPartyLeader ? data.leaderEntryNameColor : data.defaultEntryNameColor;
            data.kickButtons[slotIndex].gameObject.SetActive(!isSlotEmpty & isLocalPlayerAPartyLeader && playerActorNumber != localPlayerActorNumber);
            data.partyLeaderSymbols[slotIndex].gameObject.SetActive(isPlayerAPartyLeader);
        }

        void IGroupLaunchUI.OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader) {
            // Members who are not the leader get a leave button; the leader does not.
            data.leaveButton.gameObject.SetActive(isLocalPlayerInParty && !isLocalPlayerPartyLeader);
        }

        void IGroupLaunchUI.SetSelectedGameTitle(string localizedGameTitle) {
            data.selectedModuleText.ShowString(localizedGameTitle);
            data.selectedModuleText.Refresh();
        }
    }
}
