/*
 * Binds every ability-related configuration entry under one section and indexes the entries for
 * the settings panel and the rolling code. Each property becomes a PropertySetting with four
 * bindings: a multiplier in tenths, a random flag, and a rolled low and high. It is filed into its
 * ability's AbilityInfo as a plain property, as the cooldown or as the cast time, and
 * property-specific ones are also stored in specific by their AbilityProperty value. find,
 * pushable and reset only see what init created, so init must run first. The class also resolves
 * ability names and prefabs through the game's icon list and reads and caches base cooldowns and
 * cast times from those prefabs.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // An ability property settable by the settings: a rolled multiplier and its configuration bindings.
    public class PropertySetting {
        /// <summary>
        /// Display name of the owning ability, which is also its key in the AbilityInfo table.
        /// </summary>
        public string ability;
        public string label;
        /// <summary>
        /// The ability name followed by the lowercased label, for example "Dash length". It doubles
        /// as the help key for plain properties.
        /// </summary>
        public string title;
        /// <summary>
        /// All cooldowns share one help key and all cast times share another, so help text is given
        /// per kind rather than per ability.
        /// </summary>
        public string helpKey;
        /// <summary>
        /// Time-like properties where a smaller value helps the user, such as grenade blow time or
        /// mine activation time, are defined with false.
        /// </summary>
        public bool higherBetter;
        public bool cooldown;
        public bool cast;
        /// <summary>
        /// Cooldowns and cast times count as per-round, which matches the UniqueProperties
        /// description that they are rolled once per round.
        /// </summary>
        public bool perRound { get { return cooldown || cast; } }
        /// <summary>
        /// The multiplier is stored in tenths, so 10 is 1x and 15 is 1.5x. Its range keeps it at 0
        /// or above.
        /// </summary>
        public ConfigEntry<double> tenths;
        public ConfigEntry<bool> random;
        public ConfigEntry<double> min;
        public ConfigEntry<double> max;
        /// <summary>
        /// Starts at 1, the neutral multiplier, until a roll sets it.
        /// </summary>
        public double rolled = 1d;
        public bool rolledOn;
    }

    // A behaviour flag of an ability, listed beside its multipliers.
    public class AbilityToggle {
        public string label;
        public ConfigEntry<bool> entry;
    }

    // The settings of one ability, for its configuration panel.
    public class AbilityInfo {
        public string name;
        /// <summary>
        /// Holds plain multipliers only. The cooldown and cast time sit in their own fields, so a
        /// panel can list them separately.
        /// </summary>
        public readonly List<PropertySetting> properties = new List<PropertySetting>();
        public readonly List<AbilityToggle> toggles = new List<AbilityToggle>();
        public PropertySetting cooldown;
        public PropertySetting cast;
        /// <summary>
        /// Null for abilities not named in pushables, and pushable() then reports false for them.
        /// </summary>
        public ConfigEntry<bool> pushable;
    }

    public static class AbilitySettings {
        const string section = "Abilities";
        /// <summary>
        /// For the use counts, 0 means unlimited. The maximum defaults to 0, so the default rolled
        /// range runs from 1 up to unlimited.
        /// </summary>
        public static ConfigEntry<int> holeUses, holeUsesMin, holeUsesMax;
        public static ConfigEntry<int> holeScale, holeScaleMin, holeScaleMax;
        public static ConfigEntry<bool> holeUsesRandom, holeScaleRandom, holeScaleUnique, uniqueProperties, invisibleRecharge;
        /// <summary>
        /// Every ability that gets a cast time and a cooldown setting, given by its icon-list name.
        /// </summary>
        public static readonly string[] vanilla = { "Dash", "Grenade", "Bow", "Engine", "Blink gun", "Gust", "Growth ray", "Rock", "Missile", "Spike", "Time stop", "Smoke", "Platform", "Revival", "Roll", "Shrink ray", "Black hole", "Invisibility", "Meteor", "Throw", "Push", "Tesla coil", "Mine", "Teleport", "Drill", "Grappling hook", "Beam", "Duplicator", "Magnet gun" };
        public static readonly string[] pushables = { "Black hole", "Teleport", "Revival" };
        /// <summary>
        /// One slot per AbilityProperty value, indexed by the enum's int value. A slot stays null
        /// until define fills it.
        /// </summary>
        public static readonly PropertySetting[] specific = new PropertySetting[System.Enum.GetValues(typeof(AbilityProperty)).Length];
        /// <summary>
        /// Every PropertySetting in creation order: the property-specific ones first, then each
        /// vanilla ability's cast time followed by its cooldown.
        /// </summary>
        public static readonly List<PropertySetting> settings = new List<PropertySetting>();

        // Every binding made here.
        public static List<ConfigEntryBase> all { get { return entries; } }
        /// <summary>
        /// One AbilityInfo per ability name, created on first use by info().
        /// </summary>
        static readonly Dictionary<string, AbilityInfo> infos = new Dictionary<string, AbilityInfo>();
        /// <summary>
        /// reset() walks this list to restore defaults.
        /// </summary>
        static readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        // Binds an entry in the abilities section and records it.
        static ConfigEntry<T> bind<T>(ConfigFile config, string key, T value, AcceptableValueBase range, string description) {
            // When a range is given, it is attached to the description so BepInEx keeps values
            // within it. A null range leaves the entry unrestricted.
            ConfigEntry<T> entry = config.Bind(section, key, value, new ConfigDescription(description, range));
            entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Builds a key part by capitalising the first letter of each word and dropping the spaces,
        /// so "Blink gun" becomes "BlinkGun". Empty pieces from doubled spaces are skipped.
        /// </summary>
        static string id(string name) {
            string result = "";
            foreach (string word in name.Split(' ')) {
                if (word.Length > 0) result += char.ToUpperInvariant(word[0]) + word.Substring(1);
            }
            return result;
        }

        /// <summary>
        /// Binds four entries named key+Tenths, key+Random, key+MinTenths and key+MaxTenths, adds
        /// the setting to settings and files it into its AbilityInfo. low and high are the default
        /// rolled range in tenths, for example 5 and 20 for 0.5x to 2x.
        /// </summary>
        static PropertySetting property(ConfigFile config, string ability, string label, string key, bool higherBetter, bool cooldown, bool cast, double low, double high, string text) {
            PropertySetting setting = new PropertySetting();
            setting.ability = ability;
            setting.label = label;
            setting.title = ability + " " + label.ToLowerInvariant();
            setting.helpKey = cooldown ? "Ability cooldown" : cast ? "Ability cast time" : setting.title;
            setting.higherBetter = higherBetter;
            setting.cooldown = cooldown;
            setting.cast = cast;
            // The default of 10 tenths is 1x, so a new setting starts neutral.
            setting.tenths = bind(config, key + "Tenths", 10d, new AtLeast<double>(0d), "Multiplier of the " + text + " in tenths. 10 is 1x.");
            setting.random = bind(config, key + "Random", false, null, "Rolls the " + text + " multiplier every round.");
            setting.min = bind(config, key + "MinTenths", low, new AtLeast<double>(0d), "Lowest rolled " + text + " multiplier in tenths.");
            setting.max = bind(config, key + "MaxTenths", high, new AtLeast<double>(0d), "Highest rolled " + text + " multiplier in tenths.");
            settings.Add(setting);
            // cooldown is checked before cast, so a setting flagged as both becomes the cooldown.
            // Only settings with neither flag join the properties list.
            AbilityInfo target = info(ability);
            if (cooldown) target.cooldown = setting;
            else if (cast) target.cast = setting;
            else target.properties.Add(setting);
            return setting;
        }

        /// <summary>
        /// Looks the ability up and creates and stores an empty AbilityInfo on a miss, so every
        /// caller for one name shares the same object.
        /// </summary>
        static AbilityInfo info(string ability) {
            AbilityInfo result;
            if (!infos.TryGetValue(ability, out result)) {
                result = new AbilityInfo();
                result.name = ability;
                infos[ability] = result;
            }
            return result;
        }

        /// <summary>
        /// Binds a behaviour flag that is off by default and lists it under its ability.
        /// </summary>
        static ConfigEntry<bool> toggle(ConfigFile config, string ability, string label, string key, string description) {
            AbilityToggle entry = new AbilityToggle();
            entry.label = label;
            entry.entry = bind(config, key, false, null, description);
            info(ability).toggles.Add(entry);
            return entry.entry;
        }

        /// <summary>
        /// Returns false for unknown abilities, for abilities without a pushable binding, and when
        /// the binding is off.
        /// </summary>
        public static bool pushable(string name) {
            AbilityInfo info = find(name);
            return info != null && info.pushable != null && info.pushable.Value;
        }

        /// <summary>
        /// Property-specific multipliers default to a rolled range of 5 to 20 tenths (0.5x to 2x).
        /// Each one lands in specific at its enum slot.
        /// </summary>
        static void define(ConfigFile config, AbilityProperty value, string ability, string label, string key, bool higherBetter, string text) {
            specific[(int)value] = property(config, ability, label, key, higherBetter, false, false, 5d, 20d, text);
        }

        /// <summary>
        /// Binds in this order: black hole entries, property-specific multipliers, the invisibility
        /// toggle, pushable flags, then a cast time and a cooldown for each vanilla ability. Keys
        /// come from names through id, so "Black hole" gives BlackHolePushable, BlackHoleCastTime
        /// and BlackHoleCooldown.
        /// </summary>
        public static void init(ConfigFile config) {
            holeUses = bind(config, "BlackHoleUseCount", 1, new AtLeast<int>(0), "Black hole casts per round. 0 is unlimited.");
            holeUsesRandom = bind(config, "BlackHoleUseCountRandom", false, null, "Rolls the black hole uses every round, the same for all players.");
            holeUsesMin = bind(config, "BlackHoleUseCountMin", 1, new AtLeast<int>(0), "Lowest rolled black hole uses. 0 is unlimited.");
            holeUsesMax = bind(config, "BlackHoleUseCountMax", Round.unlimited, new AtLeast<int>(0), "Highest rolled black hole uses. 0 is unlimited.");
            // No range is attached, so negative sizes are accepted, and the description calls them
            // white holes.
            holeScale = bind(config, "BlackHoleScale", 0, null, "Initial black hole size in growth ray steps. 0 is the smallest black hole, -1 the smallest white hole.");
            holeScaleRandom = bind(config, "BlackHoleScaleRandom", false, null, "Rolls the initial black hole size.");
            holeScaleMin = bind(config, "BlackHoleScaleMin", -5, null, "Lowest rolled initial black hole size.");
            holeScaleMax = bind(config, "BlackHoleScaleMax", 5, null, "Highest rolled initial black hole size.");
            holeScaleUnique = bind(config, "BlackHoleScaleUnique", false, null, "Off rolls one size per round for all black holes. On rolls for every black hole.");
            uniqueProperties = bind(config, "UniqueProperties", false, null, "On: randomized ability properties are rolled again on every use. Off: rolled once per round, the same for all players. Cooldowns and cast times are always rolled once per round.");
            define(config, AbilityProperty.GustPower, "Gust", "Power", "GustPower", true, "gust power");
            define(config, AbilityProperty.DashLength, "Dash", "Length", "DashLength", true, "dash length");
            define(config, AbilityProperty.DashSpeed, "Dash", "Speed", "DashSpeed", true, "dash speed");
            define(config, AbilityProperty.EnginePower, "Engine", "Power", "EnginePower", true, "engine power");
            define(config, AbilityProperty.EngineLifespan, "Engine", "Duration", "EngineLifespan", true, "engine duration");
            define(config, AbilityProperty.BlinkDuration, "Blink gun", "Duration", "BlinkGunDuration", true, "blink gun duration");
            define(config, AbilityProperty.RockDuration, "Rock", "Duration", "RockDuration", false, "rock duration");
            define(config, AbilityProperty.RockScale, "Rock", "Scale", "RockScale", true, "rock scale");
            define(config, AbilityProperty.MeteorPower, "Meteor", "Power", "MeteorPower", true, "meteor power");
            define(config, AbilityProperty.BeamSpeed, "Beam", "Rotation speed", "BeamRotationSpeed", true, "beam rotation speed");
            define(config, AbilityProperty.BeamDuration, "Beam", "Duration", "BeamDuration", true, "beam duration");
            define(config, AbilityProperty.GrenadeBlowTime, "Grenade", "Blow time", "GrenadeBlowTime", false, "grenade blow time");
            define(config, AbilityProperty.SmokeClouds, "Smoke", "Clouds", "SmokeClouds", true, "smoke cloud amount");
            define(config, AbilityProperty.RollWindUp, "Roll", "Wind-up time", "RollWindUpTime", false, "roll wind-up time");
            define(config, AbilityProperty.RollDuration, "Roll", "Duration", "RollDuration", true, "roll duration");
            define(config, AbilityProperty.MineActivation, "Mine", "Activation time", "MineActivationTime", false, "mine activation time");
            define(config, AbilityProperty.MineBlowTime, "Mine", "Blow up time", "MineBlowUpTime", false, "mine blow up time");
            define(config, AbilityProperty.MineArea, "Mine", "Trigger area", "MineTriggerArea", true, "mine trigger area");
            define(config, AbilityProperty.TeleportArea, "Teleport", "Area", "TeleportArea", true, "teleport area");
            define(config, AbilityProperty.HookLength, "Grappling hook", "Length", "GrapplingHookLength", true, "grappling hook length");
            define(config, AbilityProperty.MagnetHold, "Magnet gun", "Hold duration", "MagnetGunHoldDuration", true, "magnet gun hold duration");
            define(config, AbilityProperty.SpikeSize, "Spike", "Size", "SpikeSize", true, "spike size");
            invisibleRecharge = toggle(config, "Invisibility", "Recharge while invisible", "InvisibilityRechargeWhileInvisible", "The invisibility cooldown recharges while the player is invisible.");
            // Only these three abilities get a pushable flag. Every other AbilityInfo keeps
            // pushable at null.
            foreach (string name in pushables) {
                info(name).pushable = bind(config, id(name) + "Pushable", false, null, "Gust and meteor shockwaves push the " + name.ToLowerInvariant() + " back.");
            }
            foreach (string name in vanilla) {
                // Cast times and cooldowns default to a rolled range of 5 to 15 tenths (0.5x to
                // 1.5x), which is narrower than the property-specific range.
                property(config, name, "Cast time", id(name) + "CastTime", false, false, true, 5d, 15d, name.ToLowerInvariant() + " cast time");
                property(config, name, "Cooldown", id(name) + "Cooldown", false, true, false, 5d, 15d, name.ToLowerInvariant() + " cooldown");
            }
        }

        /// <summary>
        /// Returns null for a null name or for a name init never registered.
        /// </summary>
        public static AbilityInfo find(string name) {
            AbilityInfo result;
            return name != null && infos.TryGetValue(name, out result) ? result : null;
        }

        /// <summary>
        /// Wraps the name because ConditionalWeakTable values must be reference types. This also
        /// lets a null name be cached.
        /// </summary>
        class Named {
            public string name;
        }
        /// <summary>
        /// Weakly keyed by behaviour instance, so an entry goes away when its ability object is
        /// collected.
        /// </summary>
        static readonly ConditionalWeakTable<AbilityMonoBehaviour, Named> names = new ConditionalWeakTable<AbilityMonoBehaviour, Named>();

        // The ability's name, given by the game's own icon list: a prefab can instantiate as any of its variants.
        public static string nameOf(AbilityMonoBehaviour ability) {
            // A cached lookup, including a cached null, is returned without searching the icons
            // again.
            Named cached;
            if (names.TryGetValue(ability, out cached)) return cached.name;
            cached = new Named();
            string name = ability.gameObject.name;
            // Instantiated objects carry the seven-character "(Clone)" suffix, and stripping it
            // yields the prefab name, so "X(Clone)" becomes "X".
            if (name.EndsWith("(Clone)")) name = name.Substring(0, name.Length - 7);
            // When no icon matches, or the icon list is not available yet, the name stays null,
            // and that null is cached for this instance from then on.
            if (SteamManager.instance != null && SteamManager.instance.abilityIcons != null) {
                foreach (NamedSprite sprite in SteamManager.instance.abilityIcons.sprites) {
                    if (sprite.associatedGameObject == null || sprite.associatedGameObject.name != name) continue;
                    cached.name = sprite.name;
                    break;
                }
            }
            names.Add(ability, cached);
            return cached.name;
        }

        /// <summary>
        /// Returns the first icon with this name that has a prefab. It returns null when none
        /// matches or the icon list is unavailable.
        /// </summary>
        public static GameObject prefabOf(string name) {
            if (SteamManager.instance == null || SteamManager.instance.abilityIcons == null) return null;
            foreach (NamedSprite sprite in SteamManager.instance.abilityIcons.sprites) {
                if (sprite.name == name && sprite.associatedGameObject != null) return sprite.associatedGameObject;
            }
            return null;
        }

        /// <summary>
        /// Per-name caches of base values in seconds. Lookups that fail with -1 are not stored, so
        /// a later call tries again.
        /// </summary>
        static readonly Dictionary<string, double> baseCooldowns = new Dictionary<string, double>();
        static readonly Dictionary<string, double> baseCasts = new Dictionary<string, double>();
        // The animations preceding each castable ability's cast, by behaviour type.
        static readonly Dictionary<string, string[]> windups = new Dictionary<string, string[]> {
            { "Beam", new[] { "enterFrame1", "enter" } },
            { "BlackHoleClap", new[] { "enter" } },
            { "BowTransform", new[] { "transform" } },
            { "CastSpell", new[] { "idleToFall", "castSpell" } },
            { "ControlPlatform", new[] { "grabGround" } },
            { "Drill", new[] { "enter" } },
            { "MachoClap", new[] { "enterClap" } },
            { "Machoman", new[] { "transform" } },
            { "MachoThrow2", new[] { "enter" } },
            { "MagnetGun", new[] { "enter" } },
            { "MeteorSmash", new[] { "gEnter" } },
            { "PlantObjectOnPlatform", new[] { "cast" } },
            { "PlatformTransform", new[] { "Anticipation" } },
            { "QuickSpell", new[] { "castAir" } },
            { "SparkShot", new[] { "enter" } },
            { "Spike", new[] { "cast" } },
            { "ThrowFireball", new[] { "enterAir" } },
            { "ThrowItem", new[] { "gEnter" } },
            { "ThrowItem2", new[] { "gEnter" } },
            { "UseOrb", new[] { "enter" } },
        };
        /// <summary>
        /// Accessors for private fields read from prefabs when computing base values.
        /// </summary>
        internal static readonly AccessTools.FieldRef<CastSpell, BoplFixedMath.Fix> castTime = AccessTools.FieldRefAccess<CastSpell, BoplFixedMath.Fix>("castTime");
        /// <summary>
        /// Reflected as a FieldInfo, so baseCast gets frame durations boxed and unboxes them to
        /// int.
        /// </summary>
        static readonly FieldInfo frameDuration = AccessTools.Field(typeof(SpriteFrame), "frameDuration");
        /// <summary>
        /// Ability stores its cooldown in a field named Cooldown, while InstantAbility uses
        /// cooldown.
        /// </summary>
        static readonly AccessTools.FieldRef<Ability, BoplFixedMath.Fix> abilityCooldown = AccessTools.FieldRefAccess<Ability, BoplFixedMath.Fix>("Cooldown");
        static readonly AccessTools.FieldRef<InstantAbility, BoplFixedMath.Fix> instantCooldown = AccessTools.FieldRefAccess<InstantAbility, BoplFixedMath.Fix>("cooldown");

        // The game's ticks per second.
        const double ticksPerSecond = 60d;

        // An ability's base cooldown in seconds, read once from its prefab.
        public static double baseCooldown(string name) {
            // Ability is checked before InstantAbility. A behaviour that is neither returns -1
            // without caching.
            double result;
            if (baseCooldowns.TryGetValue(name, out result)) return result;
            GameObject prefab = prefabOf(name);
            if (prefab == null) return -1d;
            AbilityMonoBehaviour behaviour = prefab.GetComponent<AbilityMonoBehaviour>();
            Ability ability = behaviour as Ability;
            InstantAbility instant = behaviour as InstantAbility;
            // The Fix is converted through float, so the cached value carries float precision.
            if (ability != null) result = (float)abilityCooldown(ability);
            else if (instant != null) result = (float)instantCooldown(instant);
            else return -1d;
            baseCooldowns[name] = result;
            return result;
        }

        // An ability's base cast time in seconds: its wind-up animation plus the scripted CastSpell delay.
        public static double baseCast(string name) {
            // A prefab without a wind-up behaviour or a CastSpell yields 0, and that 0 is cached
            // like any other result.
            double result;
            if (baseCasts.TryGetValue(name, out result)) return result;
            GameObject prefab = prefabOf(name);
            if (prefab == null) return -1d;
            List<SpriteFrame[]> animations = windupOf(prefab);
            int frames = 0;
            foreach (SpriteFrame[] animation in animations) {
                // Durations are taken as absolute values, so a negative frame duration still adds
                // time.
                foreach (SpriteFrame frame in animation) frames += System.Math.Abs((int)frameDuration.GetValue(frame));
            }
            // Converts ticks to seconds. Example: frames totalling 30 ticks give 0.5 s.
            result = frames / ticksPerSecond;
            CastSpell cast = prefab.GetComponent<CastSpell>();
            // The CastSpell delay is added on top, so 0.5 s of wind-up plus a cast time of 0.25
            // gives 0.75 s.
            if (cast != null) result += (float)castTime(cast);
            baseCasts[name] = result;
            return result;
        }

        // The timed animations an ability plays between being armed and firing.
        public static List<SpriteFrame[]> windupOf(GameObject owner) {
            // Only the first component whose type name is in windups is used, because the loop
            // breaks after it. It also breaks when that component's animation data can't be read,
            // so later components are never checked. Clips are kept when their name appears in
            // that type's list, in the order of the clip array.
            List<SpriteFrame[]> animations = new List<SpriteFrame[]>();
            foreach (MonoBehaviour behaviour in owner.GetComponents<MonoBehaviour>()) {
                if (behaviour == null || !windups.ContainsKey(behaviour.GetType().Name)) continue;
                AnimationData data = Traverse.Create(behaviour).Field("animData").GetValue() as AnimationData;
                System.Array clips = data == null ? null : Traverse.Create(data).Field("animations").GetValue() as System.Array;
                if (clips == null) break;
                foreach (object clip in clips) {
                    Traverse clipTraverse = Traverse.Create(clip);
                    if (System.Array.IndexOf(windups[behaviour.GetType().Name], clipTraverse.Field("name").GetValue<string>()) < 0) continue;
                    SpriteFrame[] animation = clipTraverse.Field("animation").GetValue() as SpriteFrame[];
                    if (animation != null) animations.Add(animation);
                }
                break;
            }
            return animations;
        }

        public static void reset() {
            // Every entry bound through bind returns to its default, including black hole, toggle
            // and pushable entries. The rolled values held in PropertySetting are not touched.
            foreach (ConfigEntryBase entry in entries) entry.BoxedValue = entry.DefaultValue;
            Persist.dirty = true;
        }
    }
}
