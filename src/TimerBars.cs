/*
 * The display timers. After every UpdateSim it looks at the ability each slime is in and, while a
 * rock, a beam or a time stop (its wind-up, then its own length) runs, keeps a bar under that
 * slime on one always-on-top Canvas. The times are read from the fields the value patches already
 * scale (RockStart, BeamValues, CastCharge), so a changed duration shows. A bar whose timer ended
 * is destroyed, and so is every bar while the switch is off or with no camera; a scene change
 * takes the canvas and its bars with it.
 */
using System.Collections.Generic;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    // A bar per slime whose width is the part of the time left, shrinking to its middle, coloured
    // along RollColors' scale from red at the start to cyan at the end.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.UpdateSim))]
    public static class TimerBars
    {
        // A full bar and its gap under the slime's point, in the canvas's 1920x1080 units.
        const float width = 100f;
        const float height = 10f;
        const float below = 50f;

        static readonly AccessTools.FieldRef<SlimeController, AbilityMonoBehaviour> activeAbility =
            AccessTools.FieldRefAccess<SlimeController, AbilityMonoBehaviour>("activeAbility");

        static GameObject root;
        static readonly Dictionary<SlimeController, RectTransform> bars = new Dictionary<SlimeController, RectTransform>();

        static void Postfix(SlimeController[] ___slimeControllers)
        {
            // A scene change destroyed the canvas together with its bars.
            if (root == null) bars.Clear();
            Camera view = Camera.main;
            HashSet<SlimeController> running = new HashSet<SlimeController>();
            if (Features.displayTimers.Value && view != null)
            {
                foreach (SlimeController slime in ___slimeControllers)
                {
                    if (slime == null || !slime.gameObject.activeInHierarchy) continue;
                    AbilityMonoBehaviour ability = activeAbility(slime);
                    if (ability == null || !timeLeft(ability, out float left)) continue;
                    running.Add(slime);
                    show(slime, view, left);
                }
            }
            foreach (SlimeController slime in new List<SlimeController>(bars.Keys))
            {
                if (running.Contains(slime)) continue;
                Object.Destroy(bars[slime].gameObject);
                bars.Remove(slime);
            }
        }

        /// <summary>
        /// The part of the ability's timer still to run, 1 at its start and 0 at its end; false
        /// when none of the timed abilities runs on it.
        /// </summary>
        static bool timeLeft(AbilityMonoBehaviour ability, out float left)
        {
            BounceBall rock = ability.GetComponent<BounceBall>();
            if (rock != null) return part(rock.time, rock.maxDuration, out left);
            Beam beam = ability.GetComponent<Beam>();
            if (beam != null) return part(beam.time, beam.maxTime, out left);
            CastSpell spell = ability.GetComponent<CastSpell>();
            if (spell != null) return part(spell.time, AbilitySettings.castTime(spell), out left) || part(spell.spellTime, spell.spellDuration, out left);
            left = 0;
            return false;
        }

        // For example, 1 s into a 4 s rock leaves 0.75. A length of 0 gives no bar.
        static bool part(Fix time, Fix length, out float left)
        {
            left = 1 - (float)time / (float)length;
            return left > 0;
        }

        static void show(SlimeController slime, Camera view, float left)
        {
            if (root == null) root = UiKit.overlay("SuperBoplBattleTimers", 500);
            if (!bars.TryGetValue(slime, out RectTransform bar))
            {
                bar = UiKit.rect("Timer", root.transform);
                bar.anchorMin = bar.anchorMax = Vector2.zero;
                bar.pivot = new Vector2(0.5f, 1);
                UiKit.fill(bar, Color.white, 5);
                bars[slime] = bar;
            }
            // The pivot's middle stays on the slime's point, so the bar shrinks to its middle.
            bar.sizeDelta = new Vector2(width * left, height);
            bar.GetComponent<Image>().color = RollColors.at(left);
            // An overlay canvas's world space is screen pixels; the gap is then added in canvas
            // units, like ValueLabels.
            bar.position = view.WorldToScreenPoint(slime.transform.position);
            bar.anchoredPosition += new Vector2(0, -below);
        }
    }
}
