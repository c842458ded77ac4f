// Stand-in for UnityEngine.PlayerPrefs: key/value pairs kept in a file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) s_Values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                return s_Values;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        /// <summary>
        /// All value types share one string store, so a key written with SetString or SetFloat
        /// reads back here whenever its text parses as an int; Unity keeps each key's type and
        /// gives the default on a mismatch.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue; }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value))); }
        internal static void Reload() { s_Values = null; }
    }
}
