/*
 * reset turns the streams on or off, clears them and draws a new seed with Updater.RandomInt. pick
 * creates a stream per player and slot on first use and draws through AbilityRoll.pick. The seed
 * depends only on the slot, so every player's stream for one slot follows the same sequence.
 * NaturalSpawns skips the spawner's update in modded rounds unless natural spawns are enabled.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // Gives each player's ability slot its own random stream while a reroll is active, seeded once per reset, so the draws from one source never shift those of another.
    public static class Mirror {
        private const int attempts = 50;
        private static bool on;
        private static int seed;
        private static readonly Dictionary<int, System.Random> streams = new Dictionary<int, System.Random>();

        public static bool active {
            get { return on && Round.rerollActive; }
        }

        public static void reset(bool enabled) {
            on = enabled;
            streams.Clear();
            if (enabled) {
                seed = Updater.RandomInt(0, int.MaxValue);
            }
        }

        // The draw for a player's slot, drawn again a limited number of times while it is the excluded sprite.
        public static NamedSprite pick(int player, int slot, NamedSpriteList list, Sprite excluded) {
            // Keys are distinct while slot stays within 0 to 7; e.g. player 2, slot 3 gives 19.
            int key = player * 8 + slot;
            System.Random stream;
            if (!streams.TryGetValue(key, out stream)) {
                // unchecked lets seed + slot * 7919 wrap instead of throwing when seed is near
                // int.MaxValue.
                stream = new System.Random(unchecked(seed + slot * 7919));
                streams[key] = stream;
            }
            NamedSprite first = AbilityRoll.pick(list, stream);
            // Each redraw moves the stream on; after 50 tries the excluded sprite can still be
            // returned.
            for (int attempt = 0; attempt < attempts && excluded != null && first.sprite == excluded; attempt++) {
                first = AbilityRoll.pick(list, stream);
            }
            return first;
        }
    }

    [HarmonyPatch(typeof(AbilitySpawner), "UpdateSim")]
    public static class NaturalSpawns {
        [HarmonyPrefix]
        private static bool prefix() {
            // Returning false skips the original UpdateSim.
            return !Round.modded || Features.naturalSpawns.Value;
        }
    }
}
