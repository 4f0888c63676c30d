/*
 * Builds the settings menu rows as SettingsEntry and SettingCard objects whose closures read and
 * write config entries or the game's Settings object. Every control holds an integer stop index.
 * Dial kinds map that index to a stored value through position, valueAt, format, parse and rank
 * delegates, which linear, uses, seconds, based and SuddenBounds install after track or range has
 * created the entry. A card groups a fixed control, a random range and an optional Random toggle,
 * and card() marks all of them synced, while shared and localGame tag single rows. Every setter
 * built by make or numeric sets Persist.dirty after storing.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace SuperBoplBattle;

// In-game options: match options plus a page per ability.
public static class SettingsEntries
{
    // Suffix handling for the dial formatter (time, percent, multiplier, steps).
    // `origin` is the value at the first stop, `unit` turns a raw step into the shown
    // number, `whole` drops decimals, `floor`/`ceiling` bound typed values.
    private sealed class Scale
    {
        public double origin;
        public double unit = 1d;
        public string suffix = "";
        public bool signed;
        public bool whole;
        public double floor = double.NegativeInfinity;
        public double ceiling = double.PositiveInfinity;
    }

    /// <summary>
    /// Names for index 0 and 1 of every toggle, whose getter maps false to 0 and true to 1.
    /// </summary>
    private static readonly string[] offOn = { "OFF", "ON" };

    private static readonly Scale secondsScale = new Scale { suffix = "s", floor = 0d };
    private static readonly Scale percentScale = new Scale { suffix = "%", floor = 0d, ceiling = 100d };
    private static readonly Scale instantScale = new Scale { unit = 10d, suffix = "x", floor = 0d };
    /// <summary>
    /// Origin 1 makes stop 0 store 1 tenth, matching cooldownNames where index 0 reads 0.1x;
    /// instantScale starts at 0 to match instantNames, whose index 0 reads 0.0x.
    /// </summary>
    private static readonly Scale multiplierScale = new Scale { origin = 1d, unit = 10d, suffix = "x", floor = 0d };
    /// <summary>
    /// Origin -5 puts stored 0 at stop 5, the "0" name in scaleNames; playerScaleTenths likewise
    /// puts 0 at stop 20 of its 41 names.
    /// </summary>
    private static readonly Scale holeScaleSteps = new Scale { origin = -5d, signed = true, whole = true };
    private static readonly Scale playerScaleTenths = new Scale { origin = -20d, unit = 10d, signed = true };
    /// <summary>
    /// Origin 1 maps stops 0 to 2 onto one to three jumps, and parse rounds typed values and clamps
    /// them to that range.
    /// </summary>
    private static readonly Scale jumpSteps = new Scale { origin = 1d, whole = true, floor = 1d, ceiling = 3d };
    private static readonly string[] jumpNames = { "1", "2", "3" };

    public static SettingsEntry[] general()
    {
        var settings = Settings.Get();
        var resolutions = new List<Resolution>();
        // Keeps only the first resolution of each width and height pair, so a size listed several
        // times with other fields differing appears once.
        foreach (Resolution resolution in Screen.resolutions)
        {
            if (!resolutions.Exists(item => item.width == resolution.width && item.height == resolution.height))
            {
                resolutions.Add(resolution);
            }
        }
        // With no reported resolutions the stored size becomes the only choice, so the stepper
        // always has at least one name.
        if (resolutions.Count == 0)
        {
            resolutions.Add(new Resolution { width = settings.ResolutionWidth, height = settings.ResolutionHeight });
        }
        var names = new string[resolutions.Count];
        for (var n = 0; n < names.Length; n++)
        {
            names[n] = resolutions[n].width + "x" + resolutions[n].height;
        }
        return new[]
        {
            bars("SFX volume", 10, () => settings.SfxVolume, value => settings.SfxVolume = value, () =>
            {
                // Runs after the volume is stored: sound effects are reinitialized and one is
                // played so the new level is heard at once.
                AudioManager.Get().ReInitializeSfx();
                AudioManager.Get().Play("arrowShoot");
            }),
            bars("Music volume", 10, () => settings.MusicVolume, value => settings.MusicVolume = value,
                () => AudioManager.Get().UpdateMusicMasterVolume()),
            toggle("Screen shake", 0.4f, () => settings.AllowScreenShake, value => settings.AllowScreenShake = value),
            choice("Rumble", false, new[] { "OFF", "ON", "STRONG" }, () => settings.Rumble, value => settings.Rumble = value),
            toggle("Vsync", 0.4f, () => settings.Vsync, value => settings.Vsync = value),
            stepper("Resolution", names,
                () => resolutions.FindIndex(item => item.width == settings.ResolutionWidth && item.height == settings.ResolutionHeight),
                value =>
                {
                    // make clamps the index to 0..max before calling this setter, so the list
                    // lookup stays in range; the getter can still return -1 when the stored size
                    // is not in the list.
                    settings.ResolutionWidth = resolutions[value].width;
                    settings.ResolutionHeight = resolutions[value].height;
                }),
            choice("Screen", true, new[] { "WINDOWED", "BORDERLESS", "FULLSCREEN" }, () => settings.FullScreen, value => settings.FullScreen = value),
            choice("Hide in online", true, new[] { "NOTHING", "NAMES", "ALL" }, () => settings.Hide, value => settings.Hide = value),
        };
    }

    public static SettingsEntry display()
    {
        // Not passed through shared, so this toggle is not marked synced, though matchBand lists
        // it beside synced rows.
        return toggle("Display randomizations", 0f, () => Rando.display.Value, value => Rando.display.Value = value);
    }

    public static SettingsEntry help()
    {
        return toggle("Help", 0f, () => Features.help.Value, value => Features.help.Value = value);
    }

    public static SettingsEntry flag(string label, bool initial)
    {
        // The value lives only in this captured variable, starting at initial; nothing here writes
        // it to a config entry.
        var state = initial;
        return toggle(label, 0.4f, () => state, value => state = value);
    }

    // A percentage slider for a chance setting.
    private static SettingsEntry chance(string prefix, int mark, ConfigEntry<double> value)
    {
        // 101 names give stops 0% to 100%; both callers pass mark -1, which matches no stop index.
        var entry = slider("", numbered(101, "%"), mark, percentScale, () => value.Value, number => value.Value = number);
        entry.prefix = prefix;
        defaults(entry, value);
        return entry;
    }

    // Every match-option card: its own control(s), toggles and sub-dial.
    public static SettingCard[] matchCards()
    {
        var settings = Settings.Get();
        // The two sliders keep their sum at most 100: setting two abilities to 70 while one
        // ability holds 40 lowers one ability to 30, and the info line then shows 3 abilities at
        // 100 - 70 - 30 = 0%.
        var twoCard = slider("", numbered(101, "%"), 20, percentScale, () => Rando.amountTwo.Value, value =>
        {
            Rando.amountTwo.Value = value;
            if (value + Rando.amountOne.Value > 100d)
            {
                Rando.amountOne.Value = 100d - value;
            }
        });
        twoCard.prefix = "2 abilities: ";
        defaults(twoCard, Rando.amountTwo);
        var oneCard = slider("", numbered(101, "%"), 10, percentScale, () => Rando.amountOne.Value, value =>
        {
            Rando.amountOne.Value = value;
            if (value + Rando.amountTwo.Value > 100d)
            {
                Rando.amountTwo.Value = 100d - value;
            }
        });
        oneCard.prefix = "1 ability: ";
        defaults(oneCard, Rando.amountOne);
        // Fixed mode is a choice whose index is the stored count minus one; storing index 1 writes
        // 2 abilities and calls OnlineSync.changed, which no other setter here calls.
        var amount = card("Abilities amount", Rando.amountOn,
            new[]
            {
                choice("Abilities amount", false, new[] { "1", "2", "3" },
                    () => RandomAmountGetter.stored(settings) - 1, value => { settings.NumberOfAbilities = value + 1; OnlineSync.changed(); })
            },
            new[] { oneCard, twoCard },
            null,
            () => "3 abilities: " + Numbers.text(Math.Max(0d, 100d - Rando.amountTwo.Value - Rando.amountOne.Value), 1d) + "%");
        amount.wide = true;
        // Range marks are stop indices: 5 and 15 on instantNames mark 0.5x and 1.5x, 30 and 90 on
        // the 121 seconds names mark 30s and 90s, and 0 and 1 on jumpNames mark one and two jumps.
        return new[]
        {
            amount,
            card("Hide abilities", Rando.hideOn, new[] { toggle("Hide abilities", 0f, () => Features.hideAbilities.Value, value => Features.hideAbilities.Value = value) },
                new[] { chance("Chance: ", -1, Rando.hideChance) },
                toggle("Unique hide", 0f, () => Rando.hideUnique.Value, value => Rando.hideUnique.Value = value), null),
            card("Randomize abilities after use", Rando.rerollOn, new[] { toggle("Randomize abilities after use", 0f, () => Features.rerollAfterUse.Value, value => Features.rerollAfterUse.Value = value) },
                new[] { chance("Chance: ", -1, Rando.rerollChance) }, null, null),
            card("Cooldown multiplier", Rando.cooldownOn,
                new[] { cooldown() }, new[] { rangeOf(instantNames(), new[] { 5, 15 }, Rando.cooldownMin, Rando.cooldownMax, instantScale) },
                toggle("Unique cooldowns", 0f, () => Rando.cooldownUnique.Value, value => Rando.cooldownUnique.Value = value), null),
            card("Cast time multiplier", Rando.castOn, new[] { castTime() }, new[] { rangeOf(instantNames(), new[] { 5, 15 }, Rando.castMin, Rando.castMax, instantScale) }, null, null),
            card("Sudden death", Rando.suddenOn, new[] { suddenDeath() }, new[] { rangeOf(numbered(121, "s"), new[] { 30, 90 }, Rando.suddenMin, Rando.suddenMax, secondsScale) },
                toggle("Expose time", 0f, () => Rando.suddenExpose.Value, value => Rando.suddenExpose.Value = value), null),
            multiplierCard("Jump height", Features.jumpTenths, Rando.jumpOn, Rando.jumpMin, Rando.jumpMax),
            card("Jumps amount", Rando.jumpsOn, new[] { defaults(dial("Jumps amount", jumpNames, 0, jumpSteps, () => Features.jumps.Value, value => Features.jumps.Value = value), Features.jumps) },
                new[] { rangeOf(jumpNames, new[] { 0, 1 }, Rando.jumpsMin, Rando.jumpsMax, jumpSteps) }, null, null),
            card("Player scale", Rando.playerScaleOn, new[] { playerScale() }, new[] { rangeOf(playerScaleNames(), new[] { 10, 30 }, Rando.playerScaleMin, Rando.playerScaleMax, playerScaleTenths) },
                toggle("Unique scales", 0f, () => Rando.playerScaleUnique.Value, value => Rando.playerScaleUnique.Value = value), null),
            multiplierCard("Projectile scale", Features.projScaleTenths, Rando.projScaleOn, Rando.projScaleMin, Rando.projScaleMax),
            multiplierCard("Projectile speed", Features.projSpeedTenths, Rando.projSpeedOn, Rando.projSpeedMin, Rando.projSpeedMax),
        };
    }

    // Match-option toggles that apply to the whole match.
    public static SettingsEntry[] matchBand()
    {
        // The first three toggles are synced; display() is left unmarked, so it is neither synced
        // nor flagged local only.
        return new[]
        {
            shared(toggle("Natural ability spawning", 0f, () => Features.naturalSpawns.Value, value => Features.naturalSpawns.Value = value)),
            shared(toggle("Guarantee offensive weapon", 0f, () => Features.guaranteeOffense.Value, value => Features.guaranteeOffense.Value = value)),
            shared(toggle("Random mirroring", 0f, () => Features.randomMirror.Value, value => Features.randomMirror.Value = value)),
            display(),
        };
    }

    // One card per property the ability actually uses, each fixed or random.
    public static SettingCard[] abilityCards(AbilityInfo info)
    {
        // Cards are added in a fixed order: cooldown, cast time, the Black hole pair, the listed
        // properties, Pushable, then extra toggles.
        var cards = new List<SettingCard>();
        if (info.cooldown != null)
        {
            cards.Add(propertyCard(info.cooldown));
        }
        // A cast card is added only when the ability's base cast time is positive.
        if (info.cast != null && AbilitySettings.baseCast(info.name) > 0d)
        {
            cards.Add(propertyCard(info.cast));
        }
        if (info.name == "Black hole")
        {
            // Built with range rather than rangeOf because uses() below replaces the step mapping
            // to add the unlimited stop; both handles round to whole numbers before storing, and
            // no marks are passed.
            var usesRange = range(useNames(), null, () => AbilitySettings.holeUsesMin.Value,
                value => AbilitySettings.holeUsesMin.Value = Numbers.whole(value),
                () => AbilitySettings.holeUsesMax.Value, value => AbilitySettings.holeUsesMax.Value = Numbers.whole(value));
            uses(usesRange);
            defaults(usesRange, AbilitySettings.holeUsesMin, AbilitySettings.holeUsesMax);
            var holeUsesCard = card("Uses", AbilitySettings.holeUsesRandom, new[] { holeUses() }, new[] { usesRange }, null, null);
            // card() set these keys from the short title "Uses"; overwriting them puts the
            // ability's name into the help and random keys.
            holeUsesCard.helpKey = "Black hole uses";
            holeUsesCard.helpTitle = holeUsesCard.helpKey;
            holeUsesCard.randomKey = "Random Black hole uses";
            cards.Add(holeUsesCard);
            var holeScaleCard = card("Initial scale", AbilitySettings.holeScaleRandom, new[] { holeScale() },
                new[] { rangeOf(scaleNames(), null, AbilitySettings.holeScaleMin, AbilitySettings.holeScaleMax, holeScaleSteps) },
                toggle("Unique blackholes", 0f, () => AbilitySettings.holeScaleUnique.Value, value => AbilitySettings.holeScaleUnique.Value = value), null);
            holeScaleCard.helpKey = "Black hole initial scale";
            holeScaleCard.helpTitle = holeScaleCard.helpKey;
            holeScaleCard.randomKey = "Random Black hole initial scale";
            cards.Add(holeScaleCard);
        }
        foreach (var entry in info.properties)
        {
            cards.Add(propertyCard(entry));
        }
        if (info.pushable != null)
        {
            var pushable = info.pushable;
            // Pushable and the extra toggles get cards with no Random toggle and an empty random
            // list, which card() needs because it loops over both arrays.
            cards.Add(card("Pushable", null, new[] { toggle("Pushable", 0f, () => pushable.Value, value => pushable.Value = value) }, Array.Empty<SettingsEntry>(), null, null));
        }
        foreach (var item in info.toggles)
        {
            var entry = item.entry;
            cards.Add(card(item.label, null, new[] { toggle(item.label, 0f, () => entry.Value, value => entry.Value = value) }, Array.Empty<SettingsEntry>(), null, null));
        }
        return cards.ToArray();
    }

    // The general toggle for ability random properties.
    public static SettingsEntry uniqueProperties()
    {
        return shared(toggle("Unique properties", 0f, () => AbilitySettings.uniqueProperties.Value, value => AbilitySettings.uniqueProperties.Value = value));
    }

    // The per-page ban toggle.
    public static SettingsEntry banned(Func<string> name)
    {
        // The name delegate is called on every read and write, so one entry follows whatever name
        // it returns at that moment.
        return shared(toggle("Banned", 0f, () => BannedAbilities.contains(name()), value =>
        {
            // BannedAbilities.toggle flips the state, so it runs only when a name exists and the
            // wanted value differs; setting ON twice leaves the ability banned.
            if (name() != null && value != BannedAbilities.contains(name()))
            {
                BannedAbilities.toggle(name());
            }
        }));
    }

    // A cooldown, cast-time or other property: per-round properties read in
    // seconds from the ability's base time, the rest against their base values.
    private static SettingCard propertyCard(PropertySetting setting)
    {
        // Per-round properties use 21 names from 0.0x to 2.0x with 1.0x at stop 10; the rest use
        // 20 names from 0.1x to 2.0x, where stop 9 is 1.0x because multiplierScale starts at 1.
        // Marks 5 and 15 give 0.5x to 1.5x, marks 4 and 19 give 0.5x to 2.0x.
        var names = setting.perRound ? instantNames() : cooldownNames();
        var scale = setting.perRound ? instantScale : multiplierScale;
        var marks = setting.perRound ? new[] { 5, 15 } : new[] { 4, 19 };
        // A null high records only the fixed default; the random range gets both defaults inside
        // rangeOf.
        var fixedEntry = defaults(dial(setting.title, names, setting.perRound ? 10 : 9, scale,
            () => setting.tenths.Value, value => setting.tenths.Value = value), setting.tenths, null);
        var randomEntry = rangeOf(names, marks, setting.min, setting.max, scale);
        if (setting.perRound)
        {
            var ability = setting.ability;
            // The base time is read through a delegate on every format and parse, so the dial
            // shows seconds from the current base value rather than one captured here.
            var baseTime = setting.cast ? new Func<double>(() => AbilitySettings.baseCast(ability))
                                        : new Func<double>(() => AbilitySettings.baseCooldown(ability));
            // Both wrappers run after dial and rangeOf because they keep the multiplier format and
            // parse that linear installed and fall back to them.
            seconds(fixedEntry, baseTime);
            seconds(randomEntry, baseTime);
        }
        else
        {
            // The enum value is the setting's position in AbilitySettings.specific, so that
            // array's order gives each property its AbilityProperty.
            var property = (AbilityProperty)Array.IndexOf(AbilitySettings.specific, setting);
            based(fixedEntry, property);
            based(randomEntry, property);
        }
        var result = card(setting.label, setting.random, new[] { fixedEntry }, new[] { randomEntry }, null, null);
        result.helpKey = setting.helpKey;
        result.helpTitle = setting.title;
        result.randomKey = "Random ability property";
        return result;
    }

    // Show a multiplier dial as seconds once the base time is known.
    private static void seconds(SettingsEntry entry, Func<double> baseTime)
    {
        // The multiplier format and parse are kept for use while the base time is not available.
        var multiplierText = entry.format;
        var multiplierValue = entry.parse;
        entry.format = tenths =>
        {
            var value = baseTime();
            // A negative base time falls back to the multiplier text; otherwise seconds are base
            // times tenths over ten, rounded to two places, so base 2.5 and 15 tenths give 3.75s.
            return value < 0d ? multiplierText(tenths) : Numbers.text(Math.Round(value * tenths / 10d, 2), 1d) + "s";
        };
        entry.parse = text =>
        {
            var value = baseTime();
            // A base time of zero or less falls back to the multiplier parse; otherwise typed
            // seconds turn back into tenths, so 5 against base 2.5 gives 20, and negative input
            // becomes 0.
            if (value <= 0d)
            {
                return multiplierValue(text);
            }
            return !Numbers.read(text, 1d, out var seconds) ? (double?)null : Math.Max(0d, seconds / value * 10d);
        };
    }

    // Like seconds: a dial showing the real value the ability uses.
    private static void based(SettingsEntry entry, AbilityProperty property)
    {
        var multiplierText = entry.format;
        var multiplierValue = entry.parse;
        // While the base value is known the dial shows the real value for tenths / 10, so 15
        // tenths shows one and a half times the base; otherwise the multiplier text is kept.
        entry.format = tenths => BaseValues.known(property) ? BaseValues.text(property, tenths / 10d) : multiplierText(tenths);
        entry.parse = text =>
        {
            if (!BaseValues.known(property))
            {
                return multiplierValue(text);
            }
            // Typed real values become tenths against the base, so 6 with base 4 gives 15, floored
            // at 0; unreadable text gives null.
            return !Numbers.read(text, 1d, out var value) ? (double?)null
                : Math.Max(0d, value / BaseValues.of(property) * 10d);
        };
    }

    private static SettingCard multiplierCard(string title, ConfigEntry<double> value, ConfigEntry<bool> random, ConfigEntry<double> low, ConfigEntry<double> high)
    {
        // Fixed dial from 0.1x to 2.0x with 1.0x marked at stop 9; the random range marks stops 4
        // and 14, that is 0.5x and 1.5x.
        return card(title, random,
            new[] { defaults(dial(title, cooldownNames(), 9, multiplierScale, () => value.Value, number => value.Value = number), value) },
            new[] { rangeOf(cooldownNames(), new[] { 4, 14 }, low, high, multiplierScale) },
            null, null);
    }

    // Marks an entry as synced with the other players.
    private static SettingsEntry shared(SettingsEntry entry)
    {
        // Accepts null so card() can pass a missing Random toggle or sub entry.
        if (entry != null)
        {
            entry.synced = true;
        }
        return entry;
    }

    // Marks an entry as local only.
    private static SettingsEntry localGame(SettingsEntry entry)
    {
        // Has no null check; its callers pass toggles built in place.
        entry.localOnly = true;
        return entry;
    }

    // A card: one setting shown fixed, switchable to random by `random`, with
    // its own sub entry `sub` and an optional `info` text.
    private static SettingCard card(string title, ConfigEntry<bool> random, SettingsEntry[] fixedEntries, SettingsEntry[] randomEntries, SettingsEntry sub, Func<string> info)
    {
        // Help and random keys default from the title; propertyCard and abilityCards overwrite
        // them after this returns.
        var result = new SettingCard { title = title, helpKey = title, helpTitle = title, randomKey = "Random " + title };
        if (random != null)
        {
            // Without a random config there is no Random toggle and result.random stays null.
            result.random = toggle("Random", 0f, () => random.Value, value => random.Value = value);
        }
        result.fixedEntries = fixedEntries;
        result.randomEntries = randomEntries;
        result.sub = sub;
        result.info = info;
        // Every control on a card is marked synced, including the Random toggle and sub entry when
        // present; fixedEntries and randomEntries must not be null because both are looped over.
        shared(result.random);
        shared(sub);
        foreach (var entry in fixedEntries)
        {
            shared(entry);
        }
        foreach (var entry in randomEntries)
        {
            shared(entry);
        }
        return result;
    }

    /// <summary>
    /// Names run from 0 to count - 1 plus the suffix, so numbered(101, "%") gives 0% to 100% and
    /// numbered(121, "s") gives 0s to 120s.
    /// </summary>
    private static string[] numbered(int count, string suffix)
    {
        var names = new string[count];
        for (var i = 0; i < count; i++)
        {
            names[i] = i + suffix;
        }
        return names;
    }

    private static string[] useNames()
    {
        // Six stops: counts 1 to 5, then an infinity name that uses() maps to stored 0.
        return new[] { "1", "2", "3", "4", "5", UiKit.infinity() };
    }

    private static string[] cooldownNames()
    {
        var names = new string[20];
        for (var i = 0; i < names.Length; i++)
        {
            // Integer division splits i + 1 into whole and tenth digits: i = 0 gives 0.1x, i = 14
            // gives 1.5x, i = 19 gives 2.0x.
            names[i] = (i + 1) / 10 + "." + (i + 1) % 10 + "x";
        }
        return names;
    }

    private static string[] instantNames()
    {
        var names = new string[21];
        for (var i = 0; i < names.Length; i++)
        {
            // The same digits taken from i itself, so the list starts at 0.0x and ends with 2.0x
            // at i = 20.
            names[i] = i / 10 + "." + i % 10 + "x";
        }
        return names;
    }

    private static string[] scaleNames()
    {
        var names = new string[11];
        for (var i = 0; i < names.Length; i++)
        {
            // Names -5 to +5, with the middle stop 5 reading 0 and positives given a plus sign.
            names[i] = i == 5 ? "0" : i > 5 ? "+" + (i - 5) : "" + (i - 5);
        }
        return names;
    }

    private static string[] playerScaleNames()
    {
        var names = new string[41];
        for (var i = 0; i < names.Length; i++)
        {
            var value = i - 20;
            // Abs of an int stays an int, so division yields the whole and tenth digits: i = 25
            // gives +0.5 and i = 0 gives -2.0.
            var text = Mathf.Abs(value) / 10 + "." + Mathf.Abs(value) % 10;
            names[i] = value == 0 ? "0" : value > 0 ? "+" + text : "-" + text;
        }
        return names;
    }

    // Records the config defaults as the entry's initial values.
    private static SettingsEntry defaults(SettingsEntry entry, ConfigEntryBase low, ConfigEntryBase high = null)
    {
        entry.initial = Convert.ToDouble(low.DefaultValue);
        if (high != null)
        {
            entry.initialHigh = Convert.ToDouble(high.DefaultValue);
        }
        return entry;
    }

    // A narrow dial with its value centered.
    private static SettingsEntry slider(string label, string[] names, int mark, Scale scale, Func<double> value, Action<double> store)
    {
        // Overrides the wide layout that dial gets from track: narrow, value text centered,
        // valueMin 0.
        var result = dial(label, names, mark, scale, value, store);
        result.wide = false;
        result.valueMin = 0f;
        result.valueAlign = TextAlignmentOptions.Center;
        return result;
    }

    /// <summary>
    /// The double overload stores handle values as they are; the int overload below rounds with
    /// Numbers.whole before writing.
    /// </summary>
    private static SettingsEntry rangeOf(string[] names, int[] marks, ConfigEntry<double> low, ConfigEntry<double> high, Scale scale)
    {
        var entry = range(names, marks, () => low.Value, value => low.Value = value, () => high.Value, value => high.Value = value);
        linear(entry, scale);
        defaults(entry, low, high);
        return entry;
    }

    private static SettingsEntry rangeOf(string[] names, int[] marks, ConfigEntry<int> low, ConfigEntry<int> high, Scale scale)
    {
        var entry = range(names, marks, () => low.Value, value => low.Value = Numbers.whole(value), () => high.Value, value => high.Value = Numbers.whole(value));
        linear(entry, scale);
        defaults(entry, low, high);
        return entry;
    }

    private static SettingsEntry range(string[] names, int[] marks, Func<double> first, Action<double> storeFirst, Func<double> second, Action<double> storeSecond)
    {
        // Created with no get or set; numeric wires both handles from value, store, valueHigh and
        // storeHigh.
        var entry = make("", EntryKind.Range, false, names, names.Length - 1, null, null, null);
        entry.value = first;
        entry.store = storeFirst;
        entry.valueHigh = second;
        entry.storeHigh = storeSecond;
        entry.marks = marks;
        entry.valueMin = 0f;
        entry.valueAlign = TextAlignmentOptions.Center;
        return numeric(entry);
    }

    // Wire a dial's indices to its stored values, for both handles of a range.
    private static SettingsEntry numeric(SettingsEntry entry)
    {
        // The delegates look up entry.index, valueAt and store when called, not now, so linear,
        // uses and suddenDeath can replace the mapping after this runs.
        entry.get = () => entry.index(entry.value());
        entry.set = index =>
        {
            // The index is clamped to 0..max, turned into a stored value by valueAt and stored,
            // and only then is Persist.dirty set.
            entry.store(entry.valueAt(Mathf.Clamp(index, 0, entry.max)));
            Persist.dirty = true;
        };
        if (entry.kind != EntryKind.Range)
        {
            return entry;
        }
        // Only ranges get the second handle, wired the same way from valueHigh and storeHigh.
        entry.getHigh = () => entry.index(entry.valueHigh());
        entry.setHigh = index =>
        {
            entry.storeHigh(entry.valueAt(Mathf.Clamp(index, 0, entry.max)));
            Persist.dirty = true;
        };
        return entry;
    }

    // A plain step scale: one stop per step from the scale's origin, named
    // stops shown by their names and other values by number and suffix.
    private static void linear(SettingsEntry entry, Scale scale)
    {
        // Position is the stored value minus the origin, clamped to the stops, so player scale 5
        // sits at stop 25 and values outside the scale pin to the ends.
        entry.position = number => (float)Math.Max(0d, Math.Min(entry.max, number - scale.origin));
        entry.valueAt = index => scale.origin + index;
        // Whole offsets inside the scale show their name; anything else, such as 12.5 tenths on a
        // multiplier dial, is written as a number with the unit and suffix.
        entry.format = number =>
        {
            var offset = number - scale.origin;
            return offset >= 0d && offset <= entry.max && offset == Math.Floor(offset)
                ? entry.names[(int)offset]
                : (scale.signed ? Numbers.signed(number, scale.unit) : Numbers.text(number, scale.unit)) + scale.suffix;
        };
        // Typed text is read with the scale's unit, rounded away from zero for whole scales, then
        // clamped to floor and ceiling; unreadable text gives null.
        entry.parse = text =>
        {
            if (!Numbers.read(text, scale.unit, out var value))
            {
                return (double?)null;
            }
            if (scale.whole)
            {
                value = Math.Round(value, MidpointRounding.AwayFromZero);
            }
            return Math.Max(scale.floor, Math.Min(scale.ceiling, value));
        };
        // Rank is the stored value itself, so on linear scales a larger value always ranks higher.
        entry.rank = number => number;
    }

    // Uses: 1 to 5, with the last stop (stored as 0) meaning unlimited.
    private static void uses(SettingsEntry entry)
    {
        // Stored 0 or less means unlimited and sits on the last stop; a count sits at count - 1,
        // clamped to stops 0 to 4, so 7 shows at the stop for 5.
        entry.position = number => number <= 0d ? entry.max : (float)Math.Max(0d, Math.Min(4d, number - 1d));
        // Index 2 stores 3 uses, and the last stop stores 0.
        entry.valueAt = index => index >= entry.max ? 0 : index + 1;
        entry.format = number => number <= 0d ? UiKit.infinity() : Numbers.text(number, 1d);
        entry.parse = text =>
        {
            var trimmed = text.Trim().ToLowerInvariant();
            // The infinity words give 0, the unlimited value.
            if (trimmed == "inf" || trimmed == "infinity" || trimmed == "∞")
            {
                return 0d;
            }
            // Typed 0 also means unlimited; other numbers round away from zero and rise to at
            // least 1, so 2.5 gives 3 and -3 gives 1, with no upper cap.
            return !Numbers.read(text, 1d, out var value) ? (double?)null
                : value == 0d ? 0d : Math.Max(1d, Math.Round(value, MidpointRounding.AwayFromZero));
        };
        // Unlimited ranks as positive infinity, above every finite count.
        entry.rank = number => number <= 0d ? double.PositiveInfinity : number;
    }

    private static SettingsEntry holeUses()
    {
        // A track, not a dial, because uses() supplies the whole mapping; mark 0 marks the one-use
        // stop.
        var counts = track("Black hole uses", useNames(), 0, () => AbilitySettings.holeUses.Value,
            value => AbilitySettings.holeUses.Value = Numbers.whole(value));
        defaults(counts, AbilitySettings.holeUses);
        uses(counts);
        return counts;
    }

    private static SettingsEntry holeScale()
    {
        // Stored as whole steps from -5 to +5, with 0 at the marked middle stop 5.
        return defaults(dial("Black hole initial scale", scaleNames(), 5, holeScaleSteps,
            () => AbilitySettings.holeScale.Value, value => AbilitySettings.holeScale.Value = Numbers.whole(value)), AbilitySettings.holeScale);
    }

    private static SettingsEntry playerScale()
    {
        // Stop 20 stores 0 tenths, the marked middle of -2.0 to +2.0.
        return defaults(dial("Player scale", playerScaleNames(), 20, playerScaleTenths, () => Features.playerScale.Value, value => Features.playerScale.Value = value), Features.playerScale);
    }

    // The mod's general feature toggles.
    public static SettingsEntry[] super()
    {
        // Rows without shared or localGame are neither synced nor local only; two rows are local
        // only and three are synced.
        return new[]
        {
            toggle("Overwrite settings menu", 0.68f, () => Features.overwriteSettings.Value, value => Features.overwriteSettings.Value = value),
            localGame(toggle("Overwrite pause menu", 0.68f, () => Features.overwritePause.Value, value => Features.overwritePause.Value = value)),
            toggle("Sudden death timer", 0.68f, () => Features.suddenTimer.Value, value => Features.suddenTimer.Value = value),
            toggle("Auto continue", 0.68f, () => Features.autoContinue.Value, value => Features.autoContinue.Value = value),
            toggle("Fix held leave button", 0.68f, () => Features.fixHeldLeave.Value, value => Features.fixHeldLeave.Value = value),
            localGame(toggle("Player memory", 0.68f, () => Features.playerMemory.Value, value => Features.playerMemory.Value = value)),
            toggle("Auto random", 0.68f, () => Features.autoRandom.Value, value => Features.autoRandom.Value = value),
            shared(toggle("Prevent ability swap", 0.68f, () => Features.preventSwap.Value, value => Features.preventSwap.Value = value)),
            toggle("8-directional keyboard aiming", 0.68f, () => Features.keyboardAim.Value, value => Features.keyboardAim.Value = value),
            shared(toggle("Ability bans", 0.68f, () => Features.bans.Value, value => Features.bans.Value = value)),
            shared(toggle("Fair draw", 0.68f, () => Features.fairDraw.Value, value => Features.fairDraw.Value = value)),
            toggle("Display timers", 0.68f, () => Features.displayTimers.Value, value => Features.displayTimers.Value = value),
        };
    }


    // ---- Control kit: one control, reading its own entry ----

    private static SettingsEntry make(string label, EntryKind kind, bool wide, string[] names, int max,
        Func<int> get, Action<int> set, Action apply)
    {
        // get is kept as given; set is wrapped only when supplied, which lets track and range
        // leave it for numeric to fill.
        var entry = new SettingsEntry { label = label, kind = kind, wide = wide, names = names, max = max, get = get };
        if (set != null)
        {
            entry.set = value =>
            {
                set(Mathf.Clamp(value, 0, max));
                // The clamped index is stored first, then apply runs, then Persist.dirty is set;
                // SFX volume depends on apply running after the store.
                if (apply != null)
                {
                    apply();
                }
                Persist.dirty = true;
            };
        }
        return entry;
    }

    /// <summary>
    /// The level runs from 0 to count, so count 10 gives eleven positions, with no names.
    /// </summary>
    private static SettingsEntry bars(string label, int count, Func<int> get, Action<int> set, Action apply)
    {
        return make(label, EntryKind.Bars, false, null, count, get, set, apply);
    }

    // `share` is the width share given to the toggle.
    private static SettingsEntry toggle(string label, float share, Func<bool> get, Action<bool> set)
    {
        // Max 1 with the offOn names; the clamp in make keeps indexes at 0 or 1, and only 1 stores
        // true.
        var entry = make(label, EntryKind.Toggle, false, offOn, 1, () => get() ? 1 : 0, value => set(value == 1), null);
        entry.share = share;
        return entry;
    }

    // A dial with one stop per name, `mark` marking one of them.
    private static SettingsEntry track(string label, string[] names, int mark, Func<double> value, Action<double> store)
    {
        // Tracks are wide and have no get or set until numeric wires them from value and store.
        var entry = make(label, EntryKind.Track, true, names, names.Length - 1, null, null, null);
        entry.mark = mark;
        entry.value = value;
        entry.store = store;
        return numeric(entry);
    }

    // A dial whose stops follow a linear scale.
    private static SettingsEntry dial(string label, string[] names, int mark, Scale scale, Func<double> value, Action<double> store)
    {
        // linear replaces the mapping after numeric has run, which works because numeric reads the
        // mapping at call time.
        var entry = track(label, names, mark, value, store);
        linear(entry, scale);
        return entry;
    }

    // Sudden death stops: off (-1) first, the normal time stored as -2 at its
    // own stop, the others the fixed second values.
    private sealed class SuddenBounds
    {
        /// <summary>
        /// The stop of the normal time: its index in stops plus one, since stop 0 is OFF.
        /// </summary>
        public int mark;
        public int[] stops;
        public string[] names;

        /// <summary>
        /// Inverse of valueAt, fractional for seconds that fall between stops.
        /// </summary>
        public float position(double number)
        {
            if (number == -1d)
            {
                return 0f;
            }
            if (number < 0d)
            {
                return mark;
            }
            // Seconds between two stops get a fractional position: with stops 30, 60 and 90, 45
            // lies at 1.5, between the 30s and 60s stops; seconds past the last stop pin to it.
            for (var i = 1; i < stops.Length; i++)
            {
                if (number <= stops[i])
                {
                    return (float)(i + (number - stops[i - 1]) / (stops[i] - stops[i - 1]));
                }
            }
            return stops.Length;
        }

        public double valueAt(int index)
        {
            // Stop 0 stores -1 for off, the mark stop stores -2 for the normal time rather than
            // its seconds, and every other stop stores its own seconds.
            return index == 0 ? -1d : index == mark ? -2d : stops[index - 1];
        }

        public string format(double number)
        {
            // -1 shows OFF, any other negative shows the mark's name, and other values show as
            // seconds with s.
            return number == -1d ? names[0] : number < 0d ? names[mark] : Numbers.text(number, 1d) + "s";
        }
    }

    private static SettingsEntry suddenDeath()
    {
        var bounds = new SuddenBounds { stops = SuddenDeath.stops() };
        bounds.names = new string[bounds.stops.Length + 1];
        bounds.names[0] = "OFF";
        for (var i = 0; i < bounds.stops.Length; i++)
        {
            bounds.names[i + 1] = bounds.stops[i] + "s";
        }
        bounds.mark = Array.IndexOf(bounds.stops, SuddenDeath.normalSeconds) + 1;
        var result = track("Sudden death", bounds.names, bounds.mark, () => SuddenDeath.selected, value => SuddenDeath.selected = value);
        defaults(result, SuddenDeath.timeEntry);
        result.position = bounds.position;
        result.valueAt = bounds.valueAt;
        result.format = bounds.format;
        // Only off maps to -1; a typed time equal to the normal one is stored as seconds, not -2,
        // and negative times become 0.
        result.parse = text =>
        {
            if (text.Trim().ToLowerInvariant() == "off")
            {
                return -1d;
            }
            return !Numbers.read(text, 1d, out var value) ? (double?)null : Math.Max(0d, value);
        };
        // Rank is the raw stored value, so -2 and -1 rank below every time.
        result.rank = number => number;
        return result;
    }

    private static SettingsEntry cooldown()
    {
        // Tenths from 0.0x to 2.0x with 1.0x, stored as 10, marked; castTime below is the same
        // over its own config.
        return defaults(dial("Cooldown multiplier", instantNames(), 10, instantScale,
            () => Features.cooldownTenths.Value, value => Features.cooldownTenths.Value = value), Features.cooldownTenths);
    }

    private static SettingsEntry castTime()
    {
        return defaults(dial("Cast time multiplier", instantNames(), 10, instantScale,
            () => Features.castTenths.Value, value => Features.castTenths.Value = value), Features.castTenths);
    }

    /// <summary>
    /// Choices and steppers store the index itself, with max the last name's index.
    /// </summary>
    private static SettingsEntry choice(string label, bool wide, string[] names, Func<int> get, Action<int> set)
    {
        return make(label, EntryKind.Choice, wide, names, names.Length - 1, get, set, null);
    }

    private static SettingsEntry stepper(string label, string[] names, Func<int> get, Action<int> set)
    {
        return make(label, EntryKind.Stepper, false, names, names.Length - 1, get, set, null);
    }
}
