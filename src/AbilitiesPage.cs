/*
 * Builds the abilities settings page, with a grid of ability icon tiles on the left and the
 * selected ability's header, option cards and ban toggle on the right. Tiles are built lazily from
 * the ability icon list, skipping its first two entries, and rebuilt when the number of usable
 * sprites changes. update is meant to run every frame: it builds the tiles when needed, lays them
 * out again when the grid changes size, repaints a tile only when its banned or selected state
 * changes, and switches between the focused caption and the hint rows. A click or pad select
 * chooses an ability, and a right click or the pad's alternate action toggles its ban while the
 * bans switch is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace SuperBoplBattle;

public class AbilitiesPage
{
    public static readonly Color bannedText = new Color(0.72f, 0.06f, 0.1f, 1f);
    static readonly Color bannedBorder = new Color(0.85f, 0.27f, 0.27f, 1f);
    static readonly Color bannedIcon = new Color(0.45f, 0.45f, 0.45f, 0.6f);

    /// <summary>
    /// Height kept free at the bottom of the grid for the caption and hint rows, and also the
    /// height of each option card in the properties panel.
    /// </summary>
    const float strip = 64;
    /// <summary>
    /// layout clamps the computed tile size to between minTile and maxTile, with gap between
    /// neighbouring tiles.
    /// </summary>
    const float gap = 10, maxTile = 120, minTile = 24;
    const float buttonWidth = 180, buttonHeight = 52, panelGap = 24, headerHeight = 96, cardGap = 12;
    const string hint = "Click or {A} to select, right click or {X} to ban";
    const string selectHint = "Click or {A} to select";
    const string bansReason = "Disabled by the Ability bans switch";

    readonly RectTransform page, grid;
    readonly PadNav nav;
    readonly TextMeshProUGUI caption, notice, headerName, modded;
    readonly Image headerIcon;
    readonly GameObject hintRow, selectRow;
    /// <summary>
    /// Tiles in grid order, one for each icon entry from index 2 onward that has a sprite.
    /// </summary>
    readonly List<Tile> tiles = new List<Tile>();
    /// <summary>
    /// Option panels keyed by vanilla ability name; select treats a name without a panel as a
    /// modded ability.
    /// </summary>
    readonly Dictionary<string, RectTransform> panels = new Dictionary<string, RectTransform>();
    /// <summary>
    /// Grid size used by the last layout; reset to zero on a rebuild, so the next update lays the
    /// new tiles out.
    /// </summary>
    Vector2 laidOut;
    /// <summary>
    /// Last caption text written, so the same text is not assigned again every frame.
    /// </summary>
    string shownCaption;
    /// <summary>The ability whose properties are shown, independent of any bans.</summary>
    string selected;

    public AbilitiesPage(RectTransform parent, PadNav nav, Cards cards)
    {
        this.nav = nav;
        page = UiKit.rect("Abilities", parent);
        UiKit.stretch(page, Vector2.zero, Vector2.one);
        page.offsetMin = new Vector2(40, 66);
        page.offsetMax = new Vector2(-40, -96);

        grid = UiKit.rect("Grid", page);
        // The grid takes the left half of the page and the properties panel the right half, each
        // held cardGap away from the middle.
        UiKit.stretch(grid, Vector2.zero, new Vector2(0.5f, 1));
        grid.offsetMax = new Vector2(-cardGap, 0);
        caption = UiKit.label(grid, "", 26, Color.white, TextAlignmentOptions.BottomLeft);
        bottom(caption.rectTransform);
        UiKit.fit(caption, 12, 26);
        hintRow = hintLine(grid, hint);
        selectRow = hintLine(grid, selectHint);
        notice = UiKit.label(grid, "The ability list is not available yet.", 30, Color.white, TextAlignmentOptions.Center);
        UiKit.stretch(notice.rectTransform, Vector2.zero, Vector2.one);
        notice.gameObject.SetActive(false);
        // Ban all sits flush in the corner, and Unban all sits one button width plus 12 to its
        // left.
        corner(cards, "Unban all", UiKit.green, buttonWidth + 12, false);
        corner(cards, "Ban all", bannedBorder, 0, true);

        RectTransform right = UiKit.rect("Properties", page);
        UiKit.stretch(right, new Vector2(0.5f, 0), Vector2.one);
        right.offsetMin = new Vector2(cardGap, 0);

        RectTransform header = UiKit.frame(right, "Header", UiKit.cardFill, 3, out _, 22, 19);
        top(header, 0, headerHeight);
        RectTransform iconHolder = UiKit.rect("Icon", header);
        iconHolder.anchorMin = iconHolder.anchorMax = iconHolder.pivot = new Vector2(0, 0.5f);
        iconHolder.anchoredPosition = new Vector2(14, 0);
        iconHolder.sizeDelta = new Vector2(76, 76);
        headerIcon = iconHolder.gameObject.AddComponent<Image>();
        headerIcon.preserveAspect = true;
        headerIcon.raycastTarget = false;
        headerName = UiKit.label(header, "", 34, UiKit.yellow, TextAlignmentOptions.BottomLeft);
        UiKit.stretch(headerName.rectTransform, Vector2.zero, Vector2.one);
        headerName.rectTransform.offsetMin = new Vector2(106, 0);
        // Leaves 250 units free at the right, clear of the 220-wide Banned toggle placed 16 in
        // from the edge.
        headerName.rectTransform.offsetMax = new Vector2(-250, 0);
        UiKit.fit(headerName, 16, 34);
        RectTransform banned = UiKit.rect("Banned", header);
        banned.anchorMin = banned.anchorMax = banned.pivot = new Vector2(1, 0.5f);
        banned.anchoredPosition = new Vector2(-16, 0);
        banned.sizeDelta = new Vector2(220, 44);
        // The toggle reads the selection through a closure, so this one toggle always acts on
        // whichever ability is selected.
        SettingsEntry bannedEntry = SettingsEntries.banned(() => selected);
        bannedEntry.reason = bansReason;
        cards.toggleRow(banned, bannedEntry, () => Features.bans.Value);
        // Both the row and its gate read the bans switch each time they are checked, so the toggle
        // follows the switch without being rebuilt.
        cards.gate(banned, () => Features.bans.Value, UiKit.cardFill);

        // Each panel starts hidden, and select shows only the one whose name matches.
        foreach (string name in AbilitySettings.vanilla)
        {
            AbilityInfo info = AbilitySettings.find(name);
            if (info == null) continue;
            RectTransform fields = UiKit.rect(name, right);
            UiKit.stretch(fields, Vector2.zero, Vector2.one);
            // Leaves the 96-unit header plus cardGap above the cards.
            fields.offsetMax = new Vector2(0, -108);
            SettingCard[] cardList = SettingsEntries.abilityCards(info);
            for (int i = 0; i < cardList.Length; i++)
            {
                // Cards stack down from the top: card 2 starts 2 * (64 + 12) = 152 units below the
                // panel's top edge.
                top(cards.card(fields, cardList[i], false), i * (strip + cardGap), strip);
            }
            fields.gameObject.SetActive(false);
            panels[name] = fields;
        }
        modded = UiKit.label(right, "Modded ability: only bans are available", 26, Color.white, TextAlignmentOptions.Center);
        top(modded.rectTransform, 108, 60);
        UiKit.fit(modded, 14, 26);
        modded.gameObject.SetActive(false);

        RectTransform properties = UiKit.rect("Unique properties", right);
        properties.anchorMin = Vector2.zero;
        properties.anchorMax = new Vector2(1, 0);
        properties.offsetMin = new Vector2(8, 8);
        // Ends 2 * 180 + 24 + 4 = 388 units from the right edge, leaving room for the two corner
        // buttons, which together span 372.
        properties.offsetMax = new Vector2(-2 * buttonWidth - panelGap - 4, buttonHeight);
        cards.toggleRow(properties, SettingsEntries.uniqueProperties());
    }

    public RectTransform area => page;
    public void setActive(bool value) => page.gameObject.SetActive(value);

    /// <summary>
    /// Pins the item across the full width of its parent, starting offset below the top edge and
    /// size tall.
    /// </summary>
    static void top(RectTransform item, float offset, float size)
    {
        item.anchorMin = new Vector2(0, 1);
        item.anchorMax = Vector2.one;
        item.pivot = new Vector2(0.5f, 1);
        item.offsetMin = new Vector2(0, -offset - size);
        item.offsetMax = new Vector2(0, -offset);
    }

    /// <summary>Ban all and Unban all, at the bottom right corner of the page.</summary>
    void corner(Cards cards, string label, Color color, float right, bool banned)
    {
        RectTransform root = UiKit.colorButton(page, label, label, 24, color, () => setAll(banned));
        root.anchorMin = root.anchorMax = root.pivot = new Vector2(1, 0);
        root.anchoredPosition = new Vector2(-right, 4);
        root.sizeDelta = new Vector2(buttonWidth, buttonHeight);
        nav.addButton(root, () => setAll(banned), null, null,
            enabled: () => Features.bans.Value && !OnlineSync.following,
            reason: () => OnlineSync.following ? "Set by the lobby host" : bansReason);
        cards.gate(root, () => Features.bans.Value && !OnlineSync.following, UiKit.panelFill);
    }

    /// <summary>
    /// Does nothing while the icon list is not available.
    /// </summary>
    static void setAll(bool banned)
    {
        NamedSpriteList list = BannedAbilities.icons();
        if (list != null) BannedAbilities.setAllIn(list, banned);
    }

    /// <summary>Toggles the ban on an ability, unless the bans switch is off or the lobby host sets them.</summary>
    static void ban(string name) { if (Features.bans.Value && !OnlineSync.following) BannedAbilities.toggle(name); }

    /// <summary>
    /// Counts exactly the entries that ensure turns into tiles, so comparing the result with
    /// tiles.Count tells whether the tile set is stale.
    /// </summary>
    static int usable(NamedSpriteList list)
    {
        int count = 0;
        for (int i = 2; i < list.sprites.Count; i++)
            if (list.sprites[i].sprite != null) count++;
        return count;
    }

    /// <summary>
    /// Returns whether any tiles exist. With no icon list the existing tiles are kept as they are;
    /// otherwise, when the usable count differs from the tile count, every tile is destroyed and
    /// rebuilt. The selection is kept if it still has a tile, so on the first build, when selected
    /// is still null, the first tile is chosen.
    /// </summary>
    bool ensure()
    {
        NamedSpriteList icons = BannedAbilities.icons();
        if (icons == null) return tiles.Count > 0;
        if (tiles.Count > 0 && tiles.Count == usable(icons)) return true;
        foreach (Tile drop in tiles) Object.Destroy(drop.rect.gameObject);
        tiles.Clear();
        laidOut = Vector2.zero;
        for (int i = 2; i < icons.sprites.Count; i++)
        {
            NamedSprite entry = icons.sprites[i];
            if (entry.sprite == null) continue;
            create(entry.name, entry.sprite);
        }
        if (tiles.Count > 0 && find(selected) == null) select(tiles[0].name);
        return tiles.Count > 0;
    }

    Tile find(string name)
    {
        foreach (Tile tile in tiles) if (tile.name == name) return tile;
        return null;
    }

    /// <summary>
    /// Fills the header from the tile's sprite and shows only the matching panel. A null name
    /// clears the header text, hides the icon and all panels, and keeps the modded notice hidden.
    /// </summary>
    void select(string name)
    {
        selected = name;
        Tile tile = find(name);
        headerIcon.sprite = tile == null ? null : tile.sprite;
        headerIcon.enabled = tile != null;
        headerName.text = name ?? "";
        foreach (KeyValuePair<string, RectTransform> panel in panels)
            panel.Value.gameObject.SetActive(panel.Key == name);
        modded.gameObject.SetActive(name != null && !panels.ContainsKey(name));
    }

    /// <summary>
    /// The tile's position in tiles follows its creation order, which layout uses to place it. A
    /// left click selects the ability and then clears the UI focus, while a right click or the
    /// pad's alternate action goes through ban.
    /// </summary>
    void create(string name, Sprite sprite)
    {
        RectTransform root = UiKit.frame(grid, name, Color.white, 3, out Image frame, 16, 13);
        root.anchorMin = root.anchorMax = root.pivot = new Vector2(0, 1);
        Button button = root.gameObject.AddComponent<Button>();
        button.targetGraphic = frame;
        UiKit.tint(button, UiKit.cardFill);
        button.onClick.AddListener(() => { select(name); UiKit.deselect(); });
        root.gameObject.AddComponent<RightClick>().press = () => ban(name);
        root.gameObject.AddComponent<PressEffect>();

        RectTransform iconHolder = UiKit.rect("Icon", frame.transform);
        // Stretches the icon 7% past the frame on every side, so it is drawn slightly larger than
        // the frame.
        UiKit.stretch(iconHolder, new Vector2(-0.07f, -0.07f), new Vector2(1.07f, 1.07f));
        Image icon = iconHolder.gameObject.AddComponent<Image>();
        icon.sprite = sprite;
        icon.preserveAspect = true;
        icon.raycastTarget = false;
        Tile tile = new Tile();
        tile.rect = root;
        tile.border = root.GetComponent<Image>();
        tile.icon = icon;
        tile.name = name;
        tile.sprite = sprite;
        tiles.Add(tile);
        Focus item = nav.addButton(root, () => select(name), null, name, null, null);
        item.alternate = () => ban(name);
    }

    /// <summary>
    /// Tries every column count from 1 to the tile count and keeps the one that gives the largest
    /// square tile, limited by both width and height. Example: 9 tiles in a 400 by 464 area leave a
    /// height of 400; 3 columns and 3 rows give (400 - 20) / 3 = 126.7, which clamps to 120, and
    /// the grid is then centred with 10 units free on each side.
    /// </summary>
    void layout(Vector2 area)
    {
        laidOut = area;
        int count = tiles.Count;
        float height = area.y - strip;
        float best = 0;
        int bestColumns = 1;
        for (int columns = 1; columns <= count; columns++)
        {
            int rows = (count + columns - 1) / columns;
            float size = Mathf.Min((area.x - (columns - 1) * gap) / columns,
                (height - (rows - 1) * gap) / rows);
            // The strict comparison keeps the fewest columns when two counts give the same size.
            if (size <= best) continue;
            best = size;
            bestColumns = columns;
        }
        best = Mathf.Clamp(best, minTile, maxTile);
        int bestRows = (count + bestColumns - 1) / bestColumns;
        float left = (area.x - (bestColumns * best + (bestColumns - 1) * gap)) / 2;
        // Held at 0, so a grid taller than the area starts at the top edge.
        float top = Mathf.Max(0, (height - (bestRows * best + (bestRows - 1) * gap)) / 2);
        for (int i = 0; i < count; i++)
        {
            RectTransform tile = tiles[i].rect;
            tile.sizeDelta = new Vector2(best, best);
            // Tiles fill row by row from the top-left anchor, so y is negative going down.
            tile.anchoredPosition = new Vector2(
                left + (i % bestColumns) * (best + gap),
                -(top + (i / bestColumns) * (best + gap)));
        }
    }

    public void update(Focus target)
    {
        // When ensure fails, only the not-available notice is shown and nothing else is updated.
        bool ready = ensure();
        notice.gameObject.SetActive(!ready);
        if (!ready) return;
        Vector2 area = grid.rect.size;
        // Skips layout until the grid has a real width.
        if (area.x > 1 && area != laidOut) layout(area);
        // Bans are ignored while the switch is off, but what was banned comes back when it goes on.
        bool bans = Features.bans.Value;
        foreach (Tile tile in tiles)
        {
            bool banned = bans && BannedAbilities.contains(tile.name);
            // Bit 1 marks banned and bit 2 marks selected, so 3 means both; tiles start at -1, so
            // the first update always paints them.
            int state = (banned ? 1 : 0) + (tile.name == selected ? 2 : 0);
            if (state == tile.state) continue;
            tile.state = state;
            // The yellow selection border wins over the red banned border, but a banned icon is
            // greyed either way.
            tile.border.color = state >= 2 ? UiKit.yellow : banned ? bannedBorder : UiKit.border;
            tile.icon.color = banned ? bannedIcon : Color.white;
        }
        string text = null;
        bool active = false;
        if (target != null && target.caption != null)
        {
            text = target.caption;
            // The focused caption is taken to be an ability name when checking whether to show it
            // in the banned colour.
            active = bans && BannedAbilities.contains(target.caption);
        }
        caption.color = active ? bannedText : Color.white;
        headerName.color = bans && BannedAbilities.contains(selected ?? "")
            ? bannedText : UiKit.yellow;
        // The ban hint shows only when bans can be changed here; otherwise the select-only hint
        // shows. Both stay hidden while a caption is shown.
        bool hintNeeded = bans && !OnlineSync.following;
        // SetActive is called only when the state actually changes, not on every frame.
        if (hintRow.activeSelf != (text == null && hintNeeded)) hintRow.SetActive(text == null && hintNeeded);
        if (selectRow.activeSelf != (text == null && !hintNeeded)) selectRow.SetActive(text == null && !hintNeeded);
        if (caption.gameObject.activeSelf != (text != null)) caption.gameObject.SetActive(text != null);
        // When the caption is hidden its old text is kept, and shownCaption stops it from being
        // written again.
        if (text == null || text == shownCaption) return;
        shownCaption = text;
        caption.text = text;
    }

    /// <summary>
    /// The caption and both hint rows share this 52-unit bottom band, and update shows at most one
    /// of them.
    /// </summary>
    static void bottom(RectTransform item)
    {
        item.anchorMin = Vector2.zero;
        item.anchorMax = new Vector2(1, 0);
        item.offsetMin = new Vector2(8, 4);
        item.offsetMax = new Vector2(-2, 56);
    }

    static GameObject hintLine(RectTransform parent, string text)
    {
        RectTransform line = UiKit.rect("Hint area", parent);
        bottom(line);
        Badges.line(line, text, 26, Color.white, 0f);
        return line.gameObject;
    }

    /// <summary>
    /// state holds the last painted state code from update, starting at -1.
    /// </summary>
    class Tile
    {
        public RectTransform rect;
        public Image border, icon;
        public string name;
        public Sprite sprite;
        public int state = -1;
    }
}
