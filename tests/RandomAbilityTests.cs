/*
 * Random ability picker (RandomAbilityPatch, RandomAbilityBubblePatch, AbilityRoll): random slots
 * skip banned abilities while bans are on, roll from the demo list without the DLC and the full list
 * with it, never roll the first two entries, and bubbles never offer the excluded ability.
 * Guarantee offensive weapon and random mirroring (OffensiveStart, Mirror): an uncovered
 * player's random slots include an offensive ability, mirrored players get the same ability per
 * slot, also after use. Natural ability spawning off (NaturalSpawns). Reroll after use
 * (Reroll): a used ability turns into another one on cooldown, lasting ones after a live exit,
 * tesla coil after two uses, a teleport on its second press, invisibility once it has fired.
 */
using System.Collections.Generic;
using System.Linq;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class RandomAbilityTests
    {
        static NamedSpriteList icons => Loadout.icons;

        // Bans every ability but the named ones.
        static void allow(params string[] names)
        {
            BannedAbilities.setAllIn(icons, true);
            BannedAbilities.setAll(names, false);
        }

        static IEnumerable<string> rolled()
        {
            return Loadout.slimes().SelectMany(s => s.abilities.Select(a => a.name.Replace("(Clone)", "")));
        }

        [Fact]
        public void RandomSlotsSkipBannedAbilitiesWhileBansAreOn()
        {
            Host.start();
            GameWorld.LocalRound(3);
            allow("Rock");
            Loadout.spawn("Random", "Random", "Random");
            Assert.All(rolled(), name => Assert.Equal("Rock", name));
            Assert.All(Loadout.players, p => Assert.All(p.CurrentAbilities, a => Assert.Equal("Rock", a.name)));
            Features.bans.Value = false;
            Loadout.spawn("Random", "Random", "Random");
            Assert.Contains(rolled(), name => name != "Rock");
        }

        [Fact]
        public void WithoutTheDlcRandomRollsFromTheDemoList()
        {
            Host.start();
            GameWorld.LocalRound(3);
            RandomAbility letter = Loadout.entry("Random").associatedGameObject.GetComponent<RandomAbility>();
            List<string> demo = letter.abilityIcons_demo.sprites.Select(s => s.name).ToList();
            Loadout.spawn("Random", "Random", "Random");
            Assert.All(rolled(), name => Assert.Contains(name, demo));
            SteamManager.instance.dlc.GrantForTest();
            Loadout.spawn("Random", "Random", "Random");
            Assert.Contains(rolled(), name => !demo.Contains(name));
        }

        [Fact]
        public void BubblesNeverOfferTheExcludedAbilityNorTheFirstTwoEntries()
        {
            Host.start();
            GameWorld.LocalRound(2);
            Sprite rock = Loadout.entry("Rock").sprite;
            allow("Rock", "Bow");
            for (int i = 0; i < 20; i++)
                Assert.Equal("Bow", RandomAbility.GetRandomAbilityPrefab(icons, icons, rock).name);
            // With every allowed ability excluded or banned, banned ones are offered before nothing.
            allow("Rock");
            List<NamedSprite> offers = Enumerable.Range(0, 400).Select(_ => RandomAbility.GetRandomAbilityPrefab(icons, icons, rock)).ToList();
            Assert.DoesNotContain(offers, s => s.sprite == rock || s.associatedGameObject == null || s.name == "Random");
            BannedAbilities.setAllIn(icons, true);
            offers = Enumerable.Range(0, 40).Select(_ => RandomAbility.GetRandomAbilityPrefab(icons, icons)).ToList();
            Assert.DoesNotContain(offers, s => s.associatedGameObject == null || s.name == "Random");
        }

        [Fact]
        public void GuaranteeGivesEveryUncoveredPlayerAnOffensiveAbility()
        {
            // Bow is the only offensive ability left, so a plain roll rarely gives one.
            Host.start("[Match]\nGuaranteeOffensiveWeapon = true\n");
            GameWorld.LocalRound(4);
            allow(icons.sprites.Where(s => !s.isOffensiveAbility).Select(s => s.name).Append("Bow").ToArray());
            Loadout.spawn("Dash", "Random", "Random");
            Assert.All(Loadout.slimes(), s => Assert.Contains(s.abilities, a => a.name == "Bow(Clone)"));
            Features.randomMirror.Value = true;
            for (int round = 0; round < 3; round++)
            {
                Loadout.spawn("Random", "Random", "Random");
                Assert.All(Loadout.slimes(), s => Assert.Contains(s.abilities, a => a.name == "Bow(Clone)"));
            }
            Features.guaranteeOffense.Value = false;
            Features.randomMirror.Value = false;
            Loadout.spawn("Dash", "Random", "Random");
            Assert.Contains(Loadout.slimes(), s => !s.abilities.Any(a => a.name == "Bow(Clone)"));
        }

        [Fact]
        public void MirroredPlayersGetTheSameAbilityPerSlotAlsoAfterUse()
        {
            Host.start("[Match]\nRandomMirroring = true\nRerollAfterUse = true\n");
            GameWorld.LocalRound(4);
            for (int round = 0; round < 4; round++)
            {
                SlimeController[] slimes = Loadout.spawn("Random", "Random", "Random");
                for (int slot = 0; slot < 3; slot++)
                    Assert.All(slimes, s => Assert.Equal(Loadout.name(slimes[0], slot), Loadout.name(s, slot)));
            }
            // Plain lasting abilities, so each use ends in a reroll from the slot's shared stream.
            allow("Bow", "Platform", "Push", "Drill");
            SlimeController[] players = Loadout.spawn("Random", "Random", "Random");
            foreach (SlimeController slime in players)
                for (int slot = 0; slot < 3; slot++)
                {
                    string before = Loadout.name(slime, slot);
                    slime.EnterAbility(slot, false);
                    slime.onExitAbility(new AbilityExitInfo());
                    Assert.NotEqual(before, Loadout.name(slime, slot));
                }
            for (int slot = 0; slot < 3; slot++)
                Assert.All(players, s => Assert.Equal(Loadout.name(players[0], slot), Loadout.name(s, slot)));
        }

        [Fact]
        public void NaturalSpawningOffStopsTheSpawnerInModdedRoundsOnly()
        {
            Host.start("[Match]\nNaturalAbilitySpawning = false\n");
            GameWorld.LocalRound(2);
            AbilitySpawner spawner = new GameObject("AbilitySpawner").AddComponent<AbilitySpawner>();
            spawner.UpdateSim((Fix)6L);
            Assert.Equal(0, spawner.spawned);
            Features.naturalSpawns.Value = true;
            spawner.UpdateSim((Fix)6L);
            Assert.Equal(1, spawner.spawned);
            Features.naturalSpawns.Value = false;
            GameLobby.isOnlineGame = true;
            spawner.UpdateSim((Fix)6L);
            Assert.Equal(2, spawner.spawned);
        }

        [Fact]
        public void AUsedAbilityTurnsIntoAnotherOneOnCooldown()
        {
            Host.start();
            GameWorld.LocalRound(2);
            Host.step();
            Gamepad pad = Gamepad.all[0];
            SlimeController slime = Loadout.slimes()[1];
            Host.press(pad.buttonWest);
            Assert.Equal("Engine", Loadout.name(slime, 0));
            Features.rerollAfterUse.Value = true;
            slime = Loadout.spawn("Engine", "Blink gun", "Gust")[1];
            Host.press(pad.buttonWest);
            string now = Loadout.name(slime, 0);
            Assert.NotEqual("Engine", now);
            Assert.Equal(Loadout.entry(now).sprite, slime.AbilityReadyIndicators[0].GetPrimarySprite());
            Assert.Equal(Loadout.entry(now).associatedGameObject, Loadout.players[1].CurrentAbilities[0]);
            AbilityMonoBehaviour fresh = slime.abilities[0];
            Host.press(pad.buttonWest);
            Assert.Same(fresh, slime.abilities[0]);
            Assert.False(fresh.gameObject.activeSelf);
        }

        [Fact]
        public void LastingAndWaitingAbilitiesChangeOnlyOnceTheyAreDone()
        {
            Host.start("[Match]\nRerollAfterUse = true\n");
            GameWorld.LocalRound(2);
            SlimeController slime = Loadout.spawn("Tesla coil", "Invisibility", "Bow")[0];
            for (int use = 0; use < 2; use++)
            {
                Assert.Equal("Tesla coil", Loadout.name(slime, 0));
                slime.EnterAbility(0, false);
                slime.onExitAbility(new AbilityExitInfo());
            }
            Assert.NotEqual("Tesla coil", Loadout.name(slime, 0));

            slime.EnterAbility(1, false);
            Host.step(5);
            Assert.Equal("Invisibility", Loadout.name(slime, 1));
            Host.step(180);
            Assert.NotEqual("Invisibility", Loadout.name(slime, 1));

            slime.EnterAbility(2, false);
            slime.onExitAbility(new AbilityExitInfo { isDead = true });
            Assert.Equal("Bow", Loadout.name(slime, 2));

            // A clone carries the rerolled abilities, made from their prefabs.
            SlimeController clone = slime.GetPlayerCollision().SpawnClone(new Vec2((Fix)2L, Fix.Zero), false);
            Assert.Equal(slime.abilities.Select(a => a.name), clone.abilities.Select(a => a.name));

            // A teleport changes on its second press, the jump to the marker the first one placed.
            slime = Loadout.spawn("Teleport")[0];
            slime.EnterAbility(0, false);
            Assert.Equal("Teleport", Loadout.name(slime, 0));
            slime.EnterAbility(0, false);
            Assert.NotEqual("Teleport", Loadout.name(slime, 0));
        }
    }
}
