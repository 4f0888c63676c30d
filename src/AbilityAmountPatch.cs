/*
 * Changes how CharacterSelectBox adapts when the number of ability slots changes. Before the
 * original runs, the prefix records for each of the three ability slots (selectables 2 to 4)
 * whether it was skipped, along with its height, and turns off animation while no menu is open.
 * Afterwards, the postfix gives a random ability to every slot that was skipped before and is
 * shown now, if the auto random setting is on. If animation was requested, it also restores the
 * slot animators' saved heights. Snapshot carries the recorded data from the prefix to the postfix
 * through Harmony's __state.
 */
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle;

[HarmonyPatch(typeof(CharacterSelectBox), "AdaptToNrOfAbilites")]
public static class AbilityAmountPatch
{
    /// <summary>
    /// One entry per ability slot, indexed 0 to 2.
    /// </summary>
    public class Snapshot
    {
        public bool animate;
        public bool[] skipped = new bool[3];
        public float[] heights = new float[3];
    }

    /// <summary>
    /// One animator that moves one ability slot: index is the slot's position in that animator's
    /// animatedTransforms and originalHeights, and slot is 0 to 2.
    /// </summary>
    class Link
    {
        public AnimateInOutUI animator;
        public RectTransform rect;
        public int index;
        public int slot;
        public float[] heights;
    }

    [HarmonyPrefix]
    static void prefix(CharacterSelectBox __instance, ref bool animate, out Snapshot __state)
    {
        __state = new Snapshot();
        __state.animate = animate;
        for (int slot = 0; slot < 3; slot++)
        {
            SelectAbility ability = __instance.selectables[slot + 2] as SelectAbility;
            __state.skipped[slot] = ability != null && ability.Skip;
            if (ability != null) __state.heights[slot] = ability.GetComponent<RectTransform>().anchoredPosition.y;
        }
        // animate is changed before the original runs, so no animation plays while no menu is
        // open; the caller's value is kept in the Snapshot for the postfix.
        if (__instance.menuState == CharSelectMenu.None) animate = false;
    }

    [HarmonyPostfix]
    static void postfix(CharacterSelectBox __instance, Snapshot __state)
    {
        bool changed = false;
        for (int slot = 0; slot < 3; slot++)
        {
            SelectAbility ability = __instance.selectables[slot + 2] as SelectAbility;
            if (ability == null) continue;
            // Only the slots that just became available, never one the player chose.
            if (ability.Skip || !__state.skipped[slot] || !Features.autoRandom.Value) continue;
            // A negative index leaves the slot unchosen, but changed is still set, so the player's
            // setup is refreshed.
            int index = JoinRandomizer.randomIndex(ability);
            if (index >= 0) ability.Select(index);
            changed = true;
        }
        if (__state.animate) repair(__instance);
        // Called once after all slots, and only if some slot was newly shown with auto random on.
        if (changed) __instance.UpdatePlayerInit();
    }

    /// <summary>
    /// Returns the target height of the slot at index for count shown slots: a single slot uses
    /// AbilitySelectYPos1, two slots use AbilitySelectYPos2, and three slots read the private
    /// originalAbilitySelectPos array.
    /// </summary>
    static float height(CharacterSelectBox box, int count, int index)
    {
        if (count == 1) return box.AbilitySelectYPos1;
        if (count == 2) return box.AbilitySelectYPos2[index];
        return Traverse.Create(box).Field<float[]>("originalAbilitySelectPos").Value[index];
    }

    /// Whether a saved value lies at the animator's start position.
    static bool corrupt(float value, AnimateInOutUI animator)
    {
        // A value within 1 unit of startHeight is treated as captured at the animator's start
        // position rather than at the slot's real place.
        return Mathf.Abs(value - animator.startHeight) < 1;
    }

    /// <summary>
    /// Restores the saved heights of the shown ability slots in their animators,
    /// then animates them in again or puts them back at the start position.
    /// </summary>
    static void repair(CharacterSelectBox box)
    {
        // Uses 3 slots when there are no settings, and clamps the count to 1 to 3.
        int count = Mathf.Clamp(Settings.Get() == null ? 3 : Settings.Get().NumberOfAbilities, 1, 3);
        CharSelectMenu state = box.menuState;
        System.Collections.Generic.List<Link> pairs = new System.Collections.Generic.List<Link>();
        for (int slot = 0; slot < count; slot++)
        {
            SelectAbility ability = box.selectables[slot + 2] as SelectAbility;
            if (ability == null) continue;
            RectTransform rect = ability.GetComponent<RectTransform>();
            // A slot may be moved by several animators, and each animator that lists its transform
            // gives one Link.
            foreach (AnimateInOutUI animator in box.animateSelectables)
            {
                if (animator == null || animator.animatedTransforms == null) continue;
                int index = System.Array.IndexOf(animator.animatedTransforms, rect);
                if (index < 0) continue;
                Link link = new Link();
                link.animator = animator;
                link.rect = rect;
                link.index = index;
                link.slot = slot;
                link.heights = Traverse.Create(animator).Field<float[]>("originalHeights").Value;
                // Links whose saved heights array is missing or too short for the index are
                // dropped.
                if (link.heights == null || index >= link.heights.Length) continue;
                pairs.Add(link);
            }
        }
        // Horizontal animators take the first saved value that is still intact.
        bool any = false;
        float shared = 0;
        foreach (Link pair in pairs)
        {
            if (!pair.animator.horizontalInstead || corrupt(pair.heights[pair.index], pair.animator)) continue;
            any = true;
            shared = pair.heights[pair.index];
            break;
        }
        foreach (Link pair in pairs)
        {
            AnimateInOutUI animator = pair.animator;
            if (animator.horizontalInstead)
            {
                // A horizontal animator's corrupt value is replaced only when an intact one was
                // found; otherwise it is left unchanged.
                if (any && corrupt(pair.heights[pair.index], animator)) pair.heights[pair.index] = shared;
            }
            else
            {
                // A vertical animator always takes the box's layout height for the current slot
                // count.
                pair.heights[pair.index] = height(box, count, pair.slot);
            }
            // During the initial ability selection the slots animate in again, and with no menu
            // open each slot is placed back at the start position along its animator's axis.
            if (state == CharSelectMenu.AbilityInitSelect)
            {
                animator.AnimateIn();
            }
            else if (state == CharSelectMenu.None)
            {
                Vector2 position = pair.rect.anchoredPosition;
                pair.rect.anchoredPosition = animator.horizontalInstead
                    ? new Vector2(animator.startHeight, position.y) : new Vector2(position.x, animator.startHeight);
            }
        }
    }
}
