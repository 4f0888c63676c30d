/*
 * Stores the set of banned ability names as one comma-separated config string and keeps an
 * in-memory set in step with it. The init method binds the entry and reload parses it. Each edit
 * changes the set and then writes back a sorted string. Edits are ignored while
 * OnlineSync.following is true. Ability lists are scanned from index firstBannable, so the entries
 * before it can never be banned.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle;

// Banned ability names, kept in the config. Editing is off while following an online host.
public static class BannedAbilities
{
    public const int firstBannable = 2;

    private static ConfigEntry<string> entry;
    private static readonly HashSet<string> names = new HashSet<string>();
    /// <summary>
    /// An icon list assigned from outside; icons prefers it over the Steam manager's list.
    /// </summary>
    public static NamedSpriteList known;

    public static ConfigEntryBase stored
    {
        get
        {
            return entry;
        }
    }

    public static void init(ConfigFile config)
    {
        entry = config.Bind("Abilities", "Banned", "", "Banned ability names, comma separated. Changed in game with right click in the ability grid.");
        reload();
    }

    /// <summary>
    /// "Rock, ,Beam,Rock" gives the set {Rock, Beam}: pieces are trimmed, empty ones are dropped,
    /// and duplicates collapse.
    /// </summary>
    public static void reload()
    {
        names.Clear();
        foreach (string piece in entry.Value.Split(','))
        {
            string found = piece.Trim();
            if (found.Length > 0)
            {
                names.Add(found);
            }
        }
    }

    public static NamedSpriteList icons()
    {
        // The known list first, else Steam's; either must hold more than the unbannable abilities.
        if (known != null && known.sprites.Count > firstBannable)
        {
            return known;
        }
        SteamManager steam = SteamManager.instance;
        if (steam != null && steam.abilityIcons != null && steam.abilityIcons.sprites.Count > firstBannable)
        {
            return steam.abilityIcons;
        }
        return null;
    }

    public static bool contains(string name)
    {
        return names.Contains(name);
    }

    public static void toggle(string name)
    {
        if (OnlineSync.following)
        {
            return;
        }
        // Remove returns false when the name was absent, so a single call flips its state.
        if (!names.Remove(name))
        {
            names.Add(name);
        }
        save();
    }

    public static void setAll(IEnumerable<string> list, bool banned)
    {
        if (OnlineSync.following)
        {
            return;
        }
        foreach (string name in list)
        {
            if (banned)
            {
                names.Add(name);
            }
            else
            {
                names.Remove(name);
            }
        }
        save();
    }

    public static void setAllIn(NamedSpriteList list, bool banned)
    {
        var all = new List<string>();
        for (int i = firstBannable; i < list.sprites.Count; i++)
        {
            all.Add(list.sprites[i].name);
        }
        setAll(all, banned);
    }

    public static bool allBanned(NamedSpriteList list)
    {
        // A list with only unbannable entries never counts as all banned.
        if (list.sprites.Count <= firstBannable)
        {
            return false;
        }
        for (int i = firstBannable; i < list.sprites.Count; i++)
        {
            if (!names.Contains(list.sprites[i].name))
            {
                return false;
            }
        }
        return true;
    }

    private static void save()
    {
        var all = new List<string>(names);
        // Ordinal sorting makes the saved string the same for the same set, whatever the insertion
        // order.
        all.Sort(StringComparer.Ordinal);
        entry.Value = string.Join(",", all);
    }
}
