/*
 * Scales ability wind-ups and cast charges by a cast multiplier, the product of
 * Round.castMultiplier and the ability's own Round.ownCast. A prefix on SpriteAnimator's frame
 * step decides how many frames a wind-up animation advances on each call, and a prefix on
 * CastSpell's update rescales its cast time from the value it first saw. Both keep per-instance
 * state in ConditionalWeakTables, so entries go away with their objects.
 */
namespace SuperBoplBattle;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

// A faster cast-up plays its wind-up sooner rather than at the game's pace: the frames
// advance in inverse proportion to the multiplier, so the sped-up cast lands the same
// outcome as the full one, readied sooner.
[HarmonyPatch(typeof(SpriteAnimator), "loopedAnimation")]
public static class CastAnimation
{
	// the stepped inner advances run through here again, so their own passes must not
	// step either.
	static bool stepping;

	// the smallest multiplier the advance is divided by, so a near-zero multiplier
	// does not play an unbounded number of frames at once.
	const double fastest = 0.02;

	// the animators and the abilities they drive, with the wind-up animations folded
	// in beside them.
	static readonly ConditionalWeakTable<SpriteAnimator, State> states = new();

	// the game's private step: advance one frame and play anything that frame fires.
	static readonly Action<SpriteAnimator> step = (Action<SpriteAnimator>)Delegate.CreateDelegate(
		typeof(Action<SpriteAnimator>), AccessTools.Method(typeof(SpriteAnimator), "loopedAnimation"));

	/// <summary>
	/// One per animator, built on its first step and kept for its lifetime.
	/// </summary>
	class State
	{
		// the ability whose cast speed applies.
		public AbilityMonoBehaviour ability;
		// the wind-up animations, from AbilitySettings.windupOf.
		public HashSet<SpriteFrame[]> windup;
		// the fraction of a frame the faster cast has earned but not yet played.
		public double carry;
	}

	[HarmonyPrefix]
	static bool prefix(SpriteAnimator __instance)
	{
		// Steps made from inside this prefix skip the scaling and run as plain frames.
		if (stepping) return true;
		if (!states.TryGetValue(__instance, out State state)) {
			state = new() { ability =
				__instance.GetComponent<AbilityMonoBehaviour>(),
				windup = new(AbilitySettings.windupOf(__instance.gameObject)) };
			states.Add(__instance, state);
		}
		// only the wind-up speeds up; every other animation advances as it was.
		if (state.ability == null || !state.windup.Contains(__instance.GetCurrentAnimation())) {
			// Dropping the carry here keeps a leftover fraction from one wind-up out of the next
			// one.
			state.carry = 0;
			return true;
		}
		var dilation = Round.castMultiplier * Round.ownCast(state.ability);
		if (dilation == 1) return true;          // the cast keeps its own pace
		// A multiplier of 0.5 adds 2 per call, so two frames play: one in the loop below and one
		// by the original method; a multiplier of 2 adds 0.5, so calls alternate between skipping
		// and playing one frame.
		state.carry += 1 / Math.Max(dilation, fastest);
		var frames = (int) state.carry;          // whole frames to play this advance
		state.carry -= frames;
		if (frames == 0) return false;           // the frame is not due yet
		stepping = true;
		try {
			// The loop plays frames - 1 steps itself, because returning true lets the original
			// method play the last one.
			for (var i = 1; i < frames; i++) {
				step(__instance);
				// once the wind-up ends, the rest plays at its own pace.
				if (!state.windup.Contains(__instance.GetCurrentAnimation())) return false;
			}
		} finally {
			// The finally clears stepping even if a step throws or the loop returns early.
			stepping = false;
		}
		return true;
	}
}

// The cast's charge time scales with the same multiplier, from the game's own value.
[HarmonyPatch(typeof(CastSpell), "UpdateSim")]
public static class CastCharge
{
	// the game's own charge value, which the charge is scaled from.
	static readonly ConditionalWeakTable<CastSpell, Original> originals = new();

	class Original
	{
		public BoplFixedMath.Fix value;
	}

	[HarmonyPrefix]
	static void prefix(CastSpell __instance, ref BoplFixedMath.Fix ___castTime)
	{
		// The cast time is captured on the first update and each later update scales that captured
		// value, so repeated updates never compound the multiplier.
		if (!originals.TryGetValue(__instance, out Original original)) {
			original = new() { value = ___castTime };
			originals.Add(__instance, original);
		}
		var dilation = Round.castMultiplier * Round.ownCast(__instance.GetComponent<AbilityMonoBehaviour>());
		// A multiplier of 0.5 halves the stored charge time and 2 doubles it; a multiplier of
		// exactly 1 restores the captured value.
		___castTime = dilation == 1 ? original.value : original.value * (BoplFixedMath.Fix) dilation;
		// the charge never drops to zero or below.
		if (___castTime <= BoplFixedMath.Fix.Zero) ___castTime = (BoplFixedMath.Fix) 0.001;
	}
}
