// Stands in for Unity's UnityEngine.PlayerPrefs: keys kept in a JSON file (PlayerPrefs.json) under PlayerPrefs.folder
// (Application.persistentDataPath unless the host or a test sets it). Every change is written through.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public partial class PlayerPrefs
    {
        static Dictionary<string, JValue> s_Values;
        static string s_Folder;

        /// <summary>The folder that holds PlayerPrefs.json; setting it drops the in-memory copy.</summary>
        public static string folder
        {
            get => s_Folder ?? Application.persistentDataPath;
            set { s_Folder = value; s_Values = null; }
        }

        static string FilePath => Path.Combine(folder, "PlayerPrefs.json");

        static Dictionary<string, JValue> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, JValue>();
                if (File.Exists(FilePath))
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        if (p.Value is JValue v) s_Values[p.Name] = v;
                }
                return s_Values;
            }
        }

        internal static void ClearCache() => s_Values = null;

        static void Set(string key, JValue value)
        {
            Values[key] = value;
            // Every change writes the whole file at once, unlike Unity, which keeps changes in
            // memory until Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue(value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.Float ? v.Value<float>() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }
        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            var obj = new JObject();
            foreach (var kv in Values) obj[kv.Key] = kv.Value;
            Directory.CreateDirectory(folder);
            File.WriteAllText(FilePath, obj.ToString(Formatting.Indented));
        }
    }
}
