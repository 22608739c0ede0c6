// Stand-in for the Unity engine (not available here): Input (keys from the `key` command, joysticks from LIBRARY_JOYSTICKS) and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static string[] GetJoystickNames()
        {
            string setting = Environment.GetEnvironmentVariable("LIBRARY_JOYSTICKS");
            if (string.IsNullOrWhiteSpace(setting)) return new string[0];
            string[] names = setting.Split(',');
            for (int i = 0; i < names.Length; i++) names[i] = names[i].Trim();
            return names;
        }

        // Pressed for the next frame only.
        internal static void Press(KeyCode key) { down.Add(key); held.Add(key); }

        internal static void EndFrame() { down.Clear(); held.Clear(); }
    }

    public enum KeyCode
    {
        Escape = 27, N = 110, Y = 121, UpArrow = 273, DownArrow = 274
    }
}
