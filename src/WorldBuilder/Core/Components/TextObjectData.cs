/*
 * Holds a text screen's display settings in JSON-saved private fields, each exposed read-only and
 * changed only through its Change or Set method. The shown text comes either from the typed text
 * or from a TextData library built from a text asset. SetAsset and AfterDeserialization turn the
 * asset object into that library, and Text looks the current key up in it.
 * TextData.FromAssetObject accepts a ready library or a string. It reads the string as a JSON
 * object of key/text pairs and otherwise keeps it as plain text, which GetText returns only when
 * the library has no entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// A screen showing a text: typed in, or taken by key from a text asset (a text library). Background, border,
    /// font style, size, colour, alignment and margin are kept for the text's display.
    /// </summary>
    public class TextObjectData : ScreenData
    {
        /// <summary>
        /// A new screen starts with a white background shown and no border.
        /// </summary>
        [JsonProperty("BackgroundEnable")] private bool m_BackgroundEnable = true;
        [JsonIgnore] public bool BackgroundEnable => m_BackgroundEnable;
        [JsonProperty("BackgroundColor")] private Color m_BackgroundColor = Color.white;
        [JsonIgnore] public Color BackgroundColor => m_BackgroundColor;

        [JsonProperty("BorderEnable")] private bool m_BorderEnable;
        [JsonIgnore] public bool BorderEnable => m_BorderEnable;
        [JsonProperty("BorderColor")] private Color m_BorderColor = Color.black;
        [JsonIgnore] public Color BorderColor => m_BorderColor;
        [JsonProperty("BorderWidth")] private float m_BorderWidth = 1f;
        [JsonIgnore] public float BorderWidth => m_BorderWidth;

        /// <summary>
        /// The asset guid and key stay stored while the flag is off, so switching the asset back on
        /// restores the earlier library and entry.
        /// </summary>
        [JsonProperty("UseTextAsset")] private bool m_UseTextAsset;
        [JsonIgnore] public bool UseTextAsset => m_UseTextAsset;
        [JsonProperty("TextAssetGuid")] private string m_TextAssetGuid = "";
        [JsonIgnore] public string TextAssetGuid => m_TextAssetGuid;
        [JsonProperty("TextKey")] private string m_TextKey = "";
        [JsonIgnore] public string TextKey => m_TextKey;
        /// <summary>
        /// The typed text is kept while the asset is in use, so turning the asset off shows it
        /// again.
        /// </summary>
        [JsonProperty("Text")] private string m_Text = "";
        /// <summary>The shown text: the typed text, or the text asset's entry for the key.</summary>
        [JsonIgnore] public string Text => m_UseTextAsset && m_TextData != null ? m_TextData.GetText(m_TextKey) : m_Text;
        /// <summary>
        /// The library is not saved. It is rebuilt from the guid on load and by SetAsset. While it
        /// is null, Text falls back to the typed text even if UseTextAsset is on.
        /// </summary>
        [JsonIgnore] private TextData m_TextData;
        [JsonIgnore] public TextData TextData => m_TextData;

        [JsonProperty("Bold")] private bool m_Bold;
        [JsonIgnore] public bool Bold => m_Bold;
        [JsonProperty("Italic")] private bool m_Italic;
        [JsonIgnore] public bool Italic => m_Italic;
        [JsonProperty("Underline")] private bool m_Underline;
        [JsonIgnore] public bool Underline => m_Underline;
        [JsonProperty("Strikethrough")] private bool m_Strikethrough;
        [JsonIgnore] public bool Strikethrough => m_Strikethrough;
        [JsonProperty("FontSize")] private float m_FontSize = 36f;
        [JsonIgnore] public float FontSize => m_FontSize;
        [JsonProperty("TextColor")] private Color m_TextColor = Color.black;
        [JsonIgnore] public Color TextColor => m_TextColor;

        [JsonProperty("HorizontalAlignment")] private HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
        [JsonIgnore] public HorizontalAlignmentOptions HorizontalAlignment => m_HorizontalAlignment;
        [JsonProperty("VerticalAlignment")] private VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;
        [JsonIgnore] public VerticalAlignmentOptions VerticalAlignment => m_VerticalAlignment;
        [JsonProperty("Margin")] private Vector4 m_Margin;
        [JsonIgnore] public Vector4 Margin => m_Margin;

        public override List<string> GetAssetReferences()
        {
            // The guid is reported only while the asset is in use and it parses to a non-empty
            // Guid. For example, the default "" fails TryParse and the method returns null, not an
            // empty list.
            return m_UseTextAsset && Guid.TryParse(m_TextAssetGuid, out Guid id) && id != Guid.Empty ? new List<string> { m_TextAssetGuid } : null;
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            // Unlike GetAssetReferences, this step loads the library whether or not the asset is
            // in use, so a switched-off asset is ready when turned back on.
            if (Guid.TryParse(m_TextAssetGuid, out Guid id) && id != Guid.Empty)
            {
                // FromAssetObject gives null when the asset object is neither a TextData nor a
                // string, which leaves the typed text showing.
                m_TextData = TextData.FromAssetObject(GetObjectFromAssetGuid<object>(id));
            }
        }

        public void ChangeBackgroundVisibility(bool enable) => m_BackgroundEnable = enable;
        public void ChangeBackgroundColor(Color color) => m_BackgroundColor = color;
        public void ChangeBorderVisibility(bool enable) => m_BorderEnable = enable;
        public void ChangeBorderColor(Color color) => m_BorderColor = color;
        public void ChangeBorderWidth(float width) => m_BorderWidth = width;

        /// <summary>
        /// Only the flag changes. The library and key are left as they are.
        /// </summary>
        public void SetUseAsset(bool useTextAsset) => m_UseTextAsset = useTextAsset;

        /// <summary>Uses the text asset as the text library.</summary>
        public void SetAsset(Guid textAssetGuid)
        {
            // Guid.Empty is stored like any other guid, but GetAssetReferences and
            // AfterDeserialization treat it as no asset.
            m_TextAssetGuid = textAssetGuid.ToString();
            m_UseTextAsset = true;
            // The key is not reset here. SetDefaultAssetText can follow so that the key names an
            // entry of the new library.
            m_TextData = TextData.FromAssetObject(GetObjectFromAssetGuid<object>(textAssetGuid));
        }

        /// <summary>Shows the text asset's entry for the key.</summary>
        public void SetAssetText(string key) => m_TextKey = key;

        /// <summary>Shows the text asset's first entry.</summary>
        public void SetDefaultAssetText()
        {
            // For a library with keys "a" and "b" in that order, the key becomes "a". For a null
            // library or one without entries, it becomes "".
            m_TextKey = m_TextData != null && m_TextData.EntriesCount > 0 ? m_TextData.TextLibrary[0].Key : "";
        }

        /// <summary>
        /// Unlike SetText, this keeps the current source, so editing the typed text does not turn
        /// the asset off.
        /// </summary>
        public void ChangeText(string text) => m_Text = text;

        /// <summary>Shows the text (from the logic or a text asset).</summary>
        public void SetText(string text)
        {
            m_Text = text;
            m_UseTextAsset = false;
        }

        public void ChangeTextFontStyleBold(bool bold) => m_Bold = bold;
        public void ChangeTextFontStyleItalic(bool italic) => m_Italic = italic;
        public void ChangeTextFontStyleUnderline(bool underline) => m_Underline = underline;
        public void ChangeTextFontStyleStrikethrough(bool strikethrough) => m_Strikethrough = strikethrough;
        public void ChangeFontSize(float fontSize) => m_FontSize = fontSize;
        public void ChangeTextColor(Color color) => m_TextColor = color;
        public void ChangeAligmentHorizontal(HorizontalAlignmentOptions alignment) => m_HorizontalAlignment = alignment;
        public void ChangeAligmentVertical(VerticalAlignmentOptions alignment) => m_VerticalAlignment = alignment;
        public void ChangeTextMargin(Vector4 margin) => m_Margin = margin;
    }

    /// <summary>A text library: texts by key. A text asset holding plain text is a library without entries.</summary>
    public class TextData
    {
        public class TextEntry
        {
            public string Key;
            public string Text;
        }

        /// <summary>
        /// The whole asset string is kept even when it parses as JSON. GetText returns it only when
        /// there are no entries. For example, the asset "Hello" is not JSON, so GetText gives
        /// "Hello" for any key. The asset {"a":"x"} gives "" for key "b".
        /// </summary>
        private readonly string m_PlainText;
        /// <summary>
        /// SetDefaultAssetText takes the entry at index 0 of this list.
        /// </summary>
        public List<TextEntry> TextLibrary { get; } = new List<TextEntry>();
        public int EntriesCount => TextLibrary.Count;

        private TextData(string plainText)
        {
            m_PlainText = plainText;
        }

        /// <summary>The entry's text for the key; the plain text where there are no entries.</summary>
        public string GetText(string key) => TextLibrary.Find(entry => entry.Key == key)?.Text ?? (EntriesCount == 0 ? m_PlainText : null) ?? "";

        /// <summary>Reads a text asset's object: a JSON object of key/text pairs, or plain text.</summary>
        public static TextData FromAssetObject(object assetObject)
        {
            // A ready library is returned as the same instance, not a copy.
            if (assetObject is TextData textData)
                return textData;
            // Any other object, including null, gives no library.
            if (assetObject is not string text)
                return null;

            TextData library = new TextData(text);
            try
            {
                // A null result from DeserializeObject leaves the library empty. Input that is not
                // a JSON object of strings, such as plain words or an array, throws a
                // JsonException, which is caught below.
                foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>())
                {
                    library.TextLibrary.Add(new TextEntry { Key = pair.Key, Text = pair.Value });
                }
            }
            catch (JsonException)
            {
                // plain text
            }
            // After a failed parse, the library holds only the plain text and no entries.
            return library;
        }
    }
}
