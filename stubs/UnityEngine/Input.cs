// Stand-in for the Unity engine: Input (keyboard, mouse buttons, mouse position, scroll) and KeyCode, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    // Fed by the host: SetKey / SetMousePosition / SetScroll before a frame,
    // EngineHost.Step calls EndFrame at the end of the frame (clears this-frame down/up and scroll).
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        static Vector3 _mousePosition;
        static Vector3 _lastMousePosition;
        static float _scroll;

        // One wheel notch is 1 in mouseScrollDelta and 0.1 on the "Mouse ScrollWheel" axis (Unity's default sensitivity).
        public const float ScrollAxisPerNotch = 0.1f;
        public const float MouseAxisSensitivity = 0.1f;

        static Input() { Reset(); }

        public static Vector3 mousePosition { get { return _mousePosition; } }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetMouseButton(int button) { return _held.Contains(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return _down.Contains(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return _up.Contains(MouseKey(button)); }

        /// <summary>
        /// Only the three mouse axes exist in this stub. Every other name throws the
        /// ArgumentException that Unity throws only for axes that are not set up, including the
        /// axes Unity's default input settings define, such as "Horizontal", "Vertical" or "Fire1".
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse ScrollWheel": return _scroll * ScrollAxisPerNotch;
                case "Mouse X": return (_mousePosition.x - _lastMousePosition.x) * MouseAxisSensitivity;
                case "Mouse Y": return (_mousePosition.y - _lastMousePosition.y) * MouseAxisSensitivity;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

        // ---- host side ----
        public static void SetKey(KeyCode key, bool down)
        {
            if (key == KeyCode.None) return;
            if (down) { if (_held.Add(key)) { _down.Add(key); } }
            else if (_held.Remove(key)) { _up.Add(key); }
        }

        public static void SetMousePosition(Vector3 position) { _mousePosition = new Vector3(position.x, position.y, 0f); }
        public static void SetScroll(float notches) { _scroll = notches; }

        public static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            _scroll = 0f;
            _lastMousePosition = _mousePosition;
        }

        // Releases everything; the mouse goes to the middle of the screen.
        public static void Reset()
        {
            _held.Clear(); _down.Clear(); _up.Clear();
            _scroll = 0f;
            _mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            _lastMousePosition = _mousePosition;
        }

        // Name -> KeyCode, case-insensitive ("w", "Space", "LeftShift", "3", "esc", "shift", "lmb"...). None when unknown.
        public static KeyCode ParseKey(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            switch (n)
            {
                case "esc": return KeyCode.Escape;
                case "shift": return KeyCode.LeftShift;
                case "ctrl": case "control": return KeyCode.LeftControl;
                case "alt": return KeyCode.LeftAlt;
                case "enter": return KeyCode.Return;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "lmb": return KeyCode.Mouse0;
                case "rmb": return KeyCode.Mouse1;
                case "mmb": return KeyCode.Mouse2;
            }
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (string.Equals(k.ToString(), n, StringComparison.OrdinalIgnoreCase)) return k;
            return KeyCode.None;
        }
    }
}
