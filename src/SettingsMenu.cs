/*
 * Drives an in-game settings overlay from a per-frame Update loop. Once per scene it works out
 * whether it is in a menu, the online lobby or a round, then decides whether the overlay may
 * exist, builds the canvas the first time it may, and while the panel is open routes hotkeys,
 * close and page keys, pad navigation, control refreshes and help text. setOpen is the single
 * switch: opening pauses a running round by stopping time and forcing every player to ignore
 * input, and turns off the game's menu input map. Closing saves the settings, hands player input
 * back only once nothing is held, and restores the map only once the back keys are released. The
 * static open flag and closedFrame let other code treat the closing frame as still blocked.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace SuperBoplBattle;

public class SettingsMenu : MonoBehaviour {
	/// <summary>
	/// Set in Awake; show does nothing until a component has woken.
	/// </summary>
	private static SettingsMenu instance;
	private static bool open;
	/// <summary>
	/// ownEvents exists only when the scene had no EventSystem of its own, and is destroyed on
	/// every scene load.
	/// </summary>
	private GameObject root, blocker, panel, ownEvents;
	private RectTransform buttonRect;
	private GameObject mainPage, matchPage;
	private readonly List<Button> tabs = new();
	private AbilitiesPage abilities;
	/// <summary>
	/// The scene checks in Update run again whenever the active scene's handle differs from this
	/// value.
	/// </summary>
	private int checkedScene = -1;
	private Cards cards;
	private PresetsPopup presets;
	private ContactPopup contact;
	private HelpPopup help;
	/// <summary>
	/// One action per built control, all run by refresh on every open frame so values shown follow
	/// changes made elsewhere.
	/// </summary>
	private readonly List<System.Action> refreshers = new();
	/// <summary>
	/// Every entry in this list is normalized each time a page is shown.
	/// </summary>
	private readonly List<SettingsEntry> ranges = new();
	/// <summary>
	/// Column titles in build order, so headers[0] is the first column of the general page.
	/// </summary>
	private readonly List<Focus> headers = new();
	/// <summary>
	/// Each player's ignoreAllInputs value from before the pause; while non-empty, players are
	/// still being held off input.
	/// </summary>
	private readonly Dictionary<Player, bool> ignored = new();
	private readonly PadNav nav = new();
	private RectTransform mainArea, generalColumn;
	private GameObject reset, hostNote;
	private int page, lastMoves;
	private bool pointerMode;
	/// <summary>
	/// Static because comboPressed is static; it stays set until both triggers on every pad are
	/// released.
	/// </summary>
	private static bool comboLocked;
	private bool inMenuScene, onlineLobby, failed, mapWasEnabled, restoreMap, inRound, roundPaused;
	/// <summary>
	/// Counts unscaled seconds since the pause, so a held input cannot keep players blocked longer
	/// than holdLimit after closing.
	/// </summary>
	private float holdClock;
	private const float cardGap = 14f, cardColumnGap = 24f;
	private const float holdLimit = 3f;
	const float tabWidth = 240f, tabGap = 16f;
	static readonly string[] pageNames = { "General", "Match", "Abilities" };
	private static int closedFrame = -1;
	/// <summary>
	/// True while open and for the rest of the frame in which the panel closed, so the press that
	/// closed it still counts as blocked that frame.
	/// </summary>
	public static bool blocking => open || closedFrame == Time.frameCount;
	public static bool onlineScene;
	/// <summary>
	/// Offline, outside replays and while ScoreInput is not stale, this is true when the winner
	/// screen's stats list is active and enabled.
	/// </summary>
	public static bool scoreScreen {
		get {
			if (GameLobby.isOnlineGame || GameLobby.isPlayingAReplay || ScoreInput.stale) return false;
			WinnerTriangleCanvas screen = WinnerTriangleCanvas.instance;
			return screen != null && screen.charStatsList != null && screen.charStatsList.isActiveAndEnabled;
		}
	}

	public static void show() { if (instance != null) instance.setOpen(true); }

	/// <summary>
	/// Each scene load destroys the overlay's own event system, unfreezes the score screen and
	/// hands back any player inputs still being held.
	/// </summary>
	void Awake() {
		instance = this;
		SceneManager.sceneLoaded += (scene, mode) => {
			if (ownEvents != null) Destroy(ownEvents);
			ScoreFreeze.set(false);
			releaseInputs();
		};
	}

	void Update() {
		OnlineSync.tick();
		// The persistence tick is told whether the left mouse button is down while the panel is
		// open.
		Persist.tick(open && pointerHeld());
		// After closing, players keep ignoring input until nothing is held or 3 seconds pass, so
		// the button that closed the panel does not also act in the game. The pause menu holds
		// them through the same flags.
		if (ignored.Count > 0 && !open && !PauseMenu.open) {
			holdClock += Time.unscaledDeltaTime;
			if (!inputHeld() || holdClock > holdLimit) releaseInputs();
		}
		// The sync, persistence and input release above keep running even after a failed build.
		if (failed) return;
		// Read before the scene and visibility checks so the trigger lock resets on release even
		// while the overlay is hidden.
		bool combo = comboPressed();
		// The menu map comes back only once Escape, Backspace, B and Select are all up, so the
		// press that closed the panel does not also back out of the game's menu.
		if (restoreMap && !backHeld()) {
			restoreMap = false;
			if (mapWasEnabled && MenuInputHandler.Instance != null) MenuInputHandler.Instance.MenuMap.Enable();
		}
		Scene scene = SceneManager.GetActiveScene();
		if (scene.handle != checkedScene) {
			checkedScene = scene.handle;
			// Passing true also finds inactive objects, so a round scene counts even before its
			// session handler is active.
			bool roundScene = FindObjectOfType<GameSessionHandler>(true) != null;
			onlineLobby = scene.name == "ChSelect_online";
			onlineScene = onlineLobby || roundScene && GameLobby.isOnlineGame && !GameLobby.isPlayingAReplay;
			inMenuScene = !onlineLobby && !roundScene && (FindObjectOfType<MainMenu>(true) != null || FindObjectOfType<CharacterSelectHandler>(true) != null);
		}
		inRound = !inMenuScene && Round.local && Round.current != null && !scoreScreen;
		if (!inRound && !open && PendingSettings.waiting) PendingSettings.apply(); // match already finished
		// The overlay may only exist in menus, the online lobby, the score screen or a round,
		// never beside the pause menu, and only once settings and localization are loaded, because
		// create reads both.
		bool inGame = (inMenuScene && GameSession.inMenus || onlineLobby || scoreScreen || inRound) && !PauseMenu.open && Settings.Get() != null && LocalizedText.localizationTable != null;
		// Built once; a failure sets failed, and the early return above prevents another attempt.
		if (inGame && root == null) build();
		// Frozen only while the panel is open over the score screen and ScoreInput is loading.
		ScoreFreeze.set(inGame && open && scoreScreen && ScoreInput.loading);
		if (root == null) return;
		if (root.activeSelf != inGame) root.SetActive(inGame);
		// Leaving a valid state closes the panel, which also resumes a paused round and saves.
		if (!inGame) { setOpen(false); return; }
		if (buttonRect.gameObject.activeSelf != (!open && !inRound)) buttonRect.gameObject.SetActive(!open && !inRound);
		if (EventSystem.current == null && ownEvents == null)
			ownEvents = new GameObject("SuperBoplBattleEvents", typeof(EventSystem), typeof(InputSystemUIInputModule));
		bool hotkey = Keyboard.current != null && Keyboard.current.tabKey.wasPressedThisFrame || combo;
		if (!open) {
			// A panel closed earlier this frame, such as by the blocker's click, is not reopened
			// by Tab or the trigger combo in the same frame.
			if (hotkey && closedFrame != Time.frameCount) setOpen(true);
			return;
		}
		// While a value field is being edited only refresh runs, so Tab, Escape, Q, E and the
		// digit keys do not act on the panel.
		if (ValueField.busy) { refresh(); return; }
		if (hotkey) { setOpen(false); return; }
		// Escape or B closes the innermost layer first: presets, then contact, then the panel
		// itself.
		if (closePressed()) {
			if (presets.open) presets.close();
			else if (contact.open) contact.close();
			else setOpen(false);
			return;
		}
		if (!presets.open && !contact.open) {
			int chapter = pagePressed();
			if (chapter >= 0) {
				// The sound is played here because showPage plays none.
				AudioManager.Get().Play("navigateMenu");
				showPage(chapter);
				return;
			}
		}
		nav.update();
		refresh();
		updateHelp();
	}

	// the panel shows what nav points at, except while the mouse moves — then it follows the pointer
	void updateHelp() {
		Mouse mouse = Mouse.current;
		// A squared movement above 0.5, about 0.7 pixels, switches to pointer mode, ignoring tiny
		// jitter.
		if (mouse != null && mouse.delta.ReadValue().sqrMagnitude > 0.5f) pointerMode = true;
		// Any pad or keyboard move hands the help panel back to the navigation focus.
		if (nav.moves != lastMoves) { lastMoves = nav.moves; pointerMode = false; }
		Focus shown = pointerMode && mouse != null ? nav.at(mouse.position.ReadValue()) : nav.focus;
		if (page == 0 && !presets.open && !contact.open) {
			if (pointerMode && mouse != null) {
				Focus header = headerAt(mouse.position.ReadValue());
				if (header != null) shown = header;
			}
			// Every row in the first general column shares that column's header help.
			if (shown != null && shown.rect.IsChildOf(generalColumn)) shown = headers[0];
		}
		help.update(shown, Features.help.Value, pointerMode);
		if (page == 2) abilities.update(shown);
	}

	/// <summary>
	/// Returns the first header whose rectangle holds the point; the null camera suits this
	/// screen-space overlay canvas.
	/// </summary>
	Focus headerAt(Vector2 point) {
		foreach (Focus focus in headers)
			if (RectTransformUtility.RectangleContainsScreenPoint(focus.rect, point, null)) return focus;
		return null;
	}

	void LateUpdate() {
		// Runs only where the corner button is shown, after layout for the frame.
		if (failed || root == null || !root.activeSelf || buttonRect == null || !inMenuScene && !onlineLobby) return;
		LabelShift.run(buttonRect);
	}

	// held in either order, one press per hold-and-release
	static bool comboPressed() {
		bool left = false, right = false;
		// Triggers are pooled across all pads, so a left trigger on one pad and a right on another
		// also counts.
		foreach (Gamepad pad in Gamepad.all) { left |= pad.leftTrigger.isPressed; right |= pad.rightTrigger.isPressed; }
		// Example: hold left, false; add right, true and locked; let go of left only, still
		// locked; press left again, false; release both, the lock clears.
		if (!left && !right) { comboLocked = false; return false; }
		if (!left || !right || comboLocked) return false;
		comboLocked = true;
		return true;
	}

	int pagePressed() {
		// keyboard jumps to a chapter, everything else steps between neighbours
		Keyboard keyboard = Keyboard.current;
		int step = 0;
		if (keyboard != null) {
			// A digit returns its page, or -1 when that page is already shown.
			if (keyboard.digit1Key.wasPressedThisFrame || keyboard.numpad1Key.wasPressedThisFrame) return page != 0 ? 0 : -1;
			if (keyboard.digit2Key.wasPressedThisFrame || keyboard.numpad2Key.wasPressedThisFrame) return page != 1 ? 1 : -1;
			if (keyboard.digit3Key.wasPressedThisFrame || keyboard.numpad3Key.wasPressedThisFrame) return page != 2 ? 2 : -1;
			if (keyboard.qKey.wasPressedThisFrame) step--;
			if (keyboard.eKey.wasPressedThisFrame) step++;
		}
		foreach (Gamepad pad in Gamepad.all) {
			if (pad.leftShoulder.wasPressedThisFrame) step--;
			if (pad.rightShoulder.wasPressedThisFrame) step++;
		}
		// Q, E and shoulder presses are summed over all devices, limited to one step, then kept
		// within the pages; on the last page E gives 3, clamped to 2, which equals page and
		// returns -1, and Q with E together cancel.
		int target = Mathf.Clamp(page + Mathf.Clamp(step, -1, 1), 0, pageNames.Length - 1);
		return target != page ? target : -1;
	}

	static bool closePressed() {
		Keyboard keyboard = Keyboard.current;
		if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame) return true;
		foreach (Gamepad pad in Gamepad.all)
			if (pad.bButton.wasPressedThisFrame) return true;
		return false;
	}

	/// <summary>
	/// Pending changes are applied on quit only when the panel is closed.
	/// </summary>
	void OnApplicationQuit() {
		if (!open && PendingSettings.waiting) PendingSettings.apply();
		OnlineSync.release();
		Persist.flush();
	}

	static bool pointerHeld() {
		Mouse mouse = Mouse.current;
		return mouse != null && mouse.leftButton.isPressed;
	}

	/// <summary>
	/// Sticks and the d-pad are not counted, so only buttons, triggers, keys and mouse buttons keep
	/// player input blocked.
	/// </summary>
	static bool inputHeld() {
		Keyboard keyboard = Keyboard.current;
		if (keyboard != null && keyboard.anyKey.isPressed) return true;
		Mouse mouse = Mouse.current;
		if (mouse != null && (mouse.leftButton.isPressed || mouse.rightButton.isPressed || mouse.middleButton.isPressed)) return true;
		foreach (Gamepad pad in Gamepad.all)
			if (pad.buttonSouth.isPressed || pad.buttonEast.isPressed || pad.buttonNorth.isPressed || pad.buttonWest.isPressed
				|| pad.leftTrigger.isPressed || pad.rightTrigger.isPressed || pad.leftShoulder.isPressed || pad.rightShoulder.isPressed
				|| pad.startButton.isPressed || pad.selectButton.isPressed) return true;
		return false;
	}

	/// <summary>
	/// The flags are saved only when none are held, so reopening before the previous release keeps
	/// the players' original values rather than the forced true.
	/// </summary>
	void pauseRound() {
		roundPaused = true;
		holdInputs();
		// the pause menu's own stop, a game can not move outside one
		Time.timeScale = 0f;
		InputUpdater.PauseAllRumble();
		PendingSettings.open();
	}

	/// <summary>
	/// Player inputs are not handed back here; Update does that once nothing is held or the hold
	/// limit passes.
	/// </summary>
	void resumeRound() {
		roundPaused = false;
		PendingSettings.close();
		Time.timeScale = 1f;
	}

	internal void holdInputs() {
		if (ignored.Count == 0)
			foreach (Player player in PlayerHandler.Get().PlayerList()) {
				ignored[player] = player.ignoreAllInputs;
				player.ignoreAllInputs = true;
			}
		holdClock = 0;
	}

	internal void releaseInputs() {
		foreach (KeyValuePair<Player, bool> pair in ignored)
			if (pair.Key is not null) pair.Key.ignoreAllInputs = pair.Value;
		ignored.Clear();
	}

	/// <summary>
	/// Escape, Backspace, B or Select held on any device.
	/// </summary>
	static bool backHeld() {
		Keyboard keyboard = Keyboard.current;
		if (keyboard != null && (keyboard.escapeKey.isPressed || keyboard.backspaceKey.isPressed)) return true;
		foreach (Gamepad pad in Gamepad.all)
			if (pad.bButton.isPressed || pad.selectButton.isPressed) return true;
		return false;
	}

	/// <summary>
	/// Any exception while building marks the overlay failed and destroys the partial canvas, so
	/// Update stops before its scene handling from then on.
	/// </summary>
	void build() {
		try { create(); }
		catch (System.Exception error) {
			failed = true;
			Plugin.log.LogError(error);
			// Destroy waits for the end of the frame, so root is cleared at once for the rest of
			// this Update, which would otherwise go on to the unbuilt corner button.
			if (root != null) { Destroy(root); root = null; }
		}
	}

	private void create() {
		// The font follows the language chosen in the game settings when the canvas is built.
		UiKit.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
		root = new GameObject("SuperBoplBattleCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
		root.transform.SetParent(transform, false);
		Canvas canvas = root.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// Sorting order 1000 draws this overlay above canvases with a lower order.
		canvas.sortingOrder = 1000;
		CanvasScaler scaler = root.GetComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		// Scales against a 1760 by 990 layout, weighing width and height equally.
		scaler.referenceResolution = new(1760, 990);
		scaler.matchWidthOrHeight = 0.5f;
		// A full-screen 40 percent black layer behind the panel; clicking it closes the panel.
		RectTransform b = UiKit.rect("Blocker", root.transform);
		UiKit.stretch(b, Vector2.zero, Vector2.one);
		b.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.40f);
		b.gameObject.AddComponent<Button>().onClick.AddListener(() => setOpen(false));
		blocker = b.gameObject;
		RectTransform panelRt = UiKit.frame(root.transform, "Panel", UiKit.panelFill, 8f, out Image panelImage, 40, 32);
		UiKit.stretch(panelRt, new Vector2(0.017f, 0.017f), new Vector2(0.983f, 0.983f));
		panel = panelRt.gameObject;
		RectTransform p = panelImage.rectTransform;
		cards = new Cards(nav, refreshers, ranges);
		TextMeshProUGUI credit = UiKit.label(p, "by Mapleworth", 22, Color.white, TextAlignmentOptions.MidlineLeft);
		credit.raycastTarget = true;
		// the graphic is a full size transparent overlay, anchoring a child would follow the text
		// and leave its clicks to the board when the name is wider than the button
		credit.rectTransform.anchorMin = credit.rectTransform.anchorMax = credit.rectTransform.pivot = Vector2.zero;
		credit.rectTransform.anchoredPosition = new(48, 22);
		// The clickable area is the text's preferred width plus 8 pixels.
		credit.rectTransform.sizeDelta = new(credit.GetPreferredValues().x + 8, 36);
		Button creditButton = credit.gameObject.AddComponent<Button>();
		creditButton.targetGraphic = credit;
		// the pointer shows the same underline and motion a padded page gives a held label
		Cards.soft(creditButton, UiKit.yellow);
		creditButton.onClick.AddListener(() => { contact.show(); UiKit.deselect(); });
		// Gives pad and keyboard navigation the same contact action as a click.
		nav.addButton(credit.rectTransform, () => contact.show(), "Contact", null, null);
		TextMeshProUGUI patch = UiKit.label(p, "1.23.4", 22, UiKit.dark, TextAlignmentOptions.MidlineRight);
		patch.rectTransform.anchorMin = patch.rectTransform.anchorMax = patch.rectTransform.pivot = new(1, 0);
		patch.rectTransform.anchoredPosition = new(-48, 22);
		patch.rectTransform.sizeDelta = new(400, 36);
		RectTransform close = UiKit.button(p, "Close", "X", 30, () => setOpen(false));
		close.pivot = close.anchorMax = close.anchorMin = new(1, 1);
		close.anchoredPosition = new(-28, -24);
		close.sizeDelta = new(56, 56);
		for (int n = 0; n < pageNames.Length; n++) {
			int index = n;
			// centred next to the title, no tab slot between them
			RectTransform tab = UiKit.button(p, pageNames[n], pageNames[n], 28, () => switchPage(index));
			// Tab x is (n - 1) times 256, so -256, 0 and 256 keep the middle tab centred.
			anchorTop(tab, new((n - 1) * (tabWidth + tabGap), -24), new(tabWidth, 56));
			UiKit.fit(tab.GetComponentInChildren<TextMeshProUGUI>(), 14, 28);
			tabs.Add(tab.GetComponent<Button>());
			nav.addButton(tab, () => switchPage(index), pageNames[n] + " page", null, null);
		}
		RectTransform content = UiKit.rect("Content", p);
		UiKit.stretch(content, Vector2.zero, Vector2.one);
		// Leaves 66 pixels at the bottom for the help and presets bar and 96 at the top for the
		// tabs.
		content.offsetMin = new(40, 66);
		content.offsetMax = new(-40, -96);
		mainPage = content.gameObject;
		mainArea = content;
		RectTransform divider = UiKit.rect("Divider", content);
		// A 4 pixel line at one third of the width, inset 8 pixels top and bottom, between the two
		// columns.
		divider.anchorMin = new(1f / 3, 0);
		divider.anchorMax = new(1f / 3, 1);
		divider.offsetMin = new(-2, 8);
		divider.offsetMax = new(2, -8);
		UiKit.fill(divider, new Color(UiKit.border.r, UiKit.border.g, UiKit.border.b, 0.45f));
		// The left third holds one undivided column; the right two thirds hold one column split in
		// two.
		generalColumn = column(content, 0, 1f / 3, 1, "Vanilla", SettingsEntries.general(), cardGap, 44, 80);
		column(content, 1f / 3, 1, 2, "Mod", SettingsEntries.super(), cardGap, 44, 80);
		RectTransform match = UiKit.rect("Match", p);
		UiKit.stretch(match, Vector2.zero, Vector2.one);
		match.pivot = new(.5f, 1);
		match.offsetMin = new(40, 66);
		match.offsetMax = new(-40, -96);
		matchPage = match.gameObject;
		SettingCard[] matchEntries = SettingsEntries.matchCards();
		const float cardHeight = 100, cardSpacing = 114;
		float gridTop = 78;
		// The first match card spans the full width; the rest fill the left half top to bottom,
		// then the right.
		int rows = matchEntries.Length / 2;
		matchCell(cards.band(match, "Match options", SettingsEntries.matchBand()), 0, 1, 0, 64);
		matchCell(cards.card(match, matchEntries[0], true), 0, 1, gridTop, cardHeight);
		for (int n = 1; n < matchEntries.Length; n++) {
			float side = (n - 1) / rows * 0.5f;
			// With 7 cards rows is 3: cards 1 to 3 go left and 4 to 6 right, and card 4 sits at 78
			// + 114 = 192.
			matchCell(cards.card(match, matchEntries[n], true), side, side + 0.5f, gridTop + (1 + (n - 1) % rows) * cardSpacing, cardHeight);
		}
		// The needed height reaches the bottom of the last row, since 114 minus the 14 gap is the
		// 100 card height; with 3 rows it is 78 + 456 - 14 = 520.
		match.gameObject.AddComponent<PageFit>().needed = gridTop + (rows + 1) * cardSpacing - cardGap;
		abilities = new(p, nav, cards);
		// one button, both pages keep their own settings
		void resetCurrent() {
			// The general page resets nothing; hostLabel hides the button there.
			if (page == 1) { Features.resetMatch(); Rando.reset(); }
			else if (page == 2) AbilitySettings.reset();
		}
		RectTransform resetRt = UiKit.button(p, "Reset", "Reset", 28, () => resetCurrent());
		resetRt.anchorMin = resetRt.anchorMax = resetRt.pivot = new(1, 1);
		resetRt.anchoredPosition = new(-96, -24);
		resetRt.sizeDelta = new(160, 56);
		UiKit.fit(resetRt.GetComponentInChildren<TextMeshProUGUI>(), 14, 28);
		reset = resetRt.gameObject;
		// Two navigation entries share the button with page-specific labels, each available only
		// on its page and when not following a host.
		nav.addButton(resetRt, resetCurrent, "Reset match", null, () => page == 1 && !OnlineSync.following);
		nav.addButton(resetRt, resetCurrent, "Reset abilities", null, () => page == 2 && !OnlineSync.following);
		// Placed where the reset button sits; hostLabel shows at most one of the two.
		TextMeshProUGUI note = UiKit.label(p, "Host settings", 24, UiKit.yellow, TextAlignmentOptions.MidlineRight);
		note.rectTransform.anchorMin = note.rectTransform.anchorMax = note.rectTransform.pivot = new(1, 1);
		note.rectTransform.anchoredPosition = new(-96, -24);
		note.rectTransform.sizeDelta = new(tabWidth, 56);
		UiKit.fit(note, 14, 24);
		hostNote = note.gameObject;
		RectTransform helpRt = UiKit.rect("Help", p);
		helpRt.anchorMin = helpRt.anchorMax = helpRt.pivot = new(.5f, 0);
		helpRt.anchoredPosition = new(-100, 18);
		helpRt.sizeDelta = new(220, 44);
		SettingsEntry helpEntry = SettingsEntries.help();
		// The help switch's refresher joins the same list, so it follows changes like every other
		// control.
		refreshers.Add(Controls.build(switchAt(helpRt, 0), helpEntry));
		nav.add(helpRt, helpEntry, null);
		TextMeshProUGUI helpLabel = UiKit.label(helpRt, "Help", 22, Color.white, TextAlignmentOptions.MidlineLeft);
		UiKit.stretch(helpLabel.rectTransform, Vector2.zero, Vector2.one);
		helpLabel.rectTransform.offsetMin = new(112, 0);
		UiKit.fit(helpLabel, 12, 22);
		RectTransform presetsRt = UiKit.button(p, "Presets", "Presets", 24, () => presets.show());
		presetsRt.anchorMin = presetsRt.anchorMax = presetsRt.pivot = new(.5f, 0);
		presetsRt.anchoredPosition = new(110, 18);
		presetsRt.sizeDelta = new(160, 44);
		UiKit.fit(presetsRt.GetComponentInChildren<TextMeshProUGUI>(), 14, 24);
		nav.addButton(presetsRt, () => presets.show(), "Presets", null, null);
		presets = new(p, nav);
		contact = new(p, nav);
		// Called once every entry above has been added.
		nav.build(p);
		// its own layer, drawn above the panel so the text behind it never seeps through
		help = new((RectTransform)root.transform);
		// The first page is laid out before the panel and blocker are hidden, so the overlay
		// starts closed.
		showPage(0);
		panel.SetActive(false);
		blocker.SetActive(false);
		buttonRect = UiKit.rect("Button", root.transform);
		buttonRect.anchorMin = buttonRect.anchorMax = buttonRect.pivot = new(1, 1);
		buttonRect.anchoredPosition = new(-24, -24);
		buttonRect.sizeDelta = new(96, 96);
		UiKit.fill(buttonRect, Color.white, 22);
		// The mask clips the icon to the rounded fill and hides the fill itself.
		buttonRect.gameObject.AddComponent<Mask>().showMaskGraphic = false;
		RectTransform iconRt = UiKit.rect("Icon", buttonRect);
		UiKit.stretch(iconRt, Vector2.zero, Vector2.one);
		RawImage icon = iconRt.gameObject.AddComponent<RawImage>();
		icon.texture = loadIcon();
		Button clickTarget = buttonRect.gameObject.AddComponent<Button>();
		clickTarget.targetGraphic = icon;
		ColorBlock colours = clickTarget.colors;
		colours.normalColor = new(.85f, .85f, .85f, 1);
		colours.highlightedColor = Color.white;
		colours.pressedColor = new(.65f, .65f, .65f, 1);
		clickTarget.colors = colours;
		// Clicking the corner icon toggles the panel.
		clickTarget.onClick.AddListener(() => setOpen(!open));
	}

	private static void anchorTop(RectTransform item, Vector2 position, Vector2 size) {
		item.pivot = item.anchorMax = item.anchorMin = new(.5f, 1);
		item.anchoredPosition = position;
		item.sizeDelta = size;
	}

	// one chapter is its name over an accent, over a column built from that chapter's parts
	RectTransform column(RectTransform content, float from, float to, int splits, string name, SettingsEntry[] items, float gap, float narrowHeight, float wideHeight) {
		RectTransform part = UiKit.rect(name, content);
		UiKit.stretch(part, new(from, 0), new(to, 1));
		part.offsetMin = new(30, 0);
		part.offsetMax = new(-30, 0);
		// anchored to the column, stretched text sits off the centre of split ones
		TextMeshProUGUI title = UiKit.label(part, name, 34, UiKit.yellow, TextAlignmentOptions.Center);
		title.rectTransform.anchorMin = new(0, 1);
		title.rectTransform.anchorMax = new(1, 1);
		title.rectTransform.pivot = new(.5f, 1);
		title.rectTransform.anchoredPosition = Vector2.zero;
		title.rectTransform.sizeDelta = new(0, 48);
		Focus header = new() { rect = title.rectTransform, key = name };
		headers.Add(header);
		RectTransform accent = UiKit.rect("Accent", part);
		accent.pivot = new(.5f, 1);
		accent.anchorMax = accent.anchorMin = new(.5f, 1);
		accent.anchoredPosition = new(0, -54);
		accent.sizeDelta = new(64, 4);
		UiKit.fill(accent, new(UiKit.yellow.r, UiKit.yellow.g, UiKit.yellow.b, 0.8f), 2);
		// Rows are rounded up, so 5 items in 2 splits give 3 rows: the first part takes items 0 to
		// 2, the second 3 and 4.
		int rows = (items.Length + splits - 1) / splits;
		for (int c = 0; c < splits; c++) {
			RectTransform third = UiKit.rect("Part", part);
			UiKit.stretch(third, new((float)c / splits, 0), new((c + 1f) / splits, 1));
			third.offsetMin = new(c == 0 ? 0f : 30, 0);
			third.offsetMax = new(c == splits - 1 ? 0f : -30, 0);
			// Rows start 72 pixels down, below the 48 pixel title and the accent line at 54.
			float top = 72;
			for (int n = c * rows; n < Mathf.Min(items.Length, (c + 1) * rows); n++) {
				float height = items[n].wide ? wideHeight : narrowHeight;
				row(third, items[n], top, height);
				top += height + gap;
			}
		}
		return part;
	}

	// long names keep their space and take a wider control instead of shrinking to it
	void row(RectTransform column, SettingsEntry entry, float top, float height) {
		RectTransform rt = UiKit.rect(entry.label, column);
		rt.anchorMin = new(0, 1);
		rt.anchorMax = new(1, 1);
		rt.pivot = new(.5f, 1);
		rt.anchoredPosition = new(0, -top);
		rt.sizeDelta = new(0, height);
		TextMeshProUGUI label = UiKit.label(rt, entry.label, 22, Color.white, TextAlignmentOptions.MidlineLeft);
		label.margin = new(0, 0, 10, 0);
		UiKit.fit(label, 12, 22);
		RectTransform control = UiKit.rect("Control", rt);
		if (entry.wide) {
			label.rectTransform.anchorMin = new(0, 1);
			// Wide entries put the label on a 32 pixel top line and the control on a 44 pixel
			// bottom strip; track labels stop at 56 percent of the width.
			label.rectTransform.anchorMax = new(entry.kind == EntryKind.Track ? 0.56f : 1, 1);
			label.rectTransform.pivot = new(.5f, 1);
			label.rectTransform.anchoredPosition = Vector2.zero;
			label.rectTransform.sizeDelta = new(0, 32);
			control.anchorMin = Vector2.zero;
			control.anchorMax = new(1, 0);
			control.offsetMin = Vector2.zero;
			control.offsetMax = new(0, 44);
		} else {
			// Narrow entries split one line at share, with the control starting 2 percent further
			// right.
			UiKit.stretch(label.rectTransform, Vector2.zero, new(entry.share, 1));
			UiKit.stretch(control, new(entry.share + .02f, 0), Vector2.one);
		}
		refreshers.Add(Controls.build(control, entry));
		nav.add(rt, entry, entry.enabled);
		// a card dims when its effect is off, so people know what it does right now. Online is
		// checked live as well so leaving a room puts the settings back the moment the scene changes
		System.Func<bool> lit = entry.enabled;
		// Local-only entries dim whenever the game is online, whatever their own enabled test
		// says.
		if (entry.localOnly) lit = () => !OnlineSync.online && (entry.enabled == null || entry.enabled());
		if (lit != null) cards.gate(rt, lit, UiKit.panelFill);
		cards.hold(control, entry);
	}

	private static RectTransform switchAt(RectTransform parent, float left) {
		RectTransform rt = UiKit.rect("Switch", parent);
		rt.pivot = new(0, .5f);
		rt.anchorMax = rt.anchorMin = new(0, .5f);
		rt.anchoredPosition = new(left, 0);
		// A 96 by 44 slot anchored by its left edge at the given offset from the parent's left.
		rt.sizeDelta = new(96, 44);
		return rt;
	}

	// one cell of a side-by-side grid, given its share of the row and its vertical span
	private static void matchCell(RectTransform card, float from, float to, float top, float height) {
		card.anchorMin = new(from, 1);
		card.anchorMax = new(to, 1);
		card.pivot = new(.5f, 1);
		// Only inner edges give up half the 24 pixel gap, so a card starting at 0.5 begins 12
		// pixels right of the middle.
		card.offsetMin = new(from > 0 ? cardColumnGap / 2 : 0, -top - height);
		card.offsetMax = new(to < 1 ? -cardColumnGap / 2 : 0, -top);
	}

	private void setOpen(bool value) {
		// Does nothing before the canvas exists or when the state is unchanged, so the pause and
		// save steps run once per change.
		if (panel == null || open == value) return;
		open = value;
		// Any edit, popup, navigation focus and help panel are dropped on both opening and
		// closing.
		ValueField.close();
		presets.close();
		contact.close();
		nav.clear();
		help.hide();
		panel.SetActive(value);
		blocker.SetActive(value);
		// mid round the button stays gone, the pause menu takes the game over
		buttonRect.gameObject.SetActive(!value && !inRound);
		if (value) {
			// Pauses only during a round; menus and the score screen keep running.
			if (inRound) pauseRound();
			// reopens on whichever page was last shown, each rebuilds what it changed
			showPage(page);
			// one of two input systems drives menus, off while the panel is open
			MenuControls menu = MenuInputHandler.Instance;
			mapWasEnabled = menu != null && menu.MenuMap.enabled;
			if (mapWasEnabled) menu.MenuMap.Disable();
			// Cancels a restore still pending from a recent close, so the map is not switched back
			// on while the panel is open.
			restoreMap = false;
		} else {
			// Records the closing frame for blocking and for the reopen check in Update.
			closedFrame = Time.frameCount;
			restoreMap = true;
			if (roundPaused) resumeRound();
			// Every close saves the game settings and writes the overlay's own persisted values.
			Settings.Get().Save();
			Persist.write();
		}
	}

	private void switchPage(int index) {
		// tab clicks and the bumpers reach here directly, so the sound is here too
		if (index != page) AudioManager.Get().Play("navigateMenu");
		showPage(index);
	}

	private void showPage(int index) {
		ValueField.close();
		// a clamp lowered elsewhere would stay below a range it is still above
		foreach (SettingsEntry range in ranges) range.normalize();
		page = index;
		// The general page has three navigation columns, the first plus the two halves of the
		// second; the others have two.
		nav.columns = index == 0 ? 3 : 2;
		// the match page is a grid, the others keep the flat two columns
		nav.cards = index == 1;
		// clicking a row selects it rather than trying to press its control
		nav.loose = index == 2;
		nav.area = index == 0 ? mainArea : index == 1 ? (RectTransform)matchPage.transform : abilities.area;
		nav.reset();
		help.hide();
		mainPage.SetActive(index == 0);
		matchPage.SetActive(index == 1);
		abilities.setActive(index == 2);
		hostLabel();
		// The current tab is tinted yellow, the others pill-coloured.
		for (int n = 0; n < tabs.Count; n++) UiKit.tint(tabs[n], n == index ? UiKit.yellow : UiKit.pillFill);
		// The abilities page starts with no focused entry.
		if (index == 2) abilities.update(null);
		refresh();
	}

	// following a host hides the reset button and shows whose settings are in play instead
	private void hostLabel() {
		bool following = OnlineSync.following;
		// Page 0 shows neither; the other pages show the reset button or the host note, switching
		// the active state only when it differs.
		if (reset.activeSelf != (page >= 1 && !following)) reset.SetActive(page >= 1 && !following);
		if (hostNote.activeSelf != (page >= 1 && following)) hostNote.SetActive(page >= 1 && following);
	}

	private void refresh() {
		hostLabel();
		// Runs on every open frame, after navigation and before help, so values and dimming are
		// current when the help is chosen.
		foreach (System.Action action in refreshers) action();
		presets.refresh();
	}

	private static Texture2D loadIcon() {
		using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("icon.png");
		using MemoryStream memory = new();
		stream.CopyTo(memory);
		// A 2 by 2 placeholder that LoadImage resizes to the decoded image, with mipmaps enabled.
		Texture2D texture = new(2, 2, TextureFormat.RGBA32, true);
		ImageConversion.LoadImage(texture, memory.ToArray());
		clearBackground(texture);
		texture.filterMode = FilterMode.Trilinear;
		texture.wrapMode = TextureWrapMode.Clamp;
		return texture;
	}

	/// <summary>
	/// Pixels whose brightest channel is below 110 stop the background fill.
	/// </summary>
	const int outlineBrightness = 110;
	/// <summary>
	/// Edge pixels are scaled against this value, so 230 or brighter gives zero alpha.
	/// </summary>
	const float backgroundBrightness = 230;

	// The bright background is flood-filled from the border and the centre and cleared; pixels
	// next to it are turned into a dark edge whose alpha follows how dark they are.
	static void clearBackground(Texture2D texture) {
		int width = texture.width, height = texture.height;
		Color32[] pixels = texture.GetPixels32();
		bool[] background = new bool[pixels.Length];
		Queue<int> open = new();
		// Every border pixel and the centre pixel seed the fill.
		for (int x = 0; x < width; x++) { open.Enqueue(x); open.Enqueue((height - 1) * width + x); }
		for (int y = 0; y < height; y++) { open.Enqueue(y * width); open.Enqueue(y * width + width - 1); }
		open.Enqueue(height / 2 * width + width / 2);
		while (open.Count > 0) {
			int i = open.Dequeue();
			// The fill is four-connected; pixels queued more than once are skipped once marked.
			if (background[i] || brightness(pixels[i]) < outlineBrightness) continue;
			background[i] = true;
			int x = i % width, y = i / width;
			if (x > 0) open.Enqueue(i - 1);
			if (x < width - 1) open.Enqueue(i + 1);
			if (y > 0) open.Enqueue(i - width);
			if (y < height - 1) open.Enqueue(i + width);
		}
		Color32[] result = new Color32[pixels.Length];
		for (int i = 0; i < pixels.Length; i++) {
			int x = i % width, y = i / width;
			if (background[i]) { result[i] = new(0, 0, 0, 0); continue; }
			// A pixel next to filled background was reached but refused, so its brightness is
			// below 110.
			bool edge = x > 0 && background[i - 1] || x < width - 1 && background[i + 1] || y > 0 && background[i - width] || y < height - 1 && background[i + width];
			if (!edge) { result[i] = pixels[i]; continue; }
			// darkness stands in for how much of the line this pixel covers
			float coverage = Mathf.Clamp01(1 - brightness(pixels[i]) / backgroundBrightness);
			result[i] = new(0, 0, 0, (byte)Mathf.RoundToInt(coverage * 255));
		}
		texture.SetPixels32(result);
		texture.Apply();
	}

	/// <summary>
	/// The brightest channel, so a saturated colour counts as bright as white.
	/// </summary>
	static int brightness(Color32 pixel) => Mathf.Max(pixel.r, Mathf.Max(pixel.g, pixel.b));
}
