/*
 * Builds a bans panel that shows ability tiles from BannedAbilities.icons() in a square grid sized
 * to the panel, with two corner buttons that ban or unban every ability. The constructor sets up
 * the page, caption, notice and buttons. update is meant to run repeatedly: it creates the tiles
 * once the icon list exists, lays them out again whenever the panel size changes, and recolours
 * only the tiles whose banned state has changed. Tiles and buttons are also registered with
 * PadNav, with an enabled check that reads Features.bans.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    // Bans menu page - every ability tile, in the given list's order. Click (or press A) a tile
    // to ban or unban it.
    public class BansPage
    {
        private readonly RectTransform page;
        private readonly PadNav nav;
        private readonly TextMeshProUGUI caption;
        private readonly TextMeshProUGUI notice;
        private readonly List<Tile> tiles = new List<Tile>();

        /// <summary>
        /// Panel size the grid was last laid out for. It starts at zero, so the first real size
        /// always triggers a layout.
        /// </summary>
        private Vector2 laidOut;
        /// <summary>
        /// Last caption text written, so caption.text is assigned only when the text changes.
        /// </summary>
        private string shownCaption;

        private static readonly Color bannedBorder = new Color(0.85f, 0.27f, 0.27f, 1f);
        private static readonly Color bannedText = new Color(0.72f, 0.06f, 0.1f, 1f);
        private static readonly Color bannedIcon = new Color(0.45f, 0.45f, 0.45f, 0.6f);
        /// <summary>
        /// strip is the height at the bottom kept for the caption and the corner buttons; layout
        /// subtracts it from the usable height.
        /// </summary>
        private const float strip = 64f, gap = 10f, maxTile = 120f, minTile = 24f;
        private const float buttonWidth = 200f, buttonHeight = 52f;
        private const string hint = "Click or press A to ban or unban";

        public BansPage(RectTransform parent, PadNav nav)
        {
            this.nav = nav;

            page = UiKit.rect("Bans", parent);
            UiKit.stretch(page, Vector2.zero, Vector2.one);
            page.offsetMin = new Vector2(40, 72);
            page.offsetMax = new Vector2(-40, -120);

            // A tile is clicked, not hovered, so the caption carries what that does.
            caption = UiKit.label(page, hint, 28, Color.white,
                TextAlignmentOptions.MidlineLeft);
            caption.rectTransform.anchorMin = new Vector2(0, 0);
            caption.rectTransform.anchorMax = new Vector2(1, 0);
            caption.rectTransform.offsetMin = new Vector2(8, 4);
            // The right inset of 440 clears both 200-wide buttons, which sit 0 and 216 in from the
            // right edge and end 416 from it.
            caption.rectTransform.offsetMax = new Vector2(-440, 56);
            UiKit.fit(caption, 14, 28);

            notice = UiKit.label(page, "The ability list is not available yet.", 30, Color.white,
                TextAlignmentOptions.Center);
            UiKit.stretch(notice.rectTransform, Vector2.zero, Vector2.one);
            notice.gameObject.SetActive(false);

            // One-click bulk edit for the whole pool.
            corner("Unban all", UiKit.green, 216f, false);
            // Ban all sits flush with the right edge, and Unban all sits 216 to its left, leaving
            // a 16-unit gap.
            corner("Ban all", bannedBorder, 0f, true);
        }

        public void setActive(bool value) => page.gameObject.SetActive(value);

        private void corner(string label, Color color, float right, bool banned)
        {
            var b = UiKit.colorButton(page, label, label, 26, color, () => setAll(banned));
            // Anchor and pivot at the bottom-right corner, so anchoredPosition (-right, 4) is
            // measured from that corner of the page.
            b.anchorMin = b.anchorMax = b.pivot = new Vector2(1, 0);
            b.anchoredPosition = new Vector2(-right, 4);
            b.sizeDelta = new Vector2(buttonWidth, buttonHeight);
            nav.addButton(b, () => setAll(banned), null, null, enabled: () => Features.bans.Value);
        }

        private static void setAll(bool banned)
        {
            var icons = BannedAbilities.icons();
            // If the icon list has not loaded yet, the buttons do nothing.
            if (icons != null) BannedAbilities.setAllIn(icons, banned);
        }

        // Tiles are filled in as they load, since the ability list may not be
        // available on the first trip into the menu.
        private bool ensure()
        {
            // Tiles are built only once. After the first success this returns at once, so entries
            // added to the icon list later get no tile.
            if (tiles.Count > 0) return true;
            var icons = BannedAbilities.icons();
            if (icons == null) return false;
            // Starts at index 2, so the first two sprite entries never get a tile; entries with no
            // sprite are skipped too.
            for (var i = 2; i < icons.sprites.Count; i++)
            {
                var e = icons.sprites[i];
                if (e.sprite != null) create(e.name, e.sprite);
            }
            // If no entry had a sprite this stays false, so update keeps the notice shown and
            // tries again on its next call.
            return tiles.Count > 0;
        }

        private void create(string name, Sprite sprite)
        {
            var frame = UiKit.frame(page, name, Color.white, 3f, out var bg, outerRadius: 16, innerRadius: 13);
            frame.anchorMin = frame.anchorMax = frame.pivot = new Vector2(0, 1);

            var button = frame.gameObject.AddComponent<Button>();
            button.targetGraphic = bg;
            UiKit.tint(button, UiKit.cardFill);
            button.onClick.AddListener(() => { BannedAbilities.toggle(name); UiKit.deselect(); });

            frame.gameObject.AddComponent<PressEffect>();

            var iconRect = UiKit.rect("Icon", bg.transform);
            // Stretches the icon 7% past each edge of the padded background, so the sprite is
            // drawn larger than the padding would allow.
            UiKit.stretch(iconRect, new Vector2(-0.07f, -0.07f), new Vector2(1.07f, 1.07f));
            var icon = iconRect.gameObject.AddComponent<Image>();
            icon.sprite = sprite;
            icon.preserveAspect = true;
            icon.raycastTarget = false;

            tiles.Add(new Tile { rect = frame, border = frame.GetComponent<Image>(), icon = icon, name = name });

            nav.addButton(frame, () => BannedAbilities.toggle(name), null, caption: name,
                enabled: () => Features.bans.Value);
        }

        // The tile size is the largest cell that fits the panel, over every
        // column count (the tiles are square, so scanning the column count
        // covers every row count), measured against the panel's current
        // size - which is final by the time it is first shown.
        private void layout(Vector2 area)
        {
            laidOut = area;
            int n = tiles.Count;
            // Example: 10 tiles in an 800x464 area give a usable height of 400. With 4 columns a
            // tile is min(192.5, 126.7); with 5 columns it is min(152, 195)=152, the best. That is
            // clamped to 120, which gives left=(800-640)/2=80 and top=(400-250)/2=75.
            float usable = area.y - strip;

            var best = 0f;
            var bestCols = 1;
            for (var cols = 1; cols <= n; cols++)
            {
                int rows = (n + cols - 1) / cols;
                float size = Mathf.Min(
                    (area.x - (cols - 1) * gap) / cols,
                    (usable - (rows - 1) * gap) / rows);
                // A strict > keeps the smaller column count when two counts give the same size.
                if (size > best)
                {
                    best = size;
                    bestCols = cols;
                }
            }
            float tile = Mathf.Clamp(best, minTile, maxTile);
            int gridRows = (n + bestCols - 1) / bestCols;

            float left = (area.x - (bestCols * tile + (bestCols - 1) * gap)) / 2;
            // Large panels leave margins after the clamp to 120, and left and top centre the grid
            // in them. top has a floor of 0, so a grid taller than the usable height starts at the
            // top edge.
            float top = Mathf.Max(0, (usable - (gridRows * tile + (gridRows - 1) * gap)) / 2);
            for (var i = 0; i < n; i++)
            {
                int row = i / bestCols, col = i % bestCols;
                var t = tiles[i].rect;
                t.sizeDelta = new Vector2(tile, tile);
                // Tiles are anchored top-left, so y grows more negative for each row down.
                t.anchoredPosition = new Vector2(left + col * (tile + gap), -(top + row * (tile + gap)));
            }
        }

        public void update(Focus target)
        {
            bool ready = ensure();
            notice.gameObject.SetActive(!ready);
            if (!ready) return;

            var area = page.rect.size;
            // A width of 1 or less means the panel has no real size yet, so layout waits until it
            // does.
            if (area.x > 1 && area != laidOut) layout(area);

            foreach (var t in tiles)
            {
                // 1 means banned and 0 means allowed; comparing with the stored state keeps
                // colours from being set again on every call.
                var state = BannedAbilities.contains(t.name) ? 1 : 0;
                if (state == t.state) continue;

                t.state = state;
                t.border.color = state == 1 ? bannedBorder : UiKit.border;
                t.icon.color = state == 1 ? bannedIcon : Color.white;
            }

            // The focused control's caption, otherwise the hint.
            var text = hint;
            var banned = false;
            if (target != null && target.caption != null)
            {
                text = target.caption;
                // The focused control's caption is looked up as an ability name; when that name is
                // banned, the caption turns red. The colour is set on every call, but the text
                // only when it changes.
                banned = BannedAbilities.contains(target.caption);
            }
            caption.color = banned ? bannedText : Color.white;
            if (text == shownCaption) return;

            shownCaption = text;
            caption.text = text;
        }

        private class Tile
        {
            public RectTransform rect;
            public Image border;
            public Image icon;
            public string name;
            public int state = -1; // -1 = not yet coloured
        }
    }
}
