/*
 * Stand-in for the game's menu and input types, written from the plug-in's callers: the menu input
 * map (MenuInputHandler, MenuControls), the per-player InputUpdater, the main menu with its items,
 * SettingSelector and OptionsButton. No renderer; input comes from the Unity stand-in's devices.
 */
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.InputSystem;

// Holds the menus' input actions.
public class MenuInputHandler : MonoBehaviour
{
    public static MenuControls Instance;

    private void Awake()
    {
        Instance = new MenuControls();
        Instance.MenuMap.Enable();
    }
}

public class MenuControls
{
    public MenuMapActions MenuMap = new MenuMapActions();
}

// The menu action map: on while menus read input.
public class MenuMapActions
{
    public bool enabled { get; private set; }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }
}

// Reads one player's device each frame and hands it to the player with ForceSetInputProfile.
// Keyboard and mouse: arrow keys move, space jumps, enter is start, escape is select, the mouse
// buttons are the abilities and the aim points from the screen centre to the mouse. A pad: south
// jumps, west/north/east are the abilities, the d-pad moves, the left stick aims.
public class InputUpdater : MonoBehaviour
{
    internal Player linkedPlayer;
    internal Gamepad gamepad;
    private Vector2 mousePos;
    /// <summary>Stand-in only: whether rumble is paused.</summary>
    public static bool RumblePaused;

    public static void PauseAllRumble()
    {
        RumblePaused = true;
    }

    private void Update()
    {
        if (linkedPlayer == null) return;
        Vector2 aim;
        bool start, select, jump, ability0, ability1, ability2, up, left, down, right;
        if (linkedPlayer.UsesKeyboardAndMouse)
        {
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;
            mousePos = mouse.position.ReadValue();
            aim = mousePos - new Vector2(Screen.width / 2f, Screen.height / 2f);
            start = keyboard.enterKey.isPressed;
            select = keyboard.escapeKey.isPressed;
            jump = keyboard.spaceKey.isPressed;
            ability0 = mouse.leftButton.isPressed;
            ability1 = mouse.rightButton.isPressed;
            ability2 = mouse.middleButton.isPressed;
            up = keyboard.upArrowKey.isPressed;
            left = keyboard.leftArrowKey.isPressed;
            down = keyboard.downArrowKey.isPressed;
            right = keyboard.rightArrowKey.isPressed;
        }
        else if (gamepad != null)
        {
            Vector2 dpad = gamepad.dpad.ReadValue();
            aim = gamepad.leftStick.ReadValue();
            start = gamepad.startButton.isPressed;
            select = gamepad.selectButton.isPressed;
            jump = gamepad.buttonSouth.isPressed;
            ability0 = gamepad.buttonWest.isPressed;
            ability1 = gamepad.buttonNorth.isPressed;
            ability2 = gamepad.buttonEast.isPressed;
            up = dpad.y > 0.5f;
            left = dpad.x < -0.5f;
            down = dpad.y < -0.5f;
            right = dpad.x > 0.5f;
        }
        else
        {
            return;
        }
        byte angle = Player.AngleByte((Vec2)aim);
        linkedPlayer.ForceSetInputProfile(start, select, jump, ability0, ability1, ability2, angle, up, left, down, right);
    }
}

// A menu screen: its items in order.
public class MainMenu : MonoBehaviour
{
    public List<GameObject> ConfiguredMenuItems = new List<GameObject>();
}

// One settings row of the game's own options screen.
public class SettingSelector : MonoBehaviour
{
}

// The main menu's Options item: opens optionsMenu, or with reverse closes it again.
public class OptionsButton : MonoBehaviour
{
    public bool reverse;
    public MainMenu optionsMenu;
    public bool InputActive = true;

    public void Click()
    {
        if (!InputActive || optionsMenu == null) return;
        optionsMenu.gameObject.SetActive(!reverse);
    }
}
