/*
 * Remembers each local input device's character-select color, team and abilities and puts them
 * back when that device joins again. Harmony patches drive it. A new select screen clears the
 * per-screen maps. A box that leaves the disconnected state gets a device key and, when memory is
 * on, its stored record is applied and color clashes are settled. Starting a match saves every
 * locked box and writes all records to config. `records` outlives select screens, while `keys` and
 * `remembered` belong to the current screen only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SuperBoplBattle
{
    public static class PlayerMemory
    {
        /// <summary>
        /// Serialized form of `records`; `init` must bind it before `load` or `write` run.
        /// </summary>
        static ConfigEntry<string> stored;

        /// <summary>
        /// Static field read with a null target; it is null whenever no select handler exists,
        /// which makes `local` false.
        /// </summary>
        static readonly FieldInfo selfRef = AccessTools.Field(typeof(CharacterSelectHandler), "selfRef");
        /// <summary>
        /// Keyed by device key; only `load` clears it, so records for absent devices survive saves.
        /// </summary>
        static readonly Dictionary<string, Record> records = new Dictionary<string, Record>();
        /// <summary>
        /// Current device key per box, removed when a box rejoins and cleared on every new handler.
        /// </summary>
        static readonly Dictionary<CharacterSelectBox, string> keys = new Dictionary<CharacterSelectBox, string>();
        /// <summary>
        /// Boxes whose choices came from, or are backed by, a stored record; their colors win
        /// clashes in `resolveColors`.
        /// </summary>
        static readonly HashSet<CharacterSelectBox> remembered = new HashSet<CharacterSelectBox>();

        class Record
        {
            public int color, team;
            /// <summary>
            /// Ability sprite names; a slot stays null when nothing was saved for it.
            /// </summary>
            public string[] abilities = new string[3];
        }

        public static void init(ConfigFile config)
        {
            stored = config.Bind("PlayerMemory", "Players", "", "Remembered character select choices per input device: device|color|team|ability,ability,ability entries separated by semicolons. Written on match start while Player memory is on.");
            load();
        }

        /// <summary>
        /// Entries need exactly four parts, a non-empty key and integer color and team; anything
        /// else is skipped. An empty setting yields one empty entry, which fails the check.
        /// Example: "keyboard|2|1|a,b" gives color 2, team 1, abilities a, b, null. A repeated key
        /// keeps the later entry, and ability names past three are dropped.
        /// </summary>
        static void load()
        {
            records.Clear();
            foreach (var entry in stored.Value.Split(';'))
            {
                var parts = entry.Split('|');
                int color, team;
                if (parts.Length == 4 && parts[0].Length > 0 && int.TryParse(parts[1], out color) && int.TryParse(parts[2], out team))
                {
                    var record = new Record { color = color, team = team };
                    var abilities = parts[3].Split(',');
                    for (int i = 0; i < abilities.Length && i < 3; i++)
                        record.abilities[i] = abilities[i];
                    records[parts[0]] = record;
                }
            }
        }

        static void write()
        {
            var entries = new List<string>();
            foreach (var pair in records)
            {
                var abilities = new string[3];
                for (int i = 0; i < 3; i++)
                    abilities[i] = clean(pair.Value.abilities[i] ?? "");
                entries.Add(pair.Key + "|" + pair.Value.color + "|" + pair.Value.team + "|" + string.Join(",", abilities));
            }
            stored.Value = string.Join(";", entries);
            Persist.saveConfig();
        }

        /// <summary>
        /// Strips the three separator characters and anything below a space, so stored text always
        /// splits back cleanly.
        /// </summary>
        static string clean(string text)
        {
            var chars = new List<char>();
            foreach (char c in text)
                if (c != ';' && c != '|' && c != ',' && c >= ' ') chars.Add(c);
            return new string(chars.ToArray());
        }

        static bool local()
        {
            return !GameLobby.isOnlineGame && handler() != null;
        }

        static CharacterSelectHandler handler()
        {
            return (CharacterSelectHandler)selfRef.GetValue(null);
        }

        /// <summary>
        /// Keyboard users share one key. A gamepad key is layout/product, plus the serial when
        /// there is one. Without a serial the key ends in "#" so `assign` can number identical
        /// pads. Returns null for a box with no gamepad, which then gets no memory.
        /// </summary>
        static string baseKey(CharacterSelectBox box)
        {
            if (box.UseskeyboardMouse) return "keyboard";
            var gamepad = box.currentGamePad;
            if (gamepad == null) return null;
            string device = clean(gamepad.layout + "/" + gamepad.description.product);
            string serial = clean(gamepad.description.serial ?? "");
            return serial.Length > 0 ? device + "/" + serial : device + "#";
        }

        /// <summary>
        /// Drops the box's own old key first so it cannot block its own suffix. A "#" key takes the
        /// lowest free number, so two serial-less pads of one model become "...#1" and "...#2" in
        /// the order they enter select.
        /// </summary>
        static void assign(CharacterSelectBox box)
        {
            keys.Remove(box);
            string key = baseKey(box);
            if (key == null) return;
            if (key.EndsWith("#"))
            {
                int suffix = 1;
                while (keys.ContainsValue(key + suffix)) suffix++;
                key += suffix;
            }
            keys[box] = key;
        }

        static SelectColor colorOf(CharacterSelectBox box)
        {
            foreach (var selectable in box.selectables)
            {
                var color = selectable as SelectColor;
                if (color != null) return color;
            }
            return null;
        }

        static TeamSelector teamOf(CharacterSelectBox box)
        {
            foreach (var selectable in box.selectables)
            {
                var team = selectable as TeamSelector;
                if (team != null) return team;
            }
            return null;
        }

        /// <summary>
        /// Does nothing without both a key and a record. Out-of-range stored color or team indexes
        /// are ignored. Abilities sit at selectables 2 to 4 and are matched by sprite name, so
        /// missing names are skipped. They are left alone when auto-random is on.
        /// `UpdatePlayerInit` runs last to push the selections.
        /// </summary>
        static void apply(CharacterSelectBox box)
        {
            Record record;
            string key;
            if (!keys.TryGetValue(box, out key) || !records.TryGetValue(key, out record)) return;
            remembered.Add(box);

            var color = colorOf(box);
            if (color != null && record.color >= 0 && record.color < color.playerColors.Length)
                color.Select(record.color);

            var team = teamOf(box);
            if (team != null && record.team >= 0 && record.team < team.teams.teamColors.Length)
                team.Select(record.team);

            if (!Features.autoRandom.Value)
            {
                for (int i = 0; i < 3; i++)
                {
                    var ability = box.selectables[i + 2] as SelectAbility;
                    if (ability == null || string.IsNullOrEmpty(record.abilities[i])) continue;
                    var selectIndex = ability.abilityIcons.sprites.FindIndex(sprite => sprite.name == record.abilities[i]);
                    if (selectIndex >= 0) ability.Select(selectIndex);
                }
            }

            box.UpdatePlayerInit();
        }

        /// <summary>
        /// First the joined box moves off a color held by another remembered box. Then every
        /// connected box that is not remembered moves off remembered colors, so remembered boxes
        /// other than the joined one never change.
        /// </summary>
        static void resolveColors(CharacterSelectBox joined)
        {
            var boxes = handler().characterSelectBoxes;
            var joinedColor = colorOf(joined);
            if (joinedColor != null && usedByRemembered(boxes, joined, joinedColor.selectedIndex))
                moveColor(boxes, joined, joinedColor);

            foreach (var box in boxes)
            {
                if (box.menuState == CharSelectMenu.disconnected || remembered.Contains(box)) continue;
                var color = colorOf(box);
                if (color != null && usedByRemembered(boxes, box, color.selectedIndex))
                    moveColor(boxes, box, color);
            }
        }

        /// <summary>
        /// Walks forward cyclically and takes the first index no other connected box uses. Example:
        /// with 4 colors and 2 selected it tries 3, 0, 1. When all are taken the color stays as it
        /// is.
        /// </summary>
        static void moveColor(CharacterSelectBox[] boxes, CharacterSelectBox box, SelectColor color)
        {
            int count = color.playerColors.Length;
            for (int offset = 1; offset < count; offset++)
            {
                int index = (color.selectedIndex + offset) % count;
                if (!used(boxes, box, index))
                {
                    color.Select(index);
                    box.UpdatePlayerInit();
                    return;
                }
            }
        }

        /// <summary>
        /// Like `used`, but only remembered, connected boxes count as owners.
        /// </summary>
        static bool usedByRemembered(CharacterSelectBox[] boxes, CharacterSelectBox self, int index)
        {
            foreach (var box in boxes)
            {
                if (box == self || box.menuState == CharSelectMenu.disconnected || !remembered.Contains(box)) continue;
                var color = colorOf(box);
                if (color != null && color.selectedIndex == index) return true;
            }
            return false;
        }

        static bool used(CharacterSelectBox[] boxes, CharacterSelectBox self, int index)
        {
            foreach (var box in boxes)
            {
                if (box == self || box.menuState == CharSelectMenu.disconnected) continue;
                var color = colorOf(box);
                if (color != null && color.selectedIndex == index) return true;
            }
            return false;
        }

        /// <summary>
        /// Only locked boxes with a key are saved, each replacing that key's record. A missing
        /// color or team selector stores 0, and an out-of-range ability index leaves its slot
        /// empty.
        /// </summary>
        static void save()
        {
            foreach (var box in handler().characterSelectBoxes)
            {
                string key;
                if (box.menuState != CharSelectMenu.locked || !keys.TryGetValue(box, out key)) continue;
                var record = new Record();
                var color = colorOf(box);
                var team = teamOf(box);
                record.color = color != null ? color.selectedIndex : 0;
                record.team = team != null ? team.selectedIndex : 0;
                for (int i = 0; i < 3; i++)
                {
                    var ability = box.selectables[i + 2] as SelectAbility;
                    if (ability != null && ability.SelectedIndex >= 0 && ability.SelectedIndex < ability.abilityIcons.sprites.Count)
                        record.abilities[i] = ability.abilityIcons.sprites[ability.SelectedIndex].name;
                }
                records[key] = record;
            }
            write();
        }

        [HarmonyPatch(typeof(CharacterSelectHandler), "Awake")]
        static class HandlerAwake
        {
            [HarmonyPostfix]
            static void postfix()
            {
                // A new handler starts a new select screen, so box mappings from the last one no
                // longer apply.
                keys.Clear();
                remembered.Clear();
            }
        }

        [HarmonyPatch(typeof(CharacterSelectBox), "OnEnterSelect")]
        static class EnterSelect
        {
            [HarmonyPrefix]
            static void prefix(CharacterSelectBox __instance, out bool __state)
            {
                // True only if the box was disconnected before the call, so the postfix acts on a
                // fresh join and not on a return to select.
                __state = __instance.menuState == CharSelectMenu.disconnected;
            }

            [HarmonyPostfix]
            static void postfix(CharacterSelectBox __instance, bool __state)
            {
                if (!__state || !local()) return;
                // The key is assigned even with memory off, and `remembered` is reset so a stale
                // flag cannot win clashes.
                assign(__instance);
                remembered.Remove(__instance);
                if (!Features.playerMemory.Value) return;
                apply(__instance);
                resolveColors(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSelectBox), "OnEnterJoin")]
        static class EnterJoin
        {
            [HarmonyPostfix]
            static void postfix(CharacterSelectBox __instance)
            {
                keys.Remove(__instance);
                remembered.Remove(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSelectBox), "SetToPlayerChoices")]
        static class Restore
        {
            [HarmonyPostfix]
            static void postfix(CharacterSelectBox __instance)
            {
                // The record is not applied here; the box only gains priority in color clashes
                // when a record exists for its key.
                if (!local()) return;
                assign(__instance);
                string key;
                if (keys.TryGetValue(__instance, out key) && records.ContainsKey(key))
                    remembered.Add(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSelectHandler), "TryStartGame_inner")]
        static class StartGame
        {
            static readonly FieldInfo allReady = AccessTools.Field(typeof(CharacterSelectHandler), "allReadyForMoreThanOneFrame");

            [HarmonyPrefix]
            static void prefix(out bool __state)
            {
                // Captures whether a start was possible before the call.
                __state = Features.playerMemory.Value && local() && CharacterSelectHandler.startButtonAvailable && (bool)allReady.GetValue(null);
            }

            [HarmonyPostfix]
            static void postfix(bool __state)
            {
                // Saves only when this call changed `startButtonAvailable` from true to false.
                if (__state && !CharacterSelectHandler.startButtonAvailable) save();
            }
        }
    }
}
