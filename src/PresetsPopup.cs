/*
 * Builds a modal popup for picking one of ten preset slots and loading, saving, resetting or
 * deleting it, with switches for which parts a save or load covers. The constructor lays out every
 * control once and registers a refresher closure for each piece that changes, and refresh runs
 * them all in the order they were added, so the panel follows selected, armed and the Presets
 * store instead of being rebuilt. Slot buttons write selected, Save and Delete share armed as a
 * two-press confirmation, and the include switches fill the include array handed to Presets.load
 * and Presets.save. Call show to make it visible and hand it to PadNav as the modal; close undoes
 * both.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    /// <summary>
    /// The presets popup: ten slots, five built-in and five custom, with a name field, what the
    /// selected slot holds, switches for what to include, and Load, Save and Delete.
    /// </summary>
    public class PresetsPopup
    {
        const float width = 980f;
        const float height = 400f;
        /// <summary>
        /// Used both as the outer margin of the slot columns and as the font size of the column
        /// headers and action buttons.
        /// </summary>
        const float side = 24f;

        static readonly Color deleteColor = new Color(0.85f, 0.27f, 0.27f);
        // Parts of a save, in a fixed order so the buttons and the records line up.
        static readonly String[] partNames = { "Match", "Abilities" };

        /// <summary>
        /// Boundary between the slot columns and the right-hand controls, which start at split +
        /// side = 596.
        /// </summary>
        const float split = 572f;
        const int slotRows = 5;
        /// <summary>
        /// A 52 step with 44-high rows leaves an 8 gap between rows.
        /// </summary>
        const float rowStep = 52f;
        const float rowHeight = 44f;
        const float top = 66f;
        const float slotsTop = 100f;
        const float columnGap = 20f;
        /// <summary>
        /// Faded white for a part the selected slot does not hold.
        /// </summary>
        static readonly Color missingColor = new Color(1f, 1f, 1f, 0.35f);

        // Shown on inactive controls.
        const String emptyReason = "The selected slot is empty";
        const String includeReason = "Nothing is included";
        const String originalReason = "The preset has its original values";

        /// <summary>
        /// (572 - 24 - 20) / 2 = 264, so the left column spans 24 to 288 and the right one 308 to
        /// 572, ending exactly at split.
        /// </summary>
        static float columnWidth() => (split - side - columnGap) / 2f;

        /// <summary>
        /// One closure per changing control, run in the order added; each caches what it last
        /// showed where redrawing is not needed.
        /// </summary>
        readonly List<Action> refreshers = new List<Action>();
        readonly PadNav nav;
        readonly GameObject blocker;
        readonly RectTransform panel;
        readonly TMP_InputField nameField;
        readonly TextMeshProUGUI contents;
        /// <summary>
        /// Indexed like partNames; both parts start included.
        /// </summary>
        readonly bool[] include = { true, true };
        readonly TextMeshProUGUI[] parts = new TextMeshProUGUI[2];
        TextMeshProUGUI saveText;
        TextMeshProUGUI deleteText;

        /// <summary>
        /// Slot index 0 to 9; 0 to 4 fill the left column and 5 to 9 the right.
        /// </summary>
        int selected;
        // The first press of Save or Delete asks again.
        int armed;
        // Last state seen by the refreshers, so loading or renaming pulls the panel back in step.
        int shownSlot = -1;

        public bool open => panel.gameObject.activeSelf;

        public PresetsPopup(RectTransform parent, PadNav nav)
        {
            this.nav = nav;
            // Darkens the list and closes when it is clicked.
            RectTransform overlay = UiKit.rect("Presets blocker", parent);
            UiKit.stretch(overlay, Vector2.zero, Vector2.one);
            overlay.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);
            overlay.gameObject.AddComponent<Button>().onClick.AddListener(() => close());
            blocker = overlay.gameObject;

            panel = UiKit.frame(parent, "Presets popup", UiKit.cardFill, 6f,
                out Image frame, 30, 25);
            // Bottom-centre pivot and anchors, so the popup sits 72 units above the bottom edge of
            // its parent.
            panel.pivot = panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0f);
            panel.anchoredPosition = new Vector2(0f, 72f);
            panel.sizeDelta = new Vector2(width, height);

            RectTransform area = frame.rectTransform;
            place(UiKit.label(area, "Presets", 32, UiKit.yellow, TextAlignmentOptions.Center).rectTransform,
                0f, width, 12f, rowHeight);

            columnHeader(area, "Built-in", 0);
            columnHeader(area, "Custom", 1);

            RectTransform divider = UiKit.rect("Divider", area);
            // Placed at x = 24 + 264 + 10 - 1 = 297, 2 wide, centring it in the 288 to 308 gap,
            // and 100 + 5 * 52 - 66 - 8 = 286 tall, so it ends level with the last slot row.
            place(divider, side + columnWidth() + 10f - 1f, 2f, top, slotsTop + slotRows * rowStep - top - 8f);
            UiKit.fill(divider, new Color(UiKit.border.r, UiKit.border.g, UiKit.border.b, 0.6f));

            // Slots read down the left column, then down the right.
            for (int index = 0; index < Presets.slots; index++)
            {
                slotButton(area, index);
            }

            place(UiKit.label(area, "Name", 22, Color.white, TextAlignmentOptions.Left).rectTransform, 596f, 80f, top, rowHeight);
            nameField = input(area);
            // Spans 676 to 956, which is width minus side.
            place(nameField.transform as RectTransform, 676f, 280f, top, rowHeight);

            // 980 - 24 - 596 = 360, the width of everything in the right-hand column.
            float fieldWidth = width - side - 596f;
            // Shares its rect with the part labels; the refresher shows one or the other depending
            // on whether the slot is empty.
            contents = UiKit.label(area, "Empty slot", 22, UiKit.yellow, TextAlignmentOptions.Left);
            place(contents.rectTransform, 596f, fieldWidth, 118f, rowHeight);
            UiKit.fit(contents, 12f, 22f);
            for (int part = 0; part < parts.Length; part++)
            {
                parts[part] = UiKit.label(area, partNames[part], 22, UiKit.yellow, TextAlignmentOptions.Center);
                // Each part gets an equal share, here 180 wide at x 596 and 776.
                place(parts[part].rectTransform, 596f + part * fieldWidth / parts.Length,
                    fieldWidth / parts.Length, 118f, rowHeight);
                UiKit.fit(parts[part], 12f, 22f);
            }

            for (int part = 0; part < partNames.Length; part++)
            {
                // Rows land at 66 + 2 * 52 = 170 and 222, below the name field and the contents
                // line.
                includeRow(area, part, top + (2 + part) * rowStep);
            }

            // (360 - 20) / 3 leaves two 10-unit gaps between the three buttons; they sit at 66 + 5
            // * 52 = 326 from the top.
            float actionWidth = (fieldWidth - 20f) / 3f;
            float actionTop = top + 5 * rowStep;
            // Load needs a non-following session, a saved slot and at least one included part; the
            // reason reports the first of these that fails, and a press also cancels any pending
            // Save or Delete.
            action(area, "Load", UiKit.green, 596f, actionWidth, actionTop, "Load preset", delegate
            {
                Presets.load(selected, include);
                armed = 0;
            },
                delegate { return !OnlineSync.following && !Presets.empty(selected) && anyIncluded(); },
                delegate { return OnlineSync.following ? "Set by the lobby host"
                    : Presets.empty(selected) ? emptyReason : includeReason; });
            // Stays the themed colour; the first press over a saved slot asks again.
            Focus saveFocus = action(area, "Save", null, 596f + actionWidth + 10f, actionWidth, actionTop, "Save preset",
                () => pressSave(), anyIncluded, () => includeReason);
            // Held so the shared refresher can switch the label to its confirmation text.
            saveText = saveFocus.rect.GetComponentInChildren<TextMeshProUGUI>();
            // For a built-in slot this button resets and is live only once the slot has been
            // modified; for a custom slot it deletes and is live only when the slot holds
            // something.
            Focus deleteFocus = action(area, "Delete", deleteColor, 596f + 2f * (actionWidth + 10f), actionWidth, actionTop,
                "Delete preset", () => pressDelete(),
                delegate { return Presets.builtIn(selected) ? Presets.modified(selected) : !Presets.empty(selected); },
                delegate { return Presets.builtIn(selected) ? originalReason : emptyReason; });
            deleteText = deleteFocus.rect.GetComponentInChildren<TextMeshProUGUI>();

            refreshers.Add(delegate
            {
                // Runs only when the slot changed since the last refresh: it drops any pending
                // confirmation and reloads the name, unless the player is typing in the field.
                if (shownSlot != selected)
                {
                    shownSlot = selected;
                    armed = 0;
                    if (!nameField.isFocused)
                    {
                        nameField.text = Presets.name(selected);
                    }
                }

                saveText.text = armed == 1 ? "Overwrite?" : "Save";
                bool builtIn = Presets.builtIn(selected);
                // The same button reads Reset or Delete depending on the slot, and asks again with
                // a question mark while armed for it.
                deleteText.text = builtIn ? (armed == 2 ? "Reset?" : "Reset") : (armed == 2 ? "Delete?" : "Delete");
                deleteFocus.key = builtIn ? "Reset preset" : "Delete preset";

                bool vacant = Presets.empty(selected);
                contents.gameObject.SetActive(vacant);
                for (int part = 0; part < parts.Length; part++)
                {
                    parts[part].gameObject.SetActive(!vacant);
                    // A part the slot holds stays yellow; a missing one is faded.
                    parts[part].color = Presets.contains(selected, part) ? UiKit.yellow : missingColor;
                }
            });

            // Built hidden; nothing shows until show is called.
            blocker.SetActive(false);
            panel.gameObject.SetActive(false);
        }

        public void show()
        {
            // Clearing shownSlot forces the next refresher pass to reload the name field, even
            // when the same slot is still selected.
            armed = 0;
            shownSlot = -1;
            blocker.SetActive(true);
            panel.gameObject.SetActive(true);
            nav.modal = panel;
            nav.reset();
            // Runs after activation because refresh does nothing while the panel is closed.
            refresh();
        }

        public void close()
        {
            // Closing twice is harmless; the second call returns here.
            if (!open)
            {
                return;
            }
            armed = 0;
            if (nameField.isFocused)
            {
                // Stops editing before the field is hidden.
                nameField.DeactivateInputField();
            }
            blocker.SetActive(false);
            panel.gameObject.SetActive(false);
            nav.modal = null;
            nav.reset();
            UiKit.deselect();
        }

        public void refresh()
        {
            // While closed, the refreshers are skipped entirely.
            if (!open)
            {
                return;
            }
            foreach (Action refresh in refreshers)
            {
                refresh();
            }
        }

        void pressSave()
        {
            // Saving over a slot that holds something takes two presses; an empty slot saves on
            // the first. A press while Delete is armed re-arms for Save instead.
            if (!Presets.empty(selected) && armed != 1)
            {
                armed = 1;
                return;
            }
            Presets.save(selected, nameField.text, include);
            // Shows the name as the store kept it, which may differ from what was typed.
            nameField.text = Presets.name(selected);
            armed = 0;
        }

        void pressDelete()
        {
            // Delete and Reset always take two presses, and a press while Save is armed switches
            // the pending confirmation to this button.
            if (armed != 2)
            {
                armed = 2;
                return;
            }
            if (Presets.builtIn(selected))
            {
                Presets.reset(selected);
            }
            else
            {
                Presets.delete(selected);
            }
            nameField.text = Presets.name(selected);
            armed = 0;
        }

        bool anyIncluded()
        {
            // Tied to the two entries of partNames; both false disables Save and Load.
            return include[0] || include[1];
        }

        /// <summary>
        /// Rows stack from the top. The pivot is set with the anchors so the height stays the rect's own.
        /// </summary>
        static void place(RectTransform item, float left, float size, float fromTop, float tall)
        {
            item.anchorMin = item.anchorMax = item.pivot = new Vector2(0f, 1f);
            // fromTop counts downward, so it is negated because y grows upward from the top-left
            // pivot.
            item.anchoredPosition = new Vector2(left, -fromTop);
            item.sizeDelta = new Vector2(size, tall);
        }

        static void columnHeader(RectTransform area, String label, int column)
        {
            // Just above the divider, level with Name.
            place(UiKit.label(area, label, side, UiKit.yellow, TextAlignmentOptions.Center).rectTransform,
                side + column * (columnWidth() + columnGap), columnWidth(), top, 28f);
        }

        /// <summary>
        /// index / 5 picks the column and index % 5 the row, so index 7 lands at x 308 and y 100 +
        /// 2 * 52 = 204.
        /// </summary>
        void slotButton(RectTransform area, int index)
        {
            // The click and the pad press both only set selected; the panel catches up on the next
            // refresh.
            RectTransform button = UiKit.button(area, "Slot " + (index + 1), "", 22f, () => selected = index);
            place(button, side + (index / slotRows) * (columnWidth() + columnGap),
                columnWidth(), slotsTop + (index % slotRows) * rowStep, rowHeight);

            // Scaled down if a saved name runs longer than the slot is wide.
            TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>();
            text.margin = new Vector4(10f, 0f, 10f, 0f);
            UiKit.fit(text, 12f, 22f);

            Button control = button.GetComponent<Button>();
            // Cached tint; -1 forces the first pass to paint.
            int shownTint = -1;
            Focus focus = nav.addButton(button, () => selected = index, "Preset slot", null, null, null);
            refreshers.Add(delegate
            {
                // An empty slot shows its default name with (empty); the text is reassigned only
                // when it differs.
                string caption = Presets.empty(index) ? Presets.defaultName(index) + " (empty)" : Presets.name(index);
                if (text.text != caption)
                {
                    text.text = caption;
                }
                // Only a built-in slot still at its original values gets its own focus key and a
                // title; any other slot uses the generic key.
                bool builtIn = Presets.builtIn(index) && !Presets.modified(index);
                focus.key = builtIn ? "Preset " + Presets.defaultName(index) : "Preset slot";
                focus.title = builtIn ? Presets.defaultName(index) : null;

                int tint = selected == index ? 1 : 0;
                if (tint == shownTint)
                {
                    return;
                }
                shownTint = tint;
                UiKit.tint(control, tint == 1 ? UiKit.yellow : UiKit.pillFill);
            });
        }

        void includeRow(RectTransform area, int part, float fromTop)
        {
            RectTransform row = UiKit.rect("Include " + partNames[part], area);
            // Spans the 360-wide right column; the switch takes the first 96 units and the label
            // starts at 112.
            place(row, 596f, width - side - 596f, fromTop, rowHeight);

            RectTransform toggle = UiKit.rect("Switch", row);
            toggle.pivot = toggle.anchorMin = toggle.anchorMax = new Vector2(0f, 0.5f);
            toggle.anchoredPosition = Vector2.zero;
            toggle.sizeDelta = new Vector2(96f, rowHeight);
            // A switch that is not part of the round settings, tracked here instead.
            SettingsEntry entry = SettingsEntries.flag("Include " + partNames[part], true);
            Action<int> set = entry.set;
            // Wraps the entry's own setter so the switch keeps its normal behaviour and also
            // mirrors its value into include, where 1 means on.
            entry.set = value => { set(value); include[part] = value == 1; };
            // Controls.build returns the switch's refresher, which runs with the others.
            refreshers.Add(Controls.build(toggle, entry));
            nav.add(row, entry, null);

            TextMeshProUGUI label = UiKit.label(row, entry.label, 22, Color.white, TextAlignmentOptions.Left);
            UiKit.stretch(label.rectTransform, Vector2.zero, Vector2.one);
            label.rectTransform.offsetMin = new Vector2(112f, 0f);
            UiKit.fit(label, 12f, 22f);
        }

        Focus action(RectTransform area, String label, Color? color, float left, float size, float fromTop,
                    String key, Action press, Func<bool> enabled, Func<String> reason)
        {
            // A null colour gives the themed button; any other colour gets a coloured one.
            RectTransform button = color.HasValue
                ? UiKit.colorButton(area, label, label, side, color.Value, () => press())
                : UiKit.button(area, label, label, side, () => press());
            place(button, left, size, fromTop, rowHeight);
            UiKit.fit(button.GetComponentInChildren<TextMeshProUGUI>(), 12f, side);

            // The same enabled and reason callbacks serve both pad navigation and the mouse state
            // below.
            Focus focus = nav.addButton(button, press, key, null, enabled, reason);
            CanvasGroup group = button.gameObject.AddComponent<CanvasGroup>();
            FlatFade fade = button.gameObject.AddComponent<FlatFade>();
            fade.background = UiKit.cardFill;
            // Cached enabled state; -1 forces the first pass to apply it.
            int shown = -1;
            refreshers.Add(delegate
            {
                bool live = enabled();
                int state = live ? 1 : 0;
                if (state == shown)
                {
                    return;
                }
                shown = state;
                // A disabled button is faded and, through the CanvasGroup, neither clickable nor
                // hit by raycasts.
                fade.set(!live);
                group.interactable = live;
                group.blocksRaycasts = live;
            });
            return focus;
        }

        TMP_InputField input(RectTransform area)
        {
            RectTransform field = UiKit.frame(area, "Name field", Color.white, 4f, out Image panel);
            panel.color = UiKit.pillFill;

            // Kept inactive while the input component is added and wired, and activated only once
            // its viewport and text component are set.
            field.gameObject.SetActive(false);
            RectTransform textArea = UiKit.rect("Text area", panel.transform);
            UiKit.stretch(textArea, Vector2.zero, Vector2.one);
            textArea.offsetMin = new Vector2(12f, 4f);
            textArea.offsetMax = new Vector2(-12f, -4f);
            textArea.gameObject.AddComponent<RectMask2D>();

            TextMeshProUGUI text = UiKit.label(textArea, "", 22, UiKit.dark, TextAlignmentOptions.Left);
            UiKit.stretch(text.rectTransform, Vector2.zero, Vector2.one);
            TMP_InputField value = field.gameObject.AddComponent<TMP_InputField>();
            value.textViewport = textArea;
            value.textComponent = text;
            value.fontAsset = UiKit.font;
            value.pointSize = 22f;
            value.characterLimit = Presets.nameLimit;
            // Single line, so a pasted break cannot split one preset into two saved records.
            value.lineType = TMP_InputField.LineType.SingleLine;
            value.richText = false;
            value.caretColor = UiKit.dark;
            value.selectionColor = new Color(UiKit.yellow.r, UiKit.yellow.g, UiKit.yellow.b, 0.6f);
            // For an empty slot the typed name is only tidied with Presets.clean and kept in the
            // field for a later Save; for a saved slot it is renamed at once and the stored name
            // shown back.
            value.onEndEdit.AddListener(delegate (String typed)
            {
                if (Presets.empty(selected))
                {
                    value.text = Presets.clean(typed);
                    return;
                }
                Presets.rename(selected, typed);
                value.text = Presets.name(selected);
            });

            field.gameObject.SetActive(true);
            return value;
        }
    }

    /// <summary>
    /// Squeezes while a button is held.
    /// </summary>
    public class PressEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public void OnPointerDown(PointerEventData data)
        {
            // Shrinks to 94% while pressed; release, leaving and disabling all restore full size,
            // so a button hidden mid-press does not stay small.
            transform.localScale = new Vector3(0.94f, 0.94f, 1f);
        }

        public void OnPointerUp(PointerEventData data)
        {
            transform.localScale = Vector3.one;
        }

        public void OnPointerExit(PointerEventData data)
        {
            transform.localScale = Vector3.one;
        }

        void OnDisable()
        {
            transform.localScale = Vector3.one;
        }
    }
}
