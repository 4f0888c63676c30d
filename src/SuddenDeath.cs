/*
 * The sudden death time. init binds [Match] SuddenDeathSeconds: -1 is off, -2 the game's normal
 * time, any other value seconds. apply runs at each round start after Round.roll and gives the
 * game's session handler this round's time, rolled between the randomizer's bounds when that is
 * on. SuddenDeathTimer shows the time left at the top of the screen in sim time, red for the last
 * ten seconds and fading once sudden death starts, or the time passed when Expose time is off.
 */
using BepInEx.Configuration;
using BoplFixedMath;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace SuperBoplBattle
{
    public static class SuddenDeath
    {
        public const double off = -1;
        public const double normal = -2;
        /// <summary>
        /// The game's own time before sudden death, the mark on the track.
        /// </summary>
        public const int normalSeconds = 60;
        public static ConfigEntry<double> timeEntry;
        /// <summary>
        /// This round's time in seconds, negative when the round has no sudden death; the sim
        /// time it started at.
        /// </summary>
        public static double seconds = off;
        public static double startTime;

        public static void init(ConfigFile config)
        {
            timeEntry = config.Bind("Match", "SuddenDeathSeconds", normal,
                "Seconds before sudden death. -1 is off, -2 the game's normal time.");
        }

        public static double selected
        {
            get { return timeEntry.Value; }
            set { timeEntry.Value = value; }
        }

        public static int[] stops()
        {
            return new[] { 15, 30, 45, normalSeconds, 90, 120, 180, 240, 300 };
        }

        /// <summary>
        /// A modded round takes the rolled or chosen time; any other keeps the game's own.
        /// </summary>
        public static void apply(GameSessionHandler handler)
        {
            double time = !Round.modded ? normal : Rando.suddenOn.Value ? Round.roll(Rando.suddenMin.Value, Rando.suddenMax.Value) : selected;
            if (time != normal) { handler.TimeBeforeSuddenDeath = time < 0 ? (Fix)(-1L) : (Fix)time; }
            seconds = (double)handler.TimeBeforeSuddenDeath;
            startTime = (double)Updater.SimTimeSinceLevelLoaded;
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.UpdateSim))]
    public static class SuddenDeathTimer
    {
        const double warnSeconds = 10;
        const double fadeSeconds = 2;

        static GameObject root;
        static TextMeshProUGUI text;

        static void Postfix(GameSessionHandler __instance, bool ___gameInProgress)
        {
            if (!Features.suddenTimer.Value || !___gameInProgress || Round.current != __instance || SuddenDeath.seconds < 0)
            {
                if (root != null) { Object.Destroy(root); }
                root = null;
                return;
            }
            if (root == null) { build(); }
            double elapsed = (double)Updater.SimTimeSinceLevelLoaded - SuddenDeath.startTime;
            if (!Round.exposeTime)
            {
                text.text = clock(elapsed);
                return;
            }
            double left = SuddenDeath.seconds - elapsed;
            text.text = clock(System.Math.Max(0, left));
            text.color = left <= warnSeconds ? Color.red : Color.white;
            root.GetComponent<CanvasGroup>().alpha = Mathf.Clamp01((float)(1 + left / fadeSeconds));
        }

        /// <summary>
        /// Whole seconds, rounded up while counting down, as m:ss.
        /// </summary>
        static string clock(double time)
        {
            int whole = (int)System.Math.Ceiling(time - 1e-9);
            return whole / 60 + ":" + (whole % 60).ToString("00");
        }

        static void build()
        {
            UiKit.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
            root = UiKit.overlay("SuperBoplBattleSuddenDeath", 500);
            text = UiKit.label(root.transform, "", 48, Color.white, TextAlignmentOptions.Top);
            text.rectTransform.anchorMin = text.rectTransform.anchorMax = text.rectTransform.pivot = new Vector2(0.5f, 1);
            text.rectTransform.anchoredPosition = new Vector2(0, -16);
            text.rectTransform.sizeDelta = new Vector2(300, 60);
        }
    }
}
