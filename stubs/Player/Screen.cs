// Engine run-time part (the display, for a terminal): shows on-screen text that changed during the frame on standard output.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Nothing is drawn; instead, at the start of each frame, every active text whose content changed since it was last
    /// shown is written as "[screen] path: text" (rich-text tags removed), so that what the game shows can be read. A text
    /// that only cycles through contents already shown (an animation such as loading dots) is not written again. A change of
    /// the selected control is written as "[screen] selected: path".
    /// </summary>
    public sealed class TextScreen
    {
        static readonly Regex s_Tags = new Regex("<[^>]*>");
        readonly Dictionary<int, string> m_Shown = new Dictionary<int, string>();
        readonly Dictionary<int, HashSet<string>> m_Seen = new Dictionary<int, HashSet<string>>();

        public void Attach() => EngineLoop.BeforeUpdate += Show;
        public void Detach() => EngineLoop.BeforeUpdate -= Show;

        GameObject m_Selected;

        void Show()
        {
            // The selection (the highlighted control that keys move, submit and cancel) is shown when it changes.
            var selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
            if (selected != m_Selected)
            {
                m_Selected = selected;
                if (selected != null) Debug.Log($"[screen] selected: {PathOf(selected.transform)}");
            }
            foreach (var text in Object.FindObjectsOfType<TMP_Text>())
            {
                var plain = s_Tags.Replace(text.text ?? "", "").Trim();
                int id = text.GetInstanceID();
                if (m_Shown.TryGetValue(id, out var old) && old == plain) continue;
                m_Shown[id] = plain;
                if (!m_Seen.TryGetValue(id, out var seen)) m_Seen[id] = seen = new HashSet<string>();
                if (seen.Add(plain) && plain.Length > 0) Debug.Log($"[screen] {PathOf(text.transform)}: {plain}");
            }
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
