// Stand-in for the Unity engine (not available here): Input (keys from the `key` command, joysticks from LIBRARY_JOYSTICKS) and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static string[] GetJoystickNames()
        {
            string setting = Environment.GetEnvironmentVariable("LIBRARY_JOYSTICKS");
            if (string.IsNullOrWhiteSpace(setting)) return new string[0];
            string[] names = setting.Split(',');
            for (int i = 0; i < names.Length; i++) names[i] = names[i].Trim();
            return names;
        }

        // Pressed for the next frame, released the frame after.
        internal static void Press(KeyCode key) { down.Add(key); held.Add(key); }

        internal static void EndFrame()
        {
            up.Clear();
            up.UnionWith(held);
            held.Clear();
            down.Clear();
        }

        internal static void Reset() { down.Clear(); held.Clear(); up.Clear(); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281
    }
}
