/*
 * Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI, TextAlignmentOptions, TMP_FontAsset,
 * TMP_InputField), written from the plug-in's callers; no glyphs. Text is measured with a plain
 * rule: each visible character (rich-text tags stripped when richText is on) is fontSize * 0.5
 * wide and each line fontSize * 1.2 high; preferred width = the longest line plus the horizontal
 * margins, preferred height = the lines plus the vertical margins. With auto sizing the preferred
 * values use fontSizeMax, and textBounds uses the largest size from fontSizeMin to fontSizeMax that
 * fits the rect. textBounds is the text's box in the rect's local space, placed by alignment.
 * TMP_InputField keeps its text (cut to characterLimit, breaks removed on a single line) mirrored
 * into textComponent; selecting it, a press on it (even while still selected) or ActivateInputField
 * focuses it, and DeactivateInputField (or losing the selection) unfocuses it and invokes onEndEdit
 * with the text. Typing itself is left to tests: they set text and invoke onEndEdit.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    // Horizontal bits (1 left, 2 centre, 4 right) plus vertical bits (256 top, 512 middle,
    // 1024 bottom, 4096 midline), as in TMP.
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        MidlineLeft = 4097,
        MidlineRight = 4100,
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        const float charWidth = 0.5f;
        const float lineHeight = 1.2f;
        static readonly Regex tags = new Regex("<[^>]*>");
        string content = "";

        public string text
        {
            get => content;
            set => content = value ?? "";
        }

        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool enableAutoSizing { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public Vector2 GetPreferredValues() => GetPreferredValues(content);

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);

        // Width and height only wrap (when word wrapping is on) with a positive width; a height is
        // not a limit.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            Vector2 size = measure(text, enableAutoSizing ? fontSizeMax : fontSize, enableWordWrapping ? width - margin.x - margin.z : 0f);
            return new Vector2(size.x + margin.x + margin.z, size.y + margin.y + margin.w);
        }

        public Bounds textBounds
        {
            get
            {
                Rect area = inner();
                Vector2 size = measure(content, shownSize(area), enableWordWrapping ? area.width : 0f);
                int horizontal = (int)alignment & 0xff;
                int vertical = (int)alignment & 0xff00;
                float x = horizontal == 1 ? area.xMin + size.x / 2f : horizontal == 4 ? area.xMax - size.x / 2f : area.center.x;
                float y = vertical == 256 ? area.yMax - size.y / 2f : vertical == 1024 ? area.yMin + size.y / 2f : area.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        // The rect less the margins (left, top, right, bottom).
        Rect inner()
        {
            Rect r = rectTransform != null ? rectTransform.rect : default;
            return Rect.MinMaxRect(r.xMin + margin.x, r.yMin + margin.w, r.xMax - margin.z, r.yMax - margin.y);
        }

        float shownSize(Rect area)
        {
            if (!enableAutoSizing) return fontSize;
            Vector2 full = measure(content, fontSizeMax, 0f);
            float fit = 1f;
            if (full.x > area.width && full.x > 0f) fit = Math.Min(fit, area.width / full.x);
            if (full.y > area.height && full.y > 0f) fit = Math.Min(fit, area.height / full.y);
            return Math.Max(fontSizeMin, fontSizeMax * fit);
        }

        Vector2 measure(string text, float size, float wrapWidth)
        {
            string visible = richText ? tags.Replace(text ?? "", "") : text ?? "";
            if (visible.Length == 0) return Vector2.zero;
            float widest = 0f;
            int lines = 0;
            foreach (string line in visible.Split('\n'))
            {
                float width = line.Length * size * charWidth;
                int rows = 1;
                if (wrapWidth > 0f && width > wrapWidth)
                {
                    rows = (int)Math.Ceiling(width / wrapWidth);
                    width = wrapWidth;
                }
                widest = Math.Max(widest, width);
                lines += rows;
            }
            return new Vector2(widest, lines * size * lineHeight);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline,
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string content = "";
        TMP_FontAsset fontAssetValue;
        float pointSizeValue;
        TMP_Text textComponentValue;

        public RectTransform textViewport { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public bool richText { get; set; } = true;
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public bool isFocused { get; private set; }

        // Setting it also shows the text in textComponent.
        public TMP_Text textComponent
        {
            get => textComponentValue;
            set
            {
                textComponentValue = value;
                if (value != null) value.text = content;
            }
        }

        // Passed on to textComponent, as TMP does.
        public TMP_FontAsset fontAsset
        {
            get => fontAssetValue;
            set
            {
                fontAssetValue = value;
                if (textComponentValue != null) textComponentValue.font = value;
            }
        }

        public float pointSize
        {
            get => pointSizeValue;
            set
            {
                pointSizeValue = value;
                if (textComponentValue != null) textComponentValue.fontSize = value;
            }
        }

        public string text
        {
            get => content;
            set
            {
                string next = value ?? "";
                if (lineType == LineType.SingleLine) next = next.Replace("\r", "").Replace("\n", "");
                if (characterLimit > 0 && next.Length > characterLimit) next = next.Substring(0, characterLimit);
                content = next;
                if (textComponentValue != null) textComponentValue.text = next;
            }
        }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && interactableNow()) isFocused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(content);
        }

        void OnDisable() => DeactivateInputField();

        // A click opens the field again even while it is still selected from the last edit.
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        internal override void selected() => ActivateInputField();

        internal override void deselected() => DeactivateInputField();
    }
}
