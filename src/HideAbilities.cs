/*
 * Shows the Random ability's question mark on ability-ready badges for slots the round marks
 * hidden, and gives other badges back their own sprite. The Update postfix maps a badge to its
 * slime through a cache, finds the question sprite once from that slime's icons, and checks the
 * badge's slot against Round.isHidden. The OverrideSprite prefix removes the question mark before
 * the game changes a badge's sprite. The question sprite is static state shared by both patches.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SuperBoplBattle {
    // Finds the slime that owns a given badge. A weak-keyed table, so the finder holds no reference and a round a player has left can still be collected.
    public static class HideAbilities {
        /// <summary>
        /// Null until findQuestion succeeds; after that it is never looked up again.
        /// </summary>
        public static Sprite question;

        public static readonly ConditionalWeakTable<AbilityReadyIndicator, Owner> owners = new ConditionalWeakTable<AbilityReadyIndicator, Owner>();

        public class Owner {
            public SlimeController slime;
        }

        /// <summary>
        /// On a miss, the owner is found through the badge's FollowTransform leader. A failed
        /// lookup is not cached, so it is tried again next time. A found leader is cached even when
        /// it has no SlimeController.
        /// </summary>
        public static SlimeController slimeOf(AbilityReadyIndicator indicator) {
            Owner cached;
            if (!owners.TryGetValue(indicator, out cached)) {
                Owner found = new Owner();
                FollowTransform follower = indicator.GetComponent<FollowTransform>();
                if (follower == null || follower.Leader == null) {
                    return null;
                }
                found.slime = follower.Leader.GetComponent<SlimeController>();
                owners.Add(indicator, found);
                cached = found;
            }
            return cached.slime;
        }

        // The question mark is the Random ability's icon, found once.
        public static void findQuestion(SlimeController slime) {
            if (question != null) {
                return;
            }
            // A result of -1 leaves question null, so a later call tries again.
            int index = JoinRandomizer.indexIn(slime.abilityIcons);
            if (index >= 0) {
                question = slime.abilityIcons.sprites[index].sprite;
            }
        }
    }

    // Runs after the badge's own Update, so a hidden slot shows the question mark, and a slot no longer hidden gets its own sprite back.
    [HarmonyLib.HarmonyPatch(typeof(AbilityReadyIndicator), "Update")]
    public static class HideAbilitiesUpdate {
        [HarmonyLib.HarmonyPostfix]
        private static void postfix(AbilityReadyIndicator __instance) {
            SpriteRenderer picture = __instance.GetSpriteRen();
            if (picture == null) {
                return;
            }
            Sprite hidden = HideAbilities.question;
            // Fast exit when no slot is hidden and this badge is not showing the mark; a badge
            // still showing it goes on, so it is restored once hiding ends.
            if (!Round.anyHidden && (hidden == null || picture.sprite != hidden)) {
                return;
            }
            SlimeController slime = HideAbilities.slimeOf(__instance);
            if (slime == null || slime.AbilityReadyIndicators == null) {
                return;
            }
            // The first badge that reaches here finds the mark from its slime's icon list.
            HideAbilities.findQuestion(slime);
            hidden = HideAbilities.question;
            if (hidden == null) {
                return;
            }
            // A badge that is not one of the ready slots is left alone.
            int slot = System.Array.IndexOf(slime.AbilityReadyIndicators, __instance);
            if (slot < 0) {
                return;
            }
            if (Round.isHidden(slot)) {
                if (picture.sprite != hidden) {
                    __instance.SetSprite(hidden, false);
                }
            } else if (picture.sprite == hidden) {
                // The badge's primary sprite is taken as its own sprite.
                __instance.SetSprite(__instance.GetPrimarySprite(), false);
            }
        }
    }

    // Before the game overrides a badge's sprite, a shown question mark is put back to the badge's own sprite.
    [HarmonyLib.HarmonyPatch(typeof(AbilityReadyIndicator), "OverrideSprite")]
    public static class HideAbilitiesOverride {
        [HarmonyLib.HarmonyPrefix]
        private static void prefix(AbilityReadyIndicator __instance) {
            Sprite hidden = HideAbilities.question;
            SpriteRenderer picture = __instance.GetSpriteRen();
            // This does not check Round, so even a hidden slot is restored here; the Update
            // postfix puts the mark back on its next run.
            if (hidden != null && picture != null && picture.sprite == hidden) {
                __instance.SetSprite(__instance.GetPrimarySprite(), false);
            }
        }
    }
}
