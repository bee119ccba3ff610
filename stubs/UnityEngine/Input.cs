// Stand-in for the Unity engine: keyboard and mouse input, held keys set by the host each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyboard and mouse state changes only when BeginFrame runs. It moves the set last given to
    /// Hold into the held keys and keeps the previous frame's set for the Down and Up checks. It
    /// also eases Horizontal and Vertical toward their raw values at 3 units per unscaled second,
    /// snapping to zero on a reversal.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), next = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static Vector2 mouseDelta, nextMouse;
        static float wheel, nextWheel;
        static readonly Dictionary<string, float> smoothed = new Dictionary<string, float>();

        /// <summary>Host call: the keys and mouse buttons held, the mouse movement and the wheel for the coming frames.</summary>
        public static void Hold(IEnumerable<KeyCode> keys, Vector2 mouse = default, float scroll = 0f)
        {
            next = new HashSet<KeyCode>(keys); nextMouse = mouse; nextWheel = scroll;
        }

        internal static void Reset() { held.Clear(); last.Clear(); smoothed.Clear(); }

        internal static void BeginFrame()
        {
            last = held; held = new HashSet<KeyCode>(next); mouseDelta = nextMouse; wheel = nextWheel;
            foreach (var axis in new[] { "Horizontal", "Vertical" })
            {
                float target = GetAxisRaw(axis), cur = smoothed.TryGetValue(axis, out var v) ? v : 0f;
                if (target != 0f && Mathf.Sign(target) != Mathf.Sign(cur) && cur != 0f) cur = 0f;   // snap on reverse
                smoothed[axis] = Mathf.MoveTowards(cur, target, 3f * Time.unscaledDeltaTime);
            }
        }

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => held.Contains(k) && !last.Contains(k);
        public static bool GetKeyUp(KeyCode k) => !held.Contains(k) && last.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);

        static float Pair(KeyCode pos, KeyCode neg, KeyCode pos2, KeyCode neg2) =>
            (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);

        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.A, KeyCode.RightArrow, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.S, KeyCode.UpArrow, KeyCode.DownArrow);
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return wheel;
                default: throw new ArgumentException($"Input Axis {axis} is not setup.");
            }
        }

        public static float GetAxis(string axis) => smoothed.TryGetValue(axis, out var v) ? v : GetAxisRaw(axis);
    }
}
