// Stand-in for the Unity engine (not available here): PlayerPrefs, kept as JSON in persistentDataPath/playerprefs.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (values == null || path != loadedFrom)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            // Each set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save is called or the application quits.
            lock (typeof(PlayerPrefs)) { Values[key] = value; Save(); }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Values.TryGetValue(key, out v) && (v is double || v is float) ? System.Convert.ToSingle(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs)) { if (Values.Remove(key)) Save(); }
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        internal static void Forget() { values = null; }
    }
}
