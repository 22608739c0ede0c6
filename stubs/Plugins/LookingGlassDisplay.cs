// Stand-in for the Looking Glass display (the holographic screen and its renderer, not here):
// records what LGRendererManager shows and prints each change.
using UnityEngine;

namespace HoloPlay
{
    public static class Display
    {
        public static string Current { get; private set; }   // the path shown; null = the screen saver
        public static bool Hidden { get; private set; }
        static bool started;   // the first Show prints what the display shows, the screen saver too

        // path null or empty: the screen saver
        public static void Show(string path)
        {
            if (string.IsNullOrEmpty(path)) path = null;
            if (path == Current && started) return;
            started = true;
            Current = path;
            Print(path == null ? "screen saver" : "showing " + path);
        }

        public static void Preload(string path) { }

        public static void SetHidden(bool hidden)
        {
            if (hidden == Hidden) return;
            Hidden = hidden;
            Print(hidden ? "hidden" : "shown");
        }

        static void Print(string what)
        {
            Debug.Log("[LookingGlass] " + what);
        }
    }
}
