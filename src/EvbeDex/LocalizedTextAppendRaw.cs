/*
 * Wraps every string this text shows in a serialized prefix and suffix. When the component starts
 * and each time it is enabled, it shows its string ID again. It does nothing if no ID is set.
 */
using Fidelity.Localization;
using UnityEngine;

namespace EvbeDex
{
    [DisallowMultipleComponent]
    public class LocalizedTextAppendRaw : LocalizedText
    {
        [Header("Appended Strings")]
        [SerializeField] private string prefix;
        [SerializeField] private string suffix;

        void Start()
        {
            RefreshWithAppend();
        }

        void OnEnable()
        {
            RefreshWithAppend();
        }

        private void RefreshWithAppend()
        {
            if (!string.IsNullOrEmpty(stringID))
            {
                ShowString(stringID);
            }
        }

        public override void ShowRawText(string text)
        {
            base.ShowRawText(prefix + text + suffix);
        }

        public override void UpdateText()
        {
            base.UpdateText();
            // The base update writes the plain localized text first. The wrapped version then
            // replaces it, so the prefix and suffix are added only once per update.
            OverwriteText(prefix + GetCurrentText() + suffix);
        }
    }
}
