/*
 * Gives each player extra jumps while airborne, by running before the slime's update every frame.
 * A per-player counter is reset whenever the slime is grounded. Each midair jump press then spends
 * one jump and sets the vertical velocity directly. The ground jump is left to the game's own
 * code, so only the jumps beyond the first are handled here.
 */
using System.Collections.Generic;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle;

// Extra jumps in midair, up to the round's jump count less the ground jump. None fires while the
// slime hangs on a rope.
[HarmonyPatch(typeof(SlimeController), "OldUpdate")]
public static class AirJumps
{
    private static readonly AccessTools.FieldRef<PlayerBody, RopeBody> rope =
        AccessTools.FieldRefAccess<PlayerBody, RopeBody>("ropeBody");

    /// <summary>
    /// Midair jumps spent since the player last touched ground, keyed by player id.
    /// </summary>
    private static readonly Dictionary<int, int> used = new Dictionary<int, int>();

    [HarmonyPrefix]
    private static void prefix(SlimeController __instance, PlayerPhysics ___playerPhysics, PlayerBody ___body, bool ___suppressInput)
    {
        int number = __instance.GetPlayerId();
        if (___playerPhysics.IsGrounded())
        {
            used[number] = 0;
            return;
        }
        // On the ground the game does the launching; counts above one add jumps from midair.
        int extra = Round.jumpCount - 1;
        if (extra <= 0 || ___suppressInput || (object)rope(___body) != null)
        {
            return;
        }
        Player player = PlayerHandler.Get().GetPlayer(number);
        if (player == null || !player.jumpButton_PressedThisFrame())
        {
            return;
        }
        // A player with no entry yet reads as 0 jumps spent.
        used.TryGetValue(number, out int count);
        if (count >= extra)
        {
            return;
        }
        used[number] = count + 1;
        // The ease factor is capped at 1 and shrinks the jump when jumpNormalScaleFactor is above
        // 2; a factor of 4 gives 0.5. The strength scales with the square root of the jump
        // multiplier, so a multiplier of 4 doubles the launch speed.
        var ease = Fix.Min(Fix.One, (Fix)2 / ___playerPhysics.jumpNormalScaleFactor);
        var strength = ___playerPhysics.jumpStrength * (Fix)System.Math.Sqrt(Round.jumpMultiplier);
        // Horizontal velocity is kept, and the vertical part is replaced rather than added to.
        ___body.selfImposedVelocity = new Vec2(___body.selfImposedVelocity.x, ease * strength);
        AudioManager.Get().Play("slimeJump" + number);
    }
}
