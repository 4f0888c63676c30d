/*
 * Stand-in for the game's player types, written from the plug-in's callers: Player (with its input
 * profile), PlayerHandler, PlayerInfo, AbilityExitInfo, the slime's physics and body parts,
 * PlayerCollision (clone spawning), ReviveEffect with its team colours, FollowTransform and the
 * ability-ready badge. Plain fields, a floor at y = 0 for "grounded", no renderer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using Steamworks;
using UnityEngine;

// One player of the match. Its buttons are what the last ForceSetInputProfile stored.
public class Player
{
    public int Id;
    public int Team;
    public bool IsAlive = true;
    public bool WonThisRound;
    public bool UsesKeyboardAndMouse;
    public bool IsLocalPlayer = true;
    public bool HasAbilitySelectOpenend;
    public int playersAndClonesStillAlive = 1;
    public bool ignoreAllInputs;
    public SteamId steamId;
    public Vec2 CustomAimAbilityPosition;
    public Fix Scale = Fix.One;
    public List<GameObject> Abilities = new List<GameObject>();
    public List<Sprite> AbilityIcons = new List<Sprite>();
    public List<GameObject> CurrentAbilities = new List<GameObject>();

    private InputProfile input = new InputProfile();
    private InputProfile lastInput = new InputProfile();

    // The buttons and stick of one input read.
    private class InputProfile
    {
        public bool start, select, jump, up, left, down, right;
        public bool[] abilities = new bool[3];
        public byte joystickAngle;

        // 0 points right, 64 up, 128 left, 192 down: a full turn in 256 steps.
        public static byte JoyStickAngleByteFromVector(Vec2 direction)
        {
            double angle = Math.Atan2((double)direction.y, (double)direction.x);
            int step = (int)Math.Round(angle / (2 * Math.PI) * 256);
            return (byte)((step % 256 + 256) % 256);
        }
    }

    // The input profile's stick angle byte, for the InputUpdater.
    internal static byte AngleByte(Vec2 direction)
    {
        return InputProfile.JoyStickAngleByteFromVector(direction);
    }

    // Stores one read of the player's input; the previous read is kept for "pressed this frame".
    public void ForceSetInputProfile(bool startButton, bool selectButton, bool jumpButton, bool abilityButton0,
        bool abilityButton1, bool abilityButton2, byte joystickAngle, bool up, bool left, bool down, bool right)
    {
        lastInput = input;
        input = new InputProfile
        {
            start = startButton, select = selectButton, jump = jumpButton, joystickAngle = joystickAngle,
            up = up, left = left, down = down, right = right,
        };
        input.abilities[0] = abilityButton0;
        input.abilities[1] = abilityButton1;
        input.abilities[2] = abilityButton2;
    }

    public bool jumpButton_PressedThisFrame()
    {
        return !ignoreAllInputs && input.jump && !lastInput.jump;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AbilityButtonIsDown(int index)
    {
        return !ignoreAllInputs && index >= 0 && index < input.abilities.Length && input.abilities[index];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AbilityButton_2_IsDown_RAW()
    {
        return input.abilities[2];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SelectButton_isDown_RAW()
    {
        return input.select;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartButton_isDown_RAW()
    {
        return input.start;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool JumpButton_isDown_RAW()
    {
        return input.jump;
    }

    public void WinAGame()
    {
        WonThisRound = true;
    }

    // One body (the player or a clone) died; the player is dead once none is left.
    public void Kill()
    {
        playersAndClonesStillAlive--;
        if (playersAndClonesStillAlive <= 0)
        {
            playersAndClonesStillAlive = 0;
            IsAlive = false;
        }
    }
}

// The players of the match, in join order.
public class PlayerHandler
{
    private static readonly PlayerHandler instance = new PlayerHandler();
    private readonly List<Player> players = new List<Player>();

    public static PlayerHandler Get()
    {
        return instance;
    }

    public Player GetPlayer(int id)
    {
        return players.Find(player => player.Id == id);
    }

    public List<Player> PlayerList()
    {
        return players;
    }

    public int NumberOfPlayers()
    {
        return players.Count;
    }
}

// Per-slime data the abilities read: whose they are and which button fired the current one.
public class PlayerInfo
{
    public int playerId;
    public int AbilityButtonUsedIndex012;
}

// How an ability ended.
public struct AbilityExitInfo
{
    public bool isDead;
}

// The slime's movement part: jump strength and whether it stands on the floor (y = 0).
public class PlayerPhysics : MonoBehaviour
{
    public Fix jumpStrength = (Fix)20L;
    public Fix jumpNormalScaleFactor = Fix.One;

    public bool IsGrounded()
    {
        PlayerBody body = GetComponent<PlayerBody>();
        return body != null && body.position.y <= Fix.Zero;
    }

    // Launches the slime upward at jumpStrength, keeping its sideways speed.
    public void Jump()
    {
        PlayerBody body = GetComponent<PlayerBody>();
        body.selfImposedVelocity = new Vec2(body.selfImposedVelocity.x, jumpStrength);
    }
}

// The slime's body: position and the velocity it gives itself. ropeBody is set while on a rope.
public class PlayerBody : MonoBehaviour
{
    public Vec2 selfImposedVelocity;
    public Vec2 position;
    private RopeBody ropeBody;
}

public class RopeBody : MonoBehaviour
{
}

// The slime's hit handling; it knows the revive effect (and its badge templates) and spawns clones.
public class PlayerCollision : MonoBehaviour
{
    public ReviveEffect reviveEffectPrefab;

    // A second body for the same player at the given place, with the slime's abilities unless abilityless.
    public SlimeController SpawnClone(Vec2 position, bool abilityless)
    {
        SlimeController original = GetComponent<SlimeController>();
        Player player = PlayerHandler.Get().GetPlayer(original.playerNumber);
        GameObject copy = UnityEngine.Object.Instantiate(gameObject);
        copy.SetActive(true);
        SlimeController clone = copy.GetComponent<SlimeController>();
        clone.isAbilitylessClone = abilityless;
        List<GameObject> prefabs = new List<GameObject>();
        List<Sprite> sprites = new List<Sprite>();
        if (!abilityless && player != null)
        {
            for (int i = 0; i < player.CurrentAbilities.Count && i < original.AbilityReadyIndicators.Length; i++)
            {
                prefabs.Add(player.CurrentAbilities[i]);
                sprites.Add(original.AbilityReadyIndicators[i].GetPrimarySprite());
            }
        }
        clone.Setup(player, original.abilityIcons, reviveEffectPrefab, prefabs, sprites, position);
        if (player != null) player.playersAndClonesStillAlive++;
        return clone;
    }
}

// The revive effect prefab: three ability badge templates and the team colours.
public class ReviveEffect : MonoBehaviour
{
    public GameObject[] AbilityReadyIndicators;
    public TeamColors teamColors;
}

public class TeamColors
{
    public TeamColor[] teamColors;
}

public class TeamColor
{
    public Color fill;
}

// Keeps an object at its leader's position.
public class FollowTransform : MonoBehaviour
{
    public Transform Leader;

    private void LateUpdate()
    {
        if (Leader != null) transform.position = Leader.position;
    }
}

// A badge next to a slime showing one ability's icon; SetSprite(.., true) sets its own (primary) sprite.
public class AbilityReadyIndicator : MonoBehaviour
{
    private SpriteRenderer spriteRen;
    private Sprite primarySprite;
    private Color color = Color.white;
    private float animationTime;

    public void Init()
    {
        spriteRen = GetComponent<SpriteRenderer>();
        if (spriteRen == null) spriteRen = gameObject.AddComponent<SpriteRenderer>();
        animationTime = 0f;
    }

    public SpriteRenderer GetSpriteRen()
    {
        if (spriteRen == null) spriteRen = GetComponent<SpriteRenderer>();
        return spriteRen;
    }

    public void SetSprite(Sprite sprite, bool isPrimary)
    {
        GetSpriteRen().sprite = sprite;
        if (isPrimary) primarySprite = sprite;
    }

    // Shows another sprite for a while without changing the badge's own.
    public void OverrideSprite(Sprite sprite)
    {
        GetSpriteRen().sprite = sprite;
        animationTime = 0f;
    }

    public Sprite GetPrimarySprite()
    {
        return primarySprite;
    }

    public void SetColor(Color newColor)
    {
        color = newColor;
    }

    public void ResetAnimation()
    {
        animationTime = 0f;
    }

    public void InstantlySyncTransform()
    {
        FollowTransform follow = GetComponent<FollowTransform>();
        if (follow != null && follow.Leader != null) transform.position = follow.Leader.position;
    }

    private void Update()
    {
        animationTime += Time.deltaTime;
        if (spriteRen == null) spriteRen = GetComponent<SpriteRenderer>();
    }
}
