// Stand-in for the studio library's localization (Fidelity.Localization): string tables read from plain text files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Fidelity.Localization
{
    /// <summary>
    /// The string tables of every locale that ships with the game, one file per locale in
    /// StreamingAssets/Localization named after its locale code (en-US.txt, fr-FR.txt, ...). Each line is
    /// key=text; empty lines and lines starting with # are skipped; \n in a text is a line break.
    /// </summary>
    public class Locale : Fidelity.Singleton.Singleton<Locale>
    {
        public const string DefaultLocale = "en-US";

        readonly Dictionary<string, string> m_Files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, string>> m_Tables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        string m_Current;

        /// <summary>Raised after the current locale changed.</summary>
        internal event Action LocaleChanged;

        public Locale()
        {
            string folder = Path.Combine(Application.streamingAssetsPath ?? "", "Localization");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.txt").OrderBy(f => f, StringComparer.Ordinal))
                    m_Files[Path.GetFileNameWithoutExtension(file)] = file;
            }
            if (m_Files.Count == 0)
                Debug.LogWarning($"Locale: no string tables found in {folder}; every key shows as itself.");
            m_Current = m_Files.ContainsKey(DefaultLocale) ? DefaultLocale : (m_Files.Keys.OrderBy(k => k, StringComparer.Ordinal).FirstOrDefault() ?? DefaultLocale);
        }

        public string GetCurrentLocale() => m_Current;

        public string[] GetAvailableLocales() => m_Files.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();

        /// <summary>Switches to a locale by its code; a region code (en-US) falls back to its language (en). Unknown codes are refused.</summary>
        public void SetLocale(string code)
        {
            string found = Resolve(code);
            if (found == null)
            {
                Debug.LogWarning($"Locale: no string table for locale '{code}'; staying on '{m_Current}'.");
                return;
            }
            if (found == m_Current) return;
            m_Current = found;
            LocaleChanged?.Invoke();
        }

        /// <summary>The text of a key in the current locale (English when the current table lacks it), or the key itself.</summary>
        public string GetString(string key) => TryGetString(key, out string text) ? text : key;

        public bool TryGetString(string key, out string text)
        {
            text = null;
            if (string.IsNullOrEmpty(key)) return false;
            if (Table(m_Current).TryGetValue(key, out text)) return true;
            if (!string.Equals(m_Current, DefaultLocale, StringComparison.OrdinalIgnoreCase) && Table(DefaultLocale).TryGetValue(key, out text)) return true;
            text = null;
            return false;
        }

        /// <summary>The text of a key with {0}, {1}, ... filled in; a text that does not fit the arguments is shown unfilled.</summary>
        public string Format(string key, params object[] args) => FormatText(GetString(key), args);

        internal static string FormatText(string template, IList<object> args)
        {
            if (template == null || args == null || args.Count == 0) return template;
            try { return string.Format(template, args.ToArray()); }
            catch (FormatException) { return template; }
        }

        string Resolve(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            foreach (string k in m_Files.Keys) if (string.Equals(k, code, StringComparison.OrdinalIgnoreCase)) return k;
            int dash = code.IndexOfAny(new[] { '-', '_' });
            if (dash > 0) return Resolve(code.Substring(0, dash));
            return null;
        }

        Dictionary<string, string> Table(string code)
        {
            lock (m_Tables) return LoadTable(code);
        }

        Dictionary<string, string> LoadTable(string code)
        {
            if (m_Tables.TryGetValue(code, out var table)) return table;
            table = new Dictionary<string, string>(StringComparer.Ordinal);
            if (m_Files.TryGetValue(code, out string file))
            {
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.TrimEnd('\r');
                    if (line.Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
            }
            m_Tables[code] = table;
            return table;
        }
    }

    /// <summary>Shows a localized string (or raw text) in the TMP_Text on its GameObject, and refreshes when the locale changes.</summary>
    [DisallowMultipleComponent]
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField] protected string stringID;
        readonly List<object> templateArguments = new List<object>();

        string m_RawText;
        bool m_ShowsRaw;
        string m_FontLocale;
        bool m_Listening;

        public string StringID => stringID;

        void Awake()
        {
            Listen();
            if (!string.IsNullOrEmpty(stringID) || m_ShowsRaw) UpdateText();
        }

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(stringID) || m_ShowsRaw) UpdateText();
        }

        void OnDestroy()
        {
            if (m_Listening) Locale.Instance.LocaleChanged -= OnLocaleChanged;
            m_Listening = false;
        }

        public virtual void ShowString(string stringID)
        {
            this.stringID = stringID;
            m_ShowsRaw = false;
            m_RawText = null;
            Listen();
            UpdateText();
        }

        public virtual void ShowRawText(string text)
        {
            m_ShowsRaw = true;
            m_RawText = text;
            UpdateText();
        }

        /// <summary>Sets the value for {key} in the shown text and shows the result.</summary>
        public void SetTemplateArgument(int key, object val)
        {
            if (key < 0) throw new ArgumentOutOfRangeException(nameof(key));
            while (templateArguments.Count <= key) templateArguments.Add("");
            templateArguments[key] = val ?? "";
            UpdateText();
        }

        /// <summary>Makes this text show in the font of another locale (the engine stand-in keeps one font; the locale is remembered).</summary>
        public void OverrideFontWithLocale(string locale)
        {
            m_FontLocale = locale;
        }

        public virtual void Refresh() => UpdateText();

        /// <summary>Works out the text from the key (or raw text) and its arguments and writes it into the TMP_Text.</summary>
        public virtual void UpdateText() => OverwriteText(GetCurrentText());

        /// <summary>The text this component shows now: the raw text, or the key's text in the current locale with the arguments filled in.</summary>
        public string GetCurrentText()
        {
            string template = m_ShowsRaw ? m_RawText : (string.IsNullOrEmpty(stringID) ? "" : Locale.Instance.GetString(stringID));
            return Locale.FormatText(template ?? "", templateArguments);
        }

        /// <summary>Writes a text into the TMP_Text without changing the key.</summary>
        public void OverwriteText(string text)
        {
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null) target.text = text;
        }

        void Listen()
        {
            if (m_Listening) return;
            Locale.Instance.LocaleChanged += OnLocaleChanged;
            m_Listening = true;
        }

        void OnLocaleChanged()
        {
            if (this == null) { Locale.Instance.LocaleChanged -= OnLocaleChanged; m_Listening = false; return; }
            if (!m_ShowsRaw && !string.IsNullOrEmpty(stringID)) Refresh();
        }
    }
}
