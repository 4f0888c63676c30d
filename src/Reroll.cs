/*
 * Turns a used ability into a new random one. The EnterAbility postfix replaces an instant ability
 * at once, or queues hookshot and invisibility abilities until they actually fire, and the
 * UpdateSim postfix checks that queue every tick. Non-instant abilities are replaced after a live
 * exit, using the slot remembered at entry. replace builds the pick, swaps it into the slime's and
 * player's lists, updates the slot icon and zeroes that slot's timer. The queue is cleared
 * whenever players spawn.
 */
using UnityEngine;
using HarmonyLib;
using BoplFixedMath;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SuperBoplBattle
{
	public static class Reroll
	{
		/// <summary>
		/// Slot of the slime's last EnterAbility, held in a weak table so the entry goes away with
		/// the slime.
		/// </summary>
		class Used
		{
			public int index = -1;
		}

		class Uses
		{
			public int count;
		}

		class Waiting
		{
			public SlimeController slime;
			public AbilityMonoBehaviour ability;
			public HookshotInstant hook;
		}

		/// <summary>
		/// Spark abilities pass ready only from the second check onward: a count of 1 returns false
		/// and a count of 2 returns true.
		/// </summary>
		const int sparkUses = 2;
		static readonly ConditionalWeakTable<SlimeController, Used> slots = new ConditionalWeakTable<SlimeController, Used>();
		static readonly ConditionalWeakTable<AbilityMonoBehaviour, Uses> uses = new ConditionalWeakTable<AbilityMonoBehaviour, Uses>();
		static readonly List<Waiting> waiting = new List<Waiting>();
		static readonly AccessTools.FieldRef<HookshotInstant, bool> cooldownSet = AccessTools.FieldRefAccess<HookshotInstant, bool>("hasHadCooldownSet");
		/// <summary>
		/// finish treats an invisibility ability as fired once its cooldown differs from this
		/// value.
		/// </summary>
		static readonly Fix invisibleCooldown = (Fix)10000L;

		public static void clear()
		{
			waiting.Clear();
		}

		public static void wait(SlimeController slime, int index, AbilityMonoBehaviour ability, Fix[] timers)
		{
			var instant = ability as InstantAbility;
			// Only hookshot and invisibility instants wait; any other ability is ignored here.
			if (instant == null || (!instant.isHookshot && !instant.isInvisibilty)) { return; }
			HookshotInstant hook = null;
			if (instant.isHookshot)
			{
				hook = ability.GetComponent<HookshotInstant>();
				if (hook == null) { return; }
				// A hookshot whose cooldown flag is already set has fired, so it is replaced now
				// instead of queued.
				if (cooldownSet(hook)) { replace(slime, index, timers); return; }
			}
			// The same ability is queued at most once.
			foreach (var existing in waiting)
			{
				if (existing.ability == ability) { return; }
			}
			var entry = new Waiting();
			entry.slime = slime;
			entry.ability = ability;
			entry.hook = hook;
			waiting.Add(entry);
		}

		public static void finish(SlimeController slime, Fix[] timers)
		{
			if (waiting.Count == 0) { return; }
			// Walks backwards so RemoveAt does not skip the entry after a removed one.
			for (int i = waiting.Count - 1; i >= 0; i--)
			{
				var entry = waiting[i];
				if (entry.slime != slime) { continue; }
				if (entry.ability == null || entry.ability.IsDestroyed) { waiting.RemoveAt(i); continue; }
				var fired = entry.hook != null ? cooldownSet(entry.hook) : entry.ability.GetCooldown() != invisibleCooldown;
				if (!fired) { continue; }
				waiting.RemoveAt(i);
				var abilities = slime.abilities;
				// The slot is found again by identity. If the ability is no longer in the list,
				// the entry is dropped without a replacement.
				var index = abilities == null ? -1 : abilities.IndexOf(entry.ability);
				if (index >= 0 && Round.rerollActive) { replace(slime, index, timers); }
			}
		}

		public static void remember(SlimeController slime, int index)
		{
			slots.GetOrCreateValue(slime).index = index;
		}

		public static int recall(SlimeController slime)
		{
			Used used;
			return slots.TryGetValue(slime, out used) ? used.index : -1;
		}

		public static bool ready(AbilityMonoBehaviour ability)
		{
			if (ability == null || ability.IsDestroyed) { return false; }
			var instant = ability as InstantAbility;
			if (instant != null)
			{
				// Hookshot, invisibility and abilities flagged ignoreNextCooldown are never ready
				// here; the caller queues or skips them instead.
				if (instant.isHookshot || instant.isInvisibilty || instant.ignoreNextCooldown) { return false; }
			}
			else if (ability.GetComponent<PlaceSparkNode>() != null)
			{
				// Each call counts as one use of this spark ability.
				var entry = uses.GetOrCreateValue(ability);
				entry.count++;
				if (entry.count < sparkUses) { return false; }
			}
			return true;
		}

		static Sprite spriteOf(NamedSpriteList list, AbilityMonoBehaviour ability)
		{
			var name = ability.gameObject.name;
			// Cuts the seven-character clone suffix so the name matches the prefab entry in the
			// list.
			if (name.EndsWith("(Clone)")) { name = name.Substring(0, name.Length - 7); }
			foreach (var entry in list.sprites)
			{
				if (entry.associatedGameObject != null && entry.associatedGameObject.name == name) { return entry.sprite; }
			}
			return null;
		}

		public static void replace(SlimeController slime, int index, Fix[] timers)
		{
			// Stops for any index outside either the abilities list or the timers array.
			if (index < 0 || slime.abilities == null || index >= slime.abilities.Count || index >= timers.Length) { return; }
			var original = slime.abilities[index];
			if (original == null || SteamManager.instance == null) { return; }
			var list = SteamManager.instance.abilityIcons;
			var previous = spriteOf(list, original);
			var picked = Mirror.active ? Mirror.pick(slime.playerNumber, index, list, previous) : AbilityRoll.pick(list, list, previous);
			if (picked.associatedGameObject == null) { return; }
			var instance = FixTransform.InstantiateFixed(picked.associatedGameObject, Vec2.zero);
			var ability = instance.GetComponent<AbilityMonoBehaviour>();
			if (ability == null) { Object.Destroy(instance); return; }
			// The new object is deactivated as soon as it is made and is then stored in the slot.
			instance.SetActive(false);
			slime.abilities[index] = ability;
			var player = PlayerHandler.Get().GetPlayer(slime.playerNumber);
			if (player != null && player.CurrentAbilities != null && index < player.CurrentAbilities.Count)
			{
				player.CurrentAbilities[index] = picked.associatedGameObject;
			}
			if (slime.AbilityReadyIndicators != null && index < slime.AbilityReadyIndicators.Length && slime.AbilityReadyIndicators[index] != null)
			{
				slime.AbilityReadyIndicators[index].SetSprite(picked.sprite, true);
				slime.AbilityReadyIndicators[index].ResetAnimation();
			}
			// Overwriting the timer keeps the old ability's running cooldown from carrying over to
			// the new one.
			timers[index] = Fix.Zero;
			Cooldown.track(slime);
		}
	}

	[HarmonyPatch(typeof(SlimeController), "EnterAbility", new System.Type[] { typeof(int), typeof(bool) })]
	public static class RerollEnterPatch
	{
		[HarmonyPrefix]
		static void prefix(SlimeController __instance, int abilityIndex)
		{
			// Runs before the original, so onExitAbility can later recall which slot was entered.
			Reroll.remember(__instance, abilityIndex);
		}

		[HarmonyPostfix]
		static void postfix(SlimeController __instance, int abilityIndex, Fix[] ___abilityCooldownTimers)
		{
			if (!Round.rerollActive) { return; }
			var abilities = __instance.abilities;
			if (abilities == null || abilityIndex >= abilities.Count) { return; }
			var ability = abilities[abilityIndex];
			// Non-instant abilities are left to the exit patch.
			if (ability == null || !ability.IsInstant()) { return; }
			if (Reroll.ready(ability)) { Reroll.replace(__instance, abilityIndex, ___abilityCooldownTimers); }
			else { Reroll.wait(__instance, abilityIndex, ability, ___abilityCooldownTimers); }
		}
	}

	[HarmonyPatch(typeof(SlimeController), "UpdateSim")]
	public static class RerollWaitPatch
	{
		[HarmonyPostfix]
		static void postfix(SlimeController __instance, Fix[] ___abilityCooldownTimers)
		{
			Reroll.finish(__instance, ___abilityCooldownTimers);
		}
	}

	[HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
	public static class RerollClearPatch
	{
		[HarmonyPrefix]
		static void prefix()
		{
			Reroll.clear();
		}
	}

	[HarmonyPatch(typeof(SlimeController), "onExitAbility")]
	public static class RerollExitPatch
	{
		[HarmonyPostfix]
		static void postfix(SlimeController __instance, AbilityExitInfo exitInfo, Fix[] ___abilityCooldownTimers)
		{
			// Leaving an ability by dying never triggers a replacement.
			if (!Round.rerollActive || exitInfo.isDead) { return; }
			var index = Reroll.recall(__instance);
			var abilities = __instance.abilities;
			if (abilities == null || index < 0 || index >= abilities.Count) { return; }
			var ability = abilities[index];
			if (ability == null || ability.IsInstant()) { return; }
			if (!Reroll.ready(ability)) { return; }
			Reroll.replace(__instance, index, ___abilityCooldownTimers);
		}
	}
}
