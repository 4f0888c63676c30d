/*
 * Runs after every UpdateSim and decides whether the panel should exist, builds it once per round
 * through build, and sets its alpha each tick. root, group, shownFor and startTime carry that
 * state from tick to tick. Timing uses unscaled time, so the hold and the fade still advance while
 * Time.timeScale is zero.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    // A small panel in the bottom left listing the round's rolled values, held for the first
    // five seconds of a round and faded out over the next two.
    //
    // Built once per round the first time UpdateSim runs for it, and destroyed once faded or
    // when the round is no longer the rolled one. It is a plain always-on-top Canvas.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.UpdateSim))]
    public static class RollDisplay
    {
        const float holdSeconds = 5f;
        const float fadeSeconds = 2f;

        static GameObject root;
        static CanvasGroup group;
        /// <summary>
        /// The handler the panel was last built for. It stops a rebuild within the same round after
        /// the panel fades or when build found nothing to show.
        /// </summary>
        static GameSessionHandler shownFor;
        static float startTime;

        static void Postfix(GameSessionHandler __instance, bool ___gameInProgress)
        {
            // Turning the display off, the round ending, or a new handler tears down any panel
            // still up.
            if (!Rando.display.Value || !___gameInProgress || Round.current != __instance)
            {
                if (root != null) Object.Destroy(root);
                root = null;
                return;
            }
            if (root == null)
            {
                if (shownFor == __instance) return;
                // The build needs the language's font, so it waits until both settings and
                // localization exist. shownFor is not set yet, so the next tick tries again.
                if (Settings.Get() == null || LocalizedText.localizationTable == null) return;
                // This is set before build, so a round with no rows is not retried on every tick.
                shownFor = __instance;
                if (!build()) return;
                startTime = Time.unscaledTime;
            }

            float elapsed = Time.unscaledTime - startTime;
            if (elapsed >= holdSeconds + fadeSeconds)
            {
                Object.Destroy(root);
                root = null;
                return;
            }
            // For example, an elapsed time of 6s gives 1 - (6 - 5) / 2 = 0.5. Before 5s the value
            // is above 1, and the clamp holds it at fully visible.
            group.alpha = Mathf.Clamp01(1 - (elapsed - holdSeconds) / fadeSeconds);
        }

        static bool build()
        {
            UiKit.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
            System.Collections.Generic.List<RollRow> rows = Round.rolledRows();
            // With no rows, root stays null and shownFor blocks retries, so nothing is shown this
            // round.
            if (rows.Count == 0) return false;

            int longest = 0;
            foreach (RollRow line in rows) longest = Mathf.Max(longest, line.length);

            // Leaves clicks and input to whatever lies underneath the panel.
            root = UiKit.overlay("SuperBoplBattleRolls", 500);
            group = root.GetComponent<CanvasGroup>();

            // Sized to the widest row.
            RectTransform box = UiKit.rect("Box", root.transform);
            box.pivot = box.anchorMin = box.anchorMax = Vector2.zero;
            box.anchoredPosition = new Vector2(24, 24);
            // The width allows 19 per character plus 48 of padding, so 20 characters give 428,
            // kept within 300 to 900. The height allows 40 per row plus 20, so 3 rows give 140.
            box.sizeDelta = new Vector2(Mathf.Clamp(48 + 19 * longest, 300, 900), 20 + 40 * rows.Count);
            UiKit.fill(box, new Color(0.03f, 0.1f, 0.2f, 0.55f), 24);

            for (int i = 0; i < rows.Count; i++)
            {
                TextMeshProUGUI line = UiKit.label(box, rows[i].text, 30, Color.white, TextAlignmentOptions.Left);
                line.richText = true;
                UiKit.fit(line, 16, 30);
                line.rectTransform.anchorMin = new Vector2(0, 1);
                line.rectTransform.anchorMax = new Vector2(1, 1);
                line.rectTransform.pivot = new Vector2(0.5f, 1);
                // Rows stack down from the top in steps of 40. Each is 36 tall, and the -32 width
                // against the stretched anchors insets it by 16 on each side.
                line.rectTransform.anchoredPosition = new Vector2(0, -12 - 40 * i);
                line.rectTransform.sizeDelta = new Vector2(-32, 36);
            }
            return true;
        }
    }
}
