/*
 * Shots in a local round: projectile scale and projectile speed (Projectiles.cs: collider
 * sizes, the rocket's spawn, missile and body speeds, grenade impulses, fireballs, boulder throws,
 * duplicates and orbs left alone). Player 3's last slot is the Missile (SparkShot); other
 * abilities are copies of their prefabs, fired through their own methods as the game does.
 */
using System.Linq;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class ProjectileTests
    {

        static double speed(BoplBody body) => System.Math.Sqrt((double)Vec2.SqrMagnitude(body.velocity));

        // Player 3 uses its missile and fires it.
        static GameObject rocket()
        {
            SlimeController shooter = Host.slime(3);
            shooter.EnterAbility(2, false);
            return shooter.abilities[2].GetComponent<SparkShot>().Fire();
        }

        [Fact]
        public void DoubleProjectileScaleDoublesTheRocketAndMovesItsSpawnOut()
        {
            Host.start("[Match]\nProjectileScaleTenths = 20\n");
            GameWorld.LocalRound(3);
            GameObject shot = rocket();
            Assert.Equal(2, (double)shot.GetComponent<DPhysicsCircle>().radius, 6);
            // The player stands at x 8 and the rocket starts one unit ahead, now two.
            Assert.Equal(10, (double)shot.GetComponent<BoplBody>().position.x, 6);
            Assert.Equal(10, (double)PlayerHandler.Get().GetPlayer(3).CustomAimAbilityPosition.x, 6);
        }

        [Fact]
        public void ScaledGrenadesLaunchHarderWhileDuplicatesOrbsAndBouldersKeepTheirSize()
        {
            Host.start("[Match]\nProjectileScaleTenths = 20\n");
            GameWorld.LocalRound(3);
            GameObject grenade = Host.spawn<ThrowItem2>("Grenade").Fire();
            Assert.Equal(2, (double)grenade.GetComponent<DPhysicsCircle>().radius, 6);
            Assert.Equal(30, speed(grenade.GetComponent<BoplBody>()), 3);
            GameObject copy = Host.spawn<ShootDuplicator>("Duplicator").DuplicateObject(rocket());
            Assert.Equal(2, (double)copy.GetComponent<DPhysicsCircle>().radius, 6);
            GameObject boulder = Host.spawn<MachoThrow2>("Throw").Fire();
            Assert.Equal(1, (double)boulder.GetComponent<DPhysicsCircle>().radius, 6);
            GameObject orb = new GameObject("Orb", typeof(FixTransform), typeof(Projectile), typeof(Orb), typeof(DPhysicsCircle));
            orb.GetComponent<DPhysicsCircle>().Initialize();
            Assert.Equal(1, (double)orb.GetComponent<DPhysicsCircle>().radius, 6);

            // A shrunk rocket starts where it always does.
            Host.start("[Match]\nProjectileScaleTenths = 5\n");
            GameWorld.LocalRound(3);
            GameObject small = rocket();
            Assert.Equal(0.5, (double)small.GetComponent<DPhysicsCircle>().radius, 6);
            Assert.Equal(9, (double)small.GetComponent<BoplBody>().position.x, 6);
        }

        [Fact]
        public void DoubleProjectileSpeedDoublesTheRocketsSpeedAndForces()
        {
            Host.start("[Match]\nProjectileSpeedTenths = 20\n");
            GameWorld.LocalRound(3);
            GameObject shot = rocket();
            Assert.Equal(20, speed(shot.GetComponent<BoplBody>()), 6);
            Missile missile = shot.GetComponent<Missile>();
            Assert.Equal(10, (double)missile.minimumForwardsSpeed, 6);
            Assert.Equal(40, (double)missile.accel, 6);
            Assert.Equal(4, (double)missile.instabilityAccel, 6);
        }

        [Fact]
        public void FasterShotsCoverBouldersEveryThrowFireballsAndGrenadesLetGo()
        {
            Host.start("[Match]\nProjectileSpeedTenths = 20\n");
            GameWorld.LocalRound(3);
            // A quick throw charged one second: 8 + 10, doubled; a full charge: the throw speed
            // 20, doubled, and the same again on the next throw.
            MachoThrow2 thrower = Host.spawn<MachoThrow2>("Throw");
            Assert.Equal(36, (double)thrower.Fire().GetComponent<BoplBody>().StartVelocity.x, 6);
            thrower.charge = (Fix)5L;
            Assert.Equal(40, (double)thrower.Fire().GetComponent<BoplBody>().StartVelocity.x, 6);
            Assert.Equal(40, (double)thrower.Fire().GetComponent<BoplBody>().StartVelocity.x, 6);
            Fireball fireball = new GameObject("Fireball").AddComponent<Fireball>();
            fireball.Initialize(new Vec2(Fix.One, Fix.Zero));
            Assert.Equal(20, (double)Traverse.Create(fireball).Field("velocity").GetValue<Vec2>().x, 6);
            // A player leaving the ability with the grenade in hand throws it; a dead one drops it.
            ThrowItem2 hand = Host.spawn<ThrowItem2>("Grenade");
            hand.ExitAbility(new AbilityExitInfo());
            ThrowItem2 dead = Host.spawn<ThrowItem2>("Grenade");
            dead.ExitAbility(new AbilityExitInfo { isDead = true });
            BoplBody[] grenades = Object.FindObjectsOfType<Grenade>().Select(g => g.GetComponent<BoplBody>()).ToArray();
            Assert.Equal(new[] { 0d, 30d }, grenades.Select(b => System.Math.Round(speed(b), 3)).OrderBy(v => v));
        }
    }
}
