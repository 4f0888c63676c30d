/*
 * The leave menu of local games, hosted next to SettingsMenu. show opens it over a round (match
 * mode, through the prefix on the game's own pause) or over the score screen (score mode, from
 * ScoreInput.update). Each listed player confirms leaving with their leave button; once all have,
 * it closes and the game leaves the match. A start press resumes. A button already held when the
 * menu opened counts only once it has been let go. In match mode the round is paused the way the
 * settings overlay pauses it, and player input is handed back the same way after closing.
 */
using HarmonyLib;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    public class PauseMenu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; show does nothing until a component has woken.
        /// </summary>
        static PauseMenu instance;
        static int closedFrame = -1;

        public static bool open { get; private set; }

        /// <summary>
        /// True for the rest of the frame in which the menu closed, so the closing press still
        /// counts as blocked that frame.
        /// </summary>
        public static bool closedNow
        {
            get { return closedFrame == Time.frameCount; }
        }

        PauseMode mode;
        GameObject root;
        /// <summary>
        /// The players listed when the menu opened, with their status texts in the same order.
        /// </summary>
        readonly List<Player> players = new List<Player>();
        readonly List<TextMeshProUGUI> states = new List<TextMeshProUGUI>();
        readonly HashSet<Player> confirmed = new HashSet<Player>();
        /// <summary>
        /// Players whose leave or start button has been seen up since the menu opened.
        /// </summary>
        readonly HashSet<Player> leaveArmed = new HashSet<Player>();
        readonly HashSet<Player> startArmed = new HashSet<Player>();
        /// <summary>
        /// The overlay on the same host, which holds players off input and hands it back.
        /// </summary>
        SettingsMenu overlay;

        void Awake()
        {
            instance = this;
            overlay = GetComponent<SettingsMenu>();
        }

        // Never opens beside the settings overlay.
        public static void show(PauseMode how)
        {
            if (instance == null || open || SettingsMenu.blocking) return;
            instance.mode = how;
            open = true;
            instance.players.Clear();
            instance.players.AddRange(PlayerHandler.Get().PlayerList());
            instance.confirmed.Clear();
            instance.leaveArmed.Clear();
            instance.startArmed.Clear();
            if (how == PauseMode.match) instance.pauseRound();
            instance.build();
        }

        void Update()
        {
            if (!open) return;
            // Raw reads: ScoreInput filters them only inside the score list's LateUpdate.
            for (int i = 0; i < players.Count; i++)
            {
                Player player = players[i];
                bool leave = ScoreInput.leaveDown(player), start = player.StartButton_isDown_RAW();
                if (start && startArmed.Contains(player))
                {
                    close();
                    return;
                }
                if (leave && leaveArmed.Contains(player) && confirmed.Add(player))
                {
                    states[i].text = "Leaving";
                    states[i].color = UiKit.green;
                }
                if (!leave) leaveArmed.Add(player);
                if (!start) startArmed.Add(player);
            }
            if (confirmed.Count < players.Count) return;
            close();
            overlay.releaseInputs();
            GameSessionHandler.LeaveGame();
        }

        void close()
        {
            open = false;
            closedFrame = Time.frameCount;
            Destroy(root);
            if (mode == PauseMode.match) Time.timeScale = 1f;
            // Held leave and start buttons must be let go before the score screen takes them.
            ScoreInput.disarm();
        }

        // Pauses as SettingsMenu.pauseRound does, without its pending settings; the overlay
        // hands the inputs back once the menu has closed.
        void pauseRound()
        {
            overlay.holdInputs();
            Time.timeScale = 0f;
            InputUpdater.PauseAllRumble();
        }

        // A dimmed screen under a panel with a title, one row per player and a hint line.
        void build()
        {
            UiKit.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
            root = UiKit.overlay("SuperBoplBattlePause", 1000);
            root.transform.SetParent(transform, false);
            RectTransform shade = UiKit.rect("Shade", root.transform);
            UiKit.stretch(shade);
            UiKit.fill(shade, new Color(0, 0, 0, 0.4f));
            Image inner;
            RectTransform panel = UiKit.frame(root.transform, "Panel", UiKit.panelFill, 8f, out inner, 40, 32);
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0.5f, 0.5f);
            // 104 above the rows, 56 per row, then the 36 pixel hint and a 44 pixel margin.
            panel.sizeDelta = new Vector2(640, 184 + 56 * players.Count);
            RectTransform body = inner.rectTransform;
            TextMeshProUGUI title = UiKit.label(body, mode == PauseMode.match ? "Paused" : "Leave match?", 44, UiKit.yellow, TextAlignmentOptions.Center);
            strip(title.rectTransform, 28, 56);
            states.Clear();
            for (int i = 0; i < players.Count; i++)
            {
                RectTransform row = UiKit.rect("Player" + players[i].Id, body);
                strip(row, 104 + 56 * i, 48);
                TextMeshProUGUI name = UiKit.label(row, "Player " + players[i].Id, 30, Color.white, TextAlignmentOptions.MidlineLeft);
                UiKit.stretch(name.rectTransform);
                TextMeshProUGUI state = UiKit.label(row, "Press leave", 30, UiKit.pillFill, TextAlignmentOptions.MidlineRight);
                UiKit.stretch(state.rectTransform);
                states.Add(state);
            }
            TextMeshProUGUI hint = UiKit.label(body, "Everyone presses leave to quit, start resumes", 22, UiKit.border, TextAlignmentOptions.Center);
            UiKit.fit(hint, 14, 22);
            strip(hint.rectTransform, 120 + 56 * players.Count, 36);
        }

        // Anchors a line across the panel, top pixels down, inset 48 on each side.
        static void strip(RectTransform line, float top, float height)
        {
            line.anchorMin = new Vector2(0, 1);
            line.anchorMax = new Vector2(1, 1);
            line.pivot = new Vector2(0.5f, 1);
            line.anchoredPosition = new Vector2(0, -top);
            line.sizeDelta = new Vector2(-96, height);
        }

        // In a local game with the menu on, the game's own pause press opens this menu instead.
        // A press in the frame the menu closed, or while the overlay is up, opens nothing.
        [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.PauseGame))]
        public static class GamePause
        {
            static bool Prefix()
            {
                if (!ScoreInput.menuOn) return true;
                if (!closedNow) show(PauseMode.match);
                return false;
            }
        }
    }
}
