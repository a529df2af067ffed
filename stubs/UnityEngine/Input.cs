// Stand-in for Unity's Input System package: the keyboard and mouse the host drives, frame by
// frame, and a gamepad that is never connected.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The keyboard's keys. Digit1 to Digit9 and Numpad1 to Numpad9 each run in order.</summary>
    public enum Key
    {
        /// <summary>
        /// Imitates the Input System's keyboard, mouse and gamepad for a host that sets keys and
        /// buttons and moves the pointer. InputState turns those changes into per-frame pressed and
        /// released flags and GUI events at BeginFrame, and clears them at EndFrame.
        /// </summary>
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, Delete, Home, End, PageUp, PageDown,
        NumpadEnter, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
    }

    /// <summary>The keyboard; <see cref="current"/> is the one the host types on.</summary>
    public sealed class Keyboard
    {
        internal readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) keys[k] = new KeyControl(k);
        }

        /// <summary>
        /// This is never null here, while the package gives null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => keys.TryGetValue(key, out var c) ? c : null;

        /// <summary>Down while any key is down.</summary>
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();

        public KeyControl aKey => this[Key.A];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl qKey => this[Key.Q];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
    }

    /// <summary>The mouse: its move this frame, where it is, and its buttons.</summary>
    public sealed class Mouse
    {
        /// <summary>
        /// This is never null here, while the package gives null when no mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
    }

    /// <summary>A gamepad; none is ever connected here, so <see cref="current"/> is null.</summary>
    public sealed class Gamepad
    {
        public static Gamepad current => null;

        public bool wasUpdatedThisFrame => false;
        public StickControl leftStick { get; } = new StickControl();
        public StickControl rightStick { get; } = new StickControl();
        public DpadControl dpad { get; } = new DpadControl();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl rightStickButton { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button: down now, and whether it went down or up this frame.</summary>
    public class ButtonControl
    {
        internal bool down, wasDown, pressedThisFrame, releasedThisFrame;

        public virtual bool isPressed => down;
        public virtual bool wasPressedThisFrame => pressedThisFrame;
        public virtual bool wasReleasedThisFrame => releasedThisFrame;

        public float ReadValue() => isPressed ? 1f : 0f;

        internal void BeginFrame()
        {
            pressedThisFrame = down && !wasDown;
            releasedThisFrame = !down && wasDown;
        }

        internal void EndFrame() => wasDown = down;
    }

    /// <summary>One key of the keyboard.</summary>
    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) => keyCode = key;

        public Key keyCode { get; }
    }

    /// <summary>Any key at all.</summary>
    public sealed class AnyKeyControl : ButtonControl
    {
        static IEnumerable<KeyControl> Keys => Keyboard.current.keys.Values;

        public override bool isPressed { get { foreach (var k in Keys) if (k.isPressed) return true; return false; } }
        public override bool wasPressedThisFrame { get { foreach (var k in Keys) if (k.wasPressedThisFrame) return true; return false; } }
        public override bool wasReleasedThisFrame { get { foreach (var k in Keys) if (k.wasReleasedThisFrame) return true; return false; } }
    }

    /// <summary>A two-axis value such as the mouse's move.</summary>
    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue() => value;
    }

    /// <summary>A stick of a gamepad.</summary>
    public sealed class StickControl : Vector2Control { }

    /// <summary>The d-pad of a gamepad.</summary>
    public sealed class DpadControl : Vector2Control { }
}

namespace UnityEngine
{
    /// <summary>What the host has done to the keyboard and mouse, turned into per-frame state and GUI events.</summary>
    internal static class InputState
    {
        static Vector2 pendingDelta;
        static readonly List<Event> guiEvents = new List<Event>();
        static readonly List<Event> pendingTyped = new List<Event>();

        /// <summary>The mouse in GUI coordinates: from the top left, y down.</summary>
        internal static Vector2 GuiMouse => new Vector2(Mouse.current.position.value.x, Screen.height - Mouse.current.position.value.y);

        internal static void SetKey(Key key, bool down) => Keyboard.current[key].down = down;

