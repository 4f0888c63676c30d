/*
 * Builds each settings row's widget and returns a refresh action that reads the entry's current
 * value and redraws only when something shown has changed. `build` picks the widget by entry kind.
 * The slider kinds share `lane`, `bar`, `ticks`, `knob` and `place`, which lay out a rail, a fill
 * and knobs along a travel region inset by the knob radius, while `box`, `caption`, `valueLabel`
 * and `rangeLabels` place the readouts. Widgets write only through the entry's setters, and the
 * caller must keep invoking the returned actions so the view follows changes from any source.
 * `alignCaptions` stores the width that `caption` reads, so it should run before the rows are
 * built for their lanes to line up.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using BoplFixedMath;

namespace SuperBoplBattle
{
    // Builds each setting's widget from its entry: bars, a switch, choice buttons, a stepper,
    // a single-knob track or a two-knob range. Lane, rail, ticks and knobs never take the
    // pointer, so presses reach the input behind them.
    public static class Controls
    {
        /// <summary>
        /// The knob is a 34-pixel square, and the travel inset of 17 is its radius, so a knob
        /// centred at either end of the travel stays inside the lane; the inputs also receive this
        /// inset.
        /// </summary>
        const float knobSize = 34f;
        const float travelInset = 17f;
        const float railBorder = 3f;
        const float railInner = 6f;
        /// <summary>
        /// A range knob grows to 1.3 times its size while the range is focused and that knob is the
        /// active one.
        /// </summary>
        const float activeScale = 1.3f;
        const float boxHeight = 36f;
        const float boxGap = 10f;
        const float valueMinFont = 12f;
        const float boxFont = 20f;
        const float captionFont = 18f;
        /// <summary>
        /// A value box is never narrower than 64 pixels, even when its entry has no names or only
        /// short ones.
        /// </summary>
        const float minimumBox = 64f;

        // Installs one setting's widget into its row and returns its repeater. Entries stay plain
        // shared data; the rule that picks the control lives here in one place.
        public static Action build(RectTransform area, SettingsEntry entry)
        {
            if (entry.kind == EntryKind.Bars) return bars(area, entry);
            if (entry.kind == EntryKind.Toggle) return toggle(area, entry);
            if (entry.kind == EntryKind.Choice) return choice(area, entry);
            if (entry.kind == EntryKind.Track) return track(area, entry);
            if (entry.kind == EntryKind.Range) return range(area, entry);
            // Every kind not matched above becomes a stepper, which reads its options from
            // entry.names.
            return stepper(area, entry);
        }

        // Equal blocks lit up to the current count: value N lights the first N and zero
        // shows only track, with the number beside them.
        static Action bars(RectTransform area, SettingsEntry entry)
        {
            // entry.max is the number of blocks, and the shown value is clamped to 0..max.
            int count = entry.max;
            RectTransform strip = UiKit.rect("Bars", area);
            // The value shares the row's right rail with the toggle and stepper, so the
            // bars stop short of it rather than running across it.
            strip.anchorMin = Vector2.zero;
            strip.anchorMax = new Vector2(0.84f, 1f);
            strip.offsetMin = Vector2.zero;
            strip.offsetMax = Vector2.zero;
            // A transparent image under the click interception below, without which the
            // panel behind the slider would take every press.
            strip.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            BarsInput input = strip.gameObject.AddComponent<BarsInput>();
            input.count = count;
            input.get = entry.get;
            input.set = entry.set;
            Image[] bar = new Image[count];
            for (int i = 0; i < count; i++)
            {
                RectTransform rect = UiKit.rect("Bar", strip);
                // Each block spans its share of the strip and climbs as its index grows, so
                // the lit stack reads as steps; the gap between neighbours reveals the track.
                rect.anchorMin = new Vector2((float)i / count, 0f);
                // The anchor height grows with the index: with 5 blocks, block index 2 spans x 0.4
                // to 0.6 and rises to 0.4 + 0.6 * 3/5 = 0.76 of the strip, and the last block
                // reaches full height.
                rect.anchorMax = new Vector2((float)(i + 1) / count, 0.4f + 0.6f * (i + 1) / count);
                // Two pixels come off each side of every block, which leaves a 4-pixel gap between
                // neighbours.
                rect.offsetMin = new Vector2(2f, 0f);
                rect.offsetMax = new Vector2(-2f, 0f);
                bar[i] = UiKit.fill(rect, UiKit.track);
            }
            TextMeshProUGUI number = UiKit.label(area, "", 24f, Color.white, TextAlignmentOptions.MidlineRight);
            number.rectTransform.anchorMin = new Vector2(0.86f, 0f);
            number.rectTransform.anchorMax = Vector2.one;
            number.rectTransform.offsetMin = Vector2.zero;
            number.rectTransform.offsetMax = Vector2.zero;
            UiKit.fit(number, 14f, 24f);
            // Starts at -1, which the clamped value can never be, so the first refresh always
            // paints.
            int shown = -1;
            return () =>
            {
                int value = Mathf.Clamp(entry.get(), 0, count);
                if (value == shown) return;
                shown = value;
                for (int i = 0; i < count; i++)
                    bar[i].color = i < value ? UiKit.yellow : UiKit.track;
                number.text = value.ToString();
            };
        }

        // Off or on, no middle: a switch whose knob only moves between its ends. The caption
        // beside the row already names the setting, so the switch itself shows only the
        // state — filled green with the word ON when on, track with OFF when off — and the
        // tap flips it outright.
        static Action toggle(RectTransform area, SettingsEntry entry)
        {
            Image fill;
            RectTransform background = UiKit.frame(area, "Switch", UiKit.track,
                4f, out fill);
            background.anchorMin = background.anchorMax = background.pivot = new Vector2(0f, 0.5f);
            background.anchoredPosition = Vector2.zero;
            background.sizeDelta = new Vector2(96f, 44f);
            // The frame's own image is the button's target, so the button tints the outline
            // while the recolored fill inside shows the state.
            Image hit = background.GetComponent<Image>();
            hit.color = Color.white;
            Button button = background.gameObject.AddComponent<Button>();
            button.targetGraphic = hit;
            UiKit.tint(button, UiKit.border);
            button.onClick.AddListener(() =>
            {
                // Any nonzero value counts as on, so a tap on a stored 2 writes 0, and a tap on 0
                // writes 1.
                entry.set(entry.get() == 0 ? 1 : 0);
                UiKit.deselect();
            });
            TextMeshProUGUI text = UiKit.label(fill.transform, "", boxFont, Color.white, TextAlignmentOptions.MidlineLeft);
            UiKit.stretch(text.rectTransform, Vector2.zero, Vector2.one);
            text.margin = new Vector4(14f, 0f, 14f, 0f);
            RectTransform knob = UiKit.rect("Knob", background);
            knob.sizeDelta = new Vector2(28f, 28f);
            UiKit.fill(knob, Color.white);

            int shown = -1;
            return () =>
            {
                // Collapses every nonzero value to 1, so the cache compares only two states.
                int value = entry.get() != 0 ? 1 : 0;
                if (value == shown) return;
                shown = value;
                bool on = value == 1;
                fill.color = on ? UiKit.green : UiKit.track;
                text.text = on ? "ON" : "OFF";
                // The word sits on the side away from the knob: ON at the left while the knob is
                // at the right end, OFF at the right while it is at the left.
                text.alignment = on ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.MidlineRight;
                knob.anchorMin = knob.anchorMax = knob.pivot = new Vector2(on ? 1f : 0f, 0.5f);
                // The knob sits 8 pixels in from whichever end it is anchored to.
                knob.anchoredPosition = new Vector2(on ? -8f : 8f, 0f);
            };
        }

        // A named choice across the whole row: one equal button per option, highlighted when
        // current. A tap sets the chosen index.
        static Action choice(RectTransform area, SettingsEntry entry)
        {
            int count = entry.names.Length;
            Button[] options = new Button[count];
            // Exposes each option's rect on the entry, in option order.
            entry.parts = new RectTransform[count];
            for (int i = 0; i < count; i++)
            {
                // Copies the loop index so each button's callback keeps its own option rather than
                // the final loop value.
                int index = i;
                RectTransform option = UiKit.button(area, entry.names[i], entry.names[i], boxFont,
                    () => entry.set(index));
                option.anchorMin = new Vector2((float)i / count, 0f);
                option.anchorMax = new Vector2((float)(i + 1) / count, 1f);
                // Only inner edges get a 3-pixel inset, so the outer options are flush with the
                // row; with 3 options the middle one spans 1/3 to 2/3, inset 3 pixels on both
                // sides.
                option.offsetMin = new Vector2(i == 0 ? 0f : 3f, 0f);
                option.offsetMax = new Vector2(i == count - 1 ? 0f : -3f, 0f);
                TextMeshProUGUI text = option.GetComponentInChildren<TextMeshProUGUI>();
                text.margin = new Vector4(4f, 0f, 4f, 0f);
                UiKit.fit(text, 10f, captionFont);
                options[i] = option.GetComponent<Button>();
                entry.parts[i] = option;
            }
            int shown = -1;
            return () =>
            {
                // An out-of-range stored value highlights the nearest end option without changing
                // what is stored.
                int current = Mathf.Clamp(entry.get(), 0, count - 1);
                if (current == shown) return;
                shown = current;
                for (int i = 0; i < count; i++)
                    UiKit.tint(options[i], i == current ? UiKit.yellow : UiKit.pillFill);
            };
        }

        // Previous and next buttons flanking one box that names the current step; both
        // wrap around at the ends.
        static Action stepper(RectTransform area, SettingsEntry entry)
        {
            int count = entry.names.Length;
            // Every read is clamped, so both the arrows and the label work from a valid index even
            // when the stored value is out of range.
            Func<int> current = () => Mathf.Clamp(entry.get(), 0, count - 1);
            RectTransform less = UiKit.button(area, "Previous", "<", 28f,
                () => entry.set((current() + count - 1) % count));
            less.anchorMin = Vector2.zero;
            less.anchorMax = Vector2.up;
            less.offsetMin = Vector2.zero;
            less.offsetMax = new Vector2(44f, 0f);
            RectTransform more = UiKit.button(area, "Next", ">", 28f,
                () => entry.set((current() + 1) % count));
            more.anchorMin = Vector2.right;
            more.anchorMax = Vector2.one;
            more.offsetMin = new Vector2(-44f, 0f);
            more.offsetMax = Vector2.zero;
            entry.parts = new[] { less, more };
            Image pill;
            RectTransform value = UiKit.frame(area, "Value", UiKit.pillFill, 5f, out pill);
            value.anchorMin = Vector2.zero;
            value.anchorMax = Vector2.one;
            // The arrows are 44 pixels wide and the value box is inset 50 on each side, which
            // leaves a 6-pixel gap beside each arrow.
            value.offsetMin = new Vector2(50f, 0f);
            value.offsetMax = new Vector2(-50f, 0f);
            TextMeshProUGUI text = UiKit.label(pill.transform, "", 22f, UiKit.dark, TextAlignmentOptions.Center);
            UiKit.stretch(text.rectTransform, Vector2.zero, Vector2.one);
            text.margin = new Vector4(6f, 0f, 6f, 0f);
            UiKit.fit(text, 10f, 22f);
            // Unlike the other widgets, this refresh rewrites the text every time and keeps no
            // cache.
            return () => text.text = entry.names[current()];
        }

        // The shared input area both editors build on: a transparent lane between the given
        // insets, the rail across its middle, and the travel region the fill, ticks and
        // knobs are laid along.
        static RectTransform lane(RectTransform area, float left, float right, out RectTransform travel)
        {
            RectTransform trackArea = UiKit.rect("Lane", area);
            UiKit.stretch(trackArea, Vector2.zero, Vector2.one);
            trackArea.offsetMin = new Vector2(left, 0f);
            trackArea.offsetMax = new Vector2(-right, 0f);
            // The transparent image makes the lane itself a raycast target, so the track or range
            // input added to it receives presses anywhere along the row.
            trackArea.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            RectTransform rail = UiKit.frame(trackArea, "Rail", UiKit.track, railBorder, out _, 10, 8);
            // The rail is only the background: never the thing a pointer meets,
            // so clicks fall to the input above it.
            rail.GetComponent<Image>().raycastTarget = false;
            rail.anchorMin = new Vector2(0f, 0.5f);
            rail.anchorMax = new Vector2(1f, 0.5f);
            // The rail is 20 pixels tall, centred vertically in the lane.
            rail.offsetMin = new Vector2(0f, -10f);
            rail.offsetMax = new Vector2(0f, 10f);
            // The travel region starts a radius in, so the knob's centre reaches
            // exactly where the fill does, both ends.
            travel = UiKit.rect("Travel", trackArea);
            UiKit.stretch(travel, Vector2.zero, Vector2.one);
            travel.offsetMin = new Vector2(travelInset, 0f);
            travel.offsetMax = new Vector2(-travelInset, 0f);
            return trackArea;
        }

        /// <summary>
        /// The coloured fill laid along the travel region; each refresh sets its anchors to the
        /// current value or span.
        /// </summary>
        static RectTransform bar(RectTransform travel)
        {
            RectTransform fill = UiKit.rect("Fill", travel);
            UiKit.fill(fill, UiKit.yellow, 5);
            return fill;
        }

        // One mark per listed step, drawn over the rail and never hit by the pointer.
        static void ticks(RectTransform travel, int[] marks, int count)
        {
            if (marks == null) return;
            for (int i = 0; i < marks.Length; i++)
            {
                RectTransform mark = UiKit.frame(travel, "Default", Color.white,
                    2f, out _, 8, 6);
                mark.GetComponent<Image>().raycastTarget = false;
                // Marks are step indexes mapped to a fraction of the travel: with 11 steps, mark 5
                // gives 5 / 10 = 0.5, the centre.
                float t = (float)marks[i] / (count - 1);
                mark.anchorMin = mark.anchorMax = new Vector2(t, 0.5f);
                mark.pivot = new Vector2(0.5f, 0.5f);
                mark.anchoredPosition = Vector2.zero;
                mark.sizeDelta = new Vector2(8f, 30f);
            }
        }

        // Whether some step carries the setting's default, so the knob keeps its reference
        // mark when it rests exactly there.
        static bool marked(int[] marks, float at)
        {
            if (marks == null) return false;
            foreach (int mark in marks)
                if (Mathf.Abs(at - mark) < 1e-3f) return true;
            return false;
        }

        /// <summary>
        /// Returns a white framed knob that ignores the pointer, and hands out its inner image so
        /// the refresh can recolour it.
        /// </summary>
        static RectTransform knob(RectTransform travel, out Image inner)
        {
            RectTransform knob = UiKit.frame(travel, "Knob", Color.white,
                4f, out inner, 24, 24);
            knob.GetComponent<Image>().raycastTarget = false;
            knob.sizeDelta = new Vector2(knobSize, knobSize);
            return knob;
        }

        static void place(RectTransform knob, float fraction)
        {
            // Pinning both anchors at the fraction and centring the pivot puts the knob's centre
            // at that point of the travel: 0 is the left end, 1 the right.
            knob.anchorMin = knob.anchorMax = new Vector2(fraction, 0.5f);
            knob.pivot = new Vector2(0.5f, 0.5f);
            knob.anchoredPosition = Vector2.zero;
        }

        // The track's value: a readout on the row's parent, pinned to its top and aligned
        // the way the entry asks.
        static TextMeshProUGUI valueLabel(RectTransform area, SettingsEntry entry)
        {
            TextMeshProUGUI text = UiKit.label(area.parent, "", 22f, UiKit.yellow, entry.valueAlign);
            // Spans from entry.valueMin across to the right edge, hangs 32 pixels down from the
            // top, and ignores the row's own layout.
            text.rectTransform.anchorMin = new Vector2(entry.valueMin, 1f);
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.pivot = new Vector2(0.5f, 1f);
            text.rectTransform.anchoredPosition = Vector2.zero;
            text.rectTransform.sizeDelta = new Vector2(0f, 32f);
            UiKit.fit(text, valueMinFont, 22f);
            return text;
        }

        // A range's two values on one line at the row's top: the first right-aligned up to a
        // centred dash, the second left-aligned after it.
        static void rangeLabels(RectTransform area, SettingsEntry entry,
            out TextMeshProUGUI left, out TextMeshProUGUI right)
        {
            RectTransform line = UiKit.rect("Values", area.parent);
            line.anchorMin = new Vector2(entry.valueMin, 1f);
            line.anchorMax = Vector2.one;
            line.pivot = new Vector2(0.5f, 1f);
            line.anchoredPosition = Vector2.zero;
            line.sizeDelta = new Vector2(0f, 32f);
            left = UiKit.label(line, "", 22f, UiKit.yellow, TextAlignmentOptions.MidlineRight);
            UiKit.stretch(left.rectTransform, Vector2.zero, new Vector2(0.5f, 1f));
            // Each half stops 14 pixels from the centre, which leaves exactly the 28-pixel width
            // the dash takes.
            left.rectTransform.offsetMax = new Vector2(-14f, 0f);
            UiKit.fit(left, valueMinFont, 22f);
            TextMeshProUGUI dash = UiKit.label(line, "-", 22f, UiKit.yellow, TextAlignmentOptions.Center);
            dash.rectTransform.anchorMin = dash.rectTransform.anchorMax = dash.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            dash.rectTransform.anchoredPosition = Vector2.zero;
            dash.rectTransform.sizeDelta = new Vector2(28f, 32f);
            right = UiKit.label(line, "", 22f, UiKit.yellow, TextAlignmentOptions.MidlineLeft);
            UiKit.stretch(right.rectTransform, new Vector2(0.5f, 0f), Vector2.one);
            right.rectTransform.offsetMin = new Vector2(14f, 0f);
            UiKit.fit(right, valueMinFont, 22f);
        }

        // A value box beside the lane, pinned to one side of the row: it is sized once to the
        // widest name its setting can show, so the row never re-measures.
        static TextMeshProUGUI box(RectTransform area, SettingsEntry entry, float side)
        {
            TextMeshProUGUI text = UiKit.label(area, "", boxFont, Color.white, TextAlignmentOptions.Center);
            float width = minimumBox;
            if (entry.names != null)
                foreach (string name in entry.names)
                    width = Mathf.Max(width, text.GetPreferredValues(name).x + 24f);
            RectTransform layout = text.rectTransform;
            // Setting pivot and anchors to the same side (0 left, 1 right) keeps the box inside
            // the row at that edge.
            layout.pivot = layout.anchorMin = layout.anchorMax = new Vector2(side, 0.5f);
            layout.anchoredPosition = Vector2.zero;
            layout.sizeDelta = new Vector2(width, boxHeight);
            text.margin = new Vector4(6f, 0f, 6f, 0f);
            UiKit.fit(text, valueMinFont, boxFont);
            return text;
        }

        // A caption is its text minus any trailing colon, so the caption sheet can keep the
        // mockup's colon while a slider already shows its value after one.
        static string captionOf(SettingsEntry entry)
        {
            // Surrounding whitespace is trimmed first, then every trailing colon, so " Speed: "
            // becomes "Speed".
            return entry.prefix.Trim().TrimEnd(':');
        }

        // The widest caption across every row that carries one, measured once: each
        // caption then takes at least this width, so the lanes after them line up. The
        // probe label is destroyed again and leaves nothing behind.
        public static void alignCaptions(RectTransform parent, SettingsEntry[] entries)
        {
            TextMeshProUGUI probe = UiKit.label(parent, "", captionFont, Color.white, TextAlignmentOptions.MidlineLeft);
            float widest = 0f;
            foreach (SettingsEntry entry in entries)
                if (captionOf(entry).Length > 0)
                    widest = Mathf.Max(widest, probe.GetPreferredValues(captionOf(entry)).x);
            UnityEngine.Object.DestroyImmediate(probe.gameObject);
            foreach (SettingsEntry entry in entries)
                entry.captionWidth = widest;
        }

        // Left-anchored caption at the row's left rail; returns the width taken.
        static float caption(RectTransform area, SettingsEntry entry)
        {
            if (string.IsNullOrEmpty(captionOf(entry))) return 0f;
            TextMeshProUGUI text = UiKit.label(area, captionOf(entry), captionFont, Color.white, TextAlignmentOptions.MidlineLeft);
            // Never narrower than the common width from alignCaptions: if the widest caption is
            // 120, every caption takes 120 and its lane begins 130 pixels in.
            float width = Mathf.Max(text.GetPreferredValues(captionOf(entry)).x, entry.captionWidth);
            RectTransform layout = text.rectTransform;
            layout.pivot = layout.anchorMin = layout.anchorMax = new Vector2(0f, 0.5f);
            layout.anchoredPosition = Vector2.zero;
            layout.sizeDelta = new Vector2(width, boxHeight);
            return width + boxGap;
        }

        // Makes a value label clickable: a press opens a field to type the low or high value,
        // and a reset restores its default.
        static void editable(TextMeshProUGUI label, SettingsEntry entry,
            Func<bool> high)
        {
            // TextMeshPro labels are created here without hit-testing; turning it on lets
            // ValueClick receive presses on the text.
            label.raycastTarget = true;
            ValueClick click = label.gameObject.AddComponent<ValueClick>();
            click.label = label;
            click.box = ValueBox.attach(label, entry.inline);
            // The high callback picks which end a reset restores; a null callback always means the
            // low value.
            click.reset = () => entry.restore(high != null && high());
            click.press = () =>
            {
                // The end is read at press time, and the submit callback keeps that choice even if
                // the active end changes while the field is open.
                bool useHigh = high != null && high();
                double value = useHigh ? entry.valueHigh() : entry.value();
                ValueField.open(label, entry.format(value), text =>
                {
                    double? parsed = entry.parse(text);
                    // Text that entry.parse rejects is dropped: nothing is stored and nothing is
                    // marked for saving.
                    if (!parsed.HasValue) return;
                    if (useHigh)
                        entry.storeHigh(parsed.Value);
                    else
                        entry.store(parsed.Value);
                    // Persist is flagged dirty only after a value has actually been stored.
                    Persist.dirty = true;
                });
            };
        }

        static Action track(RectTransform area, SettingsEntry entry)
        {
            // A track of max + 1 steps holds values 0..max, so positions are divided by count - 1
            // = max to get fractions.
            int count = entry.max + 1;
            TextMeshProUGUI value = null;
            // Without inline values the lane leaves room for an arrow button at each end.
            float left = entry.arrow + 8f;
            float right = left;
            if (entry.inline)
            {
                // Inline: the value box sits at the right, the caption at the left.
                value = box(area, entry, 1f);
                left = caption(area, entry);
                // The lane starts after the caption and stops one gap before the right-hand value
                // box.
                right = value.rectTransform.sizeDelta.x + boxGap;
            }
            else
            {
                RectTransform less = UiKit.repeatButton(area, "Previous", "<", 28f,
                    () => entry.set(Mathf.Clamp(entry.get() - 1, 0, entry.max)));
                less.pivot = new Vector2(0f, 0.5f);
                less.anchorMax = less.anchorMin = new Vector2(0f, 0.5f);
                less.anchoredPosition = Vector2.zero;
                less.sizeDelta = new Vector2(entry.arrow, entry.arrow);
                RectTransform more = UiKit.repeatButton(area, "Next", ">", 28f,
                    () => entry.set(Mathf.Clamp(entry.get() + 1, 0, entry.max)));
                more.pivot = new Vector2(1f, 0.5f);
                more.anchorMax = more.anchorMin = new Vector2(1f, 0.5f);
                more.anchoredPosition = Vector2.zero;
                more.sizeDelta = new Vector2(entry.arrow, entry.arrow);
            }
            RectTransform region;
            TrackInput input = lane(area, left, right, out region).gameObject.AddComponent<TrackInput>();
            input.count = count;
            input.inset = travelInset;
            input.get = entry.get;
            input.set = entry.set;
            // Resetting a track always restores its low, single value.
            input.reset = () => entry.restore(false);
            RectTransform fill = bar(region);
            // A track carries at most one tick, at entry.mark, and only when that mark is
            // non-negative.
            int[] marks = entry.mark >= 0 ? new[] { entry.mark } : null;
            ticks(region, marks, count);
            Image knobFill;
            RectTransform knob = Controls.knob(region, out knobFill);
            // Non-inline tracks get a readout above the row instead of a box beside the lane.
            if (value == null)
                value = valueLabel(area, entry);
            editable(value, entry, null);

            // NaN never equals any value, itself included, so the first refresh always draws.
            double shown = double.NaN;
            return () =>
            {
                double current = entry.value();
                if (current == shown) return;
                shown = current;
                float p = entry.position(current);
                // With max 10 and a position of 4, the fill ends and the knob sits at 0.4 of the
                // travel.
                float end = p / (count - 1);
                fill.anchorMin = new Vector2(0f, 0.5f);
                fill.anchorMax = new Vector2(end, 0.5f);
                // The fill reaches 14 pixels left of the travel start, so it runs under the knob's
                // left half at position 0, and it is 12 pixels tall.
                fill.offsetMin = new Vector2(-14f, -6f);
                fill.offsetMax = new Vector2(0f, 6f);
                place(knob, end);
                knobFill.color = marked(marks, p) ? UiKit.yellow : Color.white;
                // An inline box shows only the formatted value, since its caption already names
                // it; the readout above the row carries the prefix.
                value.text = (entry.inline ? "" : entry.prefix) + entry.format(current);
            };
        }

        static Action range(RectTransform area, SettingsEntry entry)
        {
            int count = entry.max + 1;
            TextMeshProUGUI left = null, right = null;
            float leftRail = 0f, rightRail = 0f;
            if (entry.inline)
            {
                left = box(area, entry, 0f);
                right = box(area, entry, 1f);
                leftRail = left.rectTransform.sizeDelta.x + boxGap;
                rightRail = right.rectTransform.sizeDelta.x + boxGap;
            }
            Image lowFill, highFill;
            RectTransform region;
            // Range lanes have no arrow buttons, so without inline boxes they run the full width
            // of the row.
            RangeInput input = lane(area, leftRail, rightRail, out region).gameObject.AddComponent<RangeInput>();
            input.count = count;
            input.inset = travelInset;
            input.getLow = entry.get;
            input.getHigh = entry.getHigh;
            input.setLow = entry.set;
            input.setHigh = entry.setHigh;
            // The input receives the entry's normalize as its release callback and restoreAll as
            // its reset, so a reset restores both ends.
            input.release = entry.normalize;
            input.reset = entry.restoreAll;
            RectTransform fill = bar(region);
            ticks(region, entry.marks, count);
            RectTransform low = knob(region, out lowFill);
            RectTransform high = knob(region, out highFill);
            if (left == null)
                rangeLabels(area, entry, out left, out right);
            // The left label edits the low value, and the right label always edits the high value.
            editable(left, entry, null);
            editable(right, entry, () => true);

            // Redraw on any slider change: values, focus, the active knob, or the knobs
            // swapping sides.
            double shownFirst = double.NaN, shownSecond = double.NaN;
            int shownState = -1;
            return () =>
            {
                double first = entry.value();
                double second = entry.valueHigh();
                bool swap = entry.swapped;
                // Packs the three flags into bits (focused 1, highActive 2, swapped 4), so a
                // single integer comparison detects any change to them.
                int state = (entry.focused ? 1 : 0) + (entry.highActive ? 2 : 0) + (swap ? 4 : 0);
                if (first == shownFirst && second == shownSecond && state == shownState) return;
                shownFirst = first;
                shownSecond = second;
                shownState = state;
                // While focused, exactly one knob is enlarged: the low knob when highActive equals
                // swapped (for example, not swapped and low active), otherwise the high knob.
                low.localScale = entry.focused && entry.highActive == swap
                    ? Vector3.one * activeScale : Vector3.one;
                high.localScale = entry.focused && entry.highActive != swap
                    ? Vector3.one * activeScale : Vector3.one;
                float a = entry.position(first), b = entry.position(second);
                float pa = a / (count - 1), pb = b / (count - 1);
                // Using the min and max of the two fractions lets the fill cover the span
                // whichever knob is further left.
                fill.anchorMin = new Vector2(Mathf.Min(pa, pb), 0.5f);
                fill.anchorMax = new Vector2(Mathf.Max(pa, pb), 0.5f);
                fill.offsetMin = new Vector2(0f, -6f);
                fill.offsetMax = new Vector2(0f, 6f);
                place(low, pa);
                place(high, pb);
                lowFill.color = marked(entry.marks, a) ? UiKit.yellow : Color.white;
                highFill.color = marked(entry.marks, b) ? UiKit.yellow : Color.white;
                left.text = entry.format(first);
                right.text = entry.format(second);
            };
        }
    }
}
