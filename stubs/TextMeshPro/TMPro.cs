// Stand-in for TextMeshPro (TMPro): plain working replacement that keeps text and measures it roughly, draws nothing.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA = 4169 }
}

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, All = 255 }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3;
        }
    }

    public enum AtlasPopulationMode { Static = 0, Dynamic = 1 }

    public class TMP_FontAsset : ScriptableObject
    {
        // No glyph atlas is rendered; the asset only stands for the font it was made from.
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
        {
            if (font == null) return null;
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font.name;
            return asset;
        }
    }

    public class TMP_SpriteAsset : ScriptableObject { }

    public class TMP_ColorGradient : ScriptableObject { }

    public static class ShaderUtilities
    {
        public static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");
        public static readonly string ShaderTag_ZTestMode = "unity_GUIZTestMode";
    }

    public struct TMP_CharacterInfo
    {
        internal char character;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_LinkInfo
    {
        internal TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkText()
        {
            if (textComponent == null) return string.Empty;
            var info = textComponent.textInfo;
            var sb = new StringBuilder();
            for (int i = linkTextfirstCharacterIndex; i < linkTextfirstCharacterIndex + linkTextLength && i < info.characterInfo.Length; i++)
                sb.Append(info.characterInfo[i].character);
            return sb.ToString();
        }
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public class FastAction<A>
    {
        private readonly List<Action<A>> listeners = new List<Action<A>>();
        public void Add(Action<A> rhs) { if (!listeners.Contains(rhs)) listeners.Add(rhs); }
        public void Remove(Action<A> rhs) => listeners.Remove(rhs);
        public void Call(A a) { foreach (var l in listeners.ToArray()) l(a); }
    }

    public static class TMPro_EventManager
    {
        // Raised with the text component each time a text's layout is rebuilt.
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // Rough glyph metrics in font-size units: the average advance of a character and the line height.
        private const float CharWidth = 0.5f, LineHeight = 1.2f, FontSize = 36f;
        private static readonly Regex Tag = new Regex("<(/?)([a-zA-Z#][^<>]*)>");

        protected string m_text = string.Empty;
        private TMP_TextInfo info;
        private bool dirty = true;
        private List<string> lines = new List<string>();
        private Material fontMaterialInstance;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value) return;
                m_text = value;
                dirty = true;
                if (isActiveAndEnabled) Rebuild();
            }
        }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        public float fontSizeMax { get; set; } = 72f;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get => material; set { material = value; fontMaterialInstance = null; } }
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white, Color.white, Color.white, Color.white);
        public TMP_ColorGradient colorGradientPreset { get; set; }

        // An own copy of the shared material, made on first use.
        public Material fontMaterial
        {
            get
            {
                if (fontMaterialInstance == null)
                {
                    fontMaterialInstance = material != null ? new Material(material) : new Material(Shader.Find("TextMeshPro/Distance Field"));
                    fontMaterialInstance.name += " (Instance)";
                }
                return fontMaterialInstance;
            }
        }

        public TMP_TextInfo textInfo
        {
            get { if (dirty || info == null) Rebuild(); return info; }
        }

        public Bounds textBounds
        {
            get
            {
                var ti = textInfo;
                if (ti.characterInfo.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector2 size = Measure(lines);
                return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
            }
        }

        public float preferredWidth => Measure(new List<string>(Plain(m_text, null, null).Split('\n'))).x;
        public float preferredHeight => Measure(new List<string>(Plain(m_text, null, null).Split('\n'))).y;

        public void ForceMeshUpdate() => Rebuild();

        // Vertex colours live in textInfo.meshInfo already; nothing else needs to be pushed.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        private static Vector2 Measure(List<string> textLines)
        {
            int longest = 0;
            foreach (var l in textLines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth * FontSize, textLines.Count * LineHeight * FontSize);
        }

        // Strips rich-text tags (a sprite tag counts as one character, <br> as a line break) and records links.
        private string Plain(string source, List<TMP_LinkInfo> links, List<int> openLinks)
        {
            var sb = new StringBuilder();
            int pos = 0;
            foreach (Match m in Tag.Matches(source))
            {
                sb.Append(source, pos, m.Index - pos);
                pos = m.Index + m.Length;
                string name = m.Groups[2].Value.Split('=', ' ')[0].ToLowerInvariant();
                bool closing = m.Groups[1].Value == "/";
                if (name == "br" && !closing) sb.Append('\n');
                else if (name == "sprite" && !closing) sb.Append('\u25A1');
                else if (name == "link" && links != null)
                {
                    if (!closing) openLinks.Add(sb.Length);
                    else if (openLinks.Count > 0)
                    {
                        int start = openLinks[openLinks.Count - 1];
                        openLinks.RemoveAt(openLinks.Count - 1);
                        links.Add(new TMP_LinkInfo { textComponent = this, linkTextfirstCharacterIndex = start, linkTextLength = sb.Length - start });
                    }
                }
            }
            sb.Append(source, pos, source.Length - pos);
            return sb.ToString();
        }

        // Splits into lines, wrapping at spaces when the rect is narrower than the line.
        private List<string> Wrap(string plain)
        {
            var result = new List<string>();
            float width = transform is RectTransform rt ? rt.rect.width : 0f;
            int maxChars = width > 0f ? Math.Max(1, (int)(width / (CharWidth * FontSize))) : int.MaxValue;
            foreach (var line in plain.Split('\n'))
            {
                string rest = line;
                while (rest.Length > maxChars)
                {
                    int cut = rest.LastIndexOf(' ', maxChars);
                    if (cut <= 0) cut = maxChars;
                    result.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                result.Add(rest);
            }
            return result;
        }

        private void Rebuild()
        {
            dirty = false;
            info ??= new TMP_TextInfo();
            var links = new List<TMP_LinkInfo>();
            string plain = Plain(m_text, links, new List<int>());
            lines = plain.Length == 0 ? new List<string>() : Wrap(plain);

            var chars = new TMP_CharacterInfo[plain.Length];
            int words = 0;
            bool inWord = false;
            for (int i = 0; i < plain.Length; i++)
            {
                bool visible = !char.IsWhiteSpace(plain[i]);
                if (visible && !inWord) words++;
                inWord = visible;
                chars[i] = new TMP_CharacterInfo { character = plain[i], vertexIndex = i * 4 };
            }

            info.characterInfo = chars;
            info.wordCount = words;
            info.lineCount = lines.Count;
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            var colors = new Color32[chars.Length * 4];
            Color32 c = color;
            for (int i = 0; i < colors.Length; i++) colors[i] = c;
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // No glyph is placed on screen, so no position ever lies over a link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        // The item of the open list: selected when the pointer enters it; Cancel closes the list.
        protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
        {
            public virtual void OnPointerEnter(PointerEventData eventData) => EventSystem.current?.SetSelectedGameObject(gameObject);
            public virtual void OnCancel(BaseEventData eventData) => GetComponentInParent<TMP_Dropdown>()?.Hide();
        }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private int valueField;
        private List<OptionData> optionList = new List<OptionData>();
        private GameObject list;

        [field: SerializeField] public RectTransform template { get; set; }
        [field: SerializeField] public TMP_Text captionText { get; set; }
        [field: SerializeField] public TMP_Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded => list != null && list.activeSelf;

        public List<OptionData> options
        {
            get => optionList;
            set { optionList = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value { get => valueField; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        // The caption shows the current option once the dropdown starts, as the value may have been set before.
        protected virtual void Start() => RefreshShownValue();

        // The value is an option index; the caption shows that option's text.
        private void Set(int input, bool sendCallback)
        {
            if (input == valueField || optionList.Count == 0) return;
            valueField = Mathf.Clamp(input, 0, optionList.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(valueField);
        }

        private void RefreshShownValue()
        {
            if (captionText != null) captionText.text = valueField >= 0 && valueField < optionList.Count ? optionList[valueField].text ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Opens the list: a copy of the template ("Dropdown List", beside the template) with one item per option copied from
        /// the template's item (the child with a Toggle), named "Item N: text", its toggle on for the current value and
        /// selected; the items navigate up and down to each other. Choosing an item sets the value and closes the list.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || list != null) return;
            var templateItem = template != null ? template.GetComponentInChildren<Toggle>(true) : null;
            if (templateItem == null || templateItem.transform == template)
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.");
                return;
            }
            if (templateItem.GetComponent<DropdownItem>() == null) templateItem.gameObject.AddComponent<DropdownItem>();
            list = Instantiate(template.gameObject, template.parent, false);
            list.name = "Dropdown List";
            if (list.GetComponent<Canvas>() == null) list.AddComponent<Canvas>();
            if (list.GetComponent<GraphicRaycaster>() == null) list.AddComponent<GraphicRaycaster>();
            if (list.GetComponent<CanvasGroup>() == null) list.AddComponent<CanvasGroup>();
            list.SetActive(true);
            var itemTemplate = list.GetComponentInChildren<DropdownItem>(true);
            var content = itemTemplate.transform.parent;
            var items = new List<Toggle>();
            for (int i = 0; i < optionList.Count; i++)
            {
                var item = Instantiate(itemTemplate.gameObject, content, false);
                item.SetActive(true);
                string text = optionList[i].text;
                item.name = "Item " + i + (text != null ? ": " + text : "");
                var label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null) label.text = text ?? string.Empty;
                if (item.transform is RectTransform rt) rt.anchoredPosition = new Vector2(0f, -i * rt.rect.height);
                var toggle = item.GetComponent<Toggle>();
                toggle.isOn = i == valueField;
                int index = i;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(index));
                items.Add(toggle);
            }
            itemTemplate.gameObject.SetActive(false);
            for (int i = 0; i < items.Count; i++)
                items[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? items[i - 1] : null,
                    selectOnDown = i < items.Count - 1 ? items[i + 1] : null,
                };
            if (valueField >= 0 && valueField < items.Count) items[valueField].Select();
        }

        private void OnSelectItem(int index)
        {
            if (list == null) return;
            value = index;
            Hide();
        }

        /// <summary>Closes the list (its items go with it) and selects the dropdown again.</summary>
        public void Hide()
        {
            if (list != null)
            {
                list.SetActive(false);
                Destroy(list);
                list = null;
            }
            if (IsActive()) Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
