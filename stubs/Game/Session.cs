/*
 * Stand-in for the game's round and session types, written from the plug-in's callers:
 * GameSessionHandler (spawning, simulation steps, win/draw, score screen, pause, leaving), GameLobby
 * and GameSession flags, Settings, AudioManager, LocalizedText with its table, the score screen
 * (WinnerTriangleCanvas, CharacterStatsList) and the mid-round AbilitySelectController. No files, no
 * sound, no network.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using TMPro;
using UnityEngine;

// Runs one round: spawns a slime per player, steps the simulation once per frame (not while the
// time scale is 0), ends the round when one team (or none) is left and opens the score screen
// DelayBeforeNextLevelInput later. A start press during a round pauses it.
public class GameSessionHandler : MonoBehaviour
{
    public SlimeController PlayerPrefab;

    private bool gameInProgress;
    private SlimeController[] slimeControllers = new SlimeController[0];
    private Fix DelayBeforeNextLevelInput = (Fix)3L;
    // Sim seconds from the round's start to sudden death; negative for none.
    public Fix TimeBeforeSuddenDeath = (Fix)60L;
    private bool roundOver;
    private bool scoreScreenShown;
    private Fix roundEndTime;
    private bool startHeld;
    /// <summary>Stand-in only: whether the game's own pause menu is shown.</summary>
    public bool Paused;

    private void Awake()
    {
        gameInProgress = false;
        roundOver = false;
        scoreScreenShown = false;
        Updater.SimTimeSinceLevelLoaded = Fix.Zero;
    }

    private void Update()
    {
        bool start = false;
        foreach (Player player in PlayerHandler.Get().PlayerList()) start |= player.StartButton_isDown_RAW();
        if (start && !startHeld && gameInProgress) PauseGame();
        startHeld = start;
        if (Time.timeScale > 0f) UpdateSim(Updater.standardFixedDeltaTime);
    }

    // Shows the game's own pause menu.
    public void PauseGame()
    {
        Paused = true;
    }

    // The game's way out of a match, back to the main menu.
    public static void LeaveGame()
    {
        Engine.LoadScene("MainMenu");
    }

    // Each player gets a slime carrying its first NumberOfAbilities abilities; a random entry is
    // replaced by a pick from RandomAbility, whose sprite is written back to the player's icons
    // (an all-random loadout without an offensive pick has its last entry picked once more).
    public void SpawnPlayers()
    {
        List<Player> players = PlayerHandler.Get().PlayerList();
        int allowed = Settings.Get().NumberOfAbilities;
        slimeControllers = new SlimeController[players.Count];
        for (int p = 0; p < players.Count; p++)
        {
            Player player = players[p];
            List<GameObject> prefabs = new List<GameObject>();
            List<Sprite> sprites = new List<Sprite>();
            player.CurrentAbilities = new List<GameObject>();
            int count = Mathf.Min(player.Abilities.Count, allowed);
            bool allRandom = player.Abilities.GetRange(0, count).TrueForAll(a => a.GetComponent<RandomAbility>() != null), offensive = false;
            for (int i = 0; i < player.Abilities.Count && i < allowed; i++)
            {
                GameObject prefab = player.Abilities[i];
                Sprite sprite = i < player.AbilityIcons.Count ? player.AbilityIcons[i] : null;
                RandomAbility random = prefab.GetComponent<RandomAbility>();
                if (random != null)
                {
                    NamedSprite pick = RandomAbility.GetRandomAbilityPrefab(random.abilityIcons, random.abilityIcons_demo);
                    offensive |= pick.isOffensiveAbility;
                    // An all-random loadout with no offensive pick has its last slot picked once more.
                    if (allRandom && !offensive && i == count - 1) pick = RandomAbility.GetRandomAbilityPrefab(random.abilityIcons, random.abilityIcons_demo);
                    prefab = pick.associatedGameObject;
                    sprite = pick.sprite;
                    if (i < player.AbilityIcons.Count) player.AbilityIcons[i] = sprite;
                }
                prefabs.Add(prefab);
                sprites.Add(sprite);
                player.CurrentAbilities.Add(prefab);
            }
            GameObject body = Object.Instantiate(PlayerPrefab.gameObject);
            body.name = "Player" + player.Id;
            body.SetActive(true);
            SlimeController slime = body.GetComponent<SlimeController>();
            slime.isAbilitylessClone = false;
            slime.Setup(player, PlayerPrefab.abilityIcons, PlayerPrefab.GetComponent<PlayerCollision>().reviveEffectPrefab,
                prefabs, sprites, new Vec2((Fix)(long)(p * 4), Fix.Zero));
            player.IsAlive = true;
            player.WonThisRound = false;
            player.playersAndClonesStillAlive = 1;
            slimeControllers[p] = slime;
        }
        gameInProgress = true;
        roundOver = false;
        scoreScreenShown = false;
    }

    // One simulation step of the level.
    public void UpdateSim(Fix simDeltaTime)
    {
        Updater.SimTimeSinceLevelLoaded = Updater.SimTimeSinceLevelLoaded + simDeltaTime;
        foreach (SlimeController slime in slimeControllers)
        {
            if (slime != null && slime.gameObject.activeInHierarchy) slime.UpdateSim(simDeltaTime);
        }
        if (gameInProgress)
        {
            List<Player> players = PlayerHandler.Get().PlayerList();
            if (players.Count < 2) return;
            HashSet<int> teamsAlive = new HashSet<int>();
            foreach (Player player in players)
            {
                if (player.IsAlive) teamsAlive.Add(player.Team);
            }
            if (teamsAlive.Count == 1)
            {
                foreach (int team in teamsAlive) WinGame(team);
            }
            else if (teamsAlive.Count == 0)
            {
                DeclareGameUndecided();
            }
        }
        else if (roundOver && !scoreScreenShown && Updater.SimTimeSinceLevelLoaded >= roundEndTime + DelayBeforeNextLevelInput)
        {
            ActivateWinnerTriangle();
        }
    }

    // The given team won the round.
    public void WinGame(int winningTeam)
    {
        gameInProgress = false;
        roundOver = true;
        roundEndTime = Updater.SimTimeSinceLevelLoaded;
        foreach (Player player in PlayerHandler.Get().PlayerList())
        {
            if (player.Team == winningTeam) player.WinAGame();
        }
    }

    // Nobody won the round.
    public void DeclareGameUndecided()
    {
        gameInProgress = false;
        roundOver = true;
        roundEndTime = Updater.SimTimeSinceLevelLoaded;
    }

    // Shows the score screen.
    public void ActivateWinnerTriangle()
    {
        scoreScreenShown = true;
        WinnerTriangleCanvas canvas = WinnerTriangleCanvas.instance;
        if (canvas != null && canvas.charStatsList != null) canvas.charStatsList.gameObject.SetActive(true);
    }
}

public static class GameLobby
{
    public static bool isPlayingAReplay;
    public static bool isOnlineGame;
    public static int nrOfAbilities = 3;
}

// The match session: whether the game is in its menus, and whether a match has been set up.
public static class GameSession
{
    public static bool inMenus = true;
    internal static bool initialized;

    public static bool IsInitialized()
    {
        return initialized;
    }
}

public enum Language
{
    English,
}

// The player's game settings. Online the ability count is the lobby's; TrueNumberOfAbilities is
// the player's own. Save() only counts (no file).
public class Settings
{
    internal static Settings current;

    public int TrueNumberOfAbilities = 3;
    public Language Language = Language.English;
    public int SfxVolume = 7;
    public int MusicVolume = 7;
    public int Rumble = 1;
    public int ResolutionWidth = 1920;
    public int ResolutionHeight = 1080;
    public int FullScreen = 2;
    public int Hide;
    public bool AllowScreenShake = true;
    public bool Vsync = true;
    /// <summary>Stand-in only: how many times Save() ran.</summary>
    public int Saves;

    public static Settings Get()
    {
        return current;
    }

    public int NumberOfAbilities
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return GameLobby.isOnlineGame ? GameLobby.nrOfAbilities : TrueNumberOfAbilities; }
        set { TrueNumberOfAbilities = value; }
    }

    public void Save()
    {
        Saves++;
    }
}

// Plays sounds by name; the stand-in remembers them instead.
public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;

    /// <summary>Stand-in only: every sound played, in order.</summary>
    public readonly List<string> Played = new List<string>();
    /// <summary>Stand-in only: the volumes last taken over from Settings.</summary>
    public int SfxVolume, MusicMasterVolume;

    private void Awake()
    {
        instance = this;
    }

    public static AudioManager Get()
    {
        return instance;
    }

    public void Play(string sound)
    {
        Played.Add(sound);
    }

    public void ReInitializeSfx()
    {
        SfxVolume = Settings.Get().SfxVolume;
    }

    public void UpdateMusicMasterVolume()
    {
        MusicMasterVolume = Settings.Get().MusicVolume;
    }
}

public class LocalizedText : MonoBehaviour
{
    public static LocalizationTable localizationTable;
}

// The texts' table; here only its font.
public class LocalizationTable
{
    public TMP_FontAsset font;

    public TMP_FontAsset GetFont(Language language, bool forTitle)
    {
        return font;
    }
}

// The score screen.
public class WinnerTriangleCanvas : MonoBehaviour
{
    public static WinnerTriangleCanvas instance;
    public CharacterStatsList charStatsList;

    private void Awake()
    {
        instance = this;
    }
}

// The score list. After TimeBeforeInputsAreAllowed a local player's start or jump loads the next
// level, and select (or ability two on a pad) goes back to the menu; the load waits loadDelay
// seconds of scaled time, during which isLoading is true.
public class CharacterStatsList : MonoBehaviour
{
    private static bool isLoading;
    private float timeSinceDisabled;
    private float TimeBeforeInputsAreAllowed = 1.5f;
    internal GameObject nextLevelRef;
    internal GameObject changeAbilitiesRef;
    private string loadingScene;
    private float loadingTime;
    const float loadDelay = 1f;

    private void OnEnable()
    {
        isLoading = false;
        timeSinceDisabled = 0f;
        if (nextLevelRef != null)
        {
            nextLevelRef.SetActive(false);
            StartCoroutine(DelayedActivate(nextLevelRef, TimeBeforeInputsAreAllowed));
        }
        if (changeAbilitiesRef != null)
        {
            changeAbilitiesRef.SetActive(false);
            StartCoroutine(DelayedActivate(changeAbilitiesRef, TimeBeforeInputsAreAllowed));
        }
    }

    // Shows a button once the delay has passed.
    private IEnumerator DelayedActivate(GameObject button, float delay)
    {
        yield return new WaitForSeconds(delay);
        button.SetActive(true);
    }

    private void LateUpdate()
    {
        if (isLoading)
        {
            loadingTime += Time.deltaTime;
            if (loadingTime < loadDelay) return;
            isLoading = false;
            Engine.LoadScene(loadingScene);
            return;
        }
        timeSinceDisabled += Time.unscaledDeltaTime;
        if (timeSinceDisabled < TimeBeforeInputsAreAllowed) return;
        foreach (Player player in PlayerHandler.Get().PlayerList())
        {
            if (!player.IsLocalPlayer) continue;
            if (player.StartButton_isDown_RAW() || player.JumpButton_isDown_RAW())
            {
                Load("Level");
                return;
            }
            if (player.SelectButton_isDown_RAW() || player.AbilityButton_2_IsDown_RAW() && !player.UsesKeyboardAndMouse)
            {
                Load("MainMenu");
                return;
            }
        }
    }

    private void Load(string scene)
    {
        isLoading = true;
        loadingTime = 0f;
        loadingScene = scene;
    }
}

// A player's menu for swapping abilities mid-round; SetPlayer and Init show its arrow.
public class AbilitySelectController : MonoBehaviour
{
    private bool isOpen;
    internal RectTransform arrow;
    private Player player;

    public void Init()
    {
        isOpen = false;
        if (arrow != null) arrow.gameObject.SetActive(true);
    }

    public void SetPlayer(Player owner)
    {
        player = owner;
        if (arrow != null) arrow.gameObject.SetActive(true);
    }

    public void openCloseMenu()
    {
        isOpen = !isOpen;
        if (player != null) player.HasAbilitySelectOpenend = isOpen;
    }
}
