/*
 * Drives gamepad focus over a settings screen. Callers register controls with add, addButton and
 * addHover, call build once to create the highlight ring, and then call update every frame. update
 * reads one direction code and the South and West buttons from all pads, picks a first focus, and
 * moves between controls by their world-space geometry. It also adjusts sliders while South is
 * held and repositions the ring. Moves stay inside equal-width columns across the ring's parent
 * and cross into the next column only when none is left, using remembered centres so repeated
 * moves keep their line. The geometry helpers all overwrite one shared corners buffer, so they are
 * not reentrant.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    // Gamepad navigation between on-screen controls.
    public class PadNav
    {
        /// <summary>
        /// Extra space, in parent-local units, added on each side of the focused control when
        /// sizing the ring.
        /// </summary>
        private const float padding = 8f;
        /// <summary>
        /// Smallest world-space distance a candidate's centre must lie ahead in the pressed
        /// direction, so controls on the same row or column are not taken by a move.
        /// </summary>
        private const float minAlong = 6f;
        /// <summary>
        /// Deflection on the dominant axis below this counts as no direction.
        /// </summary>
        private const float threshold = 0.5f;
        /// <summary>
        /// Distances within this many world units count as equal, so secondary rules break the tie.
        /// </summary>
        private const float tolerance = 2f;
        /// <summary>
        /// Half-height of the band around rememberedY that enterCard searches, in the parent's
        /// unscaled units; it is multiplied by lossyScale.y into world units.
        /// </summary>
        private const float cardSpan = 50f;

        /// <summary>
        /// Navigable controls in registration order; on exact ties the earlier one wins, because
        /// candidates replace the best only on strictly better scores.
        /// </summary>
        private readonly List<Focus> items = new List<Focus>();
        /// <summary>
        /// Help-only regions that at() can report but navigation never moves to.
        /// </summary>
        private readonly List<Focus> hovers = new List<Focus>();
        /// <summary>
        /// Separate repeaters, so moving focus and changing a held slider keep their own repeat
        /// timing.
        /// </summary>
        private readonly Repeater moveRepeat = new Repeater(0.4f, 0.14f);
        private readonly Repeater adjustRepeat = new Repeater(0.4f, 0.07f);
        /// <summary>
        /// Scratch buffer filled by GetWorldCorners; index 0 is bottom-left and index 2 is
        /// top-right in world space.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// When set, entering another column first tries enterCard.
        /// </summary>
        public bool cards;
        /// <summary>
        /// When set, vertical may fall back to controls that have no horizontal overlap.
        /// </summary>
        public bool loose;
        /// <summary>
        /// Number of equal-width columns that the ring's parent is split into.
        /// </summary>
        public int columns = 3;
        /// <summary>
        /// When set, its world bounds limit the first automatic focus to controls whose centre lies
        /// inside it.
        /// </summary>
        public RectTransform area;
        /// <summary>
        /// When set, only controls under it count as visible.
        /// </summary>
        public RectTransform modal;
        /// <summary>
        /// Counts every mark call, including the first automatic focus.
        /// </summary>
        public int moves;
        private RectTransform ring;
        private Focus current;
        /// <summary>
        /// Becomes true once a pad has given focus; while it is set, focus is restored after reset
        /// without new input.
        /// </summary>
        private bool used;
        /// <summary>
        /// Blocks moves until the direction returns to neutral, so a push that created focus, or
        /// one made while South was held, does not also move.
        /// </summary>
        private bool suppress;
        /// <summary>
        /// Direction code from the previous frame, used to detect a change.
        /// </summary>
        private int heldKey;
        /// <summary>
        /// World-space centres from the last vertical and horizontal moves; vertical moves keep X
        /// so a column line is held, and horizontal moves keep Y for entering other columns.
        /// </summary>
        private float rememberedY;
        private float rememberedX;

        public Focus focus { get { return current; } }

        /// <summary>
        /// Finds the control under a screen point: enabled ones first, then disabled ones that
        /// carry a reason, then help-only regions; returns null when nothing matches.
        /// </summary>
        public Focus at(Vector2 point)
        {
            foreach (Focus item in items)
            {
                if (valid(item) && under(item, point)) return item;
            }
            foreach (Focus item in items)
            {
                if (item.reason != null && visible(item) && under(item, point)) return item;
            }
            foreach (Focus item in hovers)
            {
                if (visible(item) && under(item, point)) return item;
            }
            return null;
        }

        private static bool under(Focus item, Vector2 point)
        {
            // Parts are tested against their whole row, so the first registered part answers
            // anywhere on that row. A null camera suits screen-space overlay canvases.
            return RectTransformUtility.RectangleContainsScreenPoint(item.hover != null ? item.hover : item.rect, point, null);
        }

        /// <summary>
        /// An entry with parts registers one focusable per part, all sharing the row rect for hover
        /// and leaving entry unset, so parts are pressed rather than slid. Any other entry becomes
        /// a single focusable that update can adjust or toggle.
        /// </summary>
        public void add(RectTransform rect, SettingsEntry entry, Func<bool> enabled)
        {
            if (entry.parts != null && entry.parts.Length > 0)
            {
                for (int i = 0; i < entry.parts.Length; i++)
                {
                    // Copy of the loop counter, so each delegate keeps its own index instead of
                    // sharing the final value of i.
                    int index = i;
                    Focus item = new Focus();
                    item.rect = entry.parts[i];
                    item.hover = rect;
                    item.key = entry.helpKey != null ? entry.helpKey : entry.label;
                    item.title = entry.helpTitle != null ? entry.helpTitle : entry.label;
                    item.enabled = guard(entry, enabled);
                    item.reason = reasonOf(entry);
                    if (entry.kind == EntryKind.Choice)
                    {
                        // Choice parts select their own option index.
                        item.press = delegate () { entry.set(index); };
                    }
                    else
                    {
                        // Other parts act as arrows: the first steps back through names and any
                        // later part steps forward, both wrapping around.
                        item.press = delegate () { step(entry, index == 0 ? -1 : 1); };
                    }
                    items.Add(item);
                }
                return;
            }
            Focus focus = new Focus();
            focus.rect = rect;
            focus.entry = entry;
            focus.key = entry.helpKey != null ? entry.helpKey : entry.label;
            focus.title = entry.helpTitle != null ? entry.helpTitle : entry.label;
            focus.enabled = guard(entry, enabled);
            focus.reason = reasonOf(entry);
            items.Add(focus);
        }

        /// <summary>
        /// Wraps the caller's condition: synced entries are disabled while OnlineSync.following,
        /// and local-only entries while OnlineSync.online. A null condition means always enabled;
        /// plain entries pass it through unchanged, possibly null.
        /// </summary>
        private static Func<bool> guard(SettingsEntry entry, Func<bool> enabled)
        {
            if (entry.synced) return delegate () { return !OnlineSync.following && (enabled == null || enabled()); };
            if (entry.localOnly) return delegate () { return !OnlineSync.online && (enabled == null || enabled()); };
            return enabled;
        }

        public void addHover(RectTransform rect, string key, string title)
        {
            Focus item = new Focus();
            item.rect = rect;
            item.key = key;
            item.title = title;
            hovers.Add(item);
        }

        /// <summary>
        /// Builds the text shown for a disabled control; the entry's own reason is read once here,
        /// not on each call. Returns null when there is nothing to show, and at() then skips the
        /// disabled item.
        /// </summary>
        private static Func<string> reasonOf(SettingsEntry entry)
        {
            string reason = entry.reason;
            if (entry.synced) return delegate () { return OnlineSync.following ? "Set by the lobby host" : reason; };
            if (entry.localOnly) return delegate () { return OnlineSync.online ? "Local games only" : reason; };
            return reason == null ? null : delegate () { return reason; };
        }

        public void addButton(RectTransform rect, Action press)
        {
            addButton(rect, press, null, null, null);
        }

        public void addButton(RectTransform rect, Action press, string key, string caption, Func<bool> enabled)
        {
            addButton(rect, press, key, caption, enabled, null);
        }

        /// <summary>
        /// Returns the focusable so callers can set further fields such as alternate.
        /// </summary>
        public Focus addButton(RectTransform rect, Action press, string key, string caption, Func<bool> enabled, Func<string> reason)
        {
            Focus item = new Focus();
            item.reason = reason;
            item.rect = rect;
            item.press = press;
            item.key = key;
            item.caption = caption;
            item.enabled = enabled;
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Must run before update, because mark, place and columnOf all use ring and its parent.
        /// Centred anchors and pivot make sizeDelta the ring's full size and position its centre.
        /// </summary>
        public void build(RectTransform parent)
        {
            Graphic line = UiKit.outline(parent, "Focus", UiKit.hover, 18, 4);
            ring = line.rectTransform;
            ring.anchorMin = ring.anchorMax = ring.pivot = new Vector2(0.5f, 0.5f);
            ring.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drops focus and repeat state but keeps used, so the next update refocuses at once.
        /// </summary>
        public void reset()
        {
            release();
            current = null;
            suppress = false;
            moveRepeat.reset();
            adjustRepeat.reset();
            if (ring != null) ring.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also forgets that a pad was used, so nothing is focused until a direction or South
        /// press.
        /// </summary>
        public void clear()
        {
            used = false;
            reset();
        }

        /// <summary>
        /// Clears focus flags only on an entry; part and button focusables have none.
        /// </summary>
        private void release()
        {
            if (current == null || current.entry == null) return;
            current.entry.focused = false;
            current.entry.highActive = false;
        }

        /// <summary>
        /// Returns 0 for none, 1 left, 2 right, 3 up and 4 down, from the first pad past threshold.
        /// The d-pad wins when pressed; otherwise the left stick is read. The larger axis decides
        /// and equal magnitudes go vertical, so a stick at (0.6, -0.7) gives 4.
        /// </summary>
        private static int readKey()
        {
            foreach (Gamepad gamepad in Gamepad.all)
            {
                Vector2 stick = gamepad.dpad.ReadValue();
                if (stick.sqrMagnitude < 0.01f) stick = gamepad.leftStick.ReadValue();
                float x = Mathf.Abs(stick.x);
                float y = Mathf.Abs(stick.y);
                if (Mathf.Max(x, y) < threshold) continue;
                return x > y ? (stick.x > 0 ? 2 : 1) : (stick.y > 0 ? 3 : 4);
            }
            return 0;
        }

        /// <summary>
        /// Runs once per frame. Invalid focus is dropped before anything acts on it, adjusting
        /// comes before moving, and place runs last so the ring follows the control after scrolling
        /// or layout changes.
        /// </summary>
        public void update()
        {
            int key = readKey();
            bool holding = false;
            bool confirmed = false;
            bool back = false;
            foreach (Gamepad gamepad in Gamepad.all)
            {
                // Buttons are combined across all pads, so any pad can hold, confirm or go back.
                holding = holding || gamepad.buttonSouth.isPressed;
                confirmed = confirmed || gamepad.buttonSouth.wasPressedThisFrame;
                back = back || gamepad.buttonWest.wasPressedThisFrame;
            }

            // A new direction restarts both repeaters, so timing starts fresh instead of carrying
            // over from the old direction.
            if (key != heldKey)
            {
                heldKey = key;
                moveRepeat.reset();
                adjustRepeat.reset();
            }
            if (key == 0) suppress = false;

            // reset keeps used, so the block below picks a replacement in the same frame.
            if (current != null && !valid(current)) reset();

            if (current == null)
            {
                // Before first use, focus waits for a direction or a South press, so the ring does
                // not appear unprompted.
                if (!used && key == 0 && !confirmed) return;
                Focus first = pickFirst();
                if (first == null) return;
                used = true;
                mark(first);
                rememberedY = centerY(first);
                rememberedX = centerX(first);
                // The push that created focus must not also move it.
                suppress = key != 0;
                place();
                return;
            }

            // dy is +1 for up because world Y grows upward.
            int dx = key == 2 ? 1 : (key == 1 ? -1 : 0);
            int dy = key == 4 ? -1 : (key == 3 ? 1 : 0);
            // Holding South on a slider turns left and right into value changes instead of moves.
            bool slide = holding && slider(current);
            // Keeps the direction blocked after South is released, until the stick returns to
            // neutral.
            if (holding && key != 0) suppress = true;

            if (adjustRepeat.step(slide && dx != 0)) adjust(current.entry, dx);
            if (moveRepeat.step(!holding && !suppress && key != 0)) move(dx, dy);

            if (confirmed && current != null) press(current);
            // West runs the control's alternate action only while the control is still valid.
            if (back && current != null && current.alternate != null && valid(current)) current.alternate();

            if (current != null) place();
        }

        /// <summary>
        /// A control is usable when it is visible and its enabled condition, if any, returns true.
        /// </summary>
        private bool valid(Focus item)
        {
            return visible(item) && (item.enabled == null || item.enabled());
        }

        /// <summary>
        /// Active in the hierarchy and, while a modal is set, inside it.
        /// </summary>
        private bool visible(Focus item)
        {
            return item.rect != null && item.rect.gameObject.activeInHierarchy
                && (modal == null || item.rect.IsChildOf(modal));
        }

        private static bool slider(Focus item)
        {
            return item.entry != null && (item.entry.kind == EntryKind.Bars || item.entry.kind == EntryKind.Track || item.entry.kind == EntryKind.Range);
        }

        /// <summary>
        /// Moves focus with the navigation sound; mark on its own is silent and is used for the
        /// first focus.
        /// </summary>
        private void select(Focus target)
        {
            if (target == null || target == current) return;
            release();
            mark(target);
            AudioManager.Get().Play("navigateMenu");
        }

        private void mark(Focus target)
        {
            current = target;
            moves++;
            if (target.entry != null) target.entry.focused = true;
            ring.gameObject.SetActive(true);
        }

        /// <summary>
        /// Range entries have two handles: right from the low handle first selects the high one,
        /// and left selects the low one again, before focus leaves the control.
        /// </summary>
        private void move(int dx, int dy)
        {
            SettingsEntry entry = current.entry;
            if (entry != null && entry.kind == EntryKind.Range && dy == 0)
            {
                if (dx > 0 && !entry.highActive)
                {
                    entry.highActive = true;
                    AudioManager.Get().Play("navigateMenu");
                    return;
                }
                if (dx < 0 && entry.highActive)
                {
                    entry.highActive = false;
                    AudioManager.Get().Play("navigateMenu");
                    return;
                }
            }

            Focus target = dy != 0 ? vertical(dy) : horizontal(dx);
            if (target == null) return;
            select(target);
            // A vertical move updates only rememberedY, keeping the X that later vertical moves
            // use to hold their column.
            if (dy != 0)
            {
                rememberedY = centerY(target);
                return;
            }
            rememberedX = centerX(target);
            // Entering a range with a left move lands on its high handle.
            if (dx < 0 && target.entry != null && target.entry.kind == EntryKind.Range) target.entry.highActive = true;
        }

        /// <summary>
        /// Maps the control's centre into the ring parent's local space and splits the parent's
        /// width into equal columns. With xMin -600, width 1200 and 3 columns, x = 100 gives
        /// floor(700 / 1200 * 3) = 1; points outside the parent clamp to the first or last column.
        /// </summary>
        private int columnOf(Focus item)
        {
            RectTransform parent = (RectTransform)ring.parent;
            item.rect.GetWorldCorners(corners);
            float x = parent.InverseTransformPoint((corners[0] + corners[2]) * 0.5f).x;
            Rect span = parent.rect;
            return Mathf.Clamp((int)Mathf.Floor((x - span.xMin) / span.width * columns), 0, columns - 1);
        }

        private float centerY(Focus item)
        {
            item.rect.GetWorldCorners(corners);
            return (corners[0].y + corners[2].y) * 0.5f;
        }

        private float centerX(Focus item)
        {
            item.rect.GetWorldCorners(corners);
            return (corners[0].x + corners[2].x) * 0.5f;
        }

        /// <summary>
        /// Prefers the highest centre, with X times 0.02 as a small push toward the left: at equal
        /// Y, x 0 scores -300 against -290 for x 500. The first pass accepts only centres inside
        /// area's bounds; if none qualify, the second pass accepts any valid control.
        /// </summary>
        private Focus pickFirst()
        {
            Focus best = null;
            float bestValue = float.MaxValue;
            Rect viewport = area != null ? bounds(area) : default(Rect);
            for (int mode = 0; mode < 2 && best == null; mode++)
            {
                foreach (Focus item in items)
                {
                    if (!valid(item)) continue;
                    if (mode == 0 && area != null && !viewport.Contains(new Vector2(centerX(item), centerY(item)))) continue;
                    item.rect.GetWorldCorners(corners);
                    float value = -(corners[0].y + corners[2].y) * 0.5f + ((corners[0].x + corners[2].x) * 0.5f) * 0.02f;
                    if (value >= bestValue) continue;
                    bestValue = value;
                    best = item;
                }
            }
            return best;
        }

        /// <summary>
        /// Picks the nearest control at least minAlong ahead along dy that overlaps the current one
        /// horizontally. Candidates within tolerance of the best distance are ranked by closeness
        /// to rememberedX: distances 40 and 41 with X offsets 100 and 10 select the second. With
        /// loose, a second pass drops the overlap rule when the first found nothing.
        /// </summary>
        private Focus vertical(int dy)
        {
            Rect from = bounds(current.rect);
            Focus best = null;
            float bestValue = float.MaxValue;
            float bestX = float.MaxValue;
            for (int pass = 0; pass < (loose ? 2 : 1) && best == null; pass++)
            {
                foreach (Focus item in items)
                {
                    if (item == current || !valid(item)) continue;
                    Rect to = bounds(item.rect);
                    float along = (to.center.y - from.center.y) * dy;
                    if (along < minAlong) continue;
                    if (pass == 0 && overlap(from.xMin, from.xMax, to.xMin, to.xMax) <= 0) continue;
                    float x = Mathf.Abs(to.center.x - rememberedX);
                    bool closer = best == null || along < bestValue - tolerance;
                    bool tied = best != null && Mathf.Abs(along - bestValue) <= tolerance && x < bestX;
                    if (!closer && !tied) continue;
                    best = item;
                    bestValue = along;
                    bestX = x;
                }
            }
            return best;
        }

        /// <summary>
        /// First seeks the nearest control in the same column that lies at least minAlong ahead and
        /// overlaps vertically. If none exists, it walks the columns in the pressed direction until
        /// enter finds one, and returns null at the outer edge without wrapping.
        /// </summary>
        private Focus horizontal(int dx)
        {
            Rect from = bounds(current.rect);
            int column = columnOf(current);
            Focus best = null;
            float bestValue = float.MaxValue;
            foreach (Focus item in items)
            {
                if (item == current || !valid(item) || columnOf(item) != column) continue;
                Rect to = bounds(item.rect);
                float along = (to.center.x - from.center.x) * dx;
                if (along < minAlong || along >= bestValue || overlap(from.yMin, from.yMax, to.yMin, to.yMax) <= 0) continue;
                best = item;
                bestValue = along;
            }
            if (best != null) return best;
            for (int next = column + dx; next >= 0 && next < columns; next += dx)
            {
                Focus landed = enter(next, dx);
                if (landed != null) return landed;
            }
            return null;
        }

        /// <summary>
        /// Considers only controls whose centre lies within limit of rememberedY, then prefers the
        /// one farthest back against dx, nearest the edge just crossed. X positions within 4 units
        /// count as equal and are settled by the smaller vertical gap. Moving right, controls at x
        /// 100 (gap 10) and x 98 (gap 40) keep the first.
        /// </summary>
        private Focus enterCard(int column, int dx)
        {
            float limit = cardSpan * ring.parent.lossyScale.y;
            Focus best = null;
            float bestX = 0f;
            float bestBand = 0f;
            foreach (Focus item in items)
            {
                if (!valid(item) || columnOf(item) != column) continue;
                float band = Mathf.Abs(centerY(item) - rememberedY);
                if (band > limit) continue;
                float x = centerX(item);
                float along = (x - bestX) * dx;
                bool better = best == null || along < -4f || (along <= 4f && band < bestBand - tolerance);
                if (!better) continue;
                best = item;
                bestX = x;
                bestBand = band;
            }
            return best;
        }

        /// <summary>
        /// Falls back to the control closest to rememberedY in the target column. Within tolerance
        /// it prefers the higher one, then at equal height the one nearer the edge just crossed.
        /// Returns null when the column has no usable control.
        /// </summary>
        private Focus enter(int column, int dx)
        {
            if (cards)
            {
                Focus snapped = enterCard(column, dx);
                if (snapped != null) return snapped;
            }
            Focus best = null;
            float bestBand = 0f;
            float bestY = 0f;
            float bestX = 0f;
            foreach (Focus item in items)
            {
                if (!valid(item) || columnOf(item) != column) continue;
                float y = centerY(item);
                float x = centerX(item);
                float band = Mathf.Abs(y - rememberedY);
                bool closer = best == null || band < bestBand - tolerance;
                if (!closer && band <= bestBand + tolerance)
                {
                    closer = y > bestY + tolerance || (y >= bestY - tolerance && (x - bestX) * dx < 0);
                }
                if (!closer) continue;
                best = item;
                bestBand = band;
                bestY = y;
                bestX = x;
            }
            return best;
        }

        /// <summary>
        /// Length of the span two intervals share; zero or negative when they only touch or lie
        /// apart.
        /// </summary>
        private static float overlap(float minA, float maxA, float minB, float maxB)
        {
            return Mathf.Min(maxA, maxB) - Mathf.Max(minA, minB);
        }

        /// <summary>
        /// World-space axis-aligned bounds built from the bottom-left and top-right corners.
        /// </summary>
        private Rect bounds(RectTransform rect)
        {
            rect.GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        /// <summary>
        /// Range entries change whichever value the active handle maps to, and swapped inverts that
        /// mapping. forward works out to highActive as read before the change and is written back
        /// after normalize, so the same handle stays active. A change clamped to no effect returns
        /// before set or normalize. Other kinds move by one within 0 to max.
        /// </summary>
        private static void adjust(SettingsEntry entry, int direction)
        {
            if (entry.kind == EntryKind.Range)
            {
                bool low = entry.highActive == entry.swapped;
                int value = low ? entry.get() : entry.getHigh();
                int next = Mathf.Clamp(value + direction, 0, entry.max);
                if (next == value) return;
                if (low) entry.set(next);
                else entry.setHigh(next);
                bool forward = low == entry.swapped;
                entry.normalize();
                entry.highActive = forward;
                return;
            }
            entry.set(Mathf.Clamp(entry.get() + direction, 0, entry.max));
        }

        /// <summary>
        /// Cycles through names with wrap-around after clamping the stored value into range: with 3
        /// names, 2 + 1 becomes 0 and 0 - 1 becomes 2.
        /// </summary>
        private static void step(SettingsEntry entry, int direction)
        {
            int count = entry.names.Length;
            entry.set((Mathf.Clamp(entry.get(), 0, count - 1) + direction + count) % count);
        }

        /// <summary>
        /// Runs the press delegate; without one, only Toggle entries react, flipping between 0 and
        /// 1.
        /// </summary>
        private static void press(Focus item)
        {
            if (item.press != null) item.press();
            else if (item.entry.kind == EntryKind.Toggle) item.entry.set(item.entry.get() == 0 ? 1 : 0);
        }

        /// <summary>
        /// Centres the ring on the control in world space and sizes it in parent-local units plus
        /// padding on each side, so a 200 by 40 control gets a 216 by 56 ring.
        /// </summary>
        private void place()
        {
            current.rect.GetWorldCorners(corners);
            Transform parent = ring.parent;
            Vector3 low = parent.InverseTransformPoint(corners[0]);
            Vector3 high = parent.InverseTransformPoint(corners[2]);
            ring.position = (corners[0] + corners[2]) * 0.5f;
            ring.sizeDelta = new Vector2(high.x - low.x + padding * 2, high.y - low.y + padding * 2);
        }
    }
}
