// Stand-in for UnityEngine.PlayerPrefs: typed keys in memory, written to a file in persistentDataPath on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string c_fileName = "PlayerPrefs.json";
        private static Dictionary<string, object> s_values;

        static PlayerPrefs()
        {
            Player.Resetting += () => s_values = null;
        }

        // Read back from the saved file on first use.
        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    string path = Path.Combine(Application.persistentDataPath, c_fileName);
                    if (File.Exists(path))
                    {
                        foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(path)))
                        {
                            JArray typed = (JArray)entry.Value;
                            string type = (string)typed[0];
                            s_values[entry.Key] = type == "int" ? (object)(int)typed[1] : type == "float" ? (object)(float)typed[1] : (string)typed[1];
                        }
                    }
                }
                return s_values;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key)
        {
            return Get(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        /// <summary>
        /// Writes every key to PlayerPrefs.json under persistentDataPath, where Unity uses the
        /// platform's own store, such as the registry on Windows; each value is saved with its type
        /// so that Values reads it back as an int, a float or a string.
        /// </summary>
        public static void Save()
        {
            JObject file = new JObject();
            foreach (KeyValuePair<string, object> entry in Values)
            {
                string type = entry.Value is int ? "int" : entry.Value is float ? "float" : "string";
                file[entry.Key] = new JArray(type, JToken.FromObject(entry.Value));
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, c_fileName), file.ToString());
        }
    }
}
