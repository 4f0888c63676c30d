/*
 * Stand-in only: the game's ability icon list and ability prefabs, which the real game loads from
 * its assets. IconList() builds a new list: entry 0 "No ability" (no prefab), entry 1 "Random"
 * (a prefab with RandomAbility over this list, and over a shorter demo list: entries 0 and 1 and
 * some of the abilities), then one entry per vanilla ability with a sprite of its name and a prefab
 * carrying its behaviours with the game values in their fields. The prefabs (and the objects they
 * spawn) sit under an inactive holder kept across scene loads, so they never run, like assets,
 * while their copies come out active.
 */
using System;
using System.Linq;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Every prefab and spawned object is made by Part, which gives it a FixTransform and parents it to
/// the holder with its local values kept; Thing adds a BoplBody and a DPhysicsCircle on top of
/// that. Build gives a name an InstantAbility when it is in instant and an Ability otherwise, marks
/// it offensive by membership in offensive, and then adds that name's behaviours. Those behaviours
/// are wired to their item, shot or helper prefabs either directly or through Thrower and Ray.
/// Clips adds a SpriteAnimator and wind-up clips ending in an idle clip. Each IconList call makes
/// its own holder, texture and prefabs.
/// </summary>
public static class AbilityPrefabs
{
    // the names of SuperBoplBattle.AbilitySettings.vanilla, in its order
    static readonly string[] names = { "Dash", "Grenade", "Bow", "Engine", "Blink gun", "Gust", "Growth ray", "Rock", "Missile", "Spike", "Time stop", "Smoke", "Platform", "Revival", "Roll", "Shrink ray", "Black hole", "Invisibility", "Meteor", "Throw", "Push", "Tesla coil", "Mine", "Teleport", "Drill", "Grappling hook", "Beam", "Duplicator", "Magnet gun" };
    static readonly string[] offensive = { "Grenade", "Bow", "Missile", "Spike", "Rock", "Black hole", "Meteor", "Throw", "Tesla coil", "Mine", "Drill", "Beam" };
    static readonly string[] instant = { "Engine", "Gust", "Revival", "Invisibility", "Teleport", "Grappling hook" };
    // the abilities a demo holds
    static readonly string[] demo = { "Dash", "Grenade", "Bow", "Engine", "Gust", "Rock", "Missile", "Spike", "Smoke", "Roll", "Push", "Mine" };

    public static NamedSpriteList IconList()
    {
        NamedSpriteList list = new NamedSpriteList();
        GameObject holder = new GameObject("AbilityPrefabs");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);

        list.sprites.Add(new NamedSprite { name = "No ability", sprite = Icon(texture, "No ability") });
        GameObject random = Part(holder, "Random");
        RandomAbility letter = random.AddComponent<RandomAbility>();
        letter.abilityIcons = list;
        list.sprites.Add(new NamedSprite { name = "Random", sprite = Icon(texture, "Random"), associatedGameObject = random });