        internal static void SetButton(int button, bool down) => (button == 0 ? Mouse.current.leftButton : Mouse.current.rightButton).down = down;

        internal static void MoveMouse(Vector2 delta)
        {
            pendingDelta += delta;
            var p = Mouse.current.position.value + delta;
            Mouse.current.position.value = new Vector2(Mathf.Clamp(p.x, 0f, Screen.width), Mathf.Clamp(p.y, 0f, Screen.height));
        }

        /// <summary>Puts the pointer at a point in GUI coordinates.</summary>
        internal static void PointAt(Vector2 gui) => Mouse.current.position.value = new Vector2(gui.x, Screen.height - gui.y);

        internal static void Type(char c) => pendingTyped.Add(new Event { type = EventType.KeyDown, character = c });

        internal static void BeginFrame()
        {
            guiEvents.Clear();
            var mouse = Mouse.current;
            mouse.delta.value = pendingDelta;
            pendingDelta = Vector2.zero;
            if (mouse.delta.value != Vector2.zero)
                guiEvents.Add(new Event { type = EventType.MouseMove, mousePosition = GuiMouse, delta = mouse.delta.value });
            foreach (var k in Keyboard.current.keys.Values)
            {
                k.BeginFrame();
                if (k.pressedThisFrame) guiEvents.Add(new Event { type = EventType.KeyDown, keyCode = KeyCodeOf(k.keyCode) });
                if (k.releasedThisFrame) guiEvents.Add(new Event { type = EventType.KeyUp, keyCode = KeyCodeOf(k.keyCode) });
            }
            guiEvents.AddRange(pendingTyped);
            pendingTyped.Clear();
            for (int b = 0; b < 2; b++)
            {
                var button = b == 0 ? mouse.leftButton : mouse.rightButton;
                button.BeginFrame();
                if (button.pressedThisFrame) guiEvents.Add(new Event { type = EventType.MouseDown, button = b, mousePosition = GuiMouse, clickCount = 1 });
                if (button.releasedThisFrame) guiEvents.Add(new Event { type = EventType.MouseUp, button = b, mousePosition = GuiMouse });
            }
        }

        internal static List<Event> TakeGuiEvents()
        {
            var list = new List<Event>(guiEvents);
            foreach (var e in list) e.mousePosition = e.isMouse ? e.mousePosition : GuiMouse;
            return list;
        }

        internal static void EndFrame()
        {
            foreach (var k in Keyboard.current.keys.Values) k.EndFrame();
            Mouse.current.leftButton.EndFrame();
            Mouse.current.rightButton.EndFrame();
            Mouse.current.delta.value = Vector2.zero;
        }

        static KeyCode KeyCodeOf(Key k)
        {
            if (k >= Key.A && k <= Key.Z) return KeyCode.A + (k - Key.A);
            if (k >= Key.Digit1 && k <= Key.Digit9) return KeyCode.Alpha1 + (k - Key.Digit1);
            switch (k)
            {
                case Key.Digit0: return KeyCode.Alpha0;
                case Key.Enter: return KeyCode.Return;
                case Key.NumpadEnter: return KeyCode.KeypadEnter;
                case Key.Escape: return KeyCode.Escape;
                case Key.Tab: return KeyCode.Tab;
                case Key.Space: return KeyCode.Space;
                case Key.Backspace: return KeyCode.Backspace;
                case Key.Delete: return KeyCode.Delete;
                case Key.UpArrow: return KeyCode.UpArrow;
                case Key.DownArrow: return KeyCode.DownArrow;
                case Key.LeftArrow: return KeyCode.LeftArrow;
                case Key.RightArrow: return KeyCode.RightArrow;
                default: return KeyCode.None;
            }
        }
    }

    /// <summary>The keys as the immediate-mode GUI names them.</summary>
    public enum KeyCode
    {
        /// <summary>
        /// Members take their declared order as values here, not Unity's numeric codes, so a
        /// KeyCode cast to a number or a char differs from Unity.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space, Delete, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }
}
