/*
 * Declares the mod's toggles and tuning values as BepInEx config entries, which init binds from
 * the plugin's ConfigFile under a Features or a Match section. Other code, such as FairDraw, reads
 * the Value of these static fields directly, so init must run before any of them is touched, or
 * they are null. matchEntries lists the entries that count as match settings. resetMatch returns
 * those entries, plus the game's own ability count, to their defaults.
 */
namespace SuperBoplBattle;

using BepInEx.Configuration;

public static class Features {
    public static ConfigEntry<bool> bans;
    public static ConfigEntry<bool> autoRandom;
    public static ConfigEntry<bool> overwriteSettings;
    public static ConfigEntry<bool> overwritePause;
    public static ConfigEntry<bool> fixHeldLeave;
    public static ConfigEntry<bool> suddenTimer;
    public static ConfigEntry<bool> preventSwap;
    public static ConfigEntry<bool> autoContinue;
    public static ConfigEntry<bool> playerMemory;
    public static ConfigEntry<bool> keyboardAim;
    public static ConfigEntry<bool> fairDraw;
    public static ConfigEntry<bool> displayTimers;

    public static ConfigEntry<bool> naturalSpawns;
    public static ConfigEntry<bool> randomMirror;
    public static ConfigEntry<bool> help;

    public static ConfigEntry<bool> hideAbilities;
    public static ConfigEntry<bool> guaranteeOffense;

    public static ConfigEntry<bool> rerollAfterUse;
    public static ConfigEntry<double> cooldownTenths;
    public static ConfigEntry<double> castTenths;
    public static ConfigEntry<double> playerScale;
    public static ConfigEntry<double> jumpTenths;
    public static ConfigEntry<double> jumps;
    public static ConfigEntry<double> projScaleTenths;
    public static ConfigEntry<double> projSpeedTenths;

