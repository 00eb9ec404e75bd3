/*
 * Defines the settings for a skippable tutorial step, the PVP tutorial chapters, and the kinds of
 * NPC.
 */
using Boardgame;
using Boardgame.AIDirector;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using DataKeys;
using Prototyping;
using Fidelity.Localization;
using System;

namespace Boardgame
{
    /// <summary>
    /// Groups what one skip step needs: an action to run after the skip, localization keys for the
    /// skipping and skipped messages, VR, left and right hand-tracking and keyboard skip triggers,
    /// and an override distance.
    /// </summary>
    public struct SkipStepSettings
    {
        public Action afterSkipAction;
        public string skippingIntroLocalizationKey;
        public string introSkippedLocalizationKey;
        public Button vrSkipButton;
        public Button handTrackingSkipButtonLeft;
        public Button handTrackingSkipButtonRight;
        public UnityEngine.KeyCode standaloneSkipButton;
        public float overrideDistance;
    }
    
    public enum PVPTutorialChapter
    {
        Chapter1,
        Chapter2,
        Chapter3,
        Chapter4
    }

    
    public enum NPCType
    {
        /// <summary>
        /// None is 0, the value of an unassigned NPCType.
        /// </summary>
        None,
        LevelMerchant,
        Sellsword,
        Beggar,
        Villager,
        LoreDispenser
    }
       
}
