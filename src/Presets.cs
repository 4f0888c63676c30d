/*
 * Keeps ten preset slots as string entries of the BepInEx settings file, each text holding a name,
 * part codes and Section.Key=value pairs. init must run before any other member, since it binds
 * the entries every other method reads and writes; it also brings old texts up to date and puts
 * built in slots back to their defaults when they are empty or still hold an earlier shipped text.
 * save reads the current values of the chosen parts' config entries into a slot. load resets those
 * entries to their defaults before applying the pairs it finds, so settings missing from a text
 * end at their default. fields is the one parser the readers share, and a slot counts as empty
 * whenever it returns null; every change sets Persist.dirty.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SuperBoplBattle
{
    // Ten saved slots, the first five holding the presets shipped with the plugin. Each slot keeps one text:
    //   name | part codes | Section.Key=value pairs separated by ';'
    public static class Presets
    {
        /// <summary>
        /// Slots 0 to 4 are the built in ones, because defaults holds five texts; the rest are free
        /// for players. Config keys run from Slot1 to Slot10.
        /// </summary>
        public const int slots = 10;

        /// <summary>
        /// Part indexes: they index partCodes, the include arrays passed to save and load, and the
        /// used array inside load. entriesOf treats any index other than match as the abilities
        /// part.
        /// </summary>
        public const int match = 0;
        public const int abilities = 1;
        /// <summary>
        /// Longest name clean returns, counted after trimming.
        /// </summary>
        public const int nameLimit = 24;
        /// <summary>
        /// The three separators of a slot text. clean strips all of them from names, so a name can
        /// never add a field or a pair; values may still hold '=', since only the first one in a
        /// pair splits it.
        /// </summary>
        private const char field = '|';
        private const char pair = ';';
        private const char equal = '=';
        /// <summary>
        /// Written as a pair by save but never a config entry: load catches this key before looking
        /// up entries and sets the number of abilities on the live Settings object, clamped to
        /// 1..3.
        /// </summary>
        private const string abilitiesKey = "Match.NumberOfAbilities";
        /// <summary>
        /// Code of each part, by part index. This order fixes the order of codes in saved texts, so
        /// a save with both parts always writes MA.
        /// </summary>
        private static readonly string[] partCodes = new string[] { "M", "A" };
        /// <summary>
        /// Null until init has bound them, so every other method needs init to have run first.
        /// </summary>
        private static readonly ConfigEntry<string>[] stored = new ConfigEntry<string>[slots];
        /// <summary>
        /// Texts of the built in slots, in slot order. Their count decides which slots are built
        /// in, and the text before the first '|' is each slot's default name.
        /// </summary>
        private static readonly string[] defaults = new string[]
        {
            "Competitive|MA|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=false;Match.RandomMirroring=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=15;Randomizer.SuddenDeathMax=60;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=13;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=20;Randomizer.HideAbilitiesUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=3;Randomizer.CastTimeMaxTenths=13;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=3;Randomizer.ProjectileScaleMaxTenths=18;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=3;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-5;Randomizer.PlayerScaleMaxTenths=5;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleUseCountMax=3;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleMax=2;Abilities.BlackHoleScaleUnique=true;Abilities.GustPowerRandom=true;Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true;Abilities.EnginePowerRandom=true;Abilities.EngineLifespanRandom=true;Abilities.BlinkGunDurationRandom=true;Abilities.RockDurationRandom=true;Abilities.RockScaleRandom=true;Abilities.MeteorPowerRandom=true;Abilities.BeamRotationSpeedRandom=true;Abilities.BeamDurationRandom=true;Abilities.GrenadeBlowTimeRandom=true;Abilities.SmokeCloudsRandom=true;Abilities.RollWindUpTimeRandom=true;Abilities.RollDurationRandom=true;Abilities.MineActivationTimeRandom=true;Abilities.MineBlowUpTimeRandom=true;Abilities.MineTriggerAreaRandom=true;Abilities.TeleportAreaRandom=true;Abilities.MagnetGunHoldDurationRandom=true;Abilities.SpikeSizeRandom=true;Abilities.Banned=Grappling hook,Growth ray,Invisibility,Platform,Push,Revival,Shrink ray,Time stop",
            "Relaxed|MA|Match.GuaranteeOffensiveWeapon=true;Match.JumpsAmount=2;Randomizer.SuddenDeathOn=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=8;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=8;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileSpeedOn=true;Randomizer.PlayerScaleOn=true;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.InvisibilityRechargeWhileInvisible=true;Abilities.BlackHolePushable=true;Abilities.TeleportPushable=true;Abilities.Banned=",
            "Mayhem|MA|Match.GuaranteeOffensiveWeapon=true;Match.AbilityCooldownTenths=5;Match.CastTimeTenths=5;Match.RerollAfterUse=true;Match.JumpsAmount=2;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=2;Randomizer.CooldownMaxTenths=7;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=6;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=13;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=13;Randomizer.ProjectileSpeedMaxTenths=20;Randomizer.DisplayRandomizations=true;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.GrenadeBlowTimeTenths=7;Abilities.MineActivationTimeTenths=5;Abilities.MineTriggerAreaTenths=15;Abilities.Banned=Beam,Black hole,Drill,Engine,Grappling hook,Gust,Invisibility,Magnet gun,Platform,Push,Revival,Rock,Roll,Smoke,Spike,Teleport,Tesla coil,Throw,Time stop",
            "Secrets|MA|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.AbilityCooldownTenths=15;Match.CastTimeTenths=13;Match.RerollAfterUse=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=60;Randomizer.SuddenDeathMax=120;Randomizer.SuddenDeathExposeTime=false;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=11;Randomizer.CooldownMaxTenths=17;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=10;Randomizer.CastTimeMaxTenths=16;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=6;Randomizer.ProjectileSpeedMaxTenths=10;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.UniqueProperties=true;Abilities.GrenadeBlowTimeRandom=true;Abilities.MineBlowUpTimeRandom=true;Abilities.SmokeCloudsTenths=15;Abilities.Banned=",
            "Chaos|MA|Match.GuaranteeOffensiveWeapon=true;Match.RerollAfterUse=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=10;Randomizer.SuddenDeathMax=120;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=1;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.AbilityAmountTwoChance=15;Randomizer.AbilityAmountOneChance=15;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=33;Randomizer.HideAbilitiesUnique=true;Randomizer.JumpHeightOn=true;Randomizer.JumpHeightMinTenths=3;Randomizer.JumpHeightMaxTenths=20;Randomizer.JumpsAmountOn=true;Randomizer.JumpsAmountMax=3;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=0;Randomizer.CastTimeMaxTenths=20;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=2;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=2;Randomizer.ProjectileSpeedMaxTenths=20;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-15;Randomizer.PlayerScaleMaxTenths=20;Randomizer.PlayerScaleUnique=true;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleUnique=true;Abilities.GustPowerRandom=true;Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true;Abilities.EnginePowerRandom=true;Abilities.EngineLifespanRandom=true;Abilities.BlinkGunDurationRandom=true;Abilities.RockDurationRandom=true;Abilities.RockScaleRandom=true;Abilities.MeteorPowerRandom=true;Abilities.BeamRotationSpeedRandom=true;Abilities.BeamDurationRandom=true;Abilities.GrenadeBlowTimeRandom=true;Abilities.SmokeCloudsRandom=true;Abilities.RollWindUpTimeRandom=true;Abilities.RollDurationRandom=true;Abilities.MineActivationTimeRandom=true;Abilities.MineBlowUpTimeRandom=true;Abilities.MineTriggerAreaRandom=true;Abilities.TeleportAreaRandom=true;Abilities.GrapplingHookLengthRandom=true;Abilities.MagnetGunHoldDurationRandom=true;Abilities.SpikeSizeRandom=true;Abilities.UniqueProperties=true;Abilities.InvisibilityRechargeWhileInvisible=true;Abilities.BlackHolePushable=true;Abilities.TeleportPushable=true;Abilities.RevivalPushable=true;Abilities.Banned=",
        };
        // The texts each built in slot held in earlier versions: a slot still holding one of them is moved up to
        // today's default. Any other text is kept, with old setting names brought up to date.
        private static readonly string[][] previous = new string[][]
        {
            new string[]
            {
                "Competitive|MA|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=false;Match.RandomMirroring=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=15;Randomizer.SuddenDeathMax=60;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=13;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=20;Randomizer.HideAbilitiesUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=3;Randomizer.CastTimeMaxTenths=13;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=3;Randomizer.ProjectileScaleMaxTenths=18;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=3;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-5;Randomizer.PlayerScaleMaxTenths=5;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleUseCountMax=3;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleMax=2;Abilities.BlackHoleScaleUnique=true;Abilities.GustPowerRandom=true;Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true;Abilities.EnginePowerRandom=true;Abilities.EngineLifespanRandom=true;Abilities.BlinkGunDurationRandom=true;Abilities.RockDurationRandom=true;Abilities.RockScaleRandom=true;Abilities.MeteorPowerRandom=true;Abilities.BeamRotationSpeedRandom=true;Abilities.BeamDurationRandom=true;Abilities.UniqueProperties=true;Abilities.Banned=Grappling hook,Growth ray,Invisibility,Platform,Push,Revival,Shrink ray,Time stop",
                "Competitive|MRB|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=false;Match.RandomMirroring=true;Match.BlackHoleUseCount=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=10;Match.CastTimeTenths=10;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=15;Randomizer.SuddenDeathMax=60;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=13;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.AbilityAmountTwoChance=20;Randomizer.AbilityAmountOneChance=10;Randomizer.BlackHoleUsesOn=true;Randomizer.BlackHoleUseCountMin=1;Randomizer.BlackHoleUseCountMax=3;Randomizer.BlackHoleScaleOn=true;Randomizer.BlackHoleScaleMin=-5;Randomizer.BlackHoleScaleMax=2;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=20;Randomizer.HideAbilitiesUnique=true;Randomizer.RerollAfterUseOn=false;Randomizer.JumpHeightOn=false;Randomizer.JumpHeightMinTenths=5;Randomizer.JumpHeightMaxTenths=15;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=3;Randomizer.CastTimeMaxTenths=13;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=3;Randomizer.ProjectileScaleMaxTenths=18;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=3;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.GustOn=true;Randomizer.DashOn=true;Randomizer.EngineOn=true;Randomizer.BlinkGunOn=true;Randomizer.RockOn=true;Randomizer.MeteorOn=true;Randomizer.BeamOn=true;Randomizer.UniqueAbilityProperties=true;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-5;Randomizer.PlayerScaleMaxTenths=5;Randomizer.PlayerScaleUnique=false;Abilities.Banned=Grappling hook,Growth ray,Invisibility,Platform,Push,Revival,Shrink ray,Time stop",
            },
            new string[]
            {
                "Relaxed|MA|Match.GuaranteeOffensiveWeapon=true;Randomizer.SuddenDeathOn=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=10;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=10;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileSpeedOn=true;Randomizer.PlayerScaleOn=true;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.Banned=",
                "Relaxed|MRB|Match.HideAbilities=false;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUseCount=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=10;Match.CastTimeTenths=10;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=30;Randomizer.SuddenDeathMax=90;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=3;Randomizer.CooldownMaxTenths=10;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=false;Randomizer.AbilityAmountTwoChance=20;Randomizer.AbilityAmountOneChance=10;Randomizer.BlackHoleUsesOn=true;Randomizer.BlackHoleUseCountMin=1;Randomizer.BlackHoleUseCountMax=5;Randomizer.BlackHoleScaleOn=true;Randomizer.BlackHoleScaleMin=-3;Randomizer.BlackHoleScaleMax=0;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=false;Randomizer.HideAbilitiesChance=50;Randomizer.HideAbilitiesUnique=false;Randomizer.RerollAfterUseOn=false;Randomizer.JumpHeightOn=false;Randomizer.JumpHeightMinTenths=5;Randomizer.JumpHeightMaxTenths=15;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=10;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=5;Randomizer.ProjectileScaleMaxTenths=15;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=5;Randomizer.ProjectileSpeedMaxTenths=15;Randomizer.GustOn=false;Randomizer.DashOn=false;Randomizer.EngineOn=false;Randomizer.BlinkGunOn=false;Randomizer.RockOn=false;Randomizer.MeteorOn=false;Randomizer.BeamOn=false;Randomizer.UniqueAbilityProperties=false;Randomizer.DisplayRandomizations=false;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-10;Randomizer.PlayerScaleMaxTenths=10;Randomizer.PlayerScaleUnique=false;Abilities.Banned=",
            },
            new string[]
            {
                "Mayhem|MA|Match.GuaranteeOffensiveWeapon=true;Match.AbilityCooldownTenths=5;Match.CastTimeTenths=5;Match.RerollAfterUse=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=2;Randomizer.CooldownMaxTenths=7;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=6;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=13;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=12;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.DisplayRandomizations=true;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.Banned=Beam,Black hole,Drill,Engine,Grappling hook,Gust,Invisibility,Magnet gun,Platform,Push,Revival,Rock,Roll,Smoke,Spike,Teleport,Tesla coil,Throw,Time stop",
                "Mayhem|MRB|Match.HideAbilities=false;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUseCount=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=5;Match.CastTimeTenths=5;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=false;Randomizer.SuddenDeathMin=30;Randomizer.SuddenDeathMax=90;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=2;Randomizer.CooldownMaxTenths=7;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=false;Randomizer.AbilityAmountTwoChance=20;Randomizer.AbilityAmountOneChance=10;Randomizer.BlackHoleUsesOn=false;Randomizer.BlackHoleUseCountMin=1;Randomizer.BlackHoleUseCountMax=5;Randomizer.BlackHoleScaleOn=false;Randomizer.BlackHoleScaleMin=-3;Randomizer.BlackHoleScaleMax=0;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=false;Randomizer.HideAbilitiesChance=50;Randomizer.HideAbilitiesUnique=false;Randomizer.RerollAfterUseOn=true;Randomizer.JumpHeightOn=false;Randomizer.JumpHeightMinTenths=5;Randomizer.JumpHeightMaxTenths=15;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=6;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=13;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=12;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.GustOn=false;Randomizer.DashOn=false;Randomizer.EngineOn=false;Randomizer.BlinkGunOn=false;Randomizer.RockOn=false;Randomizer.MeteorOn=false;Randomizer.BeamOn=false;Randomizer.UniqueAbilityProperties=false;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=false;Randomizer.PlayerScaleMinTenths=-10;Randomizer.PlayerScaleMaxTenths=10;Randomizer.PlayerScaleUnique=false;Abilities.Banned=Beam,Black hole,Drill,Engine,Grappling hook,Gust,Invisibility,Magnet gun,Platform,Push,Revival,Rock,Roll,Smoke,Spike,Teleport,Tesla coil,Throw,Time stop",
                "Explosions|MRB|Match.HideAbilities=false;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUses=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=5;Match.CastTimeTenths=5;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=false;Randomizer.SuddenDeathMin=30;Randomizer.SuddenDeathMax=90;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=2;Randomizer.CooldownMaxTenths=7;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=false;Randomizer.AbilityAmountTwoChance=20;Randomizer.AbilityAmountOneChance=10;Randomizer.BlackHoleUsesOn=false;Randomizer.BlackHoleUsesMin=1;Randomizer.BlackHoleUsesMax=5;Randomizer.BlackHoleScaleOn=false;Randomizer.BlackHoleScaleMin=-3;Randomizer.BlackHoleScaleMax=0;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=false;Randomizer.HideAbilitiesChance=50;Randomizer.HideAbilitiesUnique=false;Randomizer.RerollAfterUseOn=true;Randomizer.JumpHeightOn=false;Randomizer.JumpHeightMinTenths=5;Randomizer.JumpHeightMaxTenths=15;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=2;Randomizer.CastTimeMaxTenths=6;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=13;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=12;Randomizer.ProjectileSpeedMaxTenths=18;Randomizer.GustOn=false;Randomizer.DashOn=false;Randomizer.EngineOn=false;Randomizer.BlinkGunOn=false;Randomizer.RockOn=false;Randomizer.MeteorOn=false;Randomizer.BeamOn=false;Randomizer.UniqueAbilityProperties=false;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=false;Randomizer.PlayerScaleMinTenths=-10;Randomizer.PlayerScaleMaxTenths=10;Randomizer.PlayerScaleUnique=false;Abilities.Banned=Beam,Black hole,Drill,Duplicator,Engine,Grappling hook,Gust,Invisibility,Magnet gun,Platform,Push,Revival,Rock,Roll,Smoke,Spike,Teleport,Tesla coil,Throw,Time stop",
            },
            new string[]
            {
                "Secrets|MA|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.AbilityCooldownTenths=15;Match.CastTimeTenths=13;Match.RerollAfterUse=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=60;Randomizer.SuddenDeathMax=120;Randomizer.SuddenDeathExposeTime=false;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=12;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=10;Randomizer.CastTimeMaxTenths=16;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=6;Randomizer.ProjectileSpeedMaxTenths=10;Abilities.BlackHoleUseCountMax=5;Abilities.BlackHoleScaleMin=-3;Abilities.BlackHoleScaleMax=0;Abilities.BlackHoleScaleUnique=true;Abilities.Banned=",
                "Secrets|MRB|Match.HideAbilities=true;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUseCount=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=15;Match.CastTimeTenths=13;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=60;Randomizer.SuddenDeathMax=120;Randomizer.SuddenDeathExposeTime=false;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=12;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=false;Randomizer.AbilityAmountTwoChance=20;Randomizer.AbilityAmountOneChance=10;Randomizer.BlackHoleUsesOn=false;Randomizer.BlackHoleUseCountMin=1;Randomizer.BlackHoleUseCountMax=5;Randomizer.BlackHoleScaleOn=false;Randomizer.BlackHoleScaleMin=-3;Randomizer.BlackHoleScaleMax=0;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=false;Randomizer.HideAbilitiesChance=50;Randomizer.HideAbilitiesUnique=false;Randomizer.RerollAfterUseOn=true;Randomizer.JumpHeightOn=false;Randomizer.JumpHeightMinTenths=5;Randomizer.JumpHeightMaxTenths=15;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=10;Randomizer.CastTimeMaxTenths=16;Randomizer.ProjectileScaleOn=false;Randomizer.ProjectileScaleMinTenths=5;Randomizer.ProjectileScaleMaxTenths=15;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=6;Randomizer.ProjectileSpeedMaxTenths=10;Randomizer.GustOn=false;Randomizer.DashOn=false;Randomizer.EngineOn=false;Randomizer.BlinkGunOn=false;Randomizer.RockOn=false;Randomizer.MeteorOn=false;Randomizer.BeamOn=false;Randomizer.UniqueAbilityProperties=false;Randomizer.DisplayRandomizations=false;Randomizer.PlayerScaleOn=false;Randomizer.PlayerScaleMinTenths=-10;Randomizer.PlayerScaleMaxTenths=10;Randomizer.PlayerScaleUnique=false;Abilities.Banned=",
            },
            new string[]
            {
                "Chaos|MA|Match.GuaranteeOffensiveWeapon=true;Match.RerollAfterUse=true;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=10;Randomizer.SuddenDeathMax=120;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=1;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.AbilityAmountTwoChance=15;Randomizer.AbilityAmountOneChance=15;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=33;Randomizer.HideAbilitiesUnique=true;Randomizer.JumpHeightOn=true;Randomizer.JumpHeightMinTenths=3;Randomizer.JumpHeightMaxTenths=20;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=0;Randomizer.CastTimeMaxTenths=20;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=2;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=2;Randomizer.ProjectileSpeedMaxTenths=20;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-15;Randomizer.PlayerScaleMaxTenths=20;Randomizer.PlayerScaleUnique=true;Abilities.BlackHoleUseCountRandom=true;Abilities.BlackHoleScaleRandom=true;Abilities.BlackHoleScaleUnique=true;Abilities.GustPowerRandom=true;Abilities.DashLengthRandom=true;Abilities.DashSpeedRandom=true;Abilities.EnginePowerRandom=true;Abilities.EngineLifespanRandom=true;Abilities.BlinkGunDurationRandom=true;Abilities.RockDurationRandom=true;Abilities.RockScaleRandom=true;Abilities.MeteorPowerRandom=true;Abilities.BeamRotationSpeedRandom=true;Abilities.BeamDurationRandom=true;Abilities.UniqueProperties=true;Abilities.Banned=",
                "Chaos|MRB|Match.HideAbilities=false;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUseCount=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=10;Match.CastTimeTenths=10;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=10;Randomizer.SuddenDeathMax=120;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=1;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.AbilityAmountTwoChance=15;Randomizer.AbilityAmountOneChance=15;Randomizer.BlackHoleUsesOn=true;Randomizer.BlackHoleUseCountMin=1;Randomizer.BlackHoleUseCountMax=0;Randomizer.BlackHoleScaleOn=true;Randomizer.BlackHoleScaleMin=-5;Randomizer.BlackHoleScaleMax=5;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=33;Randomizer.HideAbilitiesUnique=true;Randomizer.RerollAfterUseOn=true;Randomizer.JumpHeightOn=true;Randomizer.JumpHeightMinTenths=3;Randomizer.JumpHeightMaxTenths=20;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=0;Randomizer.CastTimeMaxTenths=20;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=2;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=2;Randomizer.ProjectileSpeedMaxTenths=20;Randomizer.GustOn=true;Randomizer.DashOn=true;Randomizer.EngineOn=true;Randomizer.BlinkGunOn=true;Randomizer.RockOn=true;Randomizer.MeteorOn=true;Randomizer.BeamOn=true;Randomizer.UniqueAbilityProperties=true;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-15;Randomizer.PlayerScaleMaxTenths=20;Randomizer.PlayerScaleUnique=true;Abilities.Banned=",
                "Chaos|MRB|Match.HideAbilities=false;Match.GuaranteeOffensiveWeapon=true;Match.NaturalAbilitySpawning=true;Match.RandomMirroring=false;Match.BlackHoleUses=1;Match.BlackHoleScale=0;Match.AbilityCooldownTenths=10;Match.CastTimeTenths=10;Match.PlayerScaleTenths=0;Match.SuddenDeathSeconds=-2;Match.NumberOfAbilities=3;Randomizer.SuddenDeathOn=true;Randomizer.SuddenDeathMin=10;Randomizer.SuddenDeathMax=120;Randomizer.SuddenDeathExposeTime=true;Randomizer.CooldownOn=true;Randomizer.CooldownMinTenths=1;Randomizer.CooldownMaxTenths=20;Randomizer.CooldownUnique=true;Randomizer.AbilityAmountOn=true;Randomizer.AbilityAmountTwoChance=15;Randomizer.AbilityAmountOneChance=15;Randomizer.BlackHoleUsesOn=true;Randomizer.BlackHoleUsesMin=1;Randomizer.BlackHoleUsesMax=6;Randomizer.BlackHoleScaleOn=true;Randomizer.BlackHoleScaleMin=-5;Randomizer.BlackHoleScaleMax=5;Randomizer.BlackHoleScaleUnique=true;Randomizer.HideAbilitiesOn=true;Randomizer.HideAbilitiesChance=50;Randomizer.HideAbilitiesUnique=true;Randomizer.RerollAfterUseOn=true;Randomizer.JumpHeightOn=true;Randomizer.JumpHeightMinTenths=3;Randomizer.JumpHeightMaxTenths=20;Randomizer.CastTimeOn=true;Randomizer.CastTimeMinTenths=0;Randomizer.CastTimeMaxTenths=20;Randomizer.ProjectileScaleOn=true;Randomizer.ProjectileScaleMinTenths=2;Randomizer.ProjectileScaleMaxTenths=20;Randomizer.ProjectileSpeedOn=true;Randomizer.ProjectileSpeedMinTenths=2;Randomizer.ProjectileSpeedMaxTenths=20;Randomizer.GustOn=true;Randomizer.DashOn=true;Randomizer.EngineOn=true;Randomizer.BlinkGunOn=true;Randomizer.RockOn=true;Randomizer.MeteorOn=true;Randomizer.BeamOn=true;Randomizer.UniqueAbilityProperties=true;Randomizer.DisplayRandomizations=true;Randomizer.PlayerScaleOn=true;Randomizer.PlayerScaleMinTenths=-15;Randomizer.PlayerScaleMaxTenths=20;Randomizer.PlayerScaleUnique=true;Abilities.Banned=",
            },
        };
        // Registers one stored entry for every slot; missing keys in the settings file are filled with the defaults.
        public static void init(ConfigFile config)
        {
            // Every slot is bound, migrated and checked in turn; slots do not depend on each
            // other.
            for (int slot = 0; slot < slots; ++slot)
            {
                // Built in slots get their shipped text as the entry's default, other slots an
                // empty text, which fields reads as empty. The key uses slot + 1, so slot 0 is
                // stored as Slot1.
                stored[slot] = config.Bind<string>("Presets", "Slot" + (slot + 1), slot < defaults.Length ? defaults[slot] : "",
                    "Saved preset. Written by the presets popup of the settings menu.");
                // Migration runs before the old test below, because old compares the stored text
                // with migrated earlier texts. A saved "Relaxed|MRB|..." becomes "Relaxed|MA|..."
                // with renamed keys, just as its copy in previous does, so the two compare equal.
                string upgraded = migrate(stored[slot].Value);
                // Assigns only when migration changed the text, leaving an up to date entry
                // untouched.
                if (upgraded != stored[slot].Value) stored[slot].Value = upgraded;
                // A built in slot that is blank, malformed or still one of its earlier shipped
                // texts is set to today's default. A deleted built in slot is therefore filled
                // again at the next start, while a deleted free slot stays empty. old is only
                // reached for built in slots, which keeps previous[slot] in range.
                if (builtIn(slot) && (fields(slot) == null || old(slot))) stored[slot].Value = defaults[slot];
            }
        }
        // Whether a slot still holds a text an earlier version shipped.
        private static bool old(int slot)
        {
            // Each earlier text is migrated first, so it is compared in the same form init left
            // the stored text in. The match must be exact, so a single changed value keeps the
            // player's own text.
            foreach (string text in previous[slot]) if (stored[slot].Value == migrate(text)) return true;
            return false;
        }
        // The part codes of a text. Older texts used R for both parts and B for the abilities.
        private static string codes(string text)
        {
            // text is only the part code field. Examples: "MRB" and "MR" both give "MA", "B" gives
            // "A", and "MA" or "M" come back unchanged, since they hold neither R nor B.
            bool randomizer = text.Contains("R");
            bool withAbility = text.Contains("B");
            // Current codes hold neither letter, so running this again on an up to date field
            // changes nothing.
            if (!randomizer && !withAbility) return text;
            string parts = "";
            // R alone is enough to add both parts; building the result in this order keeps M
            // before A.
            if (text.Contains("M") || randomizer) parts += partCodes[match];
            if (withAbility || randomizer) parts += partCodes[abilities];
            return parts;
        }
        // Brings a saved text up to date: old part codes and old setting names.
        private static string migrate(string text)
        {
            // Null or empty texts are left as they are; fields reads them as empty.
            if (string.IsNullOrEmpty(text)) return text;
            // At most three pieces, so any further '|' stays inside the pairs.
            string[] pieces = text.Split(new[] { field }, 3);
            // A text with fewer than three pieces is returned unchanged, and fields later reads it
            // as empty.
            if (pieces.Length < 3) return text;
            pieces[1] = codes(pieces[1]);
            string[] pairs = pieces[2].Split(pair);
            for (int index = 0; index < pairs.Length; ++index)
            {
                // Only pairs with a non empty key before the first '=' are handed to
                // OldKeys.presetItem, whose returned text replaces the whole pair. Other pieces,
                // including the empty one a trailing ';' leaves, are kept as they are.
                int split = pairs[index].IndexOf(equal);
                if (split > 0) pairs[index] = OldKeys.presetItem(pairs[index].Substring(0, split), pairs[index].Substring(split + 1));
            }
            // Rebuilt from the same three fields, so the name and the order of the pairs are kept.
            return pieces[0] + field + pieces[1] + field + String.Join(pair.ToString(), pairs);
        }
        /// <summary>
        /// Built in means slots 0 to 4, the ones with a shipped default; negative and larger
        /// numbers give false.
        /// </summary>
        public static bool builtIn(int slot) { return slot >= 0 && slot < defaults.Length; }
        // Changed since shipped, and so worth taking back.
        public static bool modified(int slot) { return builtIn(slot) && stored[slot].Value != defaults[slot]; }
        // Nothing usable saved.
        public static bool empty(int slot) { return fields(slot) == null; }
        // A built in slot is named by its default text, any other by its number.
        public static string defaultName(int slot)
        {
            // Example: slot 0 gives "Competitive" from its default text. Slot 5, the first free
            // one, gives "Slot 1" and slot 9 gives "Slot 5", although their config keys are Slot6
            // and Slot10.
            return builtIn(slot) ? defaults[slot].Substring(0, defaults[slot].IndexOf(field)) : "Slot " + (slot - defaults.Length + 1);
        }
        public static string name(int slot)
        {
            // An empty slot shows its default name; otherwise the first field is returned exactly
            // as saved.
            string[] saved = fields(slot);
            return saved == null ? defaultName(slot) : saved[0];
        }
        // Whether the saved preset holds a part.
        public static bool contains(int slot, int part)
        {
            string[] saved = fields(slot);
            // A plain substring test on the code field. part must be match or abilities, the only
            // indexes of partCodes.
            return saved != null && saved[1].Contains(partCodes[part]);
        }
        // A name without separators or control characters, trimmed and cut to the limit.
        public static string clean(string text)
        {
            // Example: "  My|set;=up  " keeps "Mysetup". Null is read as an empty text, and a name
            // with nothing left gives an empty result, which save and rename replace with the
            // default name.
            StringBuilder cleaned = new StringBuilder();
            string value = text ?? "";
            for (int index = 0; index < value.Length; ++index)
            {
                char letter = value[index];
                if (letter != field && letter != pair && letter != equal && !char.IsControl(letter)) cleaned.Append(letter);
            }
            string trimmed = cleaned.ToString().Trim();
            // Cut after trimming, so the result never exceeds nameLimit characters.
            return trimmed.Length <= nameLimit ? trimmed : trimmed.Substring(0, nameLimit);
        }
        private static List<ConfigEntryBase> entriesOf(int part)
        {
            List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
            // A fresh list on each call: the match part takes the feature entries followed by
            // Rando.all, the abilities part AbilitySettings.all. save writes and load resets
            // exactly these entries, so an entry added to one of these lists is saved and loaded
            // with its part.
            if (part == match)
            { entries.AddRange(Features.matchEntries()); entries.AddRange(Rando.all); }
            else entries.AddRange(AbilitySettings.all);
            return entries;
        }
        // Saves everything from the parts marked as one preset, under its own name.
        public static void save(int slot, string title, bool[] include)
        {
            StringBuilder parts = new StringBuilder();
            List<string> values = new List<string>();
            // Parts are visited in partCodes order, which gives the order of codes and of pairs in
            // the text.
            for (int part = 0; part < partCodes.Length; ++part)
            {
                // include is indexed by part and must be at least as long as partCodes.
                if (!include[part]) continue;
                parts.Append(partCodes[part]);
                // Each pair is the entry's Section.Key, as keyOf builds it, and its serialized
                // value, which load later passes back to SetSerializedValue.
                foreach (ConfigEntryBase entry in entriesOf(part)) values.Add(keyOf(entry) + equal + entry.GetSerializedValue());
                // The banned list is not among AbilitySettings.all, so it is added to the
                // abilities part here.
                if (part == abilities) values.Add(keyOf(BannedAbilities.stored) + equal + BannedAbilities.stored.GetSerializedValue());
                Settings settings = Settings.Get();
                // The number of abilities is read from the live Settings and stored under
                // abilitiesKey. With no Settings object the pair is left out, and load then keeps
                // the 3 it sets before reading pairs.
                if (part == match && settings != null) values.Add(abilitiesKey + equal + RandomAmountGetter.stored(settings));
            }
            if (parts.Length == 0) return; // Nothing to preserve means nothing to save.
            string name = clean(title);
            // A blank or fully stripped title falls back to the slot's default name, so save never
            // writes an empty name.
            if (name.Length == 0) name = defaultName(slot);
            // Example: slot 6 saved with an empty title and only match included becomes "Slot
            // 2|M|" followed by the match pairs and the abilities pair. The previous text is
            // replaced whole.
            stored[slot].Value = name + field + parts + field + String.Join(pair.ToString(), values.ToArray());
            // Marks the change through Persist.dirty, as load, rename, delete and reset do.
            Persist.dirty = true;
        }
        // Applies from the parts marked: everything chosen back to its default first, then each one described.
        public static void load(int slot, bool[] include)
        {
            string[] saved = fields(slot);
            // An empty slot leaves every setting unchanged.
            if (saved == null) return;
            Dictionary<string, ConfigEntryBase> known = new Dictionary<string, ConfigEntryBase>();
            // Records which parts are applied, so the banned list, the number of abilities and the
            // reload below follow the same choice.
            bool[] used = new bool[partCodes.Length];
            for (int part = 0; part < partCodes.Length; ++part)
            {
                // A part is applied only when asked for and present in the text, so loading match
                // from an abilities only preset leaves match settings untouched.
                used[part] = include[part] && saved[1].Contains(partCodes[part]);
                if (!used[part]) continue;
                // Every entry of a used part goes back to its default before any pair is read, so
                // a setting the text does not name ends at its default, not at its current value.
                // Only entries registered here can be set below.
                foreach (ConfigEntryBase entry in entriesOf(part)) { entry.BoxedValue = entry.DefaultValue; known[keyOf(entry)] = entry; }
            }
            // The banned list is registered but not reset first, so it changes only if the text
            // holds an Abilities.Banned pair.
            if (used[abilities]) known[keyOf(BannedAbilities.stored)] = BannedAbilities.stored;
            // 3 is the value kept when the text has no usable abilitiesKey pair.
            if (used[match] && Settings.Get() != null) Settings.Get().NumberOfAbilities = 3;
            foreach (string item in saved[2].Split(pair))
            {
                // Splits at the first '=', so values such as the banned list may hold '='
                // themselves. Pieces without '=' or with an empty key are skipped.
                int split = item.IndexOf(equal);
                if (split <= 0) continue;
                string key = item.Substring(0, split);
                string value = item.Substring(split + 1);
                // Checked before the entry lookup, because abilitiesKey names no config entry.
                // Examples: 5 becomes 3, 0 becomes 1, and a value that is not a number leaves the
                // 3 set above. Ignored when match is not used.
                if (key == abilitiesKey)
                {
                    int amount;
                    if (used[match] && int.TryParse(value, out amount) && Settings.Get() != null) Settings.Get().NumberOfAbilities = Mathf.Clamp(amount, 1, 3);
                    continue;
                }
                ConfigEntryBase entry;
                // Keys of unused parts are skipped here too, since only the entries of used parts
                // are in known.
                if (!known.TryGetValue(key, out entry)) continue; // From a version this one does not have: keep the default.
                // A value the entry cannot take is logged and skipped; that entry keeps its
                // default and the remaining pairs are still applied.
                try { entry.SetSerializedValue(value); }
                catch (Exception issue) { Plugin.log.LogWarning("Preset value " + key + " skipped: " + issue.Message); }
            }
            // Runs after every pair, so BannedAbilities sees the final banned text.
            if (used[abilities]) BannedAbilities.reload();
            Persist.dirty = true;
        }
        public static void rename(int slot, string title)
        {
            string[] saved = fields(slot);
            // Renaming an empty slot does nothing.
            if (saved == null) return;
            // Cleaned with the same rules and fallback as save.
            string name = clean(title);
            if (name.Length == 0) name = defaultName(slot);
            // An unchanged name returns without writing or setting Persist.dirty.
            if (name == saved[0]) return;
            // Codes and pairs are kept as they are. A renamed built in slot no longer equals its
            // default, so modified reports it.
            stored[slot].Value = name + field + saved[1] + field + saved[2];
            Persist.dirty = true;
        }
        public static void delete(int slot)
        {
            // An empty text reads as empty through fields. A built in slot cleared here gets its
            // default back from init at the next start. slot must be 0 to 9.
            stored[slot].Value = "";
            Persist.dirty = true;
        }
        // Back to the shipped default; built in slots only.
        public static void reset(int slot)
        {
            // Free slots have no default and are left as they are.
            if (!builtIn(slot)) return;
            // After this, modified reports false for the slot until it is changed again.
            stored[slot].Value = defaults[slot];
            Persist.dirty = true;
        }
        private static string keyOf(ConfigEntryBase entry)
        {
            // Example: an entry in section Match with key JumpsAmount gives "Match.JumpsAmount",
            // the form save writes and load looks up.
            return entry.Definition.Section + "." + entry.Definition.Key;
        }
        // The three parts of a saved text for a real slot, or none where there is nothing in it.
        private static string[] fields(int slot)
        {
            // Out of range slots read as empty, so name, contains and empty accept any number.
            if (slot < 0 || slot >= slots) return null;
            // At most three pieces, so a '|' inside the pairs stays in the last field.
            string[] pieces = stored[slot].Value.Split(new[] { field }, 3);
            // Examples: "Mine|" splits into two pieces and "Mine||a=b" has no part codes, so both
            // read as empty; "Mine|MA|" is a valid preset with no pairs.
            if (pieces.Length < 3 || pieces[1].Length == 0) return null;
            return pieces;
        }
    }
}
