/*
 * Chooses random abilities from the game's icon lists, skipping the first two entries and, when
 * bans are on, any banned names. Owning the DLC selects the full list, and otherwise the demo list
 * is used. rollable gathers candidate indices and falls back to wider sets, so a ban or an
 * exclusion does not empty the choice on its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SuperBoplBattle {
    public static class AbilityRoll {
        // The first two entries of an icon list are never rolled.
        const int firstRollable = 2;
        /// <summary>
        /// Works in three tiers: unbanned indices that are not excluded, then all indices that are
        /// not excluded, then every index from 2 upward. Example: with five entries, index 3
        /// excluded and indices 2 and 4 banned, the result is [2, 4]. With three entries and index
        /// 2 excluded, the result is [2].
        /// </summary>
        static List<int> rollable(NamedSpriteList list, int limit, Sprite excluded) {
            List<int> all = new List<int>();
            List<int> allowed = new List<int>();
            for (int i = firstRollable; i < limit; i++) {
                if (excluded != null && list.sprites[i].sprite == excluded) continue;
                all.Add(i);
                if (!Features.bans.Value || !BannedAbilities.contains(list.sprites[i].name)) allowed.Add(i);
            }
            if (allowed.Count > 0) return allowed;
            if (all.Count > 0) return all;
            for (int i = firstRollable; i < limit; i++) all.Add(i);
            return all;
        }

        public static NamedSprite pick(NamedSpriteList full, NamedSpriteList demo, Sprite excluded) {
            NamedSpriteList list = SteamManager.instance != null && SteamManager.instance.dlc.HasDLC() ? full : demo;
            List<int> ok = rollable(list, list.sprites.Count, excluded);
            return list.sprites[ok[Updater.RandomInt(0, ok.Count)]];
        }

        /// <summary>
        /// Draws from the caller's Random instead of Updater and excludes nothing, so a seeded
        /// source gives a repeatable pick from the same list.
        /// </summary>
        public static NamedSprite pick(NamedSpriteList list, System.Random source) {
            List<int> ok = rollable(list, list.sprites.Count, null);
            return list.sprites[ok[source.Next(ok.Count)]];
        }

        public static NamedSprite? pickOffensive(NamedSpriteList full, NamedSpriteList demo) {
            NamedSpriteList list = SteamManager.instance != null && SteamManager.instance.dlc.HasDLC() ? full : demo;
            List<int> ok = new List<int>();
            for (int i = firstRollable; i < list.sprites.Count; i++) {
                if (!list.sprites[i].isOffensiveAbility) continue;
                if (!Features.bans.Value || !BannedAbilities.contains(list.sprites[i].name)) ok.Add(i);
            }
            // Returns null when no unbanned offensive ability remains. Unlike pick, it does not
            // fall back to banned abilities.
            return ok.Count > 0 ? (NamedSprite?)list.sprites[ok[Updater.RandomInt(0, ok.Count)]] : null;
        }

        // Matches the kill source prefab against the game's offensive sprite list.
        public static bool isOffensive(GameObject prefab) {
            if (prefab == null || SteamManager.instance == null) return false;
            foreach (NamedSprite icon in SteamManager.instance.abilityIcons.sprites) {
                // The first icon whose prefab name matches decides. A prefab with no matching icon
                // counts as not offensive.
                if (icon.associatedGameObject != null && icon.associatedGameObject.name == prefab.name) return icon.isOffensiveAbility;
            }
            return false;
        }
    }
}
