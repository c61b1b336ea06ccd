// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Kept in memory; Save (and quitting) writes them to PlayerPrefs.json under Application.persistentDataPath.
    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string type { get; set; }
            public string value { get; set; }
        }

        private static readonly object gate = new object();
        private static Dictionary<string, Entry> values;
        private static string loadedFrom;

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        }

        private static Dictionary<string, Entry> Values()
        {
            string path = FilePath();
            // Unity keeps prefs in a per-platform store unrelated to
            // Application.persistentDataPath; here, whenever that path changes, every unsaved
            // value is dropped and the prefs are reread from the file under the new path.
            if (values == null || loadedFrom != path)
            {
                values = new Dictionary<string, Entry>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    try
                    {
                        values = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: " + path + " could not be read: " + e.Message);
                    }
                }
            }
            return values;
        }

        private static void Set(string key, string type, string value)
        {
            lock (gate)
            {
                Values()[key] = new Entry { type = type, value = value };
            }
        }

        private static Entry Get(string key)
        {
            lock (gate)
            {
                Entry e;
                return Values().TryGetValue(key, out e) ? e : null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            Entry e = Get(key);
            int result;
            if (e != null && e.type == "int" && int.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            Entry e = Get(key);
            return e != null && e.type == "string" ? e.value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Get(key) != null;
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Values().Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values().Clear();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                string path = FilePath();
                string json = JsonSerializer.Serialize(Values(), new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(path, json);
            }
        }
    }
}
