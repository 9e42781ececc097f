// Stand-in for UnityEngine.PlayerPrefs (Unity is not here): int/float/string keys, loaded lazily from and
// saved by Save() to PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
        static Store s_store;
        static string s_path;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store Data
        {
            get
            {
                string path = FilePath;
                if (s_store != null && s_path == path) return s_store;
                s_path = path;
                // Values come from a JSON file under persistentDataPath. Unity instead keeps
                // PlayerPrefs in a platform-specific store, such as the registry on Windows.
                s_store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                return s_store;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Data.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key) => Data.Strings.TryGetValue(key, out var v) ? v : "";
        public static void SetInt(string key, int value) { Remove(key); Data.Ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); Data.Floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); Data.Strings[key] = value; }
        public static void DeleteAll() { var d = Data; d.Ints.Clear(); d.Floats.Clear(); d.Strings.Clear(); }
        static void Remove(string key) { var d = Data; d.Ints.Remove(key); d.Floats.Remove(key); d.Strings.Remove(key); }

        public static void Save()
        {
            if (s_store == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(s_path));
            File.WriteAllText(s_path, JsonSerializer.Serialize(s_store));
        }
        internal static void Forget() { s_store = null; s_path = null; }
    }
}
