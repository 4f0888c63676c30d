/*
 * Makes a round a draw when the winning team is wiped out before the score screen. Polling around
 * each simulation step stores the sim time at which each player is first seen dead, and a Kill
 * prefix catches a winner's last body between polls. After WinGame captures the winning team,
 * check awards a win to every other team that died within the window before the last death. The
 * score screen runs a final check and clears the pending winner, and level Awake wipes all state.
 */
namespace SuperBoplBattle;

using System.Collections.Generic;
using HarmonyLib;
using BoplFixedMath;

public static class FairDraw {
    const int none = -1;

    static readonly Dictionary<Player, Fix> deaths = new Dictionary<Player, Fix>();
    static readonly Dictionary<Player, int> bodies = new Dictionary<Player, int>();
    /// <summary>
    /// Only players seen alive at least once can get a death time, so players who never appeared in
    /// the level never count as dead.
    /// </summary>
    static readonly HashSet<Player> spawned = new HashSet<Player>();

    static int winner = none;
    static Fix window;

    static bool active => Features.fairDraw.Value && Round.modded
        && PlayerHandler.Get().NumberOfPlayers() > 1;

    static void record()
    {
        foreach (Player player in PlayerHandler.Get().PlayerList()) {
            if (player.IsAlive) {
                spawned.Add(player);
            }
            else if (spawned.Contains(player) && !deaths.ContainsKey(player)) {
                died(player);
            }
        }
    }

    static void died(Player player)
    {
        // Callers check ContainsKey first, so the earliest observed death time is the one kept.
        deaths[player] = Updater.SimTimeSinceLevelLoaded;
    }

    static void check()
    {
        if (winner == none) {
            return;
        }
        record();

        List<Player> players = PlayerHandler.Get().PlayerList();
        foreach (Player player in players) {
            if (player.Team == winner && !deaths.ContainsKey(player)) {
                return; // not the last death yet
            }
        }

        Fix last = Fix.Zero;
        foreach (var pair in deaths) {
            if (pair.Value > last) {
                last = pair.Value;
            }
        }

        // Example with a window of 2: deaths at 10 and 11.5 on two losing teams and at 12 on the
        // winning team give last 12, so every team with a death at or after 10 shares the win.
        HashSet<int> shared = new HashSet<int>();
        foreach (var pair in deaths) {
            if (pair.Value >= last - window) {
                shared.Add(pair.Key.Team);
            }
        }

        foreach (Player player in players) {
            if (player.Team != winner && shared.Contains(player.Team)) {
                player.WinAGame();
            }
        }

        // Clearing the winner means the award happens at most once per win.
        winner = none;
    }

    [HarmonyPatch(typeof(GameSessionHandler), "Awake")]
    public static class Start {
        [HarmonyPrefix]
        static void prefix()
        {
            deaths.Clear();
            bodies.Clear();
            spawned.Clear();
            winner = none;
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), "UpdateSim")]
    public static class Watch {
        [HarmonyPrefix]
        static void prefix()
        {
            record();
        }

        [HarmonyPostfix]
        static void postfix()
        {
            check();
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), "WinGame")]
    public static class Win {
        [HarmonyPrefix]
        static void prefix(int __0, Fix ___DelayBeforeNextLevelInput)
        {
            winner = none;

            if (!active) {
                return;
            }

            record();
            winner = __0;
            window = ___DelayBeforeNextLevelInput - (Fix)2L;

            bodies.Clear();
            foreach (Player player in PlayerHandler.Get().PlayerList()) {
                if (player.Team == winner && player.IsAlive) {
                    // Snapshot of the player's remaining bodies, which the Kill prefix counts
                    // down.
                    bodies[player] = player.playersAndClonesStillAlive;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Player), "Kill")]
    public static class WinnerDeath {
        [HarmonyPrefix]
        static void prefix(Player __instance)
        {
            if (winner == none || !__instance.WonThisRound ||
                !bodies.TryGetValue(__instance, out int left)) {
                return;
            }

            left--;
            bodies[__instance] = left;
            // Reaching zero marks the winner dead at once, even if IsAlive polling would only
            // notice later.
            if (left <= 0 && !deaths.ContainsKey(__instance)) {
                died(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), "ActivateWinnerTriangle")]
    public static class ScoreScreen {
        [HarmonyPrefix]
        static void prefix()
        {
            // If the winning team is not fully dead by now, check returns early, and clearing the
            // winner below then rules out a draw.
            check();
            winner = none;
        }
    }
}
