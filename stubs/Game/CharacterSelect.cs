/*
 * Stand-in for the game's local character select, written from the plug-in's callers: the boxes
 * (one per joining device) with their colour, team and ability selectables, the slide-in animators,
 * the handler that starts the match, and the ability grid with its entries. Positions are plain
 * RectTransform values; nothing is drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public enum CharSelectMenu
{
    disconnected,
    None,
    AbilityInitSelect,
    SelectAbility,
    locked,
}

// What the boxes' selectables have in common: picking one of their options.
public abstract class CharSelectSelectable : MonoBehaviour
{
    public abstract void Select(int index);
}

// One ability slot of a box; Skip while the slot is past the ability count.
public class SelectAbility : CharSelectSelectable
{
    public NamedSpriteList abilityIcons;
    public bool Skip;
    public int SelectedIndex;

    public override void Select(int index)
    {
        SelectedIndex = index;
    }
}

public class SelectColor : CharSelectSelectable
{
    public Color[] playerColors;
    public int selectedIndex;

    public override void Select(int index)
    {
        selectedIndex = index;
    }
}

public class TeamSelector : CharSelectSelectable
{
    public TeamColors teams;
    public int selectedIndex;

    public override void Select(int index)
    {
        selectedIndex = index;
    }
}

// Slides its transforms between startHeight (out) and the heights they had on Awake (in), along y
// or, with horizontalInstead, along x. Here the move is instant.
public class AnimateInOutUI : MonoBehaviour
{
    public float startHeight;
    public RectTransform[] animatedTransforms = new RectTransform[0];
    public bool horizontalInstead;
    private float[] originalHeights;

    private void Awake()
    {
        originalHeights = new float[animatedTransforms.Length];
        for (int i = 0; i < animatedTransforms.Length; i++)
        {
            Vector2 position = animatedTransforms[i].anchoredPosition;
            originalHeights[i] = horizontalInstead ? position.x : position.y;
        }
    }

    public void AnimateIn()
    {
        for (int i = 0; i < animatedTransforms.Length && i < originalHeights.Length; i++)
        {
            Vector2 position = animatedTransforms[i].anchoredPosition;
            animatedTransforms[i].anchoredPosition = horizontalInstead
                ? new Vector2(originalHeights[i], position.y) : new Vector2(position.x, originalHeights[i]);
        }
    }
}

// One player's box. selectables holds the colour, the team and the three ability slots (2 to 4).
// UpdatePlayerInit writes the choices into the player this box will start the match with.
public class CharacterSelectBox : MonoBehaviour
{
    public CharSelectMenu menuState = CharSelectMenu.disconnected;
    public CharSelectSelectable[] selectables = new CharSelectSelectable[0];
    public bool UseskeyboardMouse;
    public Gamepad currentGamePad;
    public float AbilitySelectYPos1;
    public float[] AbilitySelectYPos2 = new float[2];
    public AnimateInOutUI[] animateSelectables = new AnimateInOutUI[0];
    private float[] originalAbilitySelectPos = new float[3];
    internal int playerId;
    internal Player playerInit;
    private int shownAbilities = -1;

    private void Awake()
    {
        for (int slot = 0; slot < 3 && slot + 2 < selectables.Length; slot++)
        {
            originalAbilitySelectPos[slot] = selectables[slot + 2].GetComponent<RectTransform>().anchoredPosition.y;
        }
    }

    // Follows changes of the ability count.
    private void Update()
    {
        if (Settings.Get() != null && AbilityCount() != shownAbilities) AdaptToNrOfAbilites(shownAbilities >= 0);
    }

    private static int AbilityCount()
    {
        return Mathf.Clamp(Settings.Get().NumberOfAbilities, 1, 3);
    }

    // Shows as many ability slots as the count allows, placed for that count (one slot at
    // AbilitySelectYPos1, two at AbilitySelectYPos2, three where they started); with animate the
    // animators then slide their transforms in.
    public void AdaptToNrOfAbilites(bool animate)
    {
        int count = AbilityCount();
        shownAbilities = count;
        for (int slot = 0; slot < 3; slot++)
        {
            SelectAbility ability = slot + 2 < selectables.Length ? selectables[slot + 2] as SelectAbility : null;
            if (ability == null) continue;
            ability.Skip = slot >= count;
            ability.gameObject.SetActive(!ability.Skip);
            float y = count == 1 ? AbilitySelectYPos1 : count == 2 ? AbilitySelectYPos2[Mathf.Min(slot, 1)] : originalAbilitySelectPos[slot];
            RectTransform rect = ability.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, y);
        }
        if (animate)
        {
            foreach (AnimateInOutUI animator in animateSelectables) animator.AnimateIn();
        }
    }

    // The box's player is in (joined, or back from a sub-menu) and choosing.
    public void OnEnterSelect()
    {
        menuState = CharSelectMenu.None;
        UpdatePlayerInit();
    }

    // The box is free again and waits for a device to join.
    public void OnEnterJoin()
    {
        menuState = CharSelectMenu.disconnected;
        UseskeyboardMouse = false;
        currentGamePad = null;
        playerInit = null;
    }

    // Shows the choices of this box's player from the last match.
    public void SetToPlayerChoices()
    {
        Player player = PlayerHandler.Get().GetPlayer(playerId);
        if (player == null) return;
        UseskeyboardMouse = player.UsesKeyboardAndMouse;
        foreach (CharSelectSelectable selectable in selectables)
        {
            if (selectable is TeamSelector) selectable.Select(player.Team);
        }
        for (int slot = 0; slot < 3 && slot < player.AbilityIcons.Count; slot++)
        {
            SelectAbility ability = slot + 2 < selectables.Length ? selectables[slot + 2] as SelectAbility : null;
            if (ability == null) continue;
            Sprite icon = player.AbilityIcons[slot];
            int index = ability.abilityIcons.sprites.FindIndex(sprite => sprite.sprite == icon);
            if (index >= 0) ability.Select(index);
        }
        menuState = CharSelectMenu.None;
        UpdatePlayerInit();
    }

    public void UpdatePlayerInit()
    {
        if (playerInit == null) playerInit = new Player { Id = playerId };
        playerInit.UsesKeyboardAndMouse = UseskeyboardMouse;
        playerInit.Abilities = new List<GameObject>();
        playerInit.AbilityIcons = new List<Sprite>();
        foreach (CharSelectSelectable selectable in selectables)
        {
            TeamSelector team = selectable as TeamSelector;
            if (team != null) playerInit.Team = team.selectedIndex;
        }
        for (int slot = 0; slot < 3; slot++)
        {
            SelectAbility ability = slot + 2 < selectables.Length ? selectables[slot + 2] as SelectAbility : null;
            if (ability == null || ability.Skip || ability.SelectedIndex < 0 || ability.SelectedIndex >= ability.abilityIcons.sprites.Count) continue;
            NamedSprite chosen = ability.abilityIcons.sprites[ability.SelectedIndex];
            playerInit.Abilities.Add(chosen.associatedGameObject);
            playerInit.AbilityIcons.Add(chosen.sprite);
        }
    }
}

// The local character select. Start is available once every joined box is locked for more than
// one frame; TryStartGame_inner then makes the locked boxes' players the match's players.
public class CharacterSelectHandler : MonoBehaviour
{
    public static bool startButtonAvailable;
    public CharacterSelectBox[] characterSelectBoxes = new CharacterSelectBox[0];
    private static CharacterSelectHandler selfRef;
    private static bool allReadyForMoreThanOneFrame;
    private bool readyLastFrame;
    private bool starting;

    private void Awake()
    {
        selfRef = this;
        startButtonAvailable = false;
        allReadyForMoreThanOneFrame = false;
        for (int i = 0; i < characterSelectBoxes.Length; i++) characterSelectBoxes[i].playerId = i + 1;
    }

    private void OnDestroy()
    {
        if (selfRef == this) selfRef = null;
    }

    private void Update()
    {
        bool anyLocked = false;
        bool allReady = true;
        foreach (CharacterSelectBox box in characterSelectBoxes)
        {
            if (box.menuState == CharSelectMenu.locked) anyLocked = true;
            else if (box.menuState != CharSelectMenu.disconnected) allReady = false;
        }
        allReady = allReady && anyLocked;
        allReadyForMoreThanOneFrame = allReady && readyLastFrame;
        readyLastFrame = allReady;
        startButtonAvailable = allReadyForMoreThanOneFrame && !starting;
    }

    public void TryStartGame_inner()
    {
        if (!startButtonAvailable || !allReadyForMoreThanOneFrame) return;
        startButtonAvailable = false;
        starting = true;
        List<Player> players = PlayerHandler.Get().PlayerList();
        players.Clear();
        foreach (CharacterSelectBox box in characterSelectBoxes)
        {
            if (box.menuState != CharSelectMenu.locked) continue;
            box.UpdatePlayerInit();
            players.Add(box.playerInit);
        }
        GameSession.inMenus = false;
        GameSession.initialized = true;
    }
}

// The grid of ability icons a box picks from. Entry i shows abilityIcons.sprites[i + 1]; entries
// are entrySize apart, columns per row, from the top left of the grid's rect.
public class AbilityGrid : MonoBehaviour
{
    public CharacterSelectBox csb;
    public int SelectedIcon;
    public NamedSpriteList abilityIcons;
    public int columns = 6;
    public Image borderImage;
    private AbilityGridEntry[] grid = new AbilityGridEntry[0];
    private float entrySize = 100f;
    private int rows;
    private RectTransform recTrans;
    private int editedSlot;

    private void Awake()
    {
        recTrans = GetComponent<RectTransform>();
        int count = abilityIcons.sprites.Count - 1;
        rows = (count + columns - 1) / columns;
        grid = new AbilityGridEntry[count];
        Rect area = recTrans.rect;
        for (int i = 0; i < count; i++)
        {
            GameObject item = new GameObject("Entry" + i, typeof(RectTransform));
            item.transform.SetParent(transform, false);
            AbilityGridEntry entry = item.AddComponent<AbilityGridEntry>();
            entry.Init(this, i);
            entry.rectTrans.anchoredPosition = new Vector2(126 + i % columns * entrySize - area.width / 2, -122 - i / columns * entrySize + area.height / 2);
            grid[i] = entry;
        }
    }

    // Every entry gets the border colour, and the border frame sits on the selected entry.
    private void Update()
    {
        if (grid.Length == 0) return;
        foreach (AbilityGridEntry entry in grid) entry.SetColor(borderImage.color);
        AbilityGridEntry selected = grid[Mathf.Clamp(SelectedIcon, 0, grid.Length - 1)];
        borderImage.rectTransform.anchoredPosition = selected.rectTrans.anchoredPosition;
        borderImage.rectTransform.sizeDelta = new Vector2(entrySize, entrySize);
    }

    // Puts the selected icon into the box's slot being edited and closes the grid.
    public void CloseGrid()
    {
        SelectAbility slot = csb.selectables[2 + editedSlot] as SelectAbility;
        if (slot != null) slot.Select(SelectedIcon + 1);
        csb.UpdatePlayerInit();
        gameObject.SetActive(false);
    }
}

// One icon of the grid, with its icon, border and lock images.
public class AbilityGridEntry : MonoBehaviour
{
    public RectTransform rectTrans;
    private AbilityGrid grid;
    private int index;
    private Image borderRenderer;
    private Image lockRenderer;

    public void Init(AbilityGrid grid, int index)
    {
        this.grid = grid;
        this.index = index;
        rectTrans = GetComponent<RectTransform>();
        Image icon = Child("Icon");
        icon.sprite = grid.abilityIcons.sprites[index + 1].sprite;
        borderRenderer = Child("Border");
        lockRenderer = Child("Lock");
        lockRenderer.gameObject.SetActive(false);
    }

    private Image Child(string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(transform, false);
        return child.AddComponent<Image>();
    }

    public void Select()
    {
        grid.SelectedIcon = index;
    }

    // Choosing this icon: select it and close the grid.
    public void Click()
    {
        grid.SelectedIcon = index;
        grid.CloseGrid();
    }

    public void SetColor(Color color)
    {
        borderRenderer.color = color;
    }
}
