/*
 * Stand-in for the game's SlimeController, written from the plug-in's callers: one player's body in
 * a round with its abilities, cooldown timers and ability badges. UpdateSim moves the body (gravity
 * down to the floor at y = 0), counts the cooldown timers up and reads input in OldUpdate; a timer at
 * or above the ability's cooldown means ready (an ability can restart its slot's count). No renderer,
 * no collisions.
 */
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class SlimeController : MonoBehaviour
{
    public List<AbilityMonoBehaviour> abilities = new List<AbilityMonoBehaviour>();
    public AbilityReadyIndicator[] AbilityReadyIndicators = new AbilityReadyIndicator[0];
    public NamedSpriteList abilityIcons;
    public bool isAbilitylessClone;
    public int playerNumber;

    private PlayerPhysics playerPhysics;
    private PlayerBody body;
    private PlayerCollision collision;
    private bool suppressInput;
    private Fix[] abilityCooldownTimers = new Fix[3];
    private PlayerInfo playerInfo = new PlayerInfo();
    private AbilityMonoBehaviour activeAbility;

    static readonly Fix gravity = (Fix)40L;
    static readonly Fix ready = (Fix)100000L;

    // Wires the slime for a player: parts, timers, abilities instantiated from the prefabs, and
    // three badges from the revive effect's templates (those past the ability count hidden).
    internal void Setup(Player player, NamedSpriteList icons, ReviveEffect reviveEffect, List<GameObject> prefabs, List<Sprite> sprites, Vec2 position)
    {
        playerPhysics = GetComponent<PlayerPhysics>();
        body = GetComponent<PlayerBody>();
        collision = GetComponent<PlayerCollision>();
        collision.reviveEffectPrefab = reviveEffect;
        abilityIcons = icons;
        playerNumber = player == null ? 0 : player.Id;
        playerInfo = new PlayerInfo { playerId = playerNumber };
        suppressInput = false;
        activeAbility = null;
        body.position = position;
        body.selfImposedVelocity = Vec2.zero;
        abilityCooldownTimers = new Fix[] { ready, ready, ready };
        abilities = new List<AbilityMonoBehaviour>();
        foreach (GameObject prefab in prefabs)
        {
            GameObject instance = FixTransform.InstantiateFixed(prefab, Vec2.zero);
            instance.SetActive(false);
            abilities.Add(instance.GetComponent<AbilityMonoBehaviour>());
        }
        AbilityReadyIndicators = new AbilityReadyIndicator[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject badge = Object.Instantiate(reviveEffect.AbilityReadyIndicators[i]);
            AbilityReadyIndicator indicator = badge.GetComponent<AbilityReadyIndicator>();
            indicator.Init();
            if (i < sprites.Count) indicator.SetSprite(sprites[i], true);
            if (player != null) indicator.SetColor(reviveEffect.teamColors.teamColors[player.Team].fill);
            badge.GetComponent<FollowTransform>().Leader = transform;
            badge.SetActive(i < abilities.Count);
            indicator.InstantlySyncTransform();
            AbilityReadyIndicators[i] = indicator;
        }
    }

    public int GetPlayerId()
    {
        return playerNumber;
    }

    public PlayerCollision GetPlayerCollision()
    {
        return collision != null ? collision : GetComponent<PlayerCollision>();
    }

    // One simulation step: cooldowns count up, the body moves and falls, a lasting ability in use
    // steps, then input is read.
    public void UpdateSim(Fix simDeltaTime)
    {
        for (int i = 0; i < abilityCooldownTimers.Length; i++) abilityCooldownTimers[i] = abilityCooldownTimers[i] + simDeltaTime;
        if (body != null)
        {
            body.position = body.position + body.selfImposedVelocity * simDeltaTime;
            if (body.position.y > Fix.Zero)
            {
                body.selfImposedVelocity = new Vec2(body.selfImposedVelocity.x, body.selfImposedVelocity.y - gravity * simDeltaTime);
            }
            else
            {
                body.position = new Vec2(body.position.x, Fix.Zero);
                if (body.selfImposedVelocity.y < Fix.Zero) body.selfImposedVelocity = new Vec2(body.selfImposedVelocity.x, Fix.Zero);
            }
        }
        Ability lasting = activeAbility as Ability;
        if (lasting != null) lasting.UpdateSim(simDeltaTime);
        OldUpdate();
    }

    // Reads the player's buttons: a jump from the floor, and each held ability button whose
    // ability is off cooldown enters that ability.
    private void OldUpdate()
    {
        Player player = PlayerHandler.Get().GetPlayer(playerNumber);
        if (player == null || suppressInput || playerPhysics == null) return;
        if (player.jumpButton_PressedThisFrame() && playerPhysics.IsGrounded()) playerPhysics.Jump();
        for (int i = 0; i < 3; i++)
        {
            if (player.AbilityButtonIsDown(i) && i < abilities.Count && abilities[i] != null
                && abilityCooldownTimers[i] >= abilities[i].GetCooldown())
            {
                EnterAbility(i, false);
                return;
            }
        }
    }

    // Uses the ability in a slot: records the button, restarts its cooldown and activates it.
    // A lasting (not instant) ability holds the slime's input until onExitAbility.
    public void EnterAbility(int abilityIndex, bool fromClone)
    {
        playerInfo.AbilityButtonUsedIndex012 = abilityIndex;
        abilityCooldownTimers[abilityIndex] = Fix.Zero;
        AbilityMonoBehaviour ability = abilities[abilityIndex];
        ability.gameObject.SetActive(true);
        ability.EnterAbility(playerInfo);
        if (!ability.IsInstant())
        {
            activeAbility = ability;
            suppressInput = true;
        }
    }

    // The lasting ability ended (its user reports this); the slime takes input again, or stays
    // without input when it died in it.
    public void onExitAbility(AbilityExitInfo exitInfo)
    {
        if (activeAbility != null) activeAbility.gameObject.SetActive(false);
        activeAbility = null;
        suppressInput = exitInfo.isDead;
    }

    // The cooldown of the slot holding this ability counts again from zero.
    internal void RestartCooldown(AbilityMonoBehaviour ability)
    {
        int index = abilities.IndexOf(ability);
        if (index >= 0) abilityCooldownTimers[index] = Fix.Zero;
    }

    // A picked-up ability becomes the third slot (or replaces it when three are held).
    public void AddAdditionalAbility(AbilityMonoBehaviour ability, Sprite indicatorSprite, GameObject abilityPrefab)
    {
        int index = Mathf.Min(abilities.Count, 2);
        if (index < abilities.Count) abilities[index] = ability;
        else abilities.Add(ability);
        if (!isAbilitylessClone)
        {
            Player player = PlayerHandler.Get().GetPlayer(playerNumber);
            if (player != null && index < player.CurrentAbilities.Count) player.CurrentAbilities[index] = abilityPrefab;
            else if (player != null) player.CurrentAbilities.Add(abilityPrefab);
        }
        AbilityReadyIndicators[index].SetSprite(indicatorSprite, true);
        AbilityReadyIndicators[index].gameObject.SetActive(true);
        AbilityReadyIndicators[index].ResetAnimation();
        abilityCooldownTimers[index] = ready;
        AudioManager.Get().Play("abilityPickup");
    }
}
