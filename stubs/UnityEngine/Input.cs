// Stands in for Unity's UnityEngine.Input, KeyCode, Touch and DeviceOrientation: values the host or a test sets
// (Input.SetKey, Input.SetButton, Input.touches ...); keys pressed in a frame count as down for that frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_DownFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_UpFrame = new Dictionary<KeyCode, int>();
        static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>();
        static readonly Dictionary<string, int> s_ButtonDownFrame = new Dictionary<string, int>();
        static readonly Dictionary<string, int> s_ButtonUpFrame = new Dictionary<string, int>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
        public static bool anyKey => s_Held.Count > 0 || s_ButtonsHeld.Count > 0;
        public static bool anyKeyDown
        {
            get
            {
                foreach (var kv in s_DownFrame) if (kv.Value == Time.frameCount) return true;
                return false;
            }
        }
        public static string inputString { get; set; } = "";
        public static Touch GetTouch(int index) => touches[index];

        /// <summary>Stand-in call: presses (down) or releases (up) a key; GetKeyDown/Up hold for the next frame only.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key)) s_DownFrame[key] = Time.frameCount + 1;
            else if (!down && s_Held.Remove(key)) s_UpFrame[key] = Time.frameCount + 1;
        }
        /// <summary>Stand-in call: presses or releases a virtual button (Input Manager name).</summary>
        public static void SetButton(string buttonName, bool down)
        {
            if (down && s_ButtonsHeld.Add(buttonName)) s_ButtonDownFrame[buttonName] = Time.frameCount + 1;
            else if (!down && s_ButtonsHeld.Remove(buttonName)) s_ButtonUpFrame[buttonName] = Time.frameCount + 1;
        }
        /// <summary>Stand-in call: sets a virtual axis value.</summary>
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_DownFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => s_UpFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        /// <summary>
        /// Names are matched to KeyCode member names, case-insensitively, so Unity names such as
        /// "left shift" match nothing. An unknown name gives false here, unlike Unity, which throws
        /// ArgumentException.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);
        /// <summary>
        /// A button that was never set gives false here, whereas Unity throws ArgumentException for
        /// a button not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => s_ButtonsHeld.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => s_ButtonDownFrame.TryGetValue(buttonName, out int f) && f == Time.frameCount;
        public static bool GetButtonUp(string buttonName) => s_ButtonUpFrame.TryGetValue(buttonName, out int f) && f == Time.frameCount;
        /// <summary>
        /// An axis that was never set gives 0 here, whereas Unity throws ArgumentException for an
        /// axis not set up.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Gives only -1, 0 or 1, so a set value of 0.4 gives 1, while Unity's raw value for a
        /// joystick axis stays 0.4.
        /// </summary>
        public static float GetAxisRaw(string axisName) => Math.Sign(GetAxis(axisName));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Clears the axis values for good and leaves keys and buttons held, unlike Unity, which
        /// returns all axes and buttons to 0 for one frame.
        /// </summary>
        public static void ResetInputAxes() => s_Axes.Clear();

        internal static void ResetAll()
        {
            s_Held.Clear(); s_DownFrame.Clear(); s_UpFrame.Clear();
            s_ButtonsHeld.Clear(); s_ButtonDownFrame.Clear(); s_ButtonUpFrame.Clear(); s_Axes.Clear();
            touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6,
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        LeftCommand = 310, LeftWindows = 311, RightCommand = 309, RightWindows = 312,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }
}
