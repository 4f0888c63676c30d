/*
 * Stand-in for Unity's Input System (Keyboard, Mouse, Gamepad, ButtonControl, Vector2Control,
 * InputDeviceDescription, InputSystemUIInputModule), written from the plug-in's callers. Devices
 * are driven by the host and tests through stand-in members:
 *   ButtonControl.Press() / Release(): sets isPressed, and wasPressedThisFrame /
 *     wasReleasedThisFrame until the end of the next Engine.Step (or of the step after, when called
 *     from inside a step). Pressing a held button or releasing a free one does nothing.
 *   Vector2Control.Set(Vector2): the value ReadValue() returns from then on (sticks, d-pad, mouse
 *     position and delta alike; nothing resets it).
 *   Gamepad.Add(layout, product, serial): makes a pad and adds it to Gamepad.all;
 *     Gamepad.Remove(pad) takes it out. Keyboard.current and Mouse.current always exist;
 *     Engine.Reset() replaces them with released ones and removes every pad.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool held;
        long pressedUntil = -1;
        long releasedUntil = -1;
        // For Keyboard.anyKey: the keys it stands for.
        readonly List<ButtonControl> any;

        public ButtonControl()
        {
        }

        internal ButtonControl(List<ButtonControl> any)
        {
            this.any = any;
        }

        public bool isPressed
        {
            get
            {
                if (any == null) return held;
                foreach (ButtonControl key in any)
                    if (key.isPressed) return true;
                return false;
            }
        }

        public bool wasPressedThisFrame
        {
            get
            {
                if (any == null) return Engine.flagLive(pressedUntil);
                foreach (ButtonControl key in any)
                    if (key.wasPressedThisFrame) return true;
                return false;
            }
        }

        public bool wasReleasedThisFrame
        {
            get
            {
                if (any == null) return Engine.flagLive(releasedUntil);
                foreach (ButtonControl key in any)
                    if (key.wasReleasedThisFrame) return true;
                return false;
            }
        }

        public void Press()
        {
            if (any != null || held) return;
            held = true;
            pressedUntil = Engine.flagExpiry();
        }

        public void Release()
        {
            if (any != null || !held) return;
            held = false;
            releasedUntil = Engine.flagExpiry();
        }
    }

    public class Vector2Control
    {
        Vector2 value;

        public Vector2 ReadValue() => value;

        public void Set(Vector2 value) => this.value = value;
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    public struct InputDeviceDescription
    {
        public string product { get; set; }
        public string serial { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal Keyboard()
        {
            List<ButtonControl> keys = new List<ButtonControl>();
            ButtonControl key()
            {
                ButtonControl control = new ButtonControl();
                keys.Add(control);
                return control;
            }
            anyKey = new ButtonControl(keys);
            tabKey = key();
            escapeKey = key();
            backspaceKey = key();
            enterKey = key();
            numpadEnterKey = key();
            spaceKey = key();
            upArrowKey = key();
            downArrowKey = key();
            leftArrowKey = key();
            rightArrowKey = key();
            qKey = key();
            eKey = key();
            digit1Key = key();
            digit2Key = key();
            digit3Key = key();
            numpad1Key = key();
            numpad2Key = key();
            numpad3Key = key();
        }

        public ButtonControl anyKey { get; }
        public ButtonControl tabKey { get; }
        public ButtonControl escapeKey { get; }
        public ButtonControl backspaceKey { get; }
        public ButtonControl enterKey { get; }
        public ButtonControl numpadEnterKey { get; }
        public ButtonControl spaceKey { get; }
        public ButtonControl upArrowKey { get; }
        public ButtonControl downArrowKey { get; }
        public ButtonControl leftArrowKey { get; }
        public ButtonControl rightArrowKey { get; }
        public ButtonControl qKey { get; }
        public ButtonControl eKey { get; }
        public ButtonControl digit1Key { get; }
        public ButtonControl digit2Key { get; }
        public ButtonControl digit3Key { get; }
        public ButtonControl numpad1Key { get; }
        public ButtonControl numpad2Key { get; }
        public ButtonControl numpad3Key { get; }
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        internal Mouse()
        {
        }

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
    }

    public class Gamepad
    {
        static readonly List<Gamepad> pads = new List<Gamepad>();

        public static IReadOnlyList<Gamepad> all => pads.AsReadOnly();

        internal Gamepad()
        {
        }

        // Stand-in: plugs in a pad (an Xbox-style pad by default) and returns it.
        public static Gamepad Add(string layout = "XInputControllerWindows", string product = "Controller", string serial = "")
        {
            Gamepad pad = new Gamepad { layout = layout, description = new InputDeviceDescription { product = product, serial = serial } };
            pads.Add(pad);
            return pad;
        }

        // Stand-in: unplugs a pad.
        public static void Remove(Gamepad pad) => pads.Remove(pad);

        internal static void removeAll() => pads.Clear();

        public string layout { get; private set; }
        public InputDeviceDescription description { get; private set; }

        public Vector2Control dpad { get; } = new Vector2Control();
        public Vector2Control leftStick { get; } = new Vector2Control();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl bButton => buttonEast;
        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Only added as a component next to the EventSystem; pointer events come from EventSystem's
    // stand-in statics.
    public class InputSystemUIInputModule : UIBehaviour
    {
    }
}
