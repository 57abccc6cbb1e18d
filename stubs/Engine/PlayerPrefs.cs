/*
 * Stands in for the Unity engine's PlayerPrefs: values kept in a JSON file whose path is the
 * GAME_PREFS_PATH setting, read on first use and written on Save and when the program exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string path;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    Load();
                return values;
            }
        }

        private static void Load()
        {
            path = Environment.GetEnvironmentVariable("GAME_PREFS_PATH");
            // Without the setting, the file is PlayerPrefs.json in a .game folder under the user's
            // home folder, unlike Unity, which keeps prefs in a platform store such as the Windows
            // registry.
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game", "PlayerPrefs.json");
            values = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                foreach (KeyValuePair<string, JToken> pair in JObject.Parse(File.ReadAllText(path)))
                {
                    if (pair.Value.Type == JTokenType.Integer)
                        values[pair.Key] = pair.Value.Value<int>();
                    else if (pair.Value.Type == JTokenType.Float)
                        values[pair.Key] = pair.Value.Value<float>();
                    else
                        values[pair.Key] = pair.Value.Value<string>();
                }
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Save();
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            if (values == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
