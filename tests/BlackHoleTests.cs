/*
 * Black holes and pushed markers in a local round: black hole uses and black hole initial
 * scale, white holes included (BlackHoles.cs), and pushable black holes, teleport markers and
 * revival markers (Pushable.cs, PushableHooks.cs) under a meteor's shockwave. The abilities are copies
 * of their prefabs, used through their own methods as the game does.
 */
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class BlackHoleTests
    {
        // Whether the black hole ability can still be cast after each of a number of claps.
        static bool[] claps(int count)
        {
            BlackHoleClap clap = Host.spawn<BlackHoleClap>("Black hole");
            return Enumerable.Range(0, count).Select(_ => { clap.FireCommon(); return clap.GetComponent<Ability>().isCastable; }).ToArray();
        }

        static double mass() => (double)Host.spawn<BlackHoleClap>("Black hole").FireCommon().GetComponent<BlackHole>().GetMass();

        static double velocity(BlackHole hole) => (double)Traverse.Create(hole).Field("velocity").GetValue<Vec2>().x;

        [Fact]
        public void ThreeUsesLetTheBlackHoleBeCastThreeTimes()
        {
            Host.start("[Abilities]\nBlackHoleUseCount = 3\n");
            GameWorld.LocalRound(2);
            Assert.Equal(new[] { true, true, false }, claps(3));
        }

        [Fact]
        public void UnlimitedRolledAndUnmoddedUsesCountTheirOwnWay()
        {
            Host.start("[Abilities]\nBlackHoleUseCount = 0\n");
            GameWorld.LocalRound(2);
            Assert.All(claps(5), Assert.True);
            GameLobby.isOnlineGame = true;
            Assert.Equal(new[] { false }, claps(1));

            Host.start("[Abilities]\nBlackHoleUseCountRandom = true\nBlackHoleUseCountMin = 2\nBlackHoleUseCountMax = 2\n");
            GameWorld.LocalRound(2);
            Assert.Equal(new[] { true, false }, claps(2));
        }

        [Fact]
        public void AHoleTwoGrowthStepsBigStartsHeavier()
        {
            Host.start("[Abilities]\nBlackHoleScale = 2\n");
            GameWorld.LocalRound(2);
            // A growth ray step is 1 / 0.5 plus the hole's base growth 0.5.
            Assert.Equal(10 + 2 * 2.5, mass(), 6);
        }

        [Fact]
        public void NegativeScalesMakeWhiteHolesAndRolledScalesFollowTheirRange()
        {
            Host.start("[Abilities]\nBlackHoleScale = -1\n");
            GameWorld.LocalRound(2);
            Assert.Equal(-10, mass(), 6);
            // Two shrink ray steps further: |1 / -0.5 + 0.5| each.
            AbilitySettings.holeScale.Value = -3;
            Assert.Equal(-13, mass(), 6);
            GameLobby.isOnlineGame = true;
            Assert.Equal(10, mass(), 6);

            Host.start("[Abilities]\nBlackHoleScaleRandom = true\nBlackHoleScaleUnique = true\nBlackHoleScaleMin = 1\nBlackHoleScaleMax = 2\n");
            GameWorld.LocalRound(2);
            double[] masses = Enumerable.Range(0, 24).Select(_ => mass()).Distinct().OrderBy(m => m).ToArray();
            Assert.Equal(new[] { 12.5, 15 }, masses);
        }

        [Fact]
        public void AMeteorsShockwavePushesPushableHolesTeleportAndRevivalMarkers()
        {
            Host.start("[Abilities]\nBlackHolePushable = true\nTeleportPushable = true\nRevivalPushable = true\n");
            GameWorld.LocalRound(2);
            (BlackHole hole, DPhysicsCircle marker, DPhysicsCircle revival) = near();
            Host.spawn<MeteorSmash>("Meteor").Smash();
            // The plug-in's push, 7 * 10 * 35 / 3 / 1.5, and the game's own push of 10, tripled
            // instead of divided by the mass 10.
            Assert.InRange(velocity(hole), 574, 575);
            Assert.True((double)marker.velocity.x > 1);
            Assert.True((double)revival.velocity.y > 1);
        }

        [Fact]
        public void UnpushableAndFarThingsGetOnlyTheGamesOwnPush()
        {
            Host.start("[Abilities]\nTeleportPushable = true\n");
            GameWorld.LocalRound(2);
            (BlackHole hole, DPhysicsCircle marker, DPhysicsCircle revival) = near();
            BlackHole far = Host.spawn<BlackHoleClap>("Black hole", 30).FireCommon().GetComponent<BlackHole>();
            Teleport distant = Host.spawn<Teleport>("Teleport", 30);
            distant.CastAbility();
            Host.spawn<MeteorSmash>("Meteor").Smash();
            // The game's own shockwave pushes a hole in reach by its force over the mass.
            Assert.Equal(1, velocity(hole), 6);
            Assert.Equal(0, velocity(far));
            Assert.True((double)marker.velocity.x > 1);
            Assert.Equal(0, (double)Object.FindObjectsOfType<TeleportIndicator>().Single(i => i != marker.GetComponent<TeleportIndicator>()).GetComponent<DPhysicsCircle>().velocity.x);
            Assert.Equal(0, (double)revival.velocity.y);
        }

        // A black hole one unit right of the origin, a teleport marker two right and a revival
        // marker two up, all within the meteor's shockwave at the origin.
        static (BlackHole, DPhysicsCircle, DPhysicsCircle) near()
        {
            BlackHole hole = Host.spawn<BlackHoleClap>("Black hole", 1).FireCommon().GetComponent<BlackHole>();
            Host.spawn<Teleport>("Teleport", -3).CastAbility();
            DPhysicsCircle marker = Object.FindObjectOfType<TeleportIndicator>().GetComponent<DPhysicsCircle>();
            GameObject revival = new GameObject("Revive position");
            revival.SetActive(false);
            revival.AddComponent<FixTransform>().position = new Vec2(Fix.Zero, (Fix)2L);
            revival.AddComponent<DPhysicsCircle>();
            revival.AddComponent<RevivePositionIndicator>();
            revival.SetActive(true);
            return (hole, marker, revival.GetComponent<DPhysicsCircle>());
        }
    }
}
