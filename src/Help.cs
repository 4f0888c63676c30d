/*
 * Holds the help popup content for every setting, keyed by a label string, and loads each entry's
 * optional picture from the assembly's embedded resources. The static constructor fills the table
 * through the two add overloads before Help is first used. find looks up an entry by key and hands
 * back a fresh placeholder entry on a miss. texture turns an entry's image name into a Texture2D,
 * decoding each resource once and caching the result, including a null for a resource that does
 * not exist.
 */
namespace SuperBoplBattle;

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Help {
    /// <summary>
    /// Text given to the placeholder entries that find returns on a miss.
    /// </summary>
    const string missing = "";
    /// <summary>
    /// Keys are compared ordinally and case-sensitively, so a lookup string must match its key
    /// exactly, spacing and capitals included.
    /// </summary>
    static readonly Dictionary<string, HelpEntry> entries = new Dictionary<string, HelpEntry>();
    /// <summary>
    /// Maps image names to decoded textures, or to null when no resource exists; nothing here ever
    /// removes an entry.
    /// </summary>
    static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Runs once, before the first access to any Help member, so every entry is present before find
    /// can be called.
    /// </summary>
    static Help()
    {
        // The first two keys describe the vanilla and the mod settings groups as a whole.
        add("Vanilla", "Vanilla game settings", null);
        add("Mod", "Mod settings", null);

        add("Abilities amount", "Number of abilities you start with and their maximum amount", null);
        add("Hide abilities", "Masks the ability icons of players with a question mark", "hide.png", 300);
        add("Guarantee offensive weapon", "Guarantees every player at least 1 offensive ability at the start of a round", null);
        add("Sudden death", "Time before sudden death", null);
        add("Randomize abilities after use", "Turns an ability into another random ability after it is used", null);
        add("Cooldown multiplier", "Multiplies the cooldowns of abilities", null);
        add("Cast time multiplier", "Multiplies the wind-up time of abilities", null);
        add("Jump height", "Multiplies the jump height of players", null);
        add("Jumps amount", "Number of jumps before landing. More than 1 allows jumping mid air", null);
        add("Player scale", "Initial scale of players at the start of a round, in ray hits", null);
        add("Projectile scale", "Multiplies the size of projectiles", null);
        add("Projectile speed", "Multiplies the launch speed of projectiles", null);

        // Keys prefixed with "Random " pair with the plain setting keys above, so each randomized
        // variant has its own text.
        add("Random Abilities amount", "Rolls the number of abilities every round with the set chances", null);
        add("Random Sudden death", "Rolls the time before sudden death every round", null);
        add("Random Hide abilities", "Rolls whether ability icons are masked every round", null);
        add("Random Randomize abilities after use", "Rolls whether abilities turn into other random abilities after use every round", null);
        add("Random Cooldown multiplier", "Rolls the cooldown multiplier every round", null);
        add("Random Cast time multiplier", "Rolls the wind-up time multiplier every round", null);
        add("Random Jump height", "Rolls the jump height multiplier every round", null);
        add("Random Jumps amount", "Rolls the jumps amount every round", null);
        add("Random Player scale", "Rolls the initial scale of players every round", null);
        add("Random Projectile scale", "Rolls the size of projectiles every round", null);
        add("Random Projectile speed", "Rolls the launch speed of projectiles every round", null);

        // This entry has a picture but no width, so the three-argument add stores it with width 0.
        add("Expose time", "Shows the time left before sudden death. Off shows the time passed instead", "expose.png");

        add("Unique cooldowns", "Rolls a separate cooldown multiplier for each ability slot", null);
        add("Unique blackholes", "Rolls a separate scale for each black hole", null);
        add("Unique hide", "Rolls hiding separately for each ability slot", "uniquehide.png", 300);
        add("Unique scales", "Rolls a separate scale for each player", "scales.png", 470);
        add("Display randomizations", "Displays randomized values on round start", "display.png", 480);

        add("Natural ability spawning", "Abilities drop from the sky during a match", null);
        add("Random mirroring", "Random ability slots in the same position get the same ability for every player", "mirror.png", 340);
        add("Help", "Shows help popups for all settings on hover", null);

        // Buttons, and not only settings, also get entries, which find looks up the same way.
        add("Presets", "Opens the settings presets menu", null);
        add("Reset match", "Resets match settings to default values", null);
        add("Reset abilities", "Resets ability properties to default values. Bans are kept", null);
        add("General page", "Opens the general page", null);
        add("Match page", "Opens the match page", null);
        add("Abilities page", "Opens the abilities page", null);

        // Features tab
        add("Ability bans", "Enables the ability bans feature, which prevents banned abilities from appearing", "bans.png");
        // These labels need not equal the config keys in Features; for example, Ability bans is
        // bound as AbilityBans.
        add("Auto random", "Joined characters get the random ability in every slot", "random.png");
        add("Overwrite settings menu", "Redirects the \"Settings\" option of the main menu to this menu", null);
        add("Overwrite pause menu", "Replaces the in-game pause menu with an extended custom one", "pause.png");
        add("Fix held leave button", "Prevents held-over inputs from exiting the match", null);
        add("Sudden death timer", "Adds a visual sudden death timer", "timer.png");
        add("Prevent ability swap", "Removes the option to change the ability loadout between rounds", "swap.png", 500);
        add("Auto continue", "Automatically advances the score screen", null);
        add("Display timers", "Shows shrinking bars for some duration based abilities", "bars.png", 260);
        add("Fair draw", "Winners dying before the score screen appears make the round a draw with every player who died shortly before", null);
        add("8-directional keyboard aiming", "Movement keys pressed while aiming snap the aim to 8 directions, like on a gamepad", null);
        add("Player memory", "Remembers the color, team and loadout of each controller and keyboard", null);

        // Ability grid
        add("Banned", "Banned abilities do not appear in random rolls and bubbles", null);

        // Match page extras
        add("Black hole uses", "Number of times a black hole can be used before it becomes inactive", null);
        add("Black hole initial scale", "Initial scale of a black hole when it is cast, in ray hits. -1 and below make a white hole", null);
        // Black hole keys have both plain and Random variants, following the pattern of the match
        // settings.
        add("Random Black hole uses", "Rolls how many times a black hole can be used every round", null);
        add("Random Black hole initial scale", "Rolls the initial scale of black holes every round", null);

        // Ability rows
        add("Gust power", "Push strength of gust", null);
        // Ability row keys name the ability and the property, with one entry per tunable value.
        add("Dash length", "Length of dash", null);
        add("Dash speed", "Speed kept after dash", null);
        add("Engine power", "Peak push strength of engine", null);
        add("Engine duration", "How long engine runs, in seconds", null);
        add("Blink gun duration", "How long objects hit by blink gun stay gone, in seconds", null);
        add("Rock duration", "How long rock lasts, in seconds", null);
        add("Rock scale", "Radius of rock", null);
        add("Meteor power", "Pushback of the meteor landing", null);
        add("Beam rotation speed", "Rotation speed of beam", null);
        add("Beam duration", "How long beam lasts on the ground, in seconds. The duration in the air scales with it", null);
        add("Grenade blow time", "Time before grenade explodes, in seconds", null);
        add("Smoke clouds", "Number of smoke clouds spawned", null);
        add("Roll wind-up time", "How long roll has to charge before release, in seconds", null);
        add("Roll duration", "How long roll lasts after release, in seconds", null);
        add("Mine activation time", "Time after placing before mine becomes active, in seconds", null);
        add("Mine blow up time", "How long a triggered mine chases before it explodes on its own, in seconds", null);
        add("Mine trigger area", "Radius around mine that triggers it", null);
        add("Teleport area", "Radius of the area around the marker that gets swapped. The area around the player scales with it", null);
        add("Grappling hook length", "Length of the rope", null);
        add("Magnet gun hold duration", "How long magnet gun holds an object before releasing it, in seconds", null);
        add("Spike size", "Length of spike. Its width scales with it", null);
        add("Recharge while invisible", "Lets the cooldown of invisibility recharge while the player is invisible", null);

        // Every ability row shares these keys; they are not written per ability.
        add("Ability cooldown", "Cooldown of this ability in seconds. The cooldown multiplier of the match page applies on top", null);
        add("Pushable", "Lets gust and meteor shockwaves push it back", null);
        add("Ability cast time", "Wind-up time of this ability in seconds. Its wind-up animation plays faster or slower to fit it. The cast time multiplier of the match page applies on top", null);

        // Also shared across rows: the randomized version of any property uses this single entry.
        add("Random ability property", "Rolls the value in the set range every round", null);
        add("Unique properties", "Rolls randomized ability properties again on every use instead of once per round. Cooldowns and cast times are rolled once per round", null);

        // Preset menu
        add("Preset slot", "Selects this preset slot", null);
        add("Contact", "Shows contact links of the author", null);
        add("Contact link", "Opens this link in the browser", null);
        // Built-in presets use "Preset " plus the preset name as their key.
        add("Preset Competitive", "Skill-focused gameplay in equal conditions", null);
        add("Preset Relaxed", "Laid-back gameplay with mild randomization", null);
        add("Preset Mayhem", "Fast gameplay built around explosions and projectiles", null);
        add("Preset Secrets", "Slow gameplay where nothing is known in advance", null);
        add("Preset Chaos", "Maximum randomization in every round", null);
        add("Include Match", "Includes match settings when saving and loading", null);
        add("Include Abilities", "Includes ability bans and properties when saving and loading", null);
        // Each preset action has one entry, whichever slot is selected.
        add("Load preset", "Applies the selected preset", null);
        add("Save preset", "Saves the current settings into the selected slot", null);
        add("Delete preset", "Deletes the selected preset", null);
        add("Reset preset", "Restores the original values of the selected built-in preset", null);
    }

    /// <summary>
    /// Entries added without a picture width get width 0.
    /// </summary>
    static void add(string key, string text, string image)
    {
        add(key, text, image, 0);
    }

    /// <summary>
    /// The indexer replaces an entry with the same key instead of throwing, so a repeated key keeps
    /// only its last text.
    /// </summary>
    static void add(string key, string text, string image, float width)
    {
        entries[key] = new HelpEntry { text = text, image = image, width = width };
    }

    /// <summary>
    /// Returns the stored instance itself, so changing a returned entry changes what later lookups
    /// see.
    /// </summary>
    public static HelpEntry find(string key)
    {
        if (entries.TryGetValue(key, out HelpEntry entry)) {
            return entry;
        }
        // A miss builds a new entry on each call, with no image and width 0, so callers never
        // receive null.
        return new HelpEntry { text = missing };
    }

    public static Texture2D texture(string name)
    {
        // Null is checked first because a Dictionary lookup with a null key throws, and entries
        // without a picture reach here with null.
        if (name == null) {
            return null;
        }
        // A cached null also counts as a hit, so a missing resource is searched for only once.
        if (textures.TryGetValue(name, out Texture2D cached)) {
            return cached;
        }

        Texture2D texture = null;
        // Looks in this mod's assembly under the name help/ plus the given name, so hide.png
        // becomes help/hide.png.
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("help/" + name)) {
            if (stream != null) {
                using MemoryStream buffer = new MemoryStream();
                // LoadImage needs a byte array, so the whole resource is first copied into memory.
                stream.CopyTo(buffer);
                // The 2 by 2 size is only a starting size, because LoadImage resizes the texture
                // to the decoded image.
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.LoadImage(buffer.ToArray());
                // Bilinear filtering keeps the picture smooth when it is scaled in a popup, and
                // clamping stops its borders from wrapping.
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
            }
        }
        // Cached before returning, so later calls share one Texture2D per name.
        textures[name] = texture;
        return texture;
    }
}
