/*
 * A first prefix on SpawnPlayers rolls the round and its sudden death time before the other spawn
 * prefixes read them. Two Harmony prefixes call Round.end just before a win or draw is declared.
 * This stops abilityCount overriding the game's count while the round's other rolls remain live.
 */
using HarmonyLib;

namespace SuperBoplBattle
{
    // Each round starts with its rolls, ahead of every other SpawnPlayers prefix.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.SpawnPlayers))]
    public static class RoundStartPatch
    {
        [HarmonyPriority(Priority.First)]
        static void Prefix(GameSessionHandler __instance)
        {
            Round.roll(__instance);
            SuddenDeath.apply(__instance);
        }
    }

    // A won game ends the round's rolls.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.WinGame))]
    public static class RoundWinPatch
    {
        static void Prefix()
        {
            Round.end();
        }
    }

    // A draw ends the round too.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.DeclareGameUndecided))]
    public static class RoundUndecidedPatch
    {
        static void Prefix()
        {
            Round.end();
        }
    }
}
