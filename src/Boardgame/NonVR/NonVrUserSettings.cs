/*
 * Holds the list of setting entries and answers queries by setting type through linear scans that
 * return the first matching entry. GetSetting, and the three getters built on it, throw when the
 * type is missing. HasValue and both HasSetting overloads report absence instead, and the out
 * overload hands back a default entry.
 */
using System;
using System.Collections.Generic;
namespace Boardgame.NonVR
{
    public class NonVrUserSettings
    {
        public List<NonVrSetting> settings;

        public int GetState(NonVrSettingType type)
        {
            return GetSetting(type).state;
        }
        public InputActionType GetAction(NonVrSettingType type)
        {
            return GetSetting(type).action;
        }
        public bool GetWhetherInputHeld(NonVrSettingType type)
        {
            return GetSetting(type).mustHoldInput;
        }
        public bool HasValue(NonVrSettingType effectType)
        {
            for (int i = 0; i < this.settings.Count; i++)
            {
                if (this.settings[i].type == effectType)
                {
                    return true;
                }
            }

            return false;
        }
        public NonVrSetting GetSetting(NonVrSettingType type)
        {
            for (int i = 0; i < this.settings.Count; i++)
            {
                if (this.settings[i].type == type)
                {
                    return this.settings[i];
                }
            }

            // Callers that cannot guarantee the type exists should use HasSetting, since this
            // lookup has no fallback value.
            throw new Exception($"Missing setting for: {type}");
        }
        public bool HasSetting(NonVrSettingType type, out NonVrSetting setting)
        {
            for (int i = 0; i < this.settings.Count; i++)
            {
                if (this.settings[i].type == type)
                {
                    setting = this.settings[i];
                    return true;
                }
            }

            // The out value is a zeroed struct, so its type, state and action are their default
            // values and its override list is null.
            setting = default;
            return false;
        }
        public bool HasSetting(NonVrSettingType type)
        {
            for (int i = 0; i < this.settings.Count; i++)
            {
                if (this.settings[i].type == type)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Spacers, section headers and None are layout or placeholder entries; every other type,
        /// including any type added later, counts as selectable.
        /// </summary>
        public static bool IsSettingTypeSelectable(NonVrSettingType type)
        {
            switch (type)
            {
                case NonVrSettingType.None:
                case NonVrSettingType.Spacer:
                case NonVrSettingType.Spacer_GamepadOnly:
                case NonVrSettingType.Section_Actions:
                case NonVrSettingType.Section_Camera:
                case NonVrSettingType.Section_Cards:
                    return false;
            }

            return true;
        }
    }
}
