/*
 * Runs the settings page of the player menu: its sub-page tabs, the smooth locomotion options,
 * standing or sitting height, movement type and three volume levels. The constructor wires each
 * button to read and write SettingsManager values by string id. It registers callbacks that
 * refresh labels when settings change, then opens sub-page 0. The smooth locomotion panel may
 * appear only on sub-page 0 while movement type is Smooth. SetLocomotionPanelVisible animates it
 * in or out, or snaps it. Show, Hide, tab changes and popups share
 * forceLocomotionPanelSkipAnimation and locomotionPanelWasVisible to decide between the two.
 */
using Bowser.Interaction;
using Bowser.Settings;
using Fidelity.Localization;
using Fidelity.Singleton;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{

    public class SettingsMenuPage : IPlayerMenuPage
    {
        /// <summary>
        /// Each SettingValues pairs one setting with the string to show for each of its enum
        /// values; the arrow buttons call Previous and Next on it.
        /// </summary>
        private readonly SettingValues<SmoothMovementData.SpeedSetting> smoothMovementSpeedValues;
        /// <summary>
        /// Its strings are swapped at runtime by RefreshTurnSpeed, and its setRawText flag is
        /// switched with turn snap mode.
        /// </summary>
        private readonly SettingValues<SmoothMovementData.TurnSpeedSetting> smoothMovementTurnSpeedValues;
        private readonly SettingValues<SmoothMovementData.FixedInputControllerMode> fixedInputControllerModes;
        private readonly SettingValues<SmoothMovementData.TurnType> turnSnapValues;
        private readonly SettingValues<SmoothMovementData.MoveType> moveTypes;
        private SettingsMenuPageData settingsMenuPageData;
        private SettingsManager settingsManager;
        /// <summary>
        /// Starts at 0, so the constructor's ChangeSubPage(0) sees no change and leaves the
        /// locomotion panel alone.
        /// </summary>
        private int currentSubPageIndex;
        /// <summary>
        /// Every Selectable3D under the page and under the locomotion panel, inactive ones
        /// included, so a popup can disable them all at once.
        /// </summary>
        private List<Selectable3D> allSelectables;
        /// <summary>
        /// When true, the next SetLocomotionPanelVisible call that gets past its early return snaps
        /// the panel to its end state instead of animating, then clears this flag.
        /// </summary>
        private bool forceLocomotionPanelSkipAnimation;
        /// <summary>
        /// Last visibility applied past the early return; it lets a hide request with nothing shown
        /// simply deactivate the panel.
        /// </summary>
        private bool locomotionPanelWasVisible;

        /// <summary>
        /// All listeners are registered once here; cameraManager is used only to subscribe to
        /// height offset changes and is not kept.
        /// </summary>
        public SettingsMenuPage(SettingsMenuPageData settingsMenuPageData, SettingsManager settingsManager, CameraManager cameraManager)
        {
            this.settingsMenuPageData = settingsMenuPageData;
            this.settingsManager = settingsManager;

            allSelectables = new List<Selectable3D>();
            // Passing true also collects selectables under inactive objects, such as hidden
            // sub-pages.
            allSelectables.AddRange(settingsMenuPageData.GetComponentsInChildren<Selectable3D>(true));
            allSelectables.AddRange(settingsMenuPageData.smoothLocomotionData.GetComponentsInChildren<Selectable3D>(true));

            // Setup page selection buttons
            // NOTE: the loop variable is copied so that each click handler captures its own page index
            for (int subPageIndex = 0; subPageIndex < settingsMenuPageData.subPages.Length; subPageIndex++)
            {
                SettingsMenuPageData.SettingsSubPage subPage = settingsMenuPageData.subPages[subPageIndex];
                var page = subPageIndex;
                subPage.subPageSelectable.AddOnClicked(() =>
                {
                    // Clicking the tab that is already open does nothing.
                    if (currentSubPageIndex != page)
                    {
                        ChangeSubPage(page);
                    }
                });
            }

            #region Setup Smooth Locomotion Settings

            // Each setting is fetched by string id, and its lookup maps every enum value to the
            // localization id shown on that entry's label.
            var smoothMovementSpeedSetting = settingsManager.GetSetting<SmoothMovementData.SpeedSetting>("Bowser.SmoothMovement.Speed");
            var smoothMovementSpeedLookup = new Dictionary<SmoothMovementData.SpeedSetting, string>
            {
                { SmoothMovementData.SpeedSetting.Slow, "Parea/HandMenu/Settings/SmoothMovementSpeed/Slow" },
                { SmoothMovementData.SpeedSetting.Medium, "Parea/HandMenu/Settings/SmoothMovementSpeed/Medium" },
                { SmoothMovementData.SpeedSetting.Fast, "Parea/HandMenu/Settings/SmoothMovementSpeed/Fast" }
            };
            smoothMovementSpeedValues = new SettingValues<SmoothMovementData.SpeedSetting>(smoothMovementSpeedSetting, smoothMovementSpeedLookup);

            var turnSnapSetting = settingsManager.GetSetting<SmoothMovementData.TurnType>("Bowser.SmoothMovement.TurnType");
            var turnSnapLookup = new Dictionary<SmoothMovementData.TurnType, string>
            {
                { SmoothMovementData.TurnType.TurnSnap, "Parea/HandMenu/Settings/TurnSnap/On" },
                { SmoothMovementData.TurnType.TurnSmooth, "Parea/HandMenu/Settings/TurnSnap/Off" }
            };
            turnSnapValues = new SettingValues<SmoothMovementData.TurnType>(turnSnapSetting, turnSnapLookup);

            var smoothMovementTurnSpeedSetting = settingsManager.GetSetting<SmoothMovementData.TurnSpeedSetting>("Bowser.SmoothMovement.TurnSpeed");
            // These start empty because RefreshTurnSpeed fills them with angles or localization
            // ids depending on turn snap mode.
            var smoothMovementTurnSpeedLookup = new Dictionary<SmoothMovementData.TurnSpeedSetting, string>
            {
                { SmoothMovementData.TurnSpeedSetting.Slow, "" },
                { SmoothMovementData.TurnSpeedSetting.Medium, "" },
                { SmoothMovementData.TurnSpeedSetting.Fast, "" }
            };
            // The turn snap setup further down must run before the turn speed setup, because its
            // immediate callback runs RefreshTurnSpeed and fills these strings before the turn
            // speed label is first drawn.
            smoothMovementTurnSpeedValues = new SettingValues<SmoothMovementData.TurnSpeedSetting>(smoothMovementTurnSpeedSetting, smoothMovementTurnSpeedLookup);

            var fixedInputControllerModeSetting = settingsManager.GetSetting<SmoothMovementData.FixedInputControllerMode>("Bowser.SmoothMovement.Handedness");
            var fixedInputControllerModeLookup = new Dictionary<SmoothMovementData.FixedInputControllerMode, string>
            {
                { SmoothMovementData.FixedInputControllerMode.TurnMove, "Parea/HandMenu/Settings/ControllerMoveTurn" },
                { SmoothMovementData.FixedInputControllerMode.MoveTurn, "Parea/HandMenu/Settings/ControllerTurnMove" }
            };
            fixedInputControllerModes = new SettingValues<SmoothMovementData.FixedInputControllerMode>(fixedInputControllerModeSetting, fixedInputControllerModeLookup);

            var moveTypeSetting = settingsManager.GetSetting<SmoothMovementData.MoveType>("Bowser.SmoothMovement.MoveType");
            var moveTypeLookup = new Dictionary<SmoothMovementData.MoveType, string>
            {
                { SmoothMovementData.MoveType.FollowCamera, "Parea/HandMenu/Settings/MovementFollowCamera" },
                { SmoothMovementData.MoveType.FollowController, "Parea/HandMenu/Settings/MovementFollowController" }
            };
            moveTypes = new SettingValues<SmoothMovementData.MoveType>(moveTypeSetting, moveTypeLookup);

            // Smooth Locomotion Speed Setting
            SetupLocomotionSetting(smoothMovementSpeedValues, settingsMenuPageData.smoothLocomotionData.speed);

            // Smooth Locomotion TurnSnap
            SetupLocomotionSetting(turnSnapValues, settingsMenuPageData.smoothLocomotionData.turnSnap, RefreshTurnSpeed);

            // Smooth Locomotion TurnSpeed
            SetupLocomotionSetting(smoothMovementTurnSpeedValues, settingsMenuPageData.smoothLocomotionData.turnSpeed);

            // Smooth Locomotion Controls
            SetupLocomotionSetting(fixedInputControllerModes, settingsMenuPageData.smoothLocomotionData.controls);

            // Smooth Locomotion Direction
            SetupLocomotionSetting(moveTypes, settingsMenuPageData.smoothLocomotionData.direction);

            #endregion

            #region Height Offset UI

            // Standing has only two modes, so both arrows simply toggle it.
            settingsMenuPageData.heightNextSelectable.AddOnClicked(() => ToggleStanding());
            settingsMenuPageData.heightPreviousSelectable.AddOnClicked(() => ToggleStanding());

            // The label is refreshed through the camera manager's height offset event rather than
            // through a callback on the standing setting, and once now for the initial text.
            cameraManager.onHeightOffsetChanged += RefreshHeightOffsetButton;
            RefreshHeightOffsetButton();

            #endregion

            #region Movement Type UI

            // Movement type has two options here, so both arrows toggle it.
            settingsMenuPageData.movementTypeNextSelectable.AddOnClicked(() => ToggleMoveType());
            settingsMenuPageData.movementTypePreviousSelectable.AddOnClicked(() => ToggleMoveType());
            // Runs now and on each change of the setting, updating the label and the locomotion
            // panel's visibility.
            settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType")
                .AddCallbackAndCallNow(_ => RefreshMovementType());

            #endregion

            #region Audio UI

            settingsMenuPageData.increaseMusicVolSelectable.AddOnClicked(() =>
            {
                // Each click moves the volume by 0.05, which is 5 points on the label; for
                // example, 0.50 becomes 0.55 and shows "55%".
                var os = settingsManager.GetSetting<float>("Bowser.MusicVolume");
                os.SetValue(os.value + 0.05f);
                // No callback is registered on the volume settings, so the label is refreshed by
                // hand after each change.
                RefreshMusicVolume();
            });
            settingsMenuPageData.decreaseMusicVolSelectable.AddOnClicked(() =>
            {
                var os = settingsManager.GetSetting<float>("Bowser.MusicVolume");
                os.SetValue(os.value - 0.05f);
                RefreshMusicVolume();
            });
            // Sets the initial text before any click.
            RefreshMusicVolume();

            // SFX and voice volume below follow the same 0.05 step and manual refresh as music.
            settingsMenuPageData.increaseSFXVolSelectable.AddOnClicked(() =>
            {
                var os = settingsManager.GetSetting<float>("Bowser.SfxVolume");
                os.SetValue(os.value + 0.05f);
                RefreshSFXVolume();
            });
            settingsMenuPageData.decreaseSFXVolSelectable.AddOnClicked(() =>
            {
                var os = settingsManager.GetSetting<float>("Bowser.SfxVolume");
                os.SetValue(os.value - 0.05f);
                RefreshSFXVolume();
            });
            RefreshSFXVolume();

            settingsMenuPageData.increaseVoiceVolSelectable.AddOnClicked(() =>
            {
                var os = settingsManager.GetSetting<float>("Bowser.VoiceVolume");
                os.SetValue(os.value + 0.05f);
                RefreshVoiceVolume();
            });
            settingsMenuPageData.decreaseVoiceVolSelectable.AddOnClicked(() =>
            {
                var os = settingsManager.GetSetting<float>("Bowser.VoiceVolume");
                os.SetValue(os.value - 0.05f);
                RefreshVoiceVolume();
            });
            RefreshVoiceVolume();

            #endregion

            // currentSubPageIndex is already 0 here, so this only sets tab graphics and sub-page
            // roots; the panel was already set by the movement type callback above.
            ChangeSubPage(0);
        }

        /// <summary>
        /// This page has no per-frame work.
        /// </summary>
        public void Tick()
        {
        }

        public void Show()
        {
            // Cleared here because Hide can leave it set when its panel call returns early; with
            // it cleared, a panel that should show animates in.
            forceLocomotionPanelSkipAnimation = false;
            settingsMenuPageData.pageRoot.SetActive(true);
            // Re-evaluates the panel in case movement type or sub-page changed while the page was
            // hidden.
            RefreshMovementType();
        }

        public void Hide()
        {
            // Set so hiding a visible panel deactivates it at once instead of playing BackToIdle
            // on a page that is going inactive.
            forceLocomotionPanelSkipAnimation = true;
            settingsMenuPageData.pageRoot.SetActive(false);
            // If the panel was not visible, this takes the early return and the skip flag stays
            // set until Show clears it.
            SetLocomotionPanelVisible(false);
        }

        public void OnMenuClosed()
        {
            // Returns to the first tab; if another tab was open, this also re-evaluates the panel
            // for sub-page 0.
            ChangeSubPage(0);
            // currentSubPageIndex is always 0 after the call above, so this always sets the flag
            // to true.
            forceLocomotionPanelSkipAnimation = currentSubPageIndex == 0;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Activates the chosen tab's active-button look and content root and the other tabs'
        /// inactive looks, then updates the locomotion panel only if the index actually changes.
        /// </summary>
        private void ChangeSubPage(int newPageIndex)
        {
            // Iterate over all sub pages again to reset button graphics
            for (int i = 0; i < settingsMenuPageData.subPages.Length; i++)
            {
                var isActive = newPageIndex == i;
                var subPage = settingsMenuPageData.subPages[i];
                subPage.activeButtonParent.SetActive(isActive);
                subPage.inactiveButtonParent.SetActive(!isActive);
                subPage.subPageRoot.SetActive(isActive);
            }

            // For example, with Smooth movement, going from tab 1 to tab 0 shows the panel and
            // going from 0 to 1 hides it; reselecting the same index does not retrigger it.
            if (currentSubPageIndex != newPageIndex)
            {
                bool shouldShowMovement = newPageIndex == 0 &&
                    settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType").value
                    == MovementManager.MovementType.Smooth;
                SetLocomotionPanelVisible(shouldShowMovement);
            }

            // Updated last because the comparison above needs the old index.
            currentSubPageIndex = newPageIndex;
        }

        /// <summary>
        /// Any value other than Standing becomes Standing.
        /// </summary>
        private void ToggleStanding()
        {
            var standingMode = settingsManager.GetSetting<SitStandingMode>("Bowser.StandingMode");
            standingMode.SetValue(standingMode.value == SitStandingMode.Standing ?
                SitStandingMode.Sitting : SitStandingMode.Standing);
        }

        /// <summary>
        /// Any value other than Teleportation becomes Teleportation; the movement type callback
        /// registered in the constructor then refreshes the label and the panel.
        /// </summary>
        private void ToggleMoveType()
        {
            var moveType = settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType");
            var newValue = moveType.value == MovementManager.MovementType.Teleportation ?
                MovementManager.MovementType.Smooth : MovementManager.MovementType.Teleportation;
            moveType.SetValue(newValue);
        }

        /// <summary>
        /// Any mode other than Standing shows the sitting text.
        /// </summary>
        private void RefreshHeightOffsetButton()
        {
            var locale = Singleton<Locale>.Instance;
            var currentHeight = settingsManager.GetSetting<SitStandingMode>("Bowser.StandingMode");
            if (currentHeight.value == SitStandingMode.Standing)
            {
                settingsMenuPageData.currentHeightText.text = locale.GetString("Parea/HandMenu/Settings/CurrentHeightStanding");
            }
            else
            {
                settingsMenuPageData.currentHeightText.text = locale.GetString("Parea/HandMenu/Settings/CurrentHeightSitting");
            }
        }

        /// <summary>
        /// Runs as the turn snap entry's pre-change action, before that entry's own label updates.
        /// In snap mode the turn speed entry shows angles and an angle title; otherwise it shows
        /// speed names and a speed title.
        /// </summary>
        private void RefreshTurnSpeed(SmoothMovementData.TurnType turnType)
        {
            bool isSnapEnabled = turnType == SmoothMovementData.TurnType.TurnSnap;
            // Angles are plain numbers, not localization ids, so they are shown as raw text.
            smoothMovementTurnSpeedValues.setRawText = isSnapEnabled;

            settingsMenuPageData.smoothLocomotionData.turnSpeedTitle.ShowString(isSnapEnabled ?
                "Parea/HandMenu/Settings/TurnAngle/Title" : "Parea/HandMenu/Settings/TurnSpeed/Title");

            smoothMovementTurnSpeedValues.ReplaceStringId(SmoothMovementData.TurnSpeedSetting.Slow,
                GetTurnSpeedString(SmoothMovementData.TurnSpeedSetting.Slow, isSnapEnabled));
            smoothMovementTurnSpeedValues.ReplaceStringId(SmoothMovementData.TurnSpeedSetting.Medium,
                GetTurnSpeedString(SmoothMovementData.TurnSpeedSetting.Medium, isSnapEnabled));
            smoothMovementTurnSpeedValues.ReplaceStringId(SmoothMovementData.TurnSpeedSetting.Fast,
                GetTurnSpeedString(SmoothMovementData.TurnSpeedSetting.Fast, isSnapEnabled));

            // Force re-fetching the text
            var turnSpeedSetting = settingsManager.GetSetting<SmoothMovementData.TurnSpeedSetting>("Bowser.SmoothMovement.TurnSpeed");
            // The turn speed label callback from SetupLocomotionSetting reads the strings and
            // setRawText when it runs, so it must fire after the replacements above.
            turnSpeedSetting.SetValue(turnSpeedSetting.value);
        }

        /// <summary>
        /// Teleportation always hides the panel; any other movement type shows it only on sub-page
        /// 0.
        /// </summary>
        private void RefreshMovementType()
        {
            var locale = Singleton<Locale>.Instance;
            var moveType = settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType");
            if (moveType.value == MovementManager.MovementType.Teleportation)
            {
                settingsMenuPageData.movementTypeText.text = locale.GetString("Parea/HandMenu/Settings/CurrentMovementTypeTeleport");
                SetLocomotionPanelVisible(false);
            }
            else
            {
                settingsMenuPageData.movementTypeText.text = locale.GetString("Parea/HandMenu/Settings/CurrentMovementTypeSmoothMovement");
                SetLocomotionPanelVisible(currentSubPageIndex == 0);
            }
        }

        /// <summary>
        /// Drives the panel through its animator: on show it restarts and either plays the
        /// idle-shown state directly or fires ShowSettings, and on hide it either deactivates or
        /// fires BackToIdle.
        /// </summary>
        private void SetLocomotionPanelVisible(bool isVisible)
        {
            // Hiding a panel that was not shown just deactivates it; this return leaves
            // locomotionPanelWasVisible and the skip flag unchanged.
            if (!isVisible && !locomotionPanelWasVisible)
            {
                settingsMenuPageData.smoothLocomotionData.animator.gameObject.SetActive(false);
                return;
            }

            // Clears pending triggers so that one set by an earlier call cannot fire after the
            // opposite request.
            settingsMenuPageData.smoothLocomotionData.animator.ResetTrigger("BackToIdle");
            settingsMenuPageData.smoothLocomotionData.animator.ResetTrigger("ShowSettings");

            if (isVisible)
            {
                // Deactivating and reactivating the object restarts the animator, so each show
                // begins from its default state.
                settingsMenuPageData.smoothLocomotionData.animator.gameObject.SetActive(false);
                settingsMenuPageData.smoothLocomotionData.animator.gameObject.SetActive(true);

                if (forceLocomotionPanelSkipAnimation)
                {
                    // Layer -1 lets the animator find the layer holding this state, and time 0
                    // starts it from the beginning.
                    settingsMenuPageData.smoothLocomotionData.animator.Play("MenuBox_SettingsButton_ShowIdle", -1, 0.0f);
                }
                else
                {
                    settingsMenuPageData.smoothLocomotionData.animator.SetTrigger("ShowSettings");
                }
            }
            else if (forceLocomotionPanelSkipAnimation)
            {
                // Snapping off means deactivating the panel with no transition.
                settingsMenuPageData.smoothLocomotionData.animator.gameObject.SetActive(false);
            }
            else
            {
                // Kept active so the BackToIdle transition can play; the object stays active
                // afterwards.
                settingsMenuPageData.smoothLocomotionData.animator.gameObject.SetActive(true);
                settingsMenuPageData.smoothLocomotionData.animator.SetTrigger("BackToIdle");
            }

            // Reached only past the early return, so this records the state that was actually
            // applied.
            locomotionPanelWasVisible = isVisible;
            forceLocomotionPanelSkipAnimation = false;
        }

        private void RefreshMusicVolume()
        {
            SetVolumeText(settingsMenuPageData.musicVolumeText, settingsManager.GetSetting<float>("Bowser.MusicVolume").value);
        }

        private void RefreshSFXVolume()
        {
            SetVolumeText(settingsMenuPageData.sfxVolumeText, settingsManager.GetSetting<float>("Bowser.SfxVolume").value);
        }

        private void RefreshVoiceVolume()
        {
            SetVolumeText(settingsMenuPageData.voiceVolumeText, settingsManager.GetSetting<float>("Bowser.VoiceVolume").value);
        }

        private void SetVolumeText(TextMeshPro tmpro, float volume)
        {
            // The float is widened to double, and Math.Round rounds halves to even by default; for
            // example, 0.3 gives "30%" and 0.125 gives "12%".
            var volumePercentage = Math.Round(volume * 100);
            tmpro.text = $"{volumePercentage}%";
        }

        /// <summary>
        /// Wires an entry's arrows to step the collection and registers a label callback that runs
        /// immediately and on each change. The optional preChangeAction runs first, then the
        /// value's string is shown as raw text or as a localization id.
        /// </summary>
        private void SetupLocomotionSetting<TEnum>(SettingValues<TEnum> collection, SmoothLocomotionSettingsEntryData settingData,
            Action<TEnum> preChangeAction = null) where TEnum : Enum
        {
            settingData.leftSelectable.AddOnClicked(() => collection.Previous());
            settingData.rightSelectable.AddOnClicked(() => collection.Next());
            collection.setting.AddCallbackAndCallNow((enumValue) =>
            {
                preChangeAction?.Invoke(enumValue);
                string str = collection.GetLocalizedStringId(enumValue);
                // setRawText is read on every callback rather than at setup, so RefreshTurnSpeed
                // can switch the turn speed label between raw angles and localized ids.
                if (collection.setRawText)
                {
                    settingData.label.ShowRawText(str);
                }
                else
                {
                    settingData.label.ShowString(str);
                }
            });
        }

        /// <summary>
        /// In snap mode it returns GetTurnAngle's value as text; otherwise it returns the
        /// localization id for the speed.
        /// </summary>
        private string GetTurnSpeedString(SmoothMovementData.TurnSpeedSetting turnSpeed, bool isTurnSnapEnabled)
        {
            if (isTurnSnapEnabled)
            {
                return SmoothMovementData.GetTurnAngle(turnSpeed).ToString();
            }
            else
            {
                switch (turnSpeed)
                {
                    case SmoothMovementData.TurnSpeedSetting.Fast:
                        return "Parea/HandMenu/Settings/TurnSpeed/Fast";
                    case SmoothMovementData.TurnSpeedSetting.Medium:
                        return "Parea/HandMenu/Settings/TurnSpeed/Medium";
                    case SmoothMovementData.TurnSpeedSetting.Slow:
                        return "Parea/HandMenu/Settings/TurnSpeed/Slow";
                    default:
                        // Reached only for a value outside the three known speeds.
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// While a popup covers the page, this disables every selectable and hides the panel. When
        /// the popup goes, it re-enables them and shows the panel again on sub-page 0 if movement
        /// is Smooth.
        /// </summary>
        public void SetPageHiddenByPopup(bool hidden)
        {
            foreach (Selectable3D selectable in allSelectables)
            {
                selectable.IsInteractable = !hidden;
            }

            // When the page reappears, the panel snaps back into view; when it is hidden, the flag
            // is false, so a visible panel animates back to idle.
            forceLocomotionPanelSkipAnimation = !hidden;
            SetLocomotionPanelVisible(!hidden && currentSubPageIndex == 0 &&
                settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType").value
                == MovementManager.MovementType.Smooth);
        }
    }
}
