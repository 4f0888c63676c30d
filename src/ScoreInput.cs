/*
 * The Frame prefix runs update each frame before the score list's LateUpdate. update marks each
 * player's leave and start buttons as armed once released, may open the pause menu, and works out
 * forceStart. While active, postfixes on the Player raw button reads pass each result through
 * filter, which hides unarmed presses or forces start true. OnEnable records the scene handle and
 * roll count that stale compares against, and showing counts the DelayedActivate waits still
 * running.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SuperBoplBattle
{
    // Filters the score screen's inputs. A leave or start press still held from the round
    // does not count until it has been let go, and with auto continue the next round starts
    // on its own once every local player is done choosing abilities and, online, every other
    // player is ready or has won the round.
    public static class ScoreInput
    {
        /// <summary>
        /// True only between Frame's prefix and its finalizer, so filter changes raw reads only
        /// during the score list's LateUpdate.
        /// </summary>
        public static bool active;
        /// <summary>
        /// Online, the minimum number of seconds between two forced starts.
        /// </summary>
        const float pressGap = 1f;
        static int showing;
        static bool forceStart;

        /// <summary>
        /// Private fields of CharacterStatsList. isLoading is read as a static field, and the two
        /// field refs let Frame write timeSinceDisabled.
        /// </summary>
        static readonly FieldInfo loadingField = AccessTools.Field(typeof(CharacterStatsList), "isLoading");
        static readonly AccessTools.FieldRef<CharacterStatsList, float> shownTime =
            AccessTools.FieldRefAccess<CharacterStatsList, float>("timeSinceDisabled");
        static readonly AccessTools.FieldRef<CharacterStatsList, float> inputDelay =
            AccessTools.FieldRefAccess<CharacterStatsList, float>("TimeBeforeInputsAreAllowed");
        /// <summary>
        /// -1 means no screen has been recorded yet, and stale treats it as current.
        /// </summary>
        static int shownScene = -1;
        static int shownRolls = -1;
        static float pressed = -1f;
        /// <summary>
        /// Maps a player id to whether the button has been seen released since the screen opened.
        /// An id with no entry takes the fallback given at each read.
        /// </summary>
        static readonly Dictionary<int, bool> leaveArmed = new Dictionary<int, bool>();
        static readonly Dictionary<int, bool> startArmed = new Dictionary<int, bool>();

        public static bool local
        {
            get { return !GameLobby.isOnlineGame && !GameLobby.isPlayingAReplay; }
        }

        public static bool loading
        {
            get { return loadingField != null && (bool)loadingField.GetValue(null); }
        }

        // The screen was opened for an earlier roll or another scene.
        public static bool stale
        {
            get
            {
                if (shownRolls >= 0 && shownRolls != Round.rollCount) return true;
                if (shownScene >= 0) return SceneManager.GetActiveScene().handle != shownScene;
                return false;
            }
        }

        static bool continuing
        {
            get { return Features.autoContinue.Value && !GameLobby.isPlayingAReplay; }
        }

        public static bool menuOn
        {
            get { return Features.overwritePause.Value && local; }
        }

        public static bool leaveDown(Player player)
        {
            // && binds before ||, so ability two counts only for players who are not on keyboard
            // and mouse, while select always counts.
            return player.AbilityButton_2_IsDown_RAW() && !player.UsesKeyboardAndMouse || player.SelectButton_isDown_RAW();
        }

        public static bool startDown(Player player)
        {
            return player.StartButton_isDown_RAW() || player.JumpButton_isDown_RAW();
        }

        public static void reset()
        {
            leaveArmed.Clear();
            startArmed.Clear();
        }

        public static void disarm()
        {
            // Every listed player must release both buttons again before they count.
            foreach (Player player in PlayerHandler.Get().PlayerList())
            {
                leaveArmed[player.Id] = false;
                startArmed[player.Id] = false;
            }
        }

        static bool armed(Dictionary<int, bool> map, int id, bool fallback)
        {
            bool value;
            return map.TryGetValue(id, out value) ? value : fallback;
        }

        public static void filter(Player player, bool leave, ref bool result)
        {
            if (!active) return;
            // A forced start turns start and jump reads true even when nothing is pressed. Leave
            // reads are never forced.
            if (!leave && forceStart)
            {
                result = true;
                return;
            }
            if (!result) return;
            if (PauseMenu.open || SettingsMenu.blocking)
            {
                result = false;
                return;
            }
            if (leave)
            {
                // With the menu on, leave never passes here, because update opens the pause menu
                // instead. With fixHeldLeave on, a player with no entry counts as unarmed.
                if (menuOn || Features.fixHeldLeave.Value && !armed(leaveArmed, player.Id, false))
                    result = false;
            }
            else if (menuOn && !armed(startArmed, player.Id, false))
                result = false;
        }

        // Runs before the score screen reads its inputs, while the raw reads still pass.
        public static void update()
        {
            List<Player> players = PlayerHandler.Get().PlayerList();
            foreach (Player player in players)
            {
                // Only a button seen up arms, so a press held from the round stays unarmed until
                // it is let go.
                if (!leaveDown(player)) leaveArmed[player.Id] = true;
                if (!startDown(player)) startArmed[player.Id] = true;
            }
            if (menuOn && !stale && !PauseMenu.open && !PauseMenu.closedNow && !SettingsMenu.blocking
                && GameSession.IsInitialized())
            {
                foreach (Player player in players)
                    if (leaveDown(player) && armed(leaveArmed, player.Id, !Features.fixHeldLeave.Value))
                    {
                        // Opens the menu once, for the first player found pressing leave.
                        PauseMenu.show(PauseMode.score);
                        break;
                    }
            }
            forceStart = ready(players);
            // Stamping the time online makes the next second fail pressGap, so a forced start
            // lasts one frame per second.
            if (forceStart && GameLobby.isOnlineGame)
                pressed = Time.unscaledTime;
            // Set last, so the raw reads above went through unfiltered.
            active = true;
        }

        static bool ready(List<Player> players)
        {
            if (!continuing || loading || stale || showing > 0) return false;
            if (PauseMenu.open || PauseMenu.closedNow || SettingsMenu.blocking) return false;
            bool online = GameLobby.isOnlineGame;
            foreach (Player player in players)
                if ((!online || player.IsLocalPlayer) && player.HasAbilitySelectOpenend)
                    return false;
            if (online)
                return Time.unscaledTime - pressed >= pressGap && othersReady(players);
            return true;
        }

        // Every connection is ready, or belongs to a player who won the round.
        static bool othersReady(List<Player> players)
        {
            SteamManager steam = SteamManager.instance;
            // With no Steam manager or connection list, the lobby never counts as ready.
            if (steam == null || steam.connectedPlayers == null) return false;
            foreach (SteamConnection connection in steam.connectedPlayers)
            {
                if (connection.lobby_isReady) continue;
                bool won = false;
                foreach (Player player in players)
                    if (player.steamId.Value == connection.id.Value)
                        won = player.WonThisRound;
                if (!won) return false;
            }
            return true;
        }

        // With auto continue the screen's buttons stay hidden, and a forced start skips the
        // screen's own input delay.
        [HarmonyPatch(typeof(CharacterStatsList), "LateUpdate")]
        public static class Frame
        {
            static void Prefix(CharacterStatsList __instance, GameObject ___nextLevelRef, GameObject ___changeAbilitiesRef)
            {
                update();
                if (!continuing) return;
                if (forceStart)
                    shownTime(__instance) = Mathf.Max(shownTime(__instance), inputDelay(__instance));
                if (___nextLevelRef != null && ___nextLevelRef.activeSelf)
                    ___nextLevelRef.SetActive(false);
                if (___changeAbilitiesRef != null && ___changeAbilitiesRef.activeSelf)
                    ___changeAbilitiesRef.SetActive(false);
            }

            /// <summary>
            /// Harmony runs finalizers even when LateUpdate throws, so active is always cleared.
            /// </summary>
            static void Finalizer()
            {
                active = false;
            }
        }

        [HarmonyPatch(typeof(CharacterStatsList), "OnEnable")]
        public static class Enable
        {
            static void Prefix()
            {
                // Runs before OnEnable, so any waits started while enabling are counted from zero.
                showing = 0;
            }

            static void Postfix()
            {
                // Clears the armed maps and records the scene and roll count for stale.
                reset();
                shownScene = SceneManager.GetActiveScene().handle;
                shownRolls = Round.rollCount;
            }
        }

        // With auto continue the delayed activation is replaced by a plain wait, counted so
        // the round does not start before it would have ended.
        [HarmonyPatch(typeof(CharacterStatsList), "DelayedActivate")]
        public static class HideButtons
        {
            /// <summary>
            /// __1 is the second argument under Harmony's index naming. Returning false skips the
            /// original, and the replacement waits the same delay without activating the buttons.
            /// </summary>
            static bool Prefix(float __1, ref IEnumerator __result)
            {
                if (!continuing) return true;
                showing++;
                __result = wait(__1);
                return false;
            }

            static IEnumerator wait(float delay)
            {
                yield return new WaitForSeconds(delay);
                showing--;
            }
        }

        [HarmonyPatch(typeof(Player), "StartButton_isDown_RAW")]
        public static class Start
        {
            /// <summary>
            /// Start and jump reads go through filter as starts; select and ability two, below, go
            /// through as leaves.
            /// </summary>
            static void Postfix(Player __instance, ref bool __result)
            {
                filter(__instance, false, ref __result);
            }
        }

        [HarmonyPatch(typeof(Player), "JumpButton_isDown_RAW")]
        public static class Jump
        {
            static void Postfix(Player __instance, ref bool __result)
            {
                filter(__instance, false, ref __result);
            }
        }

        [HarmonyPatch(typeof(Player), "SelectButton_isDown_RAW")]
        public static class Select
        {
            static void Postfix(Player __instance, ref bool __result)
            {
                filter(__instance, true, ref __result);
            }
        }

        [HarmonyPatch(typeof(Player), "AbilityButton_2_IsDown_RAW")]
        public static class AbilityTwo
        {
            static void Postfix(Player __instance, ref bool __result)
            {
                filter(__instance, true, ref __result);
            }
        }
    }
}
