/*
 * Marks banned abilities in the game's ability grid. At Init, each grid entry gets a ClickHandler,
 * together with the images it fades (all except the border and lock images) and their default
 * colours. After every grid Update, the ban layout is applied again if the bans switch changed,
 * and banned entries are coloured red and faded. Click is replaced so that a click only selects
 * the entry.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuperBoplBattle;

[HarmonyPatch(typeof(AbilityGridEntry))]
public static class AbilityGridEntryPatch
{
    [HarmonyPrefix]
    [HarmonyPatch("Click")]
    static bool clickPrefix(AbilityGridEntry __instance)
    {
        __instance.Select();
        // Returning false skips the original Click completely.
        return false;
    }

    [HarmonyPostfix]
    [HarmonyPatch("Init")]
    static void initPostfix(AbilityGridEntry __instance, AbilityGrid grid, int index)
    {
        ClickHandler handler = __instance.gameObject.AddComponent<ClickHandler>();
        handler.grid = grid;
        handler.index = index;
        Image border = Traverse.Create(__instance).Field<Image>("borderRenderer").Value;
        Image lockImage = Traverse.Create(__instance).Field<Image>("lockRenderer").Value;
        System.Collections.Generic.List<Image> children = new System.Collections.Generic.List<Image>();
        // Passing true also collects inactive children.
        foreach (Image image in __instance.GetComponentsInChildren<Image>(true))
            if (image != border && image != lockImage) children.Add(image);
        handler.fadeImages = children.ToArray();
        // The defaults are stored in the same order as fadeImages, so index i restores image i.
        handler.fadeDefaults = children.ConvertAll(image => image.color).ToArray();
    }
}

[HarmonyPatch(typeof(AbilityGrid), "Update")]
public static class AbilityGridUpdatePatch
{
    /// <summary>
    /// Keyed weakly by grid, so the cache does not keep a destroyed grid alive.
    /// </summary>
    static readonly ConditionalWeakTable<AbilityGrid, ClickHandler[]> handlers =
        new ConditionalWeakTable<AbilityGrid, ClickHandler[]>();

    [HarmonyPostfix]
    static void postfix(AbilityGrid __instance, AbilityGridEntry[] ___grid)
    {
        bool banning = Features.bans.Value;
        // Only grids that have a stored layout are switched, and only when the recorded bans flag
        // differs from the switch.
        if (AbilityGridButtonsPatch.layouts.TryGetValue(__instance, out BanLayout layout) && layout.bans != banning)
            AbilityGridButtonsPatch.apply(__instance, ___grid, layout, banning);
        Color border = __instance.borderImage.color;
        ClickHandler[] handlers = handlersOf(__instance, ___grid);
        // Starts at 1 to skip the off switch; entry i matches icon sprite i + 1.
        for (int i = 1; i < ___grid.Length; i++)
        {
            bool banned = banning && BannedAbilities.contains(__instance.abilityIcons.sprites[i + 1].name);
            AbilityGridEntry entry = ___grid[i];
            entry.SetColor(banned ? Color.red : border);
            if (handlers[i] != null) handlers[i].setFaded(banned);
        }
    }

    /// Position 0 is the off switch and never gets one.
    static ClickHandler[] handlersOf(AbilityGrid grid, AbilityGridEntry[] entries)
    {
        ClickHandler[] cached;
        // The cache is reused while its length still matches the entries.
        if (handlers.TryGetValue(grid, out cached) && cached.Length == entries.Length) return cached;
        ClickHandler[] fresh = new ClickHandler[entries.Length];
        bool complete = true;
        for (int i = 1; i < entries.Length; i++)
        {
            fresh[i] = entries[i].GetComponent<ClickHandler>();
            if (fresh[i] == null) complete = false;
        }
        // Only cached once every entry has its ClickHandler.
        if (!complete) return fresh;
        // Remove comes first because ConditionalWeakTable.Add throws when the key is already
        // present.
        handlers.Remove(grid);
        handlers.Add(grid, fresh);
        return fresh;
    }
}
