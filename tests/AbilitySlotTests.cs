/*
 * Ability slots (AbilitySlots, SlotInputPatch, PickupSlotPatch): with fewer than three
 * abilities every spare button fires the last slot and the button used is recorded, that slot's
 * badge moves to the third place, and pickups replace the last usable slot or give an abilityless
 * clone its first ability. Ability amount per round (RandomAmountGetter, RandomAmountSpawn): a
 * rolled amount answers the NumberOfAbilities getter until the round ends, short loadouts are padded
 * with random and long ones trimmed for the spawn and then restored, keeping the icons rolled.
 * Hide abilities (HideAbilities): hidden slots show the random icon until hiding ends.
 * Loadout, shared with RandomAbilityTests, gives every player a loadout and spawns the next round.
 */
using System.Collections.Generic;
using System.Linq;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    static class Loadout
    {
        public static NamedSpriteList icons => SteamManager.instance.abilityIcons;
        public static List<Player> players => PlayerHandler.Get().PlayerList();

        public static NamedSprite entry(string name)
        {
            return icons.sprites.Single(s => s.name == name);
        }

        // The name of the icon list entry a slot's ability was made from.
        public static string name(SlimeController slime, int slot)
        {
            return slime.abilities[slot].name.Replace("(Clone)", "");
        }

        public static SlimeController[] slimes()
        {
            return players.Select(p => Object.FindObjectsOfType<SlimeController>().First(s => s.playerNumber == p.Id)).ToArray();
        }

        // Every player gets the named abilities ("Random" is the letter), then the round's players
        // spawn again as at the start of the next round.
        public static SlimeController[] spawn(params string[] names)
        {
            foreach (Player player in players)
            {
                player.Abilities = names.Select(n => entry(n).associatedGameObject).ToList();
                player.AbilityIcons = names.Select(n => entry(n).sprite).ToList();
            }
            foreach (SlimeController old in Object.FindObjectsOfType<SlimeController>()) Object.Destroy(old.gameObject);
            Object.FindObjectOfType<GameSessionHandler>().SpawnPlayers();
            Host.step();
            return slimes();
        }
    }

    public class AbilitySlotTests
    {
        [Fact]
        public void WithOneSlotEveryButtonFiresItAndItsBadgeSitsAtTheThirdPlace()
        {
            Host.start();
            Settings.Get().NumberOfAbilities = 1;
            GameWorld.LocalRound(2);
            Host.step();
            SlimeController slime = Loadout.slimes()[0];
            Assert.Single(slime.abilities);
            AbilityReadyIndicator badge = slime.AbilityReadyIndicators[0];
            Assert.StartsWith("AbilityReadyIndicator2", badge.name);
            Assert.True(badge.gameObject.activeSelf);
            Assert.Equal(Loadout.entry("Dash").sprite, badge.GetPrimarySprite());
            Assert.False(slime.AbilityReadyIndicators[2].gameObject.activeSelf);
            Host.press(Mouse.current.rightButton);
            Ability dash = (Ability)slime.abilities[0];
            Assert.True(dash.gameObject.activeSelf);
            Assert.Equal(1, dash.GetPlayerInfo().AbilityButtonUsedIndex012);
        }

        [Fact]
        public void WithTwoSlotsTheThirdButtonFiresTheSecondSlot()
        {
            Host.start();
            Settings.Get().NumberOfAbilities = 2;
            GameWorld.LocalRound(2);
            Host.step();
            SlimeController slime = Loadout.slimes()[1];
            Assert.Equal(2, slime.abilities.Count);
            Assert.StartsWith("AbilityReadyIndicator2", slime.AbilityReadyIndicators[1].name);
            Assert.Equal(Loadout.entry("Blink gun").sprite, slime.AbilityReadyIndicators[1].GetPrimarySprite());
            Host.press(Gamepad.all[0].buttonEast);
            Ability blink = (Ability)slime.abilities[1];
            Assert.True(blink.gameObject.activeSelf);
            Assert.Equal(2, blink.GetPlayerInfo().AbilityButtonUsedIndex012);
        }

        [Fact]
        public void PickupsReplaceTheLastUsableSlotOrGiveAnAbilitylessCloneItsFirst()
        {
            Host.start();
            Settings.Get().NumberOfAbilities = 1;
            GameWorld.LocalRound(2);
            Host.step();
            SlimeController slime = Loadout.slimes()[0];
            Player player = Loadout.players[0];
            NamedSprite bow = Loadout.entry("Bow");
            slime.AddAdditionalAbility(FixTransform.InstantiateFixed(bow.associatedGameObject, Vec2.zero).GetComponent<AbilityMonoBehaviour>(), bow.sprite, bow.associatedGameObject);
            Assert.Single(slime.abilities);
            Assert.Equal("Bow", Loadout.name(slime, 0));
            Assert.Equal(bow.associatedGameObject, player.CurrentAbilities[0]);
            Assert.Equal(bow.sprite, slime.AbilityReadyIndicators[0].GetPrimarySprite());
            Assert.True(slime.AbilityReadyIndicators[0].gameObject.activeSelf);

            SlimeController clone = slime.GetPlayerCollision().SpawnClone(new Vec2((Fix)2L, Fix.Zero), true);
            NamedSprite rock = Loadout.entry("Rock");
            clone.AddAdditionalAbility(FixTransform.InstantiateFixed(rock.associatedGameObject, Vec2.zero).GetComponent<AbilityMonoBehaviour>(), rock.sprite, rock.associatedGameObject);
            Assert.Equal("Rock", Loadout.name(clone, 0));
            AbilityReadyIndicator badge = Assert.Single(clone.AbilityReadyIndicators);
            Assert.True(badge.gameObject.activeSelf);
            Assert.Equal(rock.sprite, badge.GetPrimarySprite());
            Assert.Equal(clone.transform, badge.GetComponent<FollowTransform>().Leader);
            Host.step();
        }

        [Fact]
        public void ARolledAmountAnswersTheGetterUntilTheRoundEnds()
        {
            Host.start("[Randomizer]\nAbilityAmountOn = true\nAbilityAmountOneChance = 100\n");
            GameWorld.LocalRound(2);
            Host.step();
            Assert.Single(Loadout.slimes()[0].abilities);
            Assert.Equal(1, Settings.Get().NumberOfAbilities);
            Assert.Equal(3, Settings.Get().TrueNumberOfAbilities);
            Assert.Equal(3, Loadout.players[0].Abilities.Count);
            Object.FindObjectOfType<GameSessionHandler>().WinGame(0);
            Assert.Equal(3, Settings.Get().NumberOfAbilities);
        }

        [Fact]
        public void ShortLoadoutsArePaddedWithRandomAndTrimmedOnesRestoredWithTheirRolledIcons()
        {
            Host.start();
            GameWorld.LocalRound(2);
            SlimeController slime = Loadout.spawn("Dash")[0];
            Assert.Equal(3, slime.abilities.Count);
            Assert.DoesNotContain(slime.abilities, a => a.GetComponent<RandomAbility>() != null);
            Assert.Equal("Dash", Loadout.name(slime, 0));

            Rando.amountOn.Value = true;
            Rando.amountOne.Value = 100;
            slime = Loadout.spawn("Random", "Dash", "Bow")[0];
            Player player = Loadout.players[0];
            Assert.Single(slime.abilities);
            Assert.Equal(new[] { "Random", "Dash", "Bow" }, player.Abilities.Select(a => a.name));
            Assert.Equal(3, player.AbilityIcons.Count);
            Assert.Equal(Loadout.icons.sprites.Single(s => s.name == Loadout.name(slime, 0)).sprite, player.AbilityIcons[0]);
        }

        [Fact]
        public void HiddenSlotsShowTheRandomIconUntilHidingEnds()
        {
            Host.start("[Match]\nHideAbilities = true\n");
            HideAbilities.question = null;
            GameWorld.LocalRound(2);
            Host.step();
            AbilityReadyIndicator badge = Loadout.slimes()[0].AbilityReadyIndicators[0];
            Assert.Equal(Loadout.entry("Random").sprite, badge.GetSpriteRen().sprite);
            Assert.Equal(Loadout.entry("Dash").sprite, badge.GetPrimarySprite());
            Features.hideAbilities.Value = false;
            Host.step();
            Assert.Equal(Loadout.entry("Dash").sprite, badge.GetSpriteRen().sprite);

            // A round rolling hiding at 0% shows the abilities whatever the flat switch says.
            Features.hideAbilities.Value = true;
            Rando.hideOn.Value = true;
            Rando.hideChance.Value = 0;
            badge = Loadout.spawn("Dash", "Bow", "Rock")[0].AbilityReadyIndicators[0];
            Assert.Equal(Loadout.entry("Dash").sprite, badge.GetSpriteRen().sprite);
        }
    }
}
