// Stand-in for the Unity engine (not available here): Application, SystemInfo and GUIUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static readonly List<string> OpenedURLs = new List<string>();

        // LIBRARY_DATA_PATH, default $HOME/.local/share/Library; made when missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("LIBRARY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Library");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() { Player.RequestQuit(); }

        /// <summary>
        /// Unlike Unity, which opens the URL in the system's handler, this stub only records it in
        /// OpenedURLs and logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            lock (OpenedURLs) OpenedURLs.Add(url);
            Debug.Log("OpenURL " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback callback = logMessageReceived;
            if (callback != null) callback(condition, stackTrace, type);
        }

        internal static void ClearLogListeners() { logMessageReceived = null; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
    }

    public static class GUIUtility
    {
        static string copyBuffer = "";

        /// <summary>
        /// Kept in a static field here, not in the OS clipboard as in Unity.
        /// </summary>
        public static string systemCopyBuffer
        {
            get { return copyBuffer; }
            set
            {
                copyBuffer = value ?? "";
                Debug.Log("Copied to clipboard: " + copyBuffer);
            }
        }

        internal static void Reset() { copyBuffer = ""; }
    }
}
