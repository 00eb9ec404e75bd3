/*
 * Drives the group launch table's visuals from state changes raised elsewhere. The constructor
 * resets the table to the waiting look, and after that OnNewTableState moves the centre effect and
 * highlights between waiting, module selected and countdown. Per-seat calls handle join banners,
 * hand icons, progress bars and effects by slot index. Sound and feedback cues go through the
 * injected trigger handler, which is called on cancel, level selection and party growth. The only
 * state it keeps is the last known party size.
 */
using Bowser.GroupLaunchParty;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class GroupLaunchTableVisuals
    {
        GroupLaunchTableVisualsData data;

        /// <summary>
        /// Starts at 0, so the first update with any positive party size counts as a player
        /// joining.
        /// </summary>
        int latestPartySize;

        /// <summary>
        /// One block is reused for every progress bar update, so no new block is made per frame.
        /// </summary>
        MaterialPropertyBlock materialPropertyBlock;

        IGroupLaunchTriggerHandler triggerHandler;

        public GroupLaunchTableVisuals(GroupLaunchTableVisualsData data, IGroupLaunchTriggerHandler triggerHandler)
        {
            this.data = data;

            materialPropertyBlock = new MaterialPropertyBlock();
            this.triggerHandler = triggerHandler;

            // Resets without the cancel cue, because at construction nothing has been cancelled.
            SetupTableToWaitForLevelSelection(false);
        }

        public void UpdateModuleSlotHighlight(bool moduleHeld)
        {
            data.slotHighlight.gameObject.SetActive(moduleHeld);
            data.slotIcon.color = moduleHeld ? data.iconsHighlightColor : data.iconsDefaultColor;
        }

        public void ShowJoinProgressBar(bool show, int tableSlotIndex)
        {
            data.joinLoadingBars[tableSlotIndex].gameObject.SetActive(show);
        }

        /// <summary>
        /// targetTime is a deadline on the realtimeSinceStartup clock. Example: duration 2,
        /// targetTime 10 and a current time of 9 give t = 1 and progress 0.5. The value is not
        /// clamped, so it drops below 0 before the hold starts and rises above 1 after the
        /// deadline.
        /// </summary>
        public void UpdateJoinProgressBar(float targetTime, float duration, int tableSlotIndex)
        {
            float curTime = Time.realtimeSinceStartup;
            float t = targetTime - curTime;
            float progress = 1f - t / duration;

            var renderer = data.joinLoadingBars[tableSlotIndex];
            // Reads the renderer's current overrides first, so other properties already set on
            // this renderer keep their values when _Progress is written.
            renderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetFloat("_Progress", progress);
            renderer.SetPropertyBlock(materialPropertyBlock);
        }

        public void PlayJoinEffects(int tableSlotIndex)
        {
            data.joinEffects[tableSlotIndex].Play();
        }

        public void OnNewTableState(GroupLaunch.GroupLaunchState state, GroupLaunch.GroupLaunchState oldState, bool isModuleSelected, bool isLeaving)
        {
            // The slot icon colour is refreshed on every state change, whatever case the switch
            // takes.
            data.slotIcon.color = isModuleSelected ? data.iconsHighlightColor : data.iconsDefaultColor;

            switch (state)
            {
                case GroupLaunch.GroupLaunchState.WaitForLevelSelection:
                    // The cancel cue plays only when the table falls back from an active selection
                    // or countdown, and not when the local player is leaving.
                    bool playOnGroupLaunchCanceledSound = (oldState == GroupLaunch.GroupLaunchState.CountDown ||
                        oldState == GroupLaunch.GroupLaunchState.ModuleSelectionMade) &&
                        !isLeaving;
                    SetupTableToWaitForLevelSelection(playOnGroupLaunchCanceledSound);
                    break;
                case GroupLaunch.GroupLaunchState.ModuleSelectionMade:
                    data.centerMagicEffect.Play(true);
                    // Fires only on the first step into selection, so returning from another state
                    // does not repeat the level-selected cue.
                    if (oldState == GroupLaunch.GroupLaunchState.WaitForLevelSelection)
                    {
                        triggerHandler.OnGroupLaunchLevelSelected(data.slotHighlight.transform);
                    }
                    break;
                case GroupLaunch.GroupLaunchState.CountDown:
                    // The effect may still be playing from ModuleSelectionMade, and calling Play
                    // again would restart it.
                    if (!data.centerMagicEffect.isPlaying)
                    {
                        data.centerMagicEffect.Play(true);
                    }                   
                    data.slotHighlight.SetActive(false);
                    break;
            }
        }

        void SetupTableToWaitForLevelSelection(bool playOnGroupLaunchCanceledSound)
        {
            data.centerMagicEffect.Stop(true);
            // The loop runs to joinBanners.Length and also indexes joinLoadingBars and
            // joinHandIcons, so those arrays must be at least as long.
            for (var i = 0; i < data.joinBanners.Length; i++)
            {
                ShowJoinProgressBar(false, i);
                data.joinBanners[i].SetActive(false);
                data.joinHandIcons[i].color = data.iconsDefaultColor;
            }

            if (playOnGroupLaunchCanceledSound)
            {
                triggerHandler.OnGroupLaunchCanceled(data.centerMagicEffect.transform);
            }
        }

        public void OnPartySlotChanged(int i, bool canJoinSlot)
        {
            data.joinBanners[i].SetActive(canJoinSlot);
            data.joinHandIcons[i].color = canJoinSlot ? data.iconsHighlightColor : data.iconsDefaultColor;
        }

        /// <summary>
        /// Only growth triggers the cue. For example, going from 2 to 3 fires it, while going from
        /// 3 to 1 just records the new size.
        /// </summary>
        public void OnPartySizeUpdate(int newPartySize)
        {
            if (newPartySize > latestPartySize)
            {
                triggerHandler.OnGroupLaunchPlayerAddedToParty(data.centerMagicEffect.transform.position);
            }
            latestPartySize = newPartySize;
        }

        public void SetHandIconActive(int i, bool active)
        {
            data.joinHandIcons[i].gameObject.SetActive(active);
        }
    }
}
