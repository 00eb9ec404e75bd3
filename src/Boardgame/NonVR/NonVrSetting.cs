/*
 * Serializable entry for one non-VR setting: its type, an integer state, an input action and hold
 * flag for control mappings, and per-platform default overrides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Boardgame.NonVR
{
    [Serializable]
    public struct NonVrSetting
    {
        public NonVrSettingType type;
        [Header("0 - disabled/default | 1 - enabled | 2 - other")]
        public int state;
        [Header("Only used for control mappings")]
        public bool mustHoldInput;
        public InputActionType action;
        [ArrayElementTitle("platform")]
        public List<NonVrSettingDefaultOverride> overrides;

        public bool HasOverride
        {
            // True only when the override list exists and holds at least one entry.
            get { return overrides is { Count: > 0 }; }
        }
    }
}
