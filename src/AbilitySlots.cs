/*
 * Maps the physical ability buttons onto the ability slots in use, so that spare buttons still
 * fire something when a round allows fewer than three abilities. The cap method sets how many
 * slots a slime has, and pressed turns a slot index into the button that triggers it. The methods
 * buttonDown and usedButton both build on pressed. The arrange method reorders a slime's ready
 * indicators once, so the icon for the last slot sits where the spare buttons point.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SuperBoplBattle;

// With fewer than three abilities, the spare buttons also fire the last slot in use.
public static class AbilitySlots
{
    /// <summary>
    /// Marks slimes that arrange has already handled, so their indicators are swapped only once.
    /// The weak keys let entries go when a slime is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<SlimeController, object> arranged = new ConditionalWeakTable<SlimeController, object>();

    /// <summary>
    /// Abilityless clones always get one slot, whatever the setting. Otherwise the setting is
    /// clamped to between one and three, so a setting of 0 still gives 1.
    /// </summary>
    public static int cap(SlimeController slime)
    {
        if (slime.isAbilitylessClone)
        {
            return 1;
        }
        return Mathf.Clamp(Settings.Get().NumberOfAbilities, 1, 3);
    }

    /// <summary>
    /// Returns the button that fires the given slot, or -1 when none is down. With one slot, slot 0
    /// answers to any of the three buttons, and the lowest one held wins. With two slots, slot 1
    /// answers to button 2 first and then to button 1.
    /// </summary>
    private static int pressed(Player player, int limit, int index)
    {
        if (limit == 1 && index == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                if (player.AbilityButtonIsDown(i))
                {
                    return i;
                }
            }
            return -1;
        }
        if (limit == 2 && index == 1)
        {
            if (player.AbilityButtonIsDown(2))
            {
                return 2;
            }
            if (!player.AbilityButtonIsDown(1))
            {
                return -1;
            }
            return 1;
        }
        if (!player.AbilityButtonIsDown(index))
        {
            return -1;
        }
        return index;
    }

    public static bool buttonDown(Player player, int index, SlimeController slime)
    {
        return pressed(player, cap(slime), index) >= 0;
    }

    public static int usedButton(SlimeController slime, int index)
    {
        // Falls back to the slot's own index when no mapped button is held, so callers always get
        // a valid button.
        int found = pressed(PlayerHandler.Get().GetPlayer(slime.playerNumber), cap(slime), index);
        if (found < 0)
        {
            return index;
        }
        return found;
    }

    // With fewer than three abilities, the last slot's indicator trades places with the third,
    // sprite and visibility included.
    public static void arrange(SlimeController slime)
    {
        if (slime == null || arranged.TryGetValue(slime, out _))
        {
            return;
        }
        arranged.Add(slime, new object());
        int limit = cap(slime);
        AbilityReadyIndicator[] indicators = slime.AbilityReadyIndicators;
        if (limit < 3 && indicators != null && indicators.Length == 3)
        {
            // With one slot, indicators 0 and 2 trade places; with two slots, 1 and 2 do.
            swap(indicators, limit == 1 ? 0 : 1, 2);
        }
    }

    private static void swap(AbilityReadyIndicator[] indicators, int first, int second)
    {
        AbilityReadyIndicator a = indicators[first];
        AbilityReadyIndicator b = indicators[second];
        if (a == null || b == null)
        {
            return;
        }
        // Sprites and visibility are read before anything changes, because each object then takes
        // on the other's former state.
        Sprite aSprite = a.GetPrimarySprite();
        Sprite bSprite = b.GetPrimarySprite();
        bool aShown = a.gameObject.activeSelf;
        bool bShown = b.gameObject.activeSelf;
        indicators[first] = b;
        indicators[second] = a;
        b.gameObject.SetActive(aShown);
        a.gameObject.SetActive(bShown);
        if (aSprite != null)
        {
            b.SetSprite(aSprite, true);
        }
        if (bSprite != null)
        {
            a.SetSprite(bSprite, true);
        }
        // Only an indicator that ends up visible gets its transform snapped into place.
        if (aShown)
        {
            b.InstantlySyncTransform();
        }
        if (bShown)
        {
            a.InstantlySyncTransform();
        }
    }
}
