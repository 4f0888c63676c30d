/*
 * Declares every randomizer setting as a BepInEx config entry in the Randomizer section and keeps
 * them all in one list. init must run before any field is read, because the fields stay null until
 * then. Each bind both creates an entry and appends it to the list, so the list follows the order
 * of the bind calls. reset writes every default back through the boxed value and marks Persist
 * dirty.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace SuperBoplBattle
{
	public static class Rando
	{
		/// <summary>
		/// Filled only by the two bind overloads. all returns this same list rather than a copy, so
		/// whatever a caller adds or removes changes what reset visits.
		/// </summary>
		static readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
		/// <summary>
		/// Each feature pairs an On switch with range or chance entries. Min and Max are separate
		/// entries, and nothing here keeps Min at or below Max.
		/// </summary>
		public static ConfigEntry<bool> suddenOn;
		public static ConfigEntry<double> suddenMin;
		public static ConfigEntry<double> suddenMax;
		public static ConfigEntry<bool> suddenExpose;
		public static ConfigEntry<bool> cooldownOn;
		public static ConfigEntry<double> cooldownMin;
		public static ConfigEntry<double> cooldownMax;
		public static ConfigEntry<bool> cooldownUnique;
		public static ConfigEntry<bool> amountOn;
		/// <summary>
		/// Both chances are limited to 0 through 100 each, but their sum is not limited here, so
		/// together they can exceed 100.
		/// </summary>
		public static ConfigEntry<double> amountTwo;
		public static ConfigEntry<double> amountOne;
		public static ConfigEntry<bool> hideOn;
		public static ConfigEntry<double> hideChance;
		public static ConfigEntry<bool> hideUnique;
		public static ConfigEntry<bool> rerollOn;
		public static ConfigEntry<double> rerollChance;
		public static ConfigEntry<bool> jumpOn;
		public static ConfigEntry<double> jumpMin;
		public static ConfigEntry<double> jumpMax;
		public static ConfigEntry<bool> jumpsOn;
		public static ConfigEntry<double> jumpsMin;
		public static ConfigEntry<double> jumpsMax;
		public static ConfigEntry<bool> castOn;
		public static ConfigEntry<double> castMin;
		public static ConfigEntry<double> castMax;
		public static ConfigEntry<bool> projScaleOn;
		public static ConfigEntry<double> projScaleMin;
		public static ConfigEntry<double> projScaleMax;
		public static ConfigEntry<bool> projSpeedOn;
		public static ConfigEntry<double> projSpeedMin;
		public static ConfigEntry<double> projSpeedMax;
		public static ConfigEntry<bool> display;
		public static ConfigEntry<bool> playerScaleOn;
		public static ConfigEntry<double> playerScaleMin;
		public static ConfigEntry<double> playerScaleMax;
		public static ConfigEntry<bool> playerScaleUnique;
		public static List<ConfigEntryBase> all { get { return entries; } }

		/// <summary>
		/// Binds under the fixed Randomizer section with no value rule. The bool switches use this
		/// overload.
		/// </summary>
		static ConfigEntry<T> bind<T>(ConfigFile config, string key, T value, string description)
		{
			var entry = config.Bind("Randomizer", key, value, description);
			entries.Add(entry);
			return entry;
		}

		/// <summary>
		/// Wraps the description together with an acceptable-value rule. The player scale entries
		/// pass null here, which leaves their values unbounded.
		/// </summary>
		static ConfigEntry<T> bind<T>(ConfigFile config, string key, T value, AcceptableValueBase range, string description)
		{
			var entry = config.Bind("Randomizer", key, value, new ConfigDescription(description, range));
			entries.Add(entry);
			return entry;
		}

		/// <summary>
		/// A second call would bind the same keys again and append them to entries once more, so
		/// reset would then visit each one twice.
		/// </summary>
		public static void init(ConfigFile config)
		{
			suddenOn = bind<bool>(config, "SuddenDeathOn", false, "Rolls the sudden death time every round.");
			// Sudden death limits are in seconds and are bounded only from below, by zero.
			suddenMin = bind<double>(config, "SuddenDeathMin", 30, new AtLeast<double>(0), "Lowest rolled sudden death time in seconds.");
			suddenMax = bind<double>(config, "SuddenDeathMax", 90, new AtLeast<double>(0), "Highest rolled sudden death time in seconds.");
			suddenExpose = bind<bool>(config, "SuddenDeathExposeTime", true, "On shows the sudden death countdown. Off shows the time passed since the round started instead.");
			cooldownOn = bind<bool>(config, "CooldownOn", false, "Rolls the cooldown multiplier every round.");
			// Tenths entries hold the multiplier times ten: the defaults 5 and 15 stand for 0.5x
			// and 1.5x.
			cooldownMin = bind<double>(config, "CooldownMinTenths", 5, new AtLeast<double>(0), "Lowest rolled cooldown multiplier in tenths.");
			cooldownMax = bind<double>(config, "CooldownMaxTenths", 15, new AtLeast<double>(0), "Highest rolled cooldown multiplier in tenths.");
			cooldownUnique = bind<bool>(config, "CooldownUnique", false, "Off rolls one multiplier per round. On rolls one per ability slot, shared by all players.");
			amountOn = bind<bool>(config, "AbilityAmountOn", false, "Rolls the number of abilities every round, the same for all players.");
			amountTwo = bind<double>(config, "AbilityAmountTwoChance", 20, new AcceptableValueRange<double>(0, 100), "Percent chance of 2 abilities. What remains after 2 and 1 abilities is the chance of 3.");
			amountOne = bind<double>(config, "AbilityAmountOneChance", 10, new AcceptableValueRange<double>(0, 100), "Percent chance of 1 ability.");
			hideOn = bind<bool>(config, "HideAbilitiesOn", false, "Rolls whether abilities are hidden every round.");
			hideChance = bind<double>(config, "HideAbilitiesChance", 50, new AcceptableValueRange<double>(0, 100), "Percent chance of hiding abilities.");
			hideUnique = bind<bool>(config, "HideAbilitiesUnique", false, "Off hides all ability slots or none. On rolls every ability slot, shared by all players.");
			rerollOn = bind<bool>(config, "RerollOn", false, "Rolls whether used abilities turn into other random abilities every round.");
			rerollChance = bind<double>(config, "RerollChance", 50, new AcceptableValueRange<double>(0, 100), "Percent chance of randomizing abilities after use.");
			jumpOn = bind<bool>(config, "JumpHeightOn", false, "Rolls the jump height multiplier every round, the same for all players.");
			jumpMin = bind<double>(config, "JumpHeightMinTenths", 5, new AtLeast<double>(0), "Lowest rolled jump height multiplier in tenths.");
			jumpMax = bind<double>(config, "JumpHeightMaxTenths", 15, new AtLeast<double>(0), "Highest rolled jump height multiplier in tenths.");
			jumpsOn = bind<bool>(config, "JumpsAmountOn", false, "Rolls the jumps amount every round, the same for all players.");
			// Jump counts are bounded to 1 through 3 each, so a Min of 3 with a Max of 1 still
			// passes the config rules.
			jumpsMin = bind<double>(config, "JumpsAmountMin", 1, new AcceptableValueRange<double>(1, 3), "Lowest rolled jumps amount.");
			jumpsMax = bind<double>(config, "JumpsAmountMax", 2, new AcceptableValueRange<double>(1, 3), "Highest rolled jumps amount.");
			castOn = bind<bool>(config, "CastTimeOn", false, "Rolls the ability cast time multiplier every round, the same for all players.");
			castMin = bind<double>(config, "CastTimeMinTenths", 5, new AtLeast<double>(0), "Lowest rolled cast time multiplier in tenths.");
			castMax = bind<double>(config, "CastTimeMaxTenths", 15, new AtLeast<double>(0), "Highest rolled cast time multiplier in tenths.");
			projScaleOn = bind<bool>(config, "ProjectileScaleOn", false, "Rolls the projectile scale multiplier every round, the same for all players.");
			projScaleMin = bind<double>(config, "ProjectileScaleMinTenths", 5, new AtLeast<double>(0), "Lowest rolled projectile scale multiplier in tenths.");
			projScaleMax = bind<double>(config, "ProjectileScaleMaxTenths", 15, new AtLeast<double>(0), "Highest rolled projectile scale multiplier in tenths.");
			projSpeedOn = bind<bool>(config, "ProjectileSpeedOn", false, "Rolls the projectile speed multiplier every round, the same for all players.");
			projSpeedMin = bind<double>(config, "ProjectileSpeedMinTenths", 5, new AtLeast<double>(0), "Lowest rolled projectile speed multiplier in tenths.");
			projSpeedMax = bind<double>(config, "ProjectileSpeedMaxTenths", 15, new AtLeast<double>(0), "Highest rolled projectile speed multiplier in tenths.");
			display = bind<bool>(config, "DisplayRandomizations", false, "Shows the rolled multipliers in the bottom left corner at the start of every round.");
			playerScaleOn = bind<bool>(config, "PlayerScaleOn", false, "Rolls the initial player size every round.");
			// With a null rule, negative tenths are accepted; the defaults span -10 to 10, that is
			// -1 to 1 ray hits.
			playerScaleMin = bind<double>(config, "PlayerScaleMinTenths", -10, null, "Lowest rolled initial player size in tenths of ray hits.");
			playerScaleMax = bind<double>(config, "PlayerScaleMaxTenths", 10, null, "Highest rolled initial player size in tenths of ray hits.");
			playerScaleUnique = bind<bool>(config, "PlayerScaleUnique", false, "Off rolls one size per round for all players. On rolls a size for every player.");
		}

		public static void reset()
		{
			foreach (var entry in entries)
			{
				// BoxedValue takes the default as an object, so this one loop resets bool and
				// double entries alike.
				entry.BoxedValue = entry.DefaultValue;
			}
			// Persist is marked dirty even when every value already matched its default.
			Persist.dirty = true;
		}
	}
}
