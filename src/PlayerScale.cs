/*
 * Resizes players at spawn from each player's round scale amount. The size of one grow or one
 * shrink hit is found by summing the scale curves of loaded `ShootScaleChange` prefabs. The
 * amount's magnitude, divided by ten, multiplies that hit. The search runs at most three times,
 * and the result is kept in static fields for later spawns.
 */
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle
{
    [HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
    public static class PlayerScale
    {
        static readonly Fix smallest = (Fix)0.1;
        static Fix growHit = Fix.Zero;
        static Fix shrinkHit = Fix.Zero;
        static bool found = false;
        static int attempts = 0;

        /// <summary>
        /// Adds curve value times multiplier at every fixed step from 0 through the duration; the
        /// sign of the sum tells grow from shrink, and a non-positive step returns zero.
        /// </summary>
        static Fix hit(ScaleChanger changer)
        {
            Fix duration = Tools.Duration(changer.scaleAnimation);
            Fix dt = Updater.standardFixedDeltaTime;
            if (dt <= Fix.Zero) return Fix.Zero;
            Fix sum = Fix.Zero;
            Fix t = Fix.Zero;
            while (t <= duration)
            {
                sum = sum + changer.scaleAnimation.Evaluate(t) * changer.PlayerMultiplier;
                t = t + dt;
            }
            return sum;
        }

        static void look()
        {
            attempts = attempts + 1;
            foreach (var changer in Resources.FindObjectsOfTypeAll<ShootScaleChange>())
            {
                var prefab = changer.ScaleChangerPrefab;
                if (prefab == null || prefab.scaleAnimation == null) continue;
                Fix hitSum = hit(prefab);
                if (hitSum > Fix.Zero) growHit = hitSum;
                else if (hitSum < Fix.Zero) shrinkHit = hitSum;
            }
            // Needs both signs found. Logging happens once, because `look` is not called again
            // after success or a third attempt.
            found = growHit > Fix.Zero && shrinkHit < Fix.Zero;
            if (found || attempts >= 3)
                Plugin.log.LogInfo("Player ray hits: grow " + ((float)growHit) + ", shrink " + ((float)shrinkHit));
        }

        [HarmonyPostfix]
        static void postfix()
        {
            if (!Round.modded) return;
            foreach (var player in PlayerHandler.Get().PlayerList())
            {
                double amount = Round.playerScale(player.Id);
                // Zero leaves the player's current scale untouched.
                if (amount == 0) continue;
                if (!found && attempts < 3) look();
                Fix hitEffect = amount > 0 ? growHit : shrinkHit;
                // Example: amount 5 with growHit 0.4 gives 1 + 0.4 × 0.5 = 1.2. Amount -20 with
                // shrinkHit -0.3 gives 0.4. With no hit found the effect is zero and the scale
                // stays 1.
                Fix scale = Fix.One + hitEffect * (Fix)(System.Math.Abs(amount) / 10d);
                player.Scale = scale < smallest ? smallest : scale;
            }
        }
    }
}
