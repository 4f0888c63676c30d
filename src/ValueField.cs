/*
 * The field for typing a value in place. open lays a single-line input field over a value label,
 * filled with the formatted value and focused; ending the edit with Enter hands the typed text to
 * submit and closes it, while Escape, a lost focus or close discard it. busy is true while it is
 * open, so the panel's keys stay off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    public static class ValueField
    {
        static TMP_InputField field;
        static Action<string> submit;

        public static bool busy => field != null;

        public static void open(TextMeshProUGUI label, string text, Action<string> submit)
        {
            close();
            RectTransform area = UiKit.frame(label.transform.parent, "Value field", Color.white, 2f, out Image fill, 8, 6);
            // Takes the label's own place and size, so the field covers exactly the value.
            ValueBox.cover(area, label.rectTransform);
            RectTransform viewport = UiKit.rect("Text area", fill.transform);
            UiKit.stretch(viewport);
            viewport.gameObject.AddComponent<RectMask2D>();
            TextMeshProUGUI typed = UiKit.label(viewport, "", label.fontSize, UiKit.dark, label.alignment);
            UiKit.stretch(typed.rectTransform);
            field = area.gameObject.AddComponent<TMP_InputField>();
            field.textViewport = viewport;
            field.textComponent = typed;
            field.fontAsset = UiKit.font;
            field.pointSize = label.fontSize;
            field.lineType = TMP_InputField.LineType.SingleLine;
            field.richText = false;
            field.text = text;
            ValueField.submit = submit;
            field.onEndEdit.AddListener(end);
            field.Select();
            field.ActivateInputField();
        }

        /// <summary>
        /// The field ends its edit on Enter, Escape and a lost focus alike; only Enter submits.
        /// </summary>
        static void end(string text)
        {
            Action<string> action = submit;
            Keyboard keyboard = Keyboard.current;
            bool entered = keyboard != null && (keyboard.enterKey.isPressed || keyboard.numpadEnterKey.isPressed);
            close();
            if (entered && action != null) { action(text); }
        }

        public static void close()
        {
            if (field == null) { return; }
            GameObject closing = field.gameObject;
            field = null;
            submit = null;
            UnityEngine.Object.Destroy(closing);
        }
    }
}
