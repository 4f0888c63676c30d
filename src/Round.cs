/*
 * Holds the random state of one round in static fields. roll(handler) fills them at round start,
 * end() marks a win or draw, and the public queries read them afterwards. owner ties the state to
 * its handler, and live holds once a handler is set. Every switch is combined with modded when
 * rolled, so an unmodded round rolls nothing and the queries fall back to flat settings or to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SuperBoplBattle
{
    // One round's rolls. Every query answers from the roll while a round is live, and falls
    // back to the flat settings outside one, or to the game's own values when the round is
    // not modded.
    public static class Round
    {
        /// <summary>
        /// The shared generator. roll replaces it with a seeded one for online games and replays.
        /// </summary>
        static System.Random random = new System.Random();
        /// <summary>
        /// 0 is the marker for unlimited uses, not a count of zero.
        /// </summary>
        public const int unlimited = 0;
        public const int highestUses = 5;

        static GameSessionHandler owner;
        /// <summary>
        /// Snapshot of OnlineSync.active taken at roll time; modded reads it.
        /// </summary>
        static bool synced;
        /// <summary>
        /// Set by end and read only by abilityCount.
        /// </summary>
        static bool ended;
        static bool cooldownOn, amountOn, usesOn, scaleOn, scaleUnique, hideOn;
        static bool reroll;
        static int jumps = 1;
        static double jump = 1, cast = 1, projScale = 1, projSpeed = 1;
        static readonly double[] cooldowns = new double[3];
        static readonly bool[] hidden = new bool[3];
        static bool propertiesUnique;
        static int count, uses, scale;

        static bool jumpOn, jumpsOn, castOn, projScaleOn, projSpeedOn;
        static bool playerScaleOn, playerScaleUnique;
        static double playerScaleShared;
        // Player ids to their own rolled scale, for per-player rolls only.
        static readonly Dictionary<int, double> playerScales = new Dictionary<int, double>();

        // Counts rolls, so a score screen can tell which round it was opened for.
        public static int rollCount;

        // Neither an online game nor a replay.
        public static bool local
        {
            get { return !GameLobby.isOnlineGame && !GameLobby.isPlayingAReplay; }
        }

        // Rolls apply offline, in replays, and online once the lobby is synced.
        public static bool modded
        {
            get { return GameLobby.isPlayingAReplay || !GameLobby.isOnlineGame || synced; }
        }

        static bool live
        {
            get { return owner != null; }
        }

        public static bool exposeTime
        {
            get { return !live || !modded || !Rando.suddenOn.Value || Rando.suddenExpose.Value; }
        }

        /// <summary>
        /// Both bounds are included, since Random.Next excludes its upper bound. Reversed bounds
        /// are swapped, so next(3, 1) gives 1, 2 or 3.
        /// </summary>
        public static int next(int min, int max)
        {
            if (max < min) { int t = min; min = max; max = t; }
            return random.Next(min, max + 1);
        }

        // A range of two whole numbers is rolled over the whole numbers; any other range is
        // rolled continuously.
        public static double roll(double min, double max)
        {
            // For example, -3 and 4 roll one of the integers -3 to 4, while 0.5 and 2 roll any
            // real value in between.
            if (min == System.Math.Floor(min) && max == System.Math.Floor(max)
                && System.Math.Abs(min) < int.MaxValue && System.Math.Abs(max) < int.MaxValue)
                return next((int)min, (int)max);
            return nextDouble(min, max);
        }

        // With both bounds limited the uses roll between them. With one of them unlimited the
        // roll runs from the other up to one past the larger of it and five, and that last
        // value stands for unlimited.
        static int rollUses(int first, int second)
        {
            if (first != unlimited && second != unlimited)
                return next(first, second);

            // For example, bounds of 2 and unlimited give top 6, so 2, 3, 4, 5 and unlimited are
            // each drawn one time in five. Bounds of 8 and unlimited give 8 or unlimited. Two
            // unlimited bounds return unlimited.
            int max = first == unlimited ? second : first;
            if (max == unlimited)
                return unlimited;

            int top = System.Math.Max(max, highestUses) + 1;
            int value = next(max, top);
            return value == top ? unlimited : value;
        }

        /// <summary>
        /// A percent of 0 is never hit and 100 is always hit, since NextDouble stays below 1.
        /// </summary>
        static bool chance(double percent)
        {
            return random.NextDouble() * 100 < percent;
        }

        static double nextDouble(double min, double max)
        {
            if (max < min) { double t = min; min = max; max = t; }
            // The upper bound itself is never returned.
            return min + random.NextDouble() * (max - min);
        }

        // A setting not rolled this round keeps its flat value; with unique properties, a
        // setting that is not per round rolls afresh on every ask.
        public static double property(PropertySetting setting)
        {
            if (!live || !modded) return 1;
            // Settings are kept in tenths, so 15 means 1.5x.
            if (!setting.rolledOn) return setting.tenths.Value / 10.0;
            if (!propertiesUnique || setting.perRound) return setting.rolled;
            return multiplier(setting.min.Value, setting.max.Value);
        }

        public static double property(AbilityProperty value)
        {
            return property(AbilitySettings.specific[(int)value]);
        }

        public static double ownCooldown(AbilityMonoBehaviour ability)
        {
            if (!live || !modded) return 1;
            // Looks up the ability's settings by name. Only an ability with its own cooldown
            // setting gets a roll.
            AbilityInfo info = AbilitySettings.find(AbilitySettings.nameOf(ability));
            if (info != null && info.cooldown != null) return property(info.cooldown);
            return 1;
        }

        // An ability's own cast-time roll, or 1 where it has none.
        public static double ownCast(AbilityMonoBehaviour ability)
        {
            if (!live || !modded || ability == null) return 1;
            AbilityInfo info = AbilitySettings.find(AbilitySettings.nameOf(ability));
            if (info != null && info.cast != null) return property(info.cast);
            return 1;
        }

        /// <summary>
        /// Bounds are in tenths. Positive ranges are drawn evenly in log space, so 5 to 20 (0.5x to
        /// 2x) lands below 1x half the time, and halving is as likely as doubling.
        /// </summary>
        static double multiplier(double minTenths, double maxTenths)
        {
            // A range reaching zero or below is spread linearly instead, since its logarithm
            // is undefined.
            return minTenths <= 0 || maxTenths <= 0
                ? nextDouble(minTenths / 10.0, maxTenths / 10.0)
                : System.Math.Exp(nextDouble(System.Math.Log(minTenths / 10.0), System.Math.Log(maxTenths / 10.0)));
        }

        public static bool labelled(AbilityProperty value)
        {
            // The properties reported true here roll afresh on each ask and are not per round, so
            // rolledRows leaves them out of the panel.
            return live && propertiesUnique && AbilitySettings.specific[(int)value].rolledOn && !AbilitySettings.specific[(int)value].perRound && Rando.display.Value;
        }

        // Rolls everything for the round this handler runs. Online and in replays the
        // generator is reseeded from the game's Updater first, so every client rolls alike.
        public static void roll(GameSessionHandler handler)
        {
            // owner and rollCount are set first, so a score screen opened afterwards can tell this
            // round apart. synced is refreshed before modded is read, so on reflects this round's
            // sync state.
            owner = handler;
            rollCount++;
            ended = false;
            synced = OnlineSync.active;
            bool on = modded;
            // The reseed happens before any draw, so every later draw comes from the shared
            // sequence.
            if (on && (GameLobby.isOnlineGame || GameLobby.isPlayingAReplay))
                random = new System.Random(Updater.RandomInt(0, int.MaxValue));

            cooldownOn = on && Rando.cooldownOn.Value;
            amountOn = on && Rando.amountOn.Value;
            usesOn = on && AbilitySettings.holeUsesRandom.Value;
            scaleOn = on && AbilitySettings.holeScaleRandom.Value;
            // Not combined with on, because it only matters when scaleOn is set.
            scaleUnique = AbilitySettings.holeScaleUnique.Value;
            hideOn = on && Rando.hideOn.Value;
            // With reroll rolling enabled, each round draws whether reroll applies. Otherwise the
            // flat rerollAfterUse feature decides.
            reroll = on && (Rando.rerollOn.Value
                ? chance(Rando.rerollChance.Value) : Features.rerollAfterUse.Value);

            propertiesUnique = AbilitySettings.uniqueProperties.Value;
            foreach (PropertySetting setting in AbilitySettings.settings)
            {
                setting.rolledOn = on && setting.random.Value;
                // rolled stays 1 when the setting is off.
                setting.rolled = setting.rolledOn ? multiplier(setting.min.Value, setting.max.Value) : 1;
            }

            jumpOn = on && Rando.jumpOn.Value;
            castOn = on && Rando.castOn.Value;
            projScaleOn = on && Rando.projScaleOn.Value;
            projSpeedOn = on && Rando.projSpeedOn.Value;

            jump = jumpOn ? multiplier(Rando.jumpMin.Value, Rando.jumpMax.Value) : 1;
            jumpsOn = on && Rando.jumpsOn.Value;
            // The configured bounds are rounded and clamped to 1 to 3 before the roll.
            if (jumpsOn) jumps = next(steps(Rando.jumpsMin.Value), steps(Rando.jumpsMax.Value));
            cast = castOn ? multiplier(Rando.castMin.Value, Rando.castMax.Value) : 1;
            projScale = projScaleOn ? multiplier(Rando.projScaleMin.Value, Rando.projScaleMax.Value) : 1;
            projSpeed = projSpeedOn ? multiplier(Rando.projSpeedMin.Value, Rando.projSpeedMax.Value) : 1;

            // When this is off, the old slot values are left in the array, but cooldownMultiplier
            // returns -1 instead of reading them.
            if (cooldownOn)
            {
                double shared = multiplier(Rando.cooldownMin.Value, Rando.cooldownMax.Value);
                for (int i = 0; i < cooldowns.Length; i++)
                    cooldowns[i] = Rando.cooldownUnique.Value
                        ? multiplier(Rando.cooldownMin.Value, Rando.cooldownMax.Value) : shared;
            }

            if (amountOn)
            {
                // The odds are percentages: one ability, then two, and three for the rest.
                double chance = random.NextDouble() * 100;
                // For example, with amountOne 50 and amountTwo 30, a draw of 42 gives 1, 65 gives
                // 2 and 90 gives 3. If the two odds reach 100 together, 3 is never chosen.
                count = chance < Rando.amountOne.Value ? 1
                    : chance < Rando.amountOne.Value + Rando.amountTwo.Value ? 2
                    : 3;
            }

            if (usesOn) uses = rollUses(AbilitySettings.holeUsesMin.Value, AbilitySettings.holeUsesMax.Value);

            if (scaleOn) scale = next(AbilitySettings.holeScaleMin.Value, AbilitySettings.holeScaleMax.Value);

            playerScaleOn = on && Rando.playerScaleOn.Value;
            playerScaleUnique = Rando.playerScaleUnique.Value;
            // Cleared so that per-player scales from the last round do not carry over.
            playerScales.Clear();
            if (playerScaleOn)
                playerScaleShared = roll(Rando.playerScaleMin.Value, Rando.playerScaleMax.Value);
            // Drawn here, straight after the other rolls, in player list order. A player not yet
            // in the list gets a roll on first ask in playerScale.
            if (playerScaleOn && playerScaleUnique && PlayerHandler.Get() != null)
                foreach (Player player in PlayerHandler.Get().PlayerList())
                    playerScale(player.Id);

            if (hideOn)
            {
                // Without unique hiding, one draw decides all three slots together.
                bool shared = chance(Rando.hideChance.Value);
                for (int i = 0; i < hidden.Length; i++)
                    hidden[i] = Rando.hideUnique.Value
                        ? chance(Rando.hideChance.Value) : shared;
            }
        }

        /// <summary>
        /// The round stays live; only abilityCount stops applying.
        /// </summary>
        public static void end()
        {
            ended = true;
        }

        // 0 leaves the game's own ability count alone.
        public static int abilityCount
        {
            get { return !live || ended || !amountOn ? 0 : count; }
        }

        public static GameSessionHandler current
        {
            get { return owner; }
        }

        public static double playerScale(int id)
        {
            // When not rolled, an unmodded round returns 0, which addScale shows as "0", and a
            // modded one returns the flat feature value.
            if (!live || !playerScaleOn) return modded ? Features.playerScale.Value : 0;
            if (!playerScaleUnique) return playerScaleShared;
            double value;
            // Each id is rolled lazily once and then cached until the next roll clears the cache.
            if (!playerScales.TryGetValue(id, out value))
            {
                value = roll(Rando.playerScaleMin.Value, Rando.playerScaleMax.Value);
                playerScales[id] = value;
            }
            return value;
        }

        // -1 when cooldowns are not rolled this round.
        public static double cooldownMultiplier(int slot)
        {
            if (!live || !cooldownOn) return -1;
            // Out-of-range slots are clamped, so slot 5 reads slot 2.
            return cooldowns[Mathf.Clamp(slot, 0, 2)];
        }

        public static bool rerollActive
        {
            get { return live && reroll; }
        }

        public static double jumpMultiplier
        {
            get
            {
                if (live && jumpOn) return jump;
                return modded ? Features.jumpTenths.Value / 10.0 : 1;
            }
        }

        static int steps(double value)
        {
            // For example, 2.5 becomes 3, 0.4 becomes 1 and 7 becomes 3.
            return Mathf.Clamp((int)System.Math.Round(value, System.MidpointRounding.AwayFromZero), 1, 3);
        }

        public static int jumpCount
        {
            get
            {
                if (live && jumpsOn) return jumps;
                return modded ? steps(Features.jumps.Value) : 1;
            }
        }

        public static double castMultiplier
        {
            get
            {
                if (live && castOn) return cast;
                return modded ? Features.castTenths.Value / 10.0 : 1;
            }
        }

        public static double projectileScale
        {
            get
            {
                if (live && projScaleOn) return projScale;
                return modded ? Features.projScaleTenths.Value / 10.0 : 1;
            }
        }

        public static double projectileSpeed
        {
            get
            {
                if (live && projSpeedOn) return projSpeed;
                return modded ? Features.projSpeedTenths.Value / 10.0 : 1;
            }
        }

        internal static RollRow row(string label, double low, double high, bool higherBetter, params double[] values)
        {
            RollRow row = new RollRow();
            row.label = label;
            foreach (double value in values)
                row.add(value, RollColors.hex(value, low, high, higherBetter));
            return row;
        }

        /// <summary>
        /// Builds the panel's rows, but only for values rolled this round. It returns an empty list
        /// when no round is live.
        /// </summary>
        public static List<RollRow> rolledRows()
        {
            List<RollRow> result = new List<RollRow>();
            if (!live) return result;
            if (cooldownOn)
            {
                double cooldownLow = Rando.cooldownMin.Value / 10.0;
                double cooldownHigh = Rando.cooldownMax.Value / 10.0;
                if (Rando.cooldownUnique.Value)
                {
                    // Only the slots the game has in use are listed, between one and three.
                    int count = Mathf.Clamp(Settings.Get().NumberOfAbilities, 1, 3);
                    double[] values = new double[count];
                    for (int i = 0; i < count; i++) values[i] = cooldowns[i];
                    result.Add(row(count > 1 ? "Cooldowns" : "Cooldown", cooldownLow, cooldownHigh, false, values));
                }
                else result.Add(row("Cooldown", cooldownLow, cooldownHigh, false, new[] { cooldowns[0] }));
            }
            if (jumpOn) result.Add(row("Jump height", Rando.jumpMin.Value / 10.0, Rando.jumpMax.Value / 10.0, true, new[] { jump }));
            if (jumpsOn)
            {
                // Shown as the number of jumps instead of a multiplier.
                RollRow row = new RollRow();
                row.label = "Jumps";
                // Colored against the rounded bounds, so with bounds of 1 and 3 a roll of 3 counts
                // as best.
                row.add(jumps.ToString(), RollColors.hex(jumps, steps(Rando.jumpsMin.Value), steps(Rando.jumpsMax.Value), true));
                result.Add(row);
            }
            if (castOn) result.Add(row("Cast time", Rando.castMin.Value / 10.0, Rando.castMax.Value / 10.0, false, new[] { cast }));
            if (projScaleOn) result.Add(row("Projectile scale", Rando.projScaleMin.Value / 10.0, Rando.projScaleMax.Value / 10.0, true, new[] { projScale }));
            if (projSpeedOn) result.Add(row("Projectile speed", Rando.projSpeedMin.Value / 10.0, Rando.projSpeedMax.Value / 10.0, true, new[] { projSpeed }));
            if (playerScaleOn)
            {
                RollRow item = new RollRow();
                List<Player> players = PlayerHandler.Get().PlayerList();
                item.label = playerScaleUnique && players.Count > 1 ? "Player scales" : "Player scale";
                if (playerScaleUnique)
                    foreach (Player player in players)
                        addScale(item, playerScale(player.Id));
                else
                    addScale(item, playerScaleShared);
                result.Add(item);
            }

            // Properties that roll on every ask have no single value, so only per-round ones are
            // listed.
            foreach (PropertySetting setting in AbilitySettings.settings)
                if (setting.rolledOn && (!propertiesUnique || setting.perRound))
                    result.Add(row(setting.title, setting.min.Value / 10.0, setting.max.Value / 10.0, setting.higherBetter, new[] { setting.rolled }));
            return result;
        }

        // A scale in signed tenths, colored by where it sits in the configured range.
        static void addScale(RollRow item, double tenths)
        {
            // For example, 15 becomes "+1.5" and -3 becomes "-0.3". A value that is not whole goes
            // through Numbers.text instead.
            double magnitude = System.Math.Abs(tenths);
            string digits = magnitude == System.Math.Floor(magnitude) && magnitude < int.MaxValue
                ? ((int)magnitude / 10) + "." + ((int)magnitude % 10)
                : Numbers.text(magnitude, 10);
            string text = tenths == 0 ? "0" : (tenths > 0 ? "+" : "-") + digits;
            // Taking exp of the tenths and of both bounds cancels the log inside RollColors, so
            // the color follows the tenths linearly. A range from -10 to 10 puts 0 in the middle.
            double low = System.Math.Exp(Rando.playerScaleMin.Value / 10.0);
            double high = System.Math.Exp(Rando.playerScaleMax.Value / 10.0);
            item.add(text, RollColors.hex(System.Math.Exp(tenths / 10), low, high, true));
        }

        // Falls back to the plain setting outside a live round.
        public static int holeUses
        {
            get { return live && usesOn ? uses : AbilitySettings.holeUses.Value; }
        }

        // With unique scales every ask rolls anew.
        public static int holeScale
        {
            get
            {
                if (!live || !scaleOn) return AbilitySettings.holeScale.Value;
                if (!scaleUnique) return scale;
                // Each call draws a new value between the configured bounds.
                return next(AbilitySettings.holeScaleMin.Value, AbilitySettings.holeScaleMax.Value);
            }
        }

        public static bool isHidden(int slot)
        {
            // Out-of-range slots are clamped. Outside a rolled round, the flat hideAbilities
            // feature applies to every slot.
            return live && hideOn ? hidden[Mathf.Clamp(slot, 0, 2)] : Features.hideAbilities.Value;
        }

        public static bool anyHidden
        {
            get { return live && hideOn ? hidden[0] || hidden[1] || hidden[2] : Features.hideAbilities.Value; }
        }
    }
}
