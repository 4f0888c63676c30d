/*
 * Takes over the game's random ability picks and its ability count. Both GetRandomAbilityPrefab
 * overloads are skipped in favour of AbilityRoll.pick, and the plain overload first asks
 * OffensiveStart for a forced pick. The NumberOfAbilities getter returns Round.abilityCount
 * whenever that is above zero. During SpawnPlayers each player's lists are padded or trimmed to
 * that count and then restored.
 */
using UnityEngine;
using HarmonyLib;

namespace SuperBoplBattle
{
	[HarmonyPatch(typeof(RandomAbility), "GetRandomAbilityPrefab", new System.Type[] { typeof(NamedSpriteList), typeof(NamedSpriteList) })]
	public static class RandomAbilityPatch
	{
		[HarmonyPrefix]
		static bool prefix(ref NamedSprite __result, NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo)
		{
			NamedSprite? forced = OffensiveStart.next(abilityIcons, abilityIcons_demo);
			__result = forced ?? AbilityRoll.pick(abilityIcons, abilityIcons_demo, null);
			// Returning false skips the original method, so __result holds the only pick.
			return false;
		}
	}

	[HarmonyPatch(typeof(RandomAbility), "GetRandomAbilityPrefab", new System.Type[] { typeof(NamedSpriteList), typeof(NamedSpriteList), typeof(Sprite) })]
	public static class RandomAbilityBubblePatch
	{
		[HarmonyPrefix]
		static bool prefix(ref NamedSprite __result, NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo, Sprite notAllowedSprite)
		{
			__result = AbilityRoll.pick(abilityIcons, abilityIcons_demo, notAllowedSprite);
			return false;
		}
	}

	[HarmonyPatch(typeof(Settings), "NumberOfAbilities", MethodType.Getter)]
	public static class RandomAmountGetter
	{
		/// <summary>
		/// Set while stored reads the getter, so the postfix returns the game's own setting
		/// unchanged.
		/// </summary>
		static bool reading;

		public static int stored(Settings settings)
		{
			reading = true;
			// finally clears the flag even if the getter throws, so later reads are overridden
			// again.
			try { return settings.NumberOfAbilities; }
			finally { reading = false; }
		}

		[HarmonyPostfix]
		static void postfix(ref int __result)
		{
			if (reading) { return; }
			if (Round.abilityCount > 0) { __result = Round.abilityCount; }
		}
	}

	[HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
	public static class RandomAmountSpawn
	{
		public class Saved
		{
			public Player player;
			public System.Collections.Generic.List<GameObject> abilities;
			public System.Collections.Generic.List<Sprite> icons;
			public System.Collections.Generic.List<Sprite> trimmed;
		}

		[HarmonyPrefix]
		static void prefix(GameSessionHandler __instance, out System.Collections.Generic.List<Saved> __state)
		{
			__state = null;
			if (!Round.modded || Settings.Get() == null) { return; }
			// This reads the patched getter, so the round's count wins; it is clamped to 1 through
			// 3.
			var target = Mathf.Clamp(Settings.Get().NumberOfAbilities, 1, 3);
			var list = __instance.PlayerPrefab.abilityIcons;
			var donor = JoinRandomizer.indexIn(list);
			__state = new System.Collections.Generic.List<Saved>();
			foreach (var player in PlayerHandler.Get().PlayerList())
			{
				if (donor >= 0)
				{
					var ns = list.sprites[donor];
					// The padding goes into copies, and the postfix puts the player's own lists back.
					if (player.Abilities.Count < target)
					{
						var own = new Saved { player = player, abilities = player.Abilities, icons = player.AbilityIcons };
						player.Abilities = new System.Collections.Generic.List<GameObject>(own.abilities);
						player.AbilityIcons = own.trimmed = new System.Collections.Generic.List<Sprite>(own.icons);
						__state.Add(own);
					}
					// Both lists are padded with the donor entry up to target: one ability with a
					// target of 3 gains two copies.
					while (player.Abilities.Count < target) { player.Abilities.Add(ns.associatedGameObject); }
					while (player.AbilityIcons.Count < target) { player.AbilityIcons.Add(ns.sprite); }
				}
				if (player.Abilities.Count <= target) { continue; }
				// The original list objects are kept so the postfix can restore them. Players at
				// or below target are never recorded.
				var saved = new Saved { player = player, abilities = player.Abilities, icons = player.AbilityIcons };
				player.Abilities = saved.abilities.GetRange(0, target);
				saved.trimmed = saved.icons.GetRange(0, Mathf.Min(target, saved.icons.Count));
				player.AbilityIcons = saved.trimmed;
				__state.Add(saved);
			}
		}

		[HarmonyPostfix]
		static void postfix(System.Collections.Generic.List<Saved> __state)
		{
			if (__state == null) { return; }
			foreach (var saved in __state)
			{
				// Copies the trimmed icons over the first slots of the original list, so icons
				// written during spawning survive the restore.
				for (int i = 0; i < saved.trimmed.Count && i < saved.icons.Count; i++) { saved.icons[i] = saved.trimmed[i]; }
				saved.player.Abilities = saved.abilities;
				saved.player.AbilityIcons = saved.icons;
			}
		}
	}
}
