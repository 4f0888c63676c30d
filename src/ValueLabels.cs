/*
 * Floating labels for values rolled on each use: show builds a small always-on-top Canvas at the
 * player's slime, one line per value, and the Fade on it sets its alpha each frame and destroys it
 * once faded. Timing uses unscaled time like RollDisplay, so labels still fade while
 * Time.timeScale is zero. show runs inside simulation patches, so it only reads game objects and
 * draws no random numbers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    // The per-use counterpart of the RollDisplay panel, for the properties it leaves out.
    public static class ValueLabels
    {
        const float holdSeconds = 2f;
        const float fadeSeconds = 1f;

        /// <summary>
        /// values[i] belongs to property + i, since grouped properties are neighbours in
        /// AbilityProperty. Each line reads like a RollDisplay row, for example "Dash length 1.50x".
        /// A player with no slime, or a scene with no camera, shows nothing.
        /// </summary>
        public static void show(int playerId, AbilityProperty property, params double[] values)
        {
            SlimeController slime = null;
            foreach (SlimeController each in Object.FindObjectsOfType<SlimeController>())
                if (each.GetPlayerId() == playerId) { slime = each; break; }
            Camera view = Camera.main;
            if (slime == null || view == null) return;

            string[] lines = new string[values.Length];
            int longest = 0;
            for (int i = 0; i < values.Length; i++)
            {
                PropertySetting setting = AbilitySettings.specific[(int)property + i];
                RollRow row = Round.row(setting.title, setting.min.Value / 10.0, setting.max.Value / 10.0, setting.higherBetter, values[i]);
                lines[i] = row.text;
                longest = Mathf.Max(longest, row.length);
            }

            GameObject root = UiKit.overlay("SuperBoplBattleValues", 500);

            // The box's bottom centre sits on the slime's screen point and the box is lifted 60
            // above it. An overlay canvas's world space is screen pixels, so position takes the
            // screen point's x and y as they are. The sizes follow RollDisplay at a smaller text:
            // 15 per character plus 32, and 32 per line plus 12.
            RectTransform box = UiKit.rect("Box", root.transform);
            box.anchorMin = box.anchorMax = Vector2.zero;
            box.pivot = new Vector2(0.5f, 0);
            box.sizeDelta = new Vector2(32 + 15 * longest, 12 + 32 * lines.Length);
            Vector3 point = view.WorldToScreenPoint(slime.transform.position);
            box.position = new Vector3(point.x, point.y, 0);
            box.anchoredPosition += new Vector2(0, 60);
            UiKit.fill(box, new Color(0.03f, 0.1f, 0.2f, 0.55f), 16);

            for (int i = 0; i < lines.Length; i++)
            {
                TextMeshProUGUI line = UiKit.label(box, lines[i], 24, Color.white, TextAlignmentOptions.Center);
                line.richText = true;
                line.rectTransform.anchorMin = new Vector2(0, 1);
                line.rectTransform.anchorMax = new Vector2(1, 1);
                line.rectTransform.pivot = new Vector2(0.5f, 1);
                line.rectTransform.anchoredPosition = new Vector2(0, -6 - 32 * i);
                line.rectTransform.sizeDelta = new Vector2(-16, 30);
            }

            Fade fade = root.AddComponent<Fade>();
            fade.group = root.GetComponent<CanvasGroup>();
            fade.startTime = Time.unscaledTime;
        }

        // Holds the label fully visible, then fades it out and destroys it.
        class Fade : MonoBehaviour
        {
            public CanvasGroup group;
            public float startTime;

            void Update()
            {
                float elapsed = Time.unscaledTime - startTime;
                if (elapsed >= holdSeconds + fadeSeconds) { Destroy(gameObject); return; }
                group.alpha = Mathf.Clamp01(1 - (elapsed - holdSeconds) / fadeSeconds);
            }
        }
    }
}
