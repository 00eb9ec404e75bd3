/*
 * A ScriptableObject asset that holds the settings menu's configuration: the display order per
 * category, default states with optional per-platform overrides, and definitions giving each
 * setting's button type, state names and help string. Lookups scan the lists linearly and use the
 * first entry whose type matches. A missing type throws, except that GetStateName logs an error
 * and returns an empty string when the state index is past the names. Validate checks that each
 * default has a definition.
 */
using System;
using System.Collections.Generic;
using Boardgame.NonVR.Ui.Settings;
using Fidelity.Localization;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Ui.Settings
{
    [CreateAssetMenu(menuName = "ScriptableObjects/Non VR/NonVR User Default Settings")]
    public class NonVrUserDefaultSettings : ScriptableObject
    {
        [Serializable]
        public class NonVrSettingsList : ReorderableArray<NonVrSetting>
        {
        }

        [Serializable]
        public class NonVrSettingsDefinitionsList : ReorderableArray<NonVrSettingDefinition>
        {
        }

        [Serializable]
        public struct SettingsDisplayOrder
        {
            public NonVrSettingsViewController.SettingsCategory category;
            [Reorderable]
            public NonVrSettingsDisplayOrderList settings;
        }

        [Header("Unsupported settings will be skipped")]
        [Header("Settings display order")]
        [ArrayElementTitle("category")]
        public List<SettingsDisplayOrder> settingsDisplayOrder;

        /// <summary>
        /// These settings are added after each category's own list in GetSettingsOrder.
        /// </summary>
        [Tooltip("These settings are appended to the end of all settings pages, in this order")]
        public NonVrSettingsDisplayOrderList sharedAdditionalSettingsDisplayOrder;

        [Space]
        [Header("Default settings")]
        [Reorderable]
        public NonVrSettingsList defaults;

        [Space]
        [Header("Settings representation")]
        [Reorderable]
        public NonVrSettingsDefinitionsList definitions;

        /// <summary>
        /// Slider settings return the number itself. Other settings index into statesNames, and a
        /// name containing "/" is treated as a localization key and resolved through Locale. For
        /// example, with names ["Off","On"], state 1 returns "On", and state 2 logs an error and
        /// returns an empty string.
        /// </summary>
        public string GetStateName(NonVrSettingType type, int state)
        {
            for (int setting = 0; setting < definitions.Length; setting++)
            {
                if (definitions[setting].type == type)
                {
                    if (definitions[setting].buttonType == UserSettingButtonType.Slider)
                    {
                        return state.ToString();
                    }
                    else if (state >= definitions[setting].statesNames.Length)
                    {
                        LogError($" - Setting '{type}' is missing state '{state}'");
                        return string.Empty;
                    }

                    string stateName = definitions[setting].statesNames[state];
                    if (stateName.Contains("/"))
                    {
                        stateName = Locale.Instance.GetString(stateName);
                    }
                    return stateName;
                }
            }
            throw new Exception($"[{GetType().Name}] - Missing setting state name for: '{type}' with state {state}");
        }

        /// <summary>
        /// Returns the length of the first matching definition's statesNames.
        /// </summary>
        public int GetStatesCount(NonVrSettingType type)
        {
            for (int setting = 0; setting < definitions.Length; setting++)
            {
                if (definitions[setting].type == type)
                {
                    return definitions[setting].statesNames.Length;
                }
            }

            throw new Exception($"[{GetType().Name}] - Can't find states for: {type}");
        }

        public NonVrSettingDefinition GetSettingDefinition(NonVrSettingType type)
        {
            for (int setting = 0; setting < definitions.Length; setting++)
            {
                if (definitions[setting].type == type)
                {
                    return definitions[setting];
                }
            }

            throw new Exception($"[{GetType().Name}] - Can't find Setting Definition for: {type}");
        }

        public string GetHelpStringId(NonVrSettingType type)
        {
            for (int setting = 0; setting < definitions.Length; setting++)
            {
                if (definitions[setting].type == type)
                {
                    return definitions[setting].helpStringId;
                }
            }

            throw new Exception($"[{GetType().Name}] - Can't find HelpStringId for: {type}");
        }

        /// <summary>
        /// Used by Validate to match each default with a definition.
        /// </summary>
        public bool HasDefinition(NonVrSettingType type)
        {
            for (int setting = 0; setting < definitions.Length; setting++)
            {
                if (definitions[setting].type == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only that every default has a definition. Definitions without a default are not
        /// reported.
        /// </summary>
        public void Validate()
        {
            for (int setting = 0; setting < defaults.Count; setting++)
            {
                if (!HasDefinition(defaults[setting].type))
                {
                    throw new Exception($"Missing definition for {defaults[setting].type} setting");
                }
            }
        }

        /// <summary>
        /// A matching platform override is returned in place of the stored default state.
        /// </summary>
        public int GetDefaultState(NonVrSettingType type)
        {
            for (int setting = 0; setting < defaults.Count; setting++)
            {
                if (defaults[setting].type == type)
                {
                    if(HasOverride(defaults[setting], out var overrideState))
                        return overrideState;

                    return defaults[setting].state;
                }
            }

            throw new Exception($"Missing definition for {type} setting");
        }

        /// <summary>
        /// Reads the matching entry, sets its state and writes it back into the list. If the
        /// current platform has an override, GetDefaultState keeps returning the override.
        /// </summary>
        public void ChangeDefaultState(int newState, NonVrSettingType type)
        {
            for (int setting = 0; setting < defaults.Count; setting++)
            {
                if (defaults[setting].type == type)
                {
                    NonVrSetting newSetting = defaults[setting];
                    newSetting.state = newState;
                    defaults[setting] = newSetting;
                    return;
                }
            }

            throw new Exception($"Missing definition for {type} setting");
        }

        /// <summary>
        /// The first override whose platform equals the selected platform wins. When none matches,
        /// -1 is returned with false.
        /// </summary>
        private bool HasOverride(NonVrSetting setting, out int overrideState)
        {
            if (setting.HasOverride)
            {
                foreach (var settingOverride in setting.overrides)
                {
                    if (MotherbrainGlobalVars.SelectedPlatform == settingOverride.platform)
                    {
                        overrideState = settingOverride.state;
                        return true;
                    }
                }
            }
            overrideState = -1;
            return false;
        }

        /// <summary>
        /// Returns a new list holding the category's own settings followed by the shared ones. For
        /// example, a category [A, B] with shared [C] gives [A, B, C]. Callers can therefore change
        /// the result without touching the asset's lists.
        /// </summary>
        public NonVrSettingsDisplayOrderList GetSettingsOrder(NonVrSettingsViewController.SettingsCategory category)
        {
            for (int orderIndex = 0; orderIndex < settingsDisplayOrder.Count; orderIndex++)
            {
                if (settingsDisplayOrder[orderIndex].category == category)
                {
                    NonVrSettingsDisplayOrderList newNonVrSettingsDisplayOrderList = settingsDisplayOrder[orderIndex].settings;
                    NonVrSettingsDisplayOrderList toReturn = new NonVrSettingsDisplayOrderList();
                    for (int displayOrderIndex = 0; displayOrderIndex < newNonVrSettingsDisplayOrderList.Count; displayOrderIndex++)
                    {
                        toReturn.Add(newNonVrSettingsDisplayOrderList[displayOrderIndex]);
                    }
                    for (int displayOrderIndex = 0; displayOrderIndex < sharedAdditionalSettingsDisplayOrder.Count; displayOrderIndex++)
                    {
                        toReturn.Add(sharedAdditionalSettingsDisplayOrder[displayOrderIndex]);
                    }
                    return toReturn;
                }
            }

            throw new Exception($"Missing order for '{category}' category");
        }

        private void LogError(string text)
        {
            RG.LogError("[" + GetType().Name + "] " + text);
        }
    }

    [Serializable]
    public class NonVrSettingsDisplayOrderList : ReorderableArray<NonVrSettingType>
    {
    }
}
