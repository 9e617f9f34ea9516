// Stand-in for the Unity engine: Input, read by the game and fed by the start program or tests through
// Engine.SetKey/TapKey/SetMouseButton/SetMousePosition/SetMouseScroll/SetAxis/SetInputString. Changes
// take effect at the start of the next frame; GetKeyDown/GetKeyUp are true for exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113,
        R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightCommand = 309, RightApple = 309, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335,
        JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339
    }

    public static class Input
    {
        internal static class Feed
        {
            internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
            internal static readonly HashSet<KeyCode> taps = new HashSet<KeyCode>();
            internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
            internal static Vector3 mousePosition;
            internal static Vector2 scroll;
            internal static string inputString = "";
            internal static void SetKey(KeyCode k, bool down) { lock (held) { if (down) held.Add(k); else held.Remove(k); } }
            internal static void TapKey(KeyCode k) { lock (held) taps.Add(k); }
            internal static void SetAxis(string name, float v) { lock (held) axes[name] = v; }
        }

        private static readonly HashSet<KeyCode> s_Now = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_TapRelease = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Vector3 s_MousePosition, s_MouseDelta;
        private static Vector2 s_Scroll;
        private static string s_InputString = "";

        internal static void ResetState()
        {
            lock (Feed.held) { Feed.held.Clear(); Feed.taps.Clear(); Feed.axes.Clear(); Feed.mousePosition = Vector3.zero; Feed.scroll = Vector2.zero; Feed.inputString = ""; }
            s_Now.Clear(); s_Prev.Clear(); s_Down.Clear(); s_Up.Clear(); s_TapRelease.Clear(); s_Axes.Clear();
            s_MousePosition = Vector3.zero; s_MouseDelta = Vector3.zero; s_Scroll = Vector2.zero; s_InputString = "";
        }
        internal static void BeginFrame()
        {
            lock (Feed.held)
            {
                foreach (var k in s_TapRelease) Feed.held.Remove(k);
                s_TapRelease.Clear();
                foreach (var k in Feed.taps) { Feed.held.Add(k); s_TapRelease.Add(k); }
                Feed.taps.Clear();
                s_Prev.Clear(); s_Prev.UnionWith(s_Now);
                s_Now.Clear(); s_Now.UnionWith(Feed.held);
                s_Axes.Clear(); foreach (var kv in Feed.axes) s_Axes[kv.Key] = kv.Value;
                s_MouseDelta = Feed.mousePosition - s_MousePosition;
                s_MousePosition = Feed.mousePosition;
                s_Scroll = Feed.scroll; Feed.scroll = Vector2.zero;
                s_InputString = Feed.inputString; Feed.inputString = "";
            }
            s_Down.Clear(); foreach (var k in s_Now) if (!s_Prev.Contains(k)) s_Down.Add(k);
            s_Up.Clear(); foreach (var k in s_Prev) if (!s_Now.Contains(k)) s_Up.Add(k);
        }

        public static bool GetKey(KeyCode key) => s_Now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => s_Now.Contains(KeyFromName(name));
        public static bool GetKeyDown(string name) => s_Down.Contains(KeyFromName(name));
        public static bool GetKeyUp(string name) => s_Up.Contains(KeyFromName(name));
        public static bool GetMouseButton(int button) => s_Now.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => s_Down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_Up.Contains(KeyCode.Mouse0 + button);
        public static bool anyKey => s_Now.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => s_Scroll;
        public static string inputString => s_InputString;
        /// <summary>A value set with Engine.SetAxis, else Unity's default mouse axes ("Mouse X"/"Mouse Y": pointer
        /// movement this frame x 0.1, "Mouse ScrollWheel": scroll x 0.1) or the arrow/WASD keys for Horizontal/Vertical.</summary>
        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                // Horizontal and Vertical jump straight to -1, 0 or 1 from the arrow and WASD keys
                // held this frame. Unity's GetAxis instead eases these axes toward the target
                // value over several frames, using each axis's sensitivity and gravity.
                case "Horizontal": return (s_Now.Contains(KeyCode.RightArrow) || s_Now.Contains(KeyCode.D) ? 1f : 0f) - (s_Now.Contains(KeyCode.LeftArrow) || s_Now.Contains(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (s_Now.Contains(KeyCode.UpArrow) || s_Now.Contains(KeyCode.W) ? 1f : 0f) - (s_Now.Contains(KeyCode.DownArrow) || s_Now.Contains(KeyCode.S) ? 1f : 0f);
                // An axis name that is neither set with Engine.SetAxis nor listed above returns 0
                // here, whereas Unity throws an ArgumentException for an axis that is not set up
                // in its input settings.
                default: return 0f;
            }
        }
        /// <summary>
        /// Because GetAxis above never smooths, GetAxisRaw gives exactly the same values. In Unity,
        /// GetAxisRaw is likewise unsmoothed, so the two agree for the keyboard axes.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        private static KeyCode? ButtonKey(string name) => name switch { "Submit" => KeyCode.Return, "Cancel" => KeyCode.Escape, "Fire1" => KeyCode.Mouse0, "Fire2" => KeyCode.Mouse1, "Fire3" => KeyCode.Mouse2, "Jump" => KeyCode.Space, _ => null };

        private static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.ToLowerInvariant();
            if (n.Length == 1)
            {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return (KeyCode)c;
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
                return (KeyCode)c;
            }
            switch (n)
            {
                case "space": return KeyCode.Space; case "return": case "enter": return KeyCode.Return; case "escape": return KeyCode.Escape;
                case "backspace": return KeyCode.Backspace; case "tab": return KeyCode.Tab; case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift; case "right shift": return KeyCode.RightShift; case "left ctrl": return KeyCode.LeftControl; case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt; case "right alt": return KeyCode.RightAlt; case "mouse 0": return KeyCode.Mouse0; case "mouse 1": return KeyCode.Mouse1; case "mouse 2": return KeyCode.Mouse2;
            }
            if (n.Length <= 3 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
