/*
 * Stand-in only: the scene setup for the host and the tests, written from what the plug-in's
 * callers look for. Each call loads a scene (Engine.LoadScene) and builds the game objects of that
 * screen. The kept managers (Settings, localization table with a font, AudioManager, SteamManager
 * with AbilityPrefabs.IconList()) are made once per fresh world (first use or after Engine.Reset),
 * together with a reset of the game's static flags. Prefabs live under an inactive holder.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class GameWorld
{
    // Scene "MainMenu": a MenuInputHandler and the title menu whose Options item (OptionsButton)
    // opens an options menu whose items hold SettingSelectors.
    public static void MainMenu()
    {
        Basics();
        Engine.LoadScene("MainMenu");
        GameSession.inMenus = true;
        new GameObject("MenuInputHandler").AddComponent<MenuInputHandler>();

        GameObject optionsRoot = new GameObject("OptionsMenu");
        global::MainMenu options = optionsRoot.AddComponent<global::MainMenu>();
        foreach (string row in new[] { "SfxVolume", "MusicVolume", "Resolution" })
        {
            GameObject item = Child(optionsRoot.transform, row);
            Child(item.transform, "Selector").AddComponent<SettingSelector>();
            options.ConfiguredMenuItems.Add(item);
        }
        optionsRoot.SetActive(false);

        GameObject titleRoot = new GameObject("TitleMenu");
        global::MainMenu title = titleRoot.AddComponent<global::MainMenu>();
        GameObject optionsItem = Child(titleRoot.transform, "Options");
        optionsItem.AddComponent<OptionsButton>().optionsMenu = options;
        title.ConfiguredMenuItems.Add(optionsItem);
    }

    // Scene "CharSelect": a CharacterSelectHandler with four boxes (colour, team, three ability
    // slots each) and an AbilityGrid for box 0. The first `players` boxes have joined
    // (OnEnterSelect): box 0 on keyboard and mouse, the others on new gamepads.
    public static void CharacterSelect(int players)
    {
        Basics();
        Engine.LoadScene("CharSelect");
        GameSession.inMenus = true;
        new GameObject("MenuInputHandler").AddComponent<MenuInputHandler>();
        NamedSpriteList icons = SteamManager.instance.abilityIcons;

        GameObject root = new GameObject("CharacterSelect", typeof(RectTransform));
        root.SetActive(false);
        CharacterSelectHandler handler = root.AddComponent<CharacterSelectHandler>();
        CharacterSelectBox[] boxes = new CharacterSelectBox[4];
        for (int b = 0; b < boxes.Length; b++)
        {
            GameObject boxObject = Child(root.transform, "Box" + b);
            CharacterSelectBox box = boxObject.AddComponent<CharacterSelectBox>();
            SelectColor color = Child(boxObject.transform, "Color").AddComponent<SelectColor>();
            color.playerColors = new[] { Color.red, new Color(0.2f, 0.4f, 1f), new Color(1f, 0.85f, 0.1f), new Color(0.2f, 0.8f, 0.3f) };
            color.Select(b);
            TeamSelector team = Child(boxObject.transform, "Team").AddComponent<TeamSelector>();
            team.teams = Teams();
            team.Select(b);
            RectTransform[] slotRects = new RectTransform[3];
            box.selectables = new CharSelectSelectable[] { color, team, null, null, null };
            for (int s = 0; s < 3; s++)
            {
                GameObject slotObject = Child(boxObject.transform, "Ability" + s);
                slotRects[s] = (RectTransform)slotObject.transform;
                slotRects[s].anchoredPosition = new Vector2(0f, -100f - 100f * s);
                SelectAbility slot = slotObject.AddComponent<SelectAbility>();
                slot.abilityIcons = icons;
                slot.Select(2 + s);
                box.selectables[2 + s] = slot;
            }
            box.AbilitySelectYPos1 = -200f;
            box.AbilitySelectYPos2 = new[] { -150f, -250f };
            AnimateInOutUI animator = boxObject.AddComponent<AnimateInOutUI>();
            animator.startHeight = -1000f;
            animator.animatedTransforms = slotRects;
            box.animateSelectables = new[] { animator };
            boxes[b] = box;
        }
        handler.characterSelectBoxes = boxes;

        GameObject gridObject = Child(root.transform, "AbilityGrid");
        AbilityGrid grid = gridObject.AddComponent<AbilityGrid>();
        grid.csb = boxes[0];
        grid.abilityIcons = icons;
        grid.columns = 6;
        int rows = (icons.sprites.Count - 1 + grid.columns - 1) / grid.columns;
        ((RectTransform)gridObject.transform).sizeDelta = new Vector2(252f + (grid.columns - 1) * 100f, 244f + (rows - 1) * 100f);
        grid.borderImage = Child(gridObject.transform, "Border").AddComponent<Image>();
        root.SetActive(true);

        for (int b = 0; b < players && b < boxes.Length; b++)
        {
            boxes[b].UseskeyboardMouse = b == 0;
            boxes[b].currentGamePad = b == 0 ? null : Gamepad.Add();
            boxes[b].OnEnterSelect();
        }
    }

    // Scene "Level1": a local round. Players 1..n (each its own team; player 1 on keyboard and
    // mouse, the others on new gamepads, each with an InputUpdater and an AbilitySelectController)
    // hold three abilities from the icon list; a GameSessionHandler spawns their slimes; the score
    // screen (WinnerTriangleCanvas) waits inactive.
    public static void LocalRound(int players)
    {
        Basics();
        Engine.LoadScene("Level1");
        new GameObject("Main Camera", typeof(Camera));
        GameLobby.isOnlineGame = false;
        GameLobby.isPlayingAReplay = false;
        GameSession.inMenus = false;
        GameSession.initialized = true;
        NamedSpriteList icons = SteamManager.instance.abilityIcons;

        List<Player> list = PlayerHandler.Get().PlayerList();
        list.Clear();
        for (int p = 0; p < players; p++)
        {
            Player player = new Player { Id = p + 1, Team = p, UsesKeyboardAndMouse = p == 0 };
            for (int k = 0; k < 3; k++)
            {
                NamedSprite entry = icons.sprites[2 + (p * 3 + k) % (icons.sprites.Count - 2)];
                player.Abilities.Add(entry.associatedGameObject);
                player.AbilityIcons.Add(entry.sprite);
            }
            list.Add(player);
        }
        foreach (Player player in list)
        {
            InputUpdater updater = new GameObject("InputUpdater" + player.Id).AddComponent<InputUpdater>();
            updater.linkedPlayer = player;
            updater.gamepad = player.UsesKeyboardAndMouse ? null : Gamepad.Add();
        }

        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        ReviveEffect revive = Child(prefabs.transform, "ReviveEffect").AddComponent<ReviveEffect>();
        revive.teamColors = Teams();
        revive.AbilityReadyIndicators = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject badge = new GameObject("AbilityReadyIndicator" + i, typeof(SpriteRenderer), typeof(AbilityReadyIndicator), typeof(FollowTransform));
            badge.transform.SetParent(prefabs.transform, false);
            revive.AbilityReadyIndicators[i] = badge;
        }
        GameObject slimePrefab = Child(prefabs.transform, "Player");
        SlimeController slime = slimePrefab.AddComponent<SlimeController>();
        slime.abilityIcons = icons;
        slimePrefab.AddComponent<PlayerPhysics>();
        slimePrefab.AddComponent<PlayerBody>();
        slimePrefab.AddComponent<PlayerCollision>().reviveEffectPrefab = revive;

        GameObject handlerObject = new GameObject("GameSessionHandler");
        handlerObject.SetActive(false);
        GameSessionHandler handler = handlerObject.AddComponent<GameSessionHandler>();
        handler.PlayerPrefab = slime;
        handlerObject.SetActive(true);

        GameObject canvasObject = new GameObject("WinnerTriangleCanvas", typeof(RectTransform));
        GameObject statsObject = Child(canvasObject.transform, "CharacterStatsList");
        statsObject.SetActive(false);
        CharacterStatsList stats = statsObject.AddComponent<CharacterStatsList>();
        stats.nextLevelRef = Child(statsObject.transform, "NextLevel");
        stats.changeAbilitiesRef = Child(statsObject.transform, "ChangeAbilities");
        canvasObject.AddComponent<WinnerTriangleCanvas>().charStatsList = stats;

        foreach (Player player in list)
        {
            GameObject menu = new GameObject("AbilitySelect" + player.Id, typeof(RectTransform));
            AbilitySelectController controller = menu.AddComponent<AbilitySelectController>();
            controller.arrow = (RectTransform)Child(menu.transform, "Arrow").transform;
            controller.Init();
            controller.SetPlayer(player);
        }

        handler.SpawnPlayers();
    }

    // The score screen after a round: a local round of two (unless one is already loaded) is won
    // by the first player's team and its winner triangle activated.
    public static void ScoreScreen()
    {
        GameSessionHandler handler = Object.FindObjectOfType<GameSessionHandler>(true);
        if (handler == null)
        {
            LocalRound(2);
            handler = Object.FindObjectOfType<GameSessionHandler>(true);
        }
        handler.WinGame(PlayerHandler.Get().PlayerList()[0].Team);
        handler.ActivateWinnerTriangle();
    }

    // The kept managers, made once per fresh world, and the game's static flags reset with them.
    static void Basics()
    {
        if (SteamManager.instance != null) return;
        Settings.current = new Settings();
        GameLobby.isOnlineGame = false;
        GameLobby.isPlayingAReplay = false;
        GameLobby.nrOfAbilities = 3;
        GameSession.inMenus = true;
        GameSession.initialized = false;
        PlayerHandler.Get().PlayerList().Clear();
        SteamManager.LocalPlayerIsLobbyOwner = false;
        CharacterSelectHandler.startButtonAvailable = false;
        InputUpdater.RumblePaused = false;
        WinnerTriangleCanvas.instance = null;
        MenuInputHandler.Instance = null;
        LocalizedText.localizationTable = new LocalizationTable { font = new TMP_FontAsset() };

        GameObject managers = new GameObject("GameManagers");
        Object.DontDestroyOnLoad(managers);
        managers.AddComponent<AudioManager>();
        managers.AddComponent<LocalizedText>();
        managers.AddComponent<SteamManager>().abilityIcons = AbilityPrefabs.IconList();
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent, false);
        return child;
    }

    static TeamColors Teams()
    {
        Color[] fills = { new Color(1f, 0.3f, 0.3f), new Color(0.3f, 0.5f, 1f), new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.85f, 0.4f) };
        TeamColor[] colors = new TeamColor[fills.Length];
        for (int i = 0; i < fills.Length; i++) colors[i] = new TeamColor { fill = fills[i] };
        return new TeamColors { teamColors = colors };
    }
}
