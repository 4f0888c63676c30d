/*
 * The per-ability property multipliers (AbilitySettings entries in tenths, applied by the
 * patches in Dash.cs, GustPower.cs and PropertyRoll.cs): one fact per ability, each starting the
 * plug-in with the ability's entries in its config file, running a local round of four and using
 * the ability through SlimeController.EnterAbility (a pickup into the third slot for abilities the
 * round's players do not hold) and the behaviour's own methods, then checking what each multiplier
 * does to the game: distances, speeds, forces, durations, sizes and counts.
 */
using System.Linq;
using BoplFixedMath;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class AbilityPropertyTests
    {
        static readonly Fix dt = Updater.standardFixedDeltaTime;

        // The plug-in started with these [Abilities] entries, and a local round of four under way.
        static void round(string abilities)
        {
            Host.start("[Abilities]\n" + abilities);
            GameWorld.LocalRound(4);
            Host.step();
        }


        // The player uses the named ability: from its slots, or else picked up into the third slot.
        static T use<T>(int id, string name) where T : Component
        {
            SlimeController player = Host.slime(id);
            int slot = player.abilities.FindIndex(a => a.name == name + "(Clone)");
            if (slot < 0)
            {
                Host.pickUp<AbilityMonoBehaviour>(player, name);
                slot = 2;
            }
            player.EnterAbility(slot, false);
            return player.abilities[slot].GetComponent<T>();
        }

        // A loose body on the floor at x.
        static BoplBody crate(double x)
        {
            GameObject box = new GameObject("Crate");
            box.AddComponent<FixTransform>().position = new Vec2((Fix)x, Fix.Zero);
            return box.AddComponent<BoplBody>();
        }

        // Whether the object is gone once the frame that destroys it has run.
        static bool gone(Object item)
        {
            Host.step();
            return item == null;
        }

        static void near(double expected, Fix actual, double tolerance = 0.01) => Assert.InRange((double)actual, expected - tolerance, expected + tolerance);

        [Fact]
        public void DashCoversItsLengthAndLeavesAtItsSpeedFromTheGameValuesEachTime()
        {
            round("DashLengthTenths = 20\nDashSpeedTenths = 5\n");
            Dash dash = use<Dash>(1, "Dash");
            near(32, dash.velocity.x); // 4 doubled, over the 0.25 s dash
            Host.step(20);
            near(6, dash.velocity.x); // the leave speed 12 halved
            use<Dash>(1, "Dash");
            near(8, dash.dashLength);
            near(6, dash.leaveSpeed);
        }

        [Fact]
        public void EnginePushesHarderForLongerOnlyInsideItsUpdate()
        {
            round("EnginePowerTenths = 15\nEngineLifespanTenths = 20\n");
            RocketEngine engine = use<RocketEngine>(2, "Engine");
            BoplBody body = engine.GetComponent<BoplBody>();
            engine.RocketEngineInit(2);
            for (int i = 0; i < 240; i++) engine.UpdateSim(dt);
            Fix at4 = body.velocity.y;
            engine.UpdateSim(dt);
            Assert.True(body.velocity.y > at4); // still burning at 4 s, the game's 2.5 s doubled
            for (int i = 0; i < 120; i++) engine.UpdateSim(dt);
            near(1.5 * 2 * 63.75, body.velocity.y, 2); // the curve's whole push (63.75) times both
            body.AddForceAtPosition(new Vec2(Fix.One, Fix.Zero), Vec2.zero, ForceMode2D.Impulse);
            near(1, body.velocity.x);
        }

        [Fact]
        public void BlinkTunnelKeepsTheObjectAwayForTheScaledDuration()
        {
            round("BlinkGunDurationTenths = 20\n");
            ShootQuantum gun = use<ShootQuantum>(2, "Blink gun");
            GameObject target = crate(1).gameObject;
            QuantumTunnel tunnel = gun.BlinkObject(2, target, false);
            near(6, tunnel.lifeSpan);
            for (int i = 0; i < 240; i++) tunnel.UpdateSim(dt);
            Assert.False(target.activeSelf); // 4 s, past the game's 3 s
            for (int i = 0; i < 125; i++) tunnel.UpdateSim(dt);
            Assert.True(target.activeSelf);
        }

        [Fact]
        public void RockLastsLongerAndRollsAtItsScaledSizeUntilItEnds()
        {
            round("RockDurationTenths = 20\nRockScaleTenths = 15\n");
            BounceBall ball = use<BounceBall>(3, "Rock");
            DPhysicsCircle circle = ball.GetComponent<DPhysicsCircle>();
            void frames(int n) { for (int i = 0; i < n; i++) { Host.step(); ball.LateUpdateSim(dt); } }
            frames(240);
            Host.step(); // the ball's own update has just reset its collider
            Assert.True(ball.active); // 4 s, past the game's 3 s
            near(1.5, circle.radius);
            frames(130);
            Assert.False(ball.active);
            near(1, circle.radius);
        }

        [Fact]
        public void BeamTurnsFasterAndFiresLonger()
        {
            round("BeamRotationSpeedTenths = 20\nBeamDurationTenths = 15\n");
            Beam beam = use<Beam>(1, "Beam");
            Host.step(60);
            near(4, beam.angle, 0.1); // 2 per second, doubled, for 1 s
            Host.step(90);
            Assert.True(beam.firing); // 2.5 s, past the game's 2 s
            Host.step(35);
            Assert.False(beam.firing);
            near(2.25, beam.maxTimeAir);
        }

        [Fact]
        public void GrenadeFuseBurnsForTheScaledBlowTime()
        {
            round("GrenadeBlowTimeTenths = 20\n");
            GameObject grenade = use<ThrowItem2>(1, "Grenade").Fire();
            Grenade fuse = grenade.GetComponent<Grenade>();
            for (int i = 0; i < 300; i++) fuse.UpdateSim(dt);
            Assert.False(gone(grenade)); // 5 s, past the game's 3 s
            for (int i = 0; i < 65; i++) fuse.UpdateSim(dt);
            Assert.True(gone(grenade));
        }

        [Fact]
        public void SmokeSpreadsTheScaledCloudCountRoundItsCircleAndAtLeastOne()
        {
            round("SmokeCloudsTenths = 15\n");
            ThrowItem2 thrower = use<ThrowItem2>(4, "Smoke");
            SmokeGrenadeExplode2 smoke = thrower.Fire().GetComponent<SmokeGrenadeExplode2>();
            smoke.SpawnCloud();
            Assert.Equal(9, smoke.clouds.Count); // 6 offsets times 1.5
            Vec2 center = smoke.GetComponent<FixTransform>().position;
            for (int i = 0; i < 9; i++)
            {
                Vec2 offset = smoke.clouds[i].GetComponent<FixTransform>().position - center;
                double angle = 2 * System.Math.PI * i / 9;
                near(System.Math.Cos(angle), offset.x);
                near(System.Math.Sin(angle), offset.y);
            }
            AbilitySettings.specific[(int)AbilityProperty.SmokeClouds].tenths.Value = 0;
            smoke = thrower.Fire().GetComponent<SmokeGrenadeExplode2>();
            smoke.SpawnCloud();
            Assert.Equal(smoke.GetComponent<FixTransform>().position, smoke.clouds.Single().GetComponent<FixTransform>().position);
        }

        [Fact]
        public void RollWindsUpAndRollsForTheScaledTimes()
        {
            round("RollWindUpTimeTenths = 20\nRollDurationTenths = 20\n");
            Roll roll = use<Roll>(1, "Roll");
            Host.step(30);
            Assert.False(roll.rolling); // 0.5 s, still winding up (the game's 0.3 s doubled)
            Host.step(12);
            Assert.True(roll.rolling);
            Host.step(58);
            Assert.True(roll.rolling); // 1.67 s: the game's 0.6 s roll doubled
            Host.step(15);
            Assert.False(roll.rolling);
        }

        [Fact]
        public void MineArmsLaterReachesFartherAndBlowsLater()
        {
            round("MineActivationTimeTenths = 20\nMineBlowUpTimeTenths = 20\nMineTriggerAreaTenths = 20\n");
            ThrowItem2 thrower = use<ThrowItem2>(1, "Mine");
            // The thrower stays out of reach; player 2 stands 4 away, outside the game's radius 3.
            Host.slime(1).GetComponent<PlayerBody>().position = new Vec2((Fix)(-20L), Fix.Zero);
            GameObject item = thrower.Fire();
            Mine mine = item.GetComponent<Mine>();
            void late(int n) { for (int i = 0; i < n; i++) mine.LateUpdateSim(dt); }
            late(90);
            Assert.False(mine.triggered); // 1.5 s: the game arms after 1 s
            late(36);
            Assert.True(mine.triggered);
            late(240);
            Assert.False(gone(item)); // 4 s set off: the game's 2.5 s doubled
            late(72);
            Assert.True(gone(item));
        }

        [Fact]
        public void TeleportMarkerWidensAndCarriesWhatIsInTheScaledRadii()
        {
            round("TeleportAreaTenths = 20\n");
            use<Teleport>(1, "Teleport"); // the first cast places the marker 5 ahead
            TeleportIndicator marker = Object.FindObjectOfType<TeleportIndicator>();
            Assert.Equal(2f, marker.GetComponent<ParticleSystem>().shape.radius);
            PlayerBody other = Host.slime(2).GetComponent<PlayerBody>();
            other.position = new Vec2((Fix)1.5, Fix.Zero); // outside the game's player radius 1
            BoplBody box = crate(3); // outside the game's radius 2
            Host.slime(1).EnterAbility(2, false);
            near(5, Host.slime(1).GetComponent<PlayerBody>().position.x);
            near(6.5, other.position.x);
            near(8, box.position.x);
        }

        [Fact]
        public void HookFiresTheScaledRopeEveryTime()
        {
            round("GrapplingHookLengthTenths = 20\n");
            HookshotInstant hook = use<HookshotInstant>(1, "Grappling hook");
            near(20, hook.ropeLength); // 20 segments 0.5 apart, doubled
            use<HookshotInstant>(1, "Grappling hook");
            near(20, hook.ropeLength);
        }

        [Fact]
        public void MagnetHoldsForTheScaledDuration()
        {
            round("MagnetGunHoldDurationTenths = 20\n");
            MagnetGun gun = use<MagnetGun>(1, "Magnet gun");
            Host.step(300);
            near(4, gun.holdTime, 0.05); // the game's 2 s doubled, then let go
        }

        [Fact]
        public void SpikeCastRaisesAScaledSpikeAndOthersKeepTheirSize()
        {
            round("SpikeSizeTenths = 20\n");
            SpikeAttack attack = use<Spike>(4, "Spike").CastSpike();
            DPhysicsBox hitbox = attack.GetComponent<DPhysicsBox>();
            near(1, hitbox.extents.x);
            near(3, hitbox.extents.y);
            attack.Initialize(Vec2.zero, Fix.One, 4);
            near(0.5, hitbox.extents.x);
        }

        [Fact]
        public void GustPushesWithTheScaledForce()
        {
            round("GustPowerTenths = 20\n");
            Shockwave gust = use<Shockwave>(2, "Gust");
            BoplBody box = crate(1);
            gust.Init(Fix.One);
            gust.SetPlayerId(2);
            gust.ActivateShockWave();
            near(20, box.velocity.x); // the game's 10 doubled
            near(10, gust.platformForce);
        }

        [Fact]
        public void MeteorShockwavePushesWithItsOwnScaledForce()
        {
            round("MeteorPowerTenths = 15\nGustPowerTenths = 20\n");
            MeteorSmash meteor = use<MeteorSmash>(1, "Meteor");
            BoplBody box = crate(1);
            Shockwave wave = meteor.Smash();
            near(15, box.velocity.x); // the game's 10 times 1.5, the gust pick left out
            near(7.5, wave.platformForce);
        }
    }
}
