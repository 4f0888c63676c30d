/*
 * Shrinks each ability grid's entries after it wakes so a row of two buttons fits below the last
 * row, then adds those buttons to ban or unban every icon of that grid. The game's own entry
 * positions and the shrunk ones are both saved per grid in a BanLayout, so apply can switch
 * between them whenever the bans feature changes. The grid's private entrySize is rewritten to
 * match whichever layout is shown.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle {
    // makes room under the ability grid for the ban buttons
    [HarmonyPatch(typeof(AbilityGrid), "Awake")]
    public static class AbilityGridButtonsPatch {
        public static readonly ConditionalWeakTable<AbilityGrid, BanLayout> layouts = new ConditionalWeakTable<AbilityGrid, BanLayout>();
        const float buttonRow = 0.92f; // entry rows the ban buttons take

        [HarmonyPostfix]
        static void postfix(AbilityGrid __instance, AbilityGridEntry[] ___grid, float ___entrySize, int ___rows, RectTransform ___recTrans) {
            if (UiKit.font == null)
                UiKit.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
            BannedAbilities.known = __instance.abilityIcons;

            var layout = new BanLayout();
            layout.bans = true;
            layout.originalSize = ___entrySize;
            layout.original = new Vector2[___grid.Length];
            layout.shrunk = new Vector2[___grid.Length];
            // total row height = (rows - 0.5) entries + 0.5 ability label, plus the ban buttons
            var allRows = ___rows - 0.5f;
            // Every entry shrinks by the same factor, so the old total height also holds the
            // button row: with 4 rows and entry size 100, allRows is 3.5 and shrunk is 350 / 4.42,
            // about 79.2.
            var shrunk = allRows * ___entrySize / (allRows + buttonRow);
            layout.shrunkSize = shrunk;
            var columns = __instance.columns;
            var gridWidth = ___recTrans.rect.width;
            var gridHeight = ___recTrans.rect.height;
            var left = 126 + (columns - 1) / 2f * ___entrySize - gridWidth / 2;
            // Example: 5 columns shrunk from 100 to 79.2 lose about 83.2 in width, so each x moves
            // right by half of that, about 41.6.
            var margin = (___entrySize - shrunk) * (columns - 1) / 2; // keep the grid centred
            for (var i = 0; i < ___grid.Length; i++) {
                layout.original[i] = ___grid[i].rectTrans.anchoredPosition;
                layout.shrunk[i] = new Vector2(126 + i % columns * shrunk - gridWidth / 2 + margin, -122 - i / columns * shrunk + gridHeight / 2);
            }
            var buttonSize = new Vector2(1.4f * shrunk, 0.8f * shrunk);
            // Starts at the centre of the last row, then goes down half an entry to its bottom
            // edge, a gap of 0.12 entries, and half a button, so the button's top sits just under
            // the grid.
            var buttonY = -122 - (___rows - 1) * shrunk + gridHeight / 2 - shrunk / 2 - 0.12f * shrunk - buttonSize.y / 2;
            // Each button's centre sits half a button width plus 0.05 entries from the middle,
            // leaving a gap of 0.1 entries between them.
            var spread = buttonSize.x / 2 + 0.05f * shrunk;

            // one empty holder carries both "all" buttons
            var strip = UiKit.rect("SuperBoplBattleBans", __instance.transform);
            strip.pivot = new Vector2(0.5f, 0.5f);
            strip.anchorMax = strip.pivot;
            strip.anchorMin = strip.pivot;
            strip.anchoredPosition = Vector2.zero;
            strip.sizeDelta = Vector2.zero;
            layout.row = strip.gameObject;

            // The lambdas capture this grid, so each button acts only on the icons of the grid
            // that made it.
            addButton(strip, "Unban all", UiKit.green, new Vector2(left - spread, buttonY), buttonSize, () => BannedAbilities.setAllIn(__instance.abilityIcons, false));
            addButton(strip, "Ban all", new Color(0.85f, 0.27f, 0.27f), new Vector2(left + spread, buttonY), buttonSize, () => BannedAbilities.setAllIn(__instance.abilityIcons, true));
            layouts.Add(__instance, layout);
            apply(__instance, ___grid, layout, Features.bans.Value);
        }

        // shows the grid with or without ban room
        public static void apply(AbilityGrid grid, AbilityGridEntry[] entries, BanLayout layout, bool bans) {
            layout.bans = bans;
            var positions = bans ? layout.shrunk : layout.original;
            for (var i = 0; i < entries.Length; i++) entries[i].rectTrans.anchoredPosition = positions[i];
            // Traverse writes the private entrySize so the grid's own code uses the size of the
            // layout being shown.
            Traverse.Create(grid).Field("entrySize").SetValue(bans ? layout.shrunkSize : layout.originalSize);
            layout.row.SetActive(bans);
        }

        static void addButton(RectTransform parent, string label, Color color, Vector2 position, Vector2 size, UnityEngine.Events.UnityAction action) {
            var button = UiKit.colorButton(parent, label, label, size.y * 0.42f, color, action);
            button.pivot = new Vector2(0.5f, 0.5f);
            button.anchorMax = button.pivot;
            button.anchorMin = button.pivot;
            button.anchoredPosition = position;
            button.sizeDelta = size;
        }
    }
}
