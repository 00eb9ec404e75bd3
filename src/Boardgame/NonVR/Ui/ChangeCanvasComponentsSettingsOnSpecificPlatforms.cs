/*
 * Applies platform-specific overrides to this GameObject's LayoutGroup padding and RectTransform
 * anchored position. It does this once in Awake, and again on each enable when updateOnEnable is
 * set. The entries in changeCanvasSettings are checked in list order, and only the first whose
 * platform equals MotherbrainGlobalVars.SelectedPlatform is applied. When no entry matches,
 * nothing changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class ChangeCanvasComponentsSettingsOnSpecificPlatforms : MonoBehaviour
    {
        /// <summary>
        /// When true, settings are reapplied on every OnEnable. Awake applies them once regardless,
        /// so the first enable after Awake applies them a second time.
        /// </summary>
        [SerializeField] private bool updateOnEnable;
        [ArrayElementTitle(nameof(CanvasComponentsSettings.platform))]
        [SerializeField] private List<CanvasComponentsSettings> changeCanvasSettings;

        private void Awake()
        {
            UpdateSettings();
        }

        private void OnEnable()
        {
            if (updateOnEnable)
                UpdateSettings();
        }

        private void UpdateSettings()
        {
            foreach (var platformSetting in changeCanvasSettings)
            {
                if (MotherbrainGlobalVars.SelectedPlatform == platformSetting.platform)
                {
                    ApplySetting(platformSetting);
                    // Returning here stops at the first match, so a later entry for the same
                    // platform is never applied.
                    return;
                }
            }
        }

        private void ApplySetting(CanvasComponentsSettings setting)
        {
            // Each override has its own flag, and an unset flag leaves that component's current
            // value untouched. A missing component is skipped without error.
            if (setting.changeLayoutGroupPadding)
            {
                var layoutGroup = GetComponent<LayoutGroup>();
                if (layoutGroup != null)
                {
                    Log("LayoutGroup padding size");
                    layoutGroup.padding = setting.layoutGroupPadding;
                }
            }

            if (setting.changeAnchoredPosition)
            {
                var rectTransform = GetComponent<RectTransform>();
                if (rectTransform != null)
                    rectTransform.anchoredPosition = setting.anchoredPosition;
            }
        }

        private void Log(string message)
        {
        }

        [System.Serializable]
        private struct CanvasComponentsSettings
        {
            public MotherbrainPlatform platform;
            [Header("RectTransform")] public bool changeAnchoredPosition;
            public Vector3 anchoredPosition;
            [Header("LayoutGroup")] public bool changeLayoutGroupPadding;
            public RectOffset layoutGroupPadding;
        }
    }
}
