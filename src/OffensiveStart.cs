/*
 * Runs as a Harmony prefix on GameSessionHandler.SpawnPlayers, reading both feature flags, walking
 * each player's ability list and recording one Slot per random-ability entry, in player order and
 * then list order. Under random mirror it also rolls the shared sprites once for the whole round.
 * The static next method then hands out sprites by walking that slot list with a cursor, so
 * whatever calls it during the spawn has to ask in the order the slots were recorded. A finalizer
 * marks the plan inactive after SpawnPlayers. Every field is static, so only one round can be
 * planned at a time.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Steamworks.Data;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SuperBoplBattle {
    /// <summary>
    /// Plans the random-ability slots of a spawn round up front. With random mirror, every player
    /// gets the same three shared abilities. With guaranteed offense, a player's last random slot
    /// is rolled offensive when nothing else they hold or drew is offensive.
    /// </summary>
    [HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
    public static class OffensiveStart {
        /// <summary>
        /// Index into slots of the slot that the next call to next will use.
        /// </summary>
        private static int cursor;
        private static bool active;
        private static bool guarantee;
        private static bool mirror;

        private static readonly List<Slot> slots = new List<Slot>();
        /// <summary>
        /// covered[p] is true when player p holds a fixed offensive ability, and offensive[p]
        /// becomes true once a roll for p comes up offensive; both are indexed by position in the
        /// player list.
        /// </summary>
        private static readonly List<bool> covered = new List<bool>();
        private static readonly List<bool> offensive = new List<bool>();
        /// <summary>
        /// One shared sprite per ability index 0 to 2 under random mirror; indices past 2 are
        /// rolled per slot.
        /// </summary>
        private static readonly NamedSprite?[] shared = new NamedSprite?[3];

        /// <summary>
        /// -1 means no extra sprite is owed; otherwise it holds the index whose sprite the next
        /// call returns.
        /// </summary>
        private static int extraIndex = -1;

        private class Slot {
            public int player;
            public int index;
            public bool last;
            public bool allRandom;
        }

        /// <summary>Next sprite in slot order, or null when nothing is planned.</summary>
        public static NamedSprite? next(NamedSpriteList full, NamedSpriteList demo) {
            if (!active) {
                return null;
            }
            // An all-random player who ended without an offensive roll left an index here. This
            // call hands it out without moving the cursor, returning that index's shared sprite
            // under mirror and null otherwise.
            if (extraIndex >= 0) {
                int index = extraIndex;
                extraIndex = -1;
                return mirror && index < shared.Length ? shared[index] : null;
            }
            if (cursor >= slots.Count) {
                return null;
            }

            Slot slot = slots[cursor++];
            NamedSprite? result = null;
            // Mirror takes precedence: an index below 3 always gets the shared roll, which
            // rollShared has already made offensive where the guarantee needed it.
            if (mirror && slot.index < shared.Length) {
                result = shared[slot.index];
            } else if (guarantee && slot.last && !covered[slot.player] && !offensive[slot.player]) {
                result = AbilityRoll.pickOffensive(full, demo);
            }
            // pickOffensive can return null, and slots that match neither branch get no pick
            // above, so both cases fall back to a plain roll.
            result = result ?? AbilityRoll.pick(full, demo, null);
            if (result.Value.isOffensiveAbility) {
                offensive[slot.player] = true;
            }
            // On an all-random player's last slot with still no offensive roll, extraIndex is set
            // so that the next call returns one more sprite for the same index.
            if (slot.last && slot.allRandom && !offensive[slot.player]) {
                extraIndex = slot.index;
            }
            return result;
        }

        [HarmonyPriority(Priority.Low)]
        [HarmonyPrefix]
        static void prefix() {
            slots.Clear();
            covered.Clear();
            offensive.Clear();
            cursor = 0;
            extraIndex = -1;
            // Both flags are off outside modded rounds, so active is false and no slots are
            // planned.
            guarantee = Round.modded && Features.guaranteeOffense.Value;
            mirror = Round.modded && Features.randomMirror.Value;
            active = guarantee || mirror;
            // Called before the early return, so it is also told about rounds with nothing
            // planned.
            Mirror.reset(mirror);
            if (!active) {
                return;
            }

            // The first random-ability component found supplies the icon lists that the shared
            // rolls draw from.
            RandomAbility source = null;
            List<Player> players = PlayerHandler.Get().PlayerList();
            for (int p = 0; p < players.Count; p++) {
                List<GameObject> abilities = players[p].Abilities;
                // lastRandom ends as the index of the player's last random entry. For [fixed,
                // random, random] it is 2, allRandom is false, and the slots recorded are (index
                // 1, last false) and (index 2, last true).
                int lastRandom = -1;
                bool existing = false;
                bool allRandom = true;
                for (int i = 0; i < abilities.Count; i++) {
                    RandomAbility random = abilities[i].GetComponent<RandomAbility>();
                    if (random != null) {
                        lastRandom = i;
                        if (source == null) {
                            source = random;
                        }
                    } else {
                        allRandom = false;
                        if (AbilityRoll.isOffensive(abilities[i])) {
                            existing = true;
                        }
                    }
                }
                covered.Add(existing);
                offensive.Add(false);
                for (int i = 0; i < abilities.Count; i++) {
                    if (abilities[i].GetComponent<RandomAbility>() != null) {
                        slots.Add(new Slot { player = p, index = i, last = i == lastRandom, allRandom = allRandom });
                    }
                }
            }

            // source is null only when no player has a random entry, and then there are no slots
            // to fill.
            if (mirror && source != null) {
                rollShared(source.abilityIcons, source.abilityIcons_demo);
            }
        }

        static void rollShared(NamedSpriteList full, NamedSpriteList demo) {
            for (int i = 0; i < shared.Length; i++) {
                shared[i] = null;
            }

            // one roll per index decides the same three for every player
            foreach (Slot slot in slots) {
                // Only indices that some player actually has get rolled; the others stay null.
                if (slot.index < shared.Length && shared[slot.index] == null) {
                    shared[slot.index] = AbilityRoll.pick(full, demo, null);
                }
            }

            if (!guarantee) {
                return;
            }
            // Under mirror the guarantee has to change the shared roll itself, so every player
            // receives the offensive swap. Example: an uncovered player with random entries at 0,
            // 1 and 2 and no offensive among the three shared sprites gets shared[2] replaced, and
            // later players then count it as drawn.
            for (int p = 0; p < covered.Count; p++) {
                if (covered[p]) {
                    continue;
                }
                int last = -1;
                bool drew = false;
                foreach (Slot slot in slots) {
                    // Indices 3 and up are not shared and are left to next, so a last slot there
                    // leaves last at -1 and nothing is swapped here.
                    if (slot.player != p || slot.index >= shared.Length) {
                        continue;
                    }
                    if (shared[slot.index].Value.isOffensiveAbility) {
                        drew = true;
                    }
                    if (slot.last) {
                        last = slot.index;
                    }
                }
                if (!drew && last >= 0) {
                    NamedSprite? sprite = AbilityRoll.pickOffensive(full, demo);
                    if (sprite != null) {
                        shared[last] = sprite;
                    }
                }
            }
        }

        // Runs after every spawn round, thrown or not, so the plan never carries over into the next one.
        [HarmonyFinalizer]
        static void finalizer() {
            active = false;
            slots.Clear();
        }
    }
}
