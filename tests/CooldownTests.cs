/*
 * Cooldowns and cast times in a local round: cooldown multiplier (match value, rolled per slot,
 * per ability; Cooldown, InstantCooldownPatch), cast time multiplier (wind-up
 * frames and the time stop's charge; CastAnimation, CastCharge) and invisibility recharge while
 * invisible (Dash.cs InvisibleRecharge). Player 1 holds Dash, Grenade, Bow; player 2 Engine, Blink
 * gun, Gust (its pad's east button); player 3 Growth ray, Rock, Missile; player 4 Spike, Time stop,
 * Smoke. Invisibility comes as a pickup into the last slot.
 */
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class CooldownTests
    {

        static double cooldown(int id, int slot) => (double)Host.slime(id).abilities[slot].GetCooldown();

        // The game's pickup: an ability of that name takes the slime's last slot.
        // The frames of one of a behaviour's animations, as the game would play them.
        static SpriteFrame[] clip(MonoBehaviour owner, string name)
        {
            AnimationData data = Traverse.Create(owner).Field("animData").GetValue<AnimationData>();
            return Traverse.Create(data).Field("animations").GetValue<AnimationData.Clip[]>().Single(c => c.name == name).animation;
        }

        [Fact]
        public void HalfTheCooldownLetsTheAbilityBeUsedAgainAfterHalfTheTime()
        {
            Host.start("[Match]\nAbilityCooldownTenths = 5\n");
            GameWorld.LocalRound(2);
            SlimeController player = Host.slime(1);
            GameObject dash = player.abilities[0].gameObject;
            Mouse.current.leftButton.Press();
            Host.step();
            Assert.True(dash.activeSelf);
            player.onExitAbility(new AbilityExitInfo());
            Host.step(55);
            Assert.False(dash.activeSelf);
            Host.step(10);
            Assert.True(dash.activeSelf);
        }

        [Fact]
        public void RolledSlotsOwnAbilityFactorsZeroAndUnmoddedRoundsShapeTheCooldown()
        {
            Host.start("[Randomizer]\nCooldownOn = true\nCooldownUnique = true\nCooldownMinTenths = 5\nCooldownMaxTenths = 20\n"
                + "[Abilities]\nDashCooldownTenths = 20\n");
            GameWorld.LocalRound(2);
            Host.step();
            // Each slot has its own roll, for instant abilities too; the dash doubles on top.
            Assert.Equal(2 * Round.cooldownMultiplier(0) * 2, cooldown(1, 0), 3);
            Assert.Equal(2 * Round.cooldownMultiplier(1), cooldown(1, 1), 3);
            Assert.Equal(2 * Round.cooldownMultiplier(2), cooldown(1, 2), 3);
            Assert.Equal(2 * Round.cooldownMultiplier(0), cooldown(2, 0), 3);

            Host.start("[Match]\nAbilityCooldownTenths = 0\n");
            GameWorld.LocalRound(2);
            Host.step();
            Assert.Equal(0.001, cooldown(2, 0), 3);
            Assert.True(cooldown(2, 0) > 0);
            GameLobby.isOnlineGame = true;
            Assert.Equal(2, cooldown(1, 1), 6);
        }

        [Fact]
        public void HalfTheCastTimeChargesTheTimeStopAndPlaysItsWindUpInHalfTheTime()
        {
            Host.start("[Match]\nCastTimeTenths = 5\n");
            GameWorld.LocalRound(4);
            SlimeController caster = Host.slime(4);
            caster.EnterAbility(1, false);
            CastSpell spell = caster.abilities[1].GetComponent<CastSpell>();
            SpriteAnimator animator = spell.GetComponent<SpriteAnimator>();
            animator.Play(clip(spell, "idleToFall"));
            // Frames of 4 ticks: four frames of the game play eight ticks of the wind-up.
            Host.step(4);
            Assert.Equal(2, animator.frame);
            Host.step(10);
            Assert.False(spell.cast);
            Host.step(2);
            Assert.True(spell.cast);
        }

        [Fact]
        public void CastTimeSlowsWindUpsButNotOtherAnimationsAndTheAbilitysOwnFactorMultiplies()
        {
            Host.start("[Match]\nCastTimeTenths = 20\n[Abilities]\nTimeStopCastTimeTenths = 5\n");
            GameWorld.LocalRound(4);
            SlimeController shooter = Host.slime(3);
            shooter.EnterAbility(2, false);
            SparkShot shot = shooter.abilities[2].GetComponent<SparkShot>();
            SpriteAnimator slow = shot.GetComponent<SpriteAnimator>();
            slow.Play(clip(shot, "enter"));
            SlimeController caster = Host.slime(4);
            caster.EnterAbility(1, false);
            CastSpell spell = caster.abilities[1].GetComponent<CastSpell>();
            SpriteAnimator even = spell.GetComponent<SpriteAnimator>();
            even.Play(clip(spell, "castSpell"));
            Host.step(8);
            Assert.Equal(1, slow.frame);
            Assert.Equal(2, even.frame);
            // Twice the cast time on a half of its own: the time stop charges at the game's pace.
            Host.step(21);
            Assert.False(spell.cast);
            Host.step(2);
            Assert.True(spell.cast);
            // The idle animation is no wind-up.
            slow.Play(clip(shot, "idle"));
            Host.step(6);
            Assert.Equal(1, slow.frame);
        }

        [Fact]
        public void InvisibilityRechargesWhileThePlayerIsStillInvisible()
        {
            Host.start("[Abilities]\nInvisibilityRechargeWhileInvisible = true\n");
            GameWorld.LocalRound(2);
            Invisibility invisibility = Host.pickUp<Invisibility>(Host.slime(2), "Invisibility");
            Gamepad.all.Single().buttonEast.Press();
            Host.step();
            Assert.True(invisibility.invisible);
            Assert.Equal(8, cooldown(2, 2), 6);
            // The player shows again at the end; the cooldown started at the cast runs on.
            Host.step(470);
            Assert.False(invisibility.invisible);
            Host.step(20);
            Assert.True(invisibility.invisible);
        }

        [Fact]
        public void WithoutRechargeTheCooldownWaitsUnscaledUntilTheInvisibilityEnds()
        {
            Host.start("[Match]\nAbilityCooldownTenths = 5\n");
            GameWorld.LocalRound(2);
            Invisibility invisibility = Host.pickUp<Invisibility>(Host.slime(2), "Invisibility");
            Gamepad.all.Single().buttonEast.Press();
            Host.step();
            Assert.Equal(10000, cooldown(2, 2), 6);
            Host.step(181);
            Assert.False(invisibility.invisible);
            Assert.Equal(4, cooldown(2, 2), 6);
            // The halved cooldown counts from the end, not from the cast.
            Host.step(200);
            Assert.False(invisibility.invisible);
            Host.step(50);
            Assert.True(invisibility.invisible);
        }
    }
}
