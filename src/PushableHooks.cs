/*
 * Harmony hooks that feed the Pushable helper. Every revive indicator is registered with
 * Pushable.track when it wakes. Each shockwave activation passes Pushable.push its position, its
 * radius times its scale, its force, its scale and its every-frame flag. Pushable.waving is held
 * true only while Shockwave.UpdateHitObjects runs.
 */
using UnityEngine;
using HarmonyLib;
using BoplFixedMath;

namespace SuperBoplBattle
{
	[HarmonyPatch(typeof(RevivePositionIndicator), "Awake")]
	public static class PushableRevival
	{
		[HarmonyPostfix]
		static void postfix(RevivePositionIndicator __instance)
		{
			Pushable.track(__instance);
		}
	}

	[HarmonyPatch(typeof(Shockwave), "ActivateShockWave")]
	public static class PushableWave
	{
		[HarmonyPrefix]
		static void prefix(FixTransform ___fixTrans, Fix ___radius, Fix ___scale, Fix ___defaultForce, bool ___CallEveryFrame)
		{
			Pushable.push(___fixTrans.position, ___radius * ___scale, ___defaultForce, ___scale, ___CallEveryFrame);
		}
	}

	[HarmonyPatch(typeof(Shockwave), "UpdateHitObjects")]
	public static class PushableFrame
	{
		[HarmonyPrefix]
		static void prefix()
		{
			Pushable.waving = true;
		}

		/// <summary>
		/// A finalizer runs even when UpdateHitObjects throws, so waving is cleared after every
		/// call.
		/// </summary>
		[HarmonyFinalizer]
		static void finalizer()
		{
			Pushable.waving = false;
		}
	}

	[HarmonyPatch(typeof(BlackHole), "AddForce")]
	public static class PushableHoleForce
	{
		[HarmonyPrefix]
		static bool prefix(Vec2 force, ref Vec2 ___velocity)
		{
			// Returning false skips the original AddForce, so Pushable.waved decides whether the
			// black hole's own force step still runs.
			return Pushable.waved(ref ___velocity, force);
		}
	}
}