        foreach (string name in names)
        {
            list.sprites.Add(new NamedSprite
            {
                name = name,
                sprite = Icon(texture, name),
                associatedGameObject = Build(holder, name),
                isOffensiveAbility = Array.IndexOf(offensive, name) >= 0,
            });
        }
        letter.abilityIcons_demo = new NamedSpriteList { sprites = list.sprites.Where((entry, i) => i < 2 || Array.IndexOf(demo, entry.name) >= 0).ToList() };
        return list;
    }

    static Sprite Icon(Texture2D texture, string name)
    {
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // A prefab object under the holder, with a FixTransform.
    static GameObject Part(GameObject holder, string name)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(holder.transform, false);
        part.AddComponent<FixTransform>();
        return part;
    }

    // A spawnable object with a body and a round collider.
    static GameObject Thing(GameObject holder, string name)
    {
        GameObject thing = Part(holder, name);
        thing.AddComponent<BoplBody>();
        thing.AddComponent<DPhysicsCircle>();
        return thing;
    }

    // Animations with the wind-up clips named (3 frames of 4 ticks each) and an idle clip.
    static AnimationData Clips(GameObject prefab, params string[] windups)
    {
        prefab.AddComponent<SpriteAnimator>();
        AnimationData.Clip[] clips = new AnimationData.Clip[windups.Length + 1];
        for (int i = 0; i < windups.Length; i++) clips[i] = AnimationData.MakeClip(windups[i], 4, 4, 4);
        clips[windups.Length] = AnimationData.MakeClip("idle", 6, 6);
        return new AnimationData(clips);
    }

    static GameObject Build(GameObject holder, string name)
    {
        GameObject prefab = Part(holder, name);
        if (Array.IndexOf(instant, name) >= 0) prefab.AddComponent<InstantAbility>();
        else prefab.AddComponent<Ability>();
        switch (name)
        {
            case "Dash":
                prefab.AddComponent<Dash>();
                break;
            case "Grenade":
            {
                GameObject grenade = Thing(holder, "Grenade item");
                grenade.AddComponent<Item>();
                grenade.AddComponent<Grenade>();
                grenade.AddComponent<GrenadeExplode>();
                Thrower(prefab, grenade);
                break;
            }
            case "Smoke":
            {
                GameObject smoke = Thing(holder, "Smoke item");
                smoke.AddComponent<Item>();
                smoke.AddComponent<Grenade>();
                smoke.AddComponent<SmokeGrenadeExplode2>();
                Thrower(prefab, smoke);
                break;
            }
            case "Mine":
            {
                GameObject mine = Thing(holder, "Mine item");
                mine.AddComponent<Item>();
                mine.AddComponent<Mine>();
                Thrower(prefab, mine);
                break;
            }
            case "Engine":
                prefab.AddComponent<RocketEngine>();
                prefab.AddComponent<BoplBody>();
                break;
            case "Blink gun":
            {
                GameObject tunnel = Part(holder, "Quantum tunnel");
                tunnel.AddComponent<QuantumTunnel>();
                prefab.AddComponent<ShootQuantum>().tunnelPrefab = tunnel;
                break;
            }
            case "Gust":
                prefab.AddComponent<Shockwave>().isGustAbility = true;
                break;
            case "Growth ray":
                Ray(holder, prefab, "Growth changer", Fix.One, (Fix)0.5);
                break;
            case "Shrink ray":
                Ray(holder, prefab, "Shrink changer", -Fix.One, (Fix)(-0.5));
                break;
            case "Rock":
                prefab.AddComponent<BounceBall>().collisionCircle = prefab.AddComponent<DPhysicsCircle>();
                break;
            case "Missile":
            {
                GameObject spark = Thing(holder, "Missile shot");
                spark.AddComponent<Missile>();
                SparkShot shot = prefab.AddComponent<SparkShot>();
                shot.sparkPrefab = spark;
                shot.animData = Clips(prefab, "enter");
                break;
            }
            case "Spike":
            {
                GameObject attack = Part(holder, "Spike attack");
                DPhysicsBox hitbox = attack.AddComponent<DPhysicsBox>();
                hitbox.startExtents = new Vec2((Fix)0.5, (Fix)1.5);
                hitbox.extents = hitbox.startExtents;
                SpikeAttack spikeAttack = attack.AddComponent<SpikeAttack>();
                spikeAttack.hitbox = hitbox;
                Spike spike = prefab.AddComponent<Spike>();
                spike.spikePrefab = spikeAttack;
                spike.animData = Clips(prefab, "cast");
                break;
            }
            case "Time stop":
                prefab.AddComponent<CastSpell>().animData = Clips(prefab, "idleToFall", "castSpell");
                break;
            case "Roll":
                prefab.AddComponent<Roll>();
                break;
            case "Black hole":
            {
                GameObject hole = Part(holder, "Black hole object");
                hole.AddComponent<BlackHole>();
                BlackHoleClap clap = prefab.AddComponent<BlackHoleClap>();
                clap.blackHolePrefab = hole;
                clap.animData = Clips(prefab, "enter");
                break;
            }
            case "Invisibility":
                prefab.GetComponent<InstantAbility>().isInvisibilty = true;
                prefab.GetComponent<InstantAbility>().cooldown = (Fix)8L;
                prefab.AddComponent<Invisibility>();
                break;
            case "Meteor":
            {
                GameObject wave = Part(holder, "Meteor shockwave");
                MeteorSmash meteor = prefab.AddComponent<MeteorSmash>();
                meteor.ShockwavePrefab = wave.AddComponent<Shockwave>();
                meteor.animData = Clips(prefab, "gEnter");
                break;
            }
            case "Throw":
            {
                MachoThrow2 macho = prefab.AddComponent<MachoThrow2>();
                macho.boulderPrefab = Thing(holder, "Boulder");
                macho.animData = Clips(prefab, "enter");
                break;
            }
            case "Tesla coil":
                prefab.AddComponent<PlaceSparkNode>();
                break;
            case "Teleport":
            {
                GameObject indicator = Part(holder, "Teleport indicator");
                indicator.AddComponent<TeleportIndicator>();
                indicator.AddComponent<DPhysicsCircle>();
                indicator.AddComponent<ParticleSystem>();
                prefab.AddComponent<Teleport>().indicatorPrefab = indicator;
                break;
            }
            case "Grappling hook":
            {
                prefab.GetComponent<InstantAbility>().isHookshot = true;
                Rope rope = Part(holder, "Rope").AddComponent<Rope>();
                prefab.AddComponent<HookshotInstant>().ropePrefab = rope;
                break;
            }
            case "Beam":
                prefab.AddComponent<Beam>().animData = Clips(prefab, "enterFrame1", "enter");
                break;
            case "Duplicator":
                prefab.AddComponent<ShootDuplicator>();
                break;
            case "Magnet gun":
                prefab.AddComponent<MagnetGun>().animData = Clips(prefab, "enter");
                break;
        }
        return prefab;
    }

    // A throwing ability holding the item prefab.
    static void Thrower(GameObject prefab, GameObject item)
    {
        ThrowItem2 thrower = prefab.AddComponent<ThrowItem2>();
        thrower.itemPrefab = item;
        thrower.animData = Clips(prefab, "gEnter");
    }

    // A growth (multiplier 1) or shrink (-1) ray: its hit scales along a short flat curve.
    static void Ray(GameObject holder, GameObject prefab, string name, Fix sign, Fix growthInverse)
    {
        ScaleChanger changer = Part(holder, name).AddComponent<ScaleChanger>();
        changer.scaleAnimation = new AnimationCurveFixed
        {
            keys = new[]
            {
                new KeyFrameF { time = Fix.Zero, value = (Fix)0.02 },
                new KeyFrameF { time = (Fix)0.5, value = (Fix)0.02 },
            },
        };
        changer.PlayerMultiplier = sign;
        changer.multiplier = sign;
        ShootScaleChange ray = prefab.AddComponent<ShootScaleChange>();
        ray.ScaleChangerPrefab = changer;
        ray.blackHoleGrowthInverse01 = growthInverse;
    }
}
