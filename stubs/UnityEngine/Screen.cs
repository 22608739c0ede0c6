// Stand-in for the Unity engine (not available here): Screen and Resolution (the monitor from LIBRARY_SCREEN, default 1920x1080).
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        static Screen() { Reset(); }

        internal static Resolution Monitor()
        {
            string[] parts = (Environment.GetEnvironmentVariable("LIBRARY_SCREEN") ?? "").Split('x', 'X');
            int w, h;
            if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out w) && int.TryParse(parts[1].Trim(), out h)) return new Resolution { width = w, height = h };
            return new Resolution { width = 1920, height = 1080 };
        }

        // The monitor's own resolution is the last (here the only) entry.
        public static Resolution[] resolutions { get { return new[] { Monitor() }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            Resolution monitor = Monitor();
            width = monitor.width;
            height = monitor.height;
        }
    }
}