    /// <summary>
    /// Bind returns the entry for a section and key, using the value already in the config file
    /// when one exists and the given default otherwise.
    /// </summary>
    public static void init(ConfigFile config)
    {
        // BepInEx writes each description into the config file as a comment above its key.
        bans = config.Bind("Features", "AbilityBans", true,
            "Ability bans: right click bans in the ability grid, banned abilities are skipped by random rolls and bubbles. Off hides the ban interface and ignores bans, the banned list is kept.");
        autoRandom = config.Bind("Features", "AutoRandom", true,
            "New players join with every ability slot set to the random ability.");
        overwriteSettings = config.Bind("Features", "OverwriteVanillaSettings", true,
            "The Settings button in the main menu opens the SuperBoplBattle settings instead of the vanilla settings screen.");
        overwritePause = config.Bind("Features", "OverwritePauseMenu", true,
            "Local games: the leave menu pauses the game and every player confirms leaving. Used during a match and on the score screen.");
        fixHeldLeave = config.Bind("Features", "FixHeldLeaveButton", true,
            "Score screen: a leave button (Esc, B, Select) that was already held before the screen accepted input does not trigger until it is released.");
        suddenTimer = config.Bind("Features", "SuddenDeathTimer", true,
            "Shows the time left before sudden death at the top of the screen during a match. It turns red for the last 10 seconds and fades out after sudden death starts.");
        // AutoContinue and FairDraw are the only Features toggles that default to off.
        autoContinue = config.Bind("Features", "AutoContinue", false,
            "The score screen continues to the next level as soon as its animations end. Online it presses continue for this player once every player is ready. It waits while the settings or the leave menu are open.");
        playerMemory = config.Bind("Features", "PlayerMemory", true,
            "Local games: remembers the color, team and loadout of every input device on match start and applies them when the device joins character select. The loadout is not applied while Auto random is on.");
        keyboardAim = config.Bind("Features", "KeyboardEightDirectionAim", true,
            "Pressing movement keys while holding an ability button aims in one of 8 directions, like a gamepad. Moving the mouse with no movement key held aims at the cursor again.");
        // FairDraw.active reads this value, so turning it off stops new draws from being set up at
        // the next WinGame.
        fairDraw = config.Bind("Features", "FairDraw", false,
            "If the winning team dies before the score screen appears, the round is a draw. Every team eliminated within the win sequence length (2 seconds by default) before the last death also wins.");
        displayTimers = config.Bind("Features", "DisplayTimers", true,
            "Shows bars below players that shrink to the middle while a timed ability runs: rock duration, time stop wind-up, time stop duration and beam duration. Red at the start, cyan at the end.");

        // HelpPopups sits in the Features section, even though it is declared with the match
        // fields above.
        help = config.Bind("Features", "HelpPopups", true,
            "Settings menu: shows a popup with an explanation next to the hovered or selected setting.");

        // PreventAbilitySwap is bound under Match but is not in matchEntries, so resetMatch leaves
        // it unchanged.
        preventSwap = config.Bind("Match", "PreventAbilitySwap", false,
            "Removes the option to edit the ability loadout when dead and on the score screen.");
        hideAbilities = config.Bind("Match", "HideAbilities", false,
            "Shows the random ability icon above players instead of their abilities. Cooldown display and fading still work.");
        guaranteeOffense = config.Bind("Match", "GuaranteeOffensiveWeapon", false,
            "If a player starts with at least one random slot and none of the starting abilities is offensive, the last random slot is rerolled until it is offensive. Uses the game's offensive ability flag. Banned abilities are not rolled.");
        naturalSpawns = config.Bind("Match", "NaturalAbilitySpawning", true,
            "Abilities drop from the sky during a match. Off removes them.");

        randomMirror = config.Bind("Match", "RandomMirroring", false,
            "Random ability slots are rolled once per slot position at round start, so every player with a random slot in that position gets the same ability. Randomize abilities after use rolls from a shared seed, so mirrored players get the same abilities after use.");

        rerollAfterUse = config.Bind("Match", "RerollAfterUse", false,
            "A used ability turns into another random ability and starts its cooldown. Teleport and Tesla coil change after 2 uses. Banned abilities are not rolled.");
        // Values are in tenths: the description fixes 10 as 1x, so 5 reads as half the cooldown
        // and 0 as none.
        cooldownTenths = config.Bind("Match", "AbilityCooldownTenths", 10.0,
            new ConfigDescription("Cooldown multiplier in tenths. 10 is 1x, 0 is no cooldown.", new AtLeast<double>(0)));
        castTenths = config.Bind("Match", "CastTimeTenths", 10.0,
            new ConfigDescription("Ability cast time multiplier in tenths. 10 is 1x, 0 is instant.", new AtLeast<double>(0)));
        // Unlike the multipliers, PlayerScaleTenths has no value constraint and defaults to 0,
        // because negative values stand for shrink ray hits.
        playerScale = config.Bind("Match", "PlayerScaleTenths", 0.0,
            "Initial player size in tenths of growth ray hits (positive) or shrink ray hits (negative). 0 is the default size.");
        jumpTenths = config.Bind("Match", "JumpHeightTenths", 10.0,
            new ConfigDescription("Jump height multiplier in tenths. 10 is 1x.", new AtLeast<double>(0)));
        // AcceptableValueRange makes BepInEx clamp the stored jump count into 1 to 3, so a file
        // value of 5 is read as 3.
        jumps = config.Bind("Match", "JumpsAmount", 1.0,
            new ConfigDescription("Jumps before landing. 1 is the normal jump, 2 adds one jump in the air.", new AcceptableValueRange<double>(1, 3)));
        projScaleTenths = config.Bind("Match", "ProjectileScaleTenths", 10.0,
            new ConfigDescription("Projectile scale multiplier in tenths. 10 is 1x.", new AtLeast<double>(0)));
        projSpeedTenths = config.Bind("Match", "ProjectileSpeedTenths", 10.0,
            new ConfigDescription("Projectile speed multiplier in tenths. 10 is 1x.", new AtLeast<double>(0)));
    }

    /// <summary>
    /// Builds a new array on each call, and resetMatch resets in this order; SuddenDeath.timeEntry
    /// is the only entry owned by another class.
    /// </summary>
    public static ConfigEntryBase[] matchEntries()
    {
        return new ConfigEntryBase[] { hideAbilities, guaranteeOffense, naturalSpawns, randomMirror, rerollAfterUse,
            cooldownTenths, castTenths, jumpTenths, jumps, playerScale, projScaleTenths, projSpeedTenths, SuddenDeath.timeEntry };
    }

    public static void resetMatch()
    {
        // Writing BoxedValue sets each entry back to the default given at Bind, whatever value the
        // config file held.
        foreach (ConfigEntryBase entry in matchEntries()) {
            entry.BoxedValue = entry.DefaultValue;
        }
        // The ability count is a game setting rather than a config entry, so it is reset
        // separately, to 3.
        Settings.Get().NumberOfAbilities = 3;
        // Flags Persist only after every value above has changed.
        Persist.dirty = true;
    }
}
