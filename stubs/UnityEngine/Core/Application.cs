// Stand-in for UnityEngine.Application. dataPath is the game's src/ folder (Unity's Assets/),
// found from the build output; persistentDataPath is a folder under the user's local data.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, Switch = 32 }
    public enum SystemLanguage { ChineseSimplified = 40, ChineseTraditional = 41, Chinese = 6, English = 10, Japanese = 22, Korean = 23, Unknown = 43 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string c, string s, LogType t) { logMessageReceived?.Invoke(c, s, t); }

        static string s_DataPath, s_PersistentPath;
        public static string dataPath
        {
            get
            {
                if (s_DataPath != null) return s_DataPath;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj")))
                        return s_DataPath = Path.Combine(d.FullName, "src");
                foreach (var m in typeof(Application).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
                    if (m is System.Reflection.AssemblyMetadataAttribute a && a.Key == "ProjectRoot")
                        return s_DataPath = Path.Combine(a.Value, "src");
                return s_DataPath = AppContext.BaseDirectory;
            }
            set { s_DataPath = value; }
        }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>Settable so that a test keeps its saves apart.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentPath == null)
                    s_PersistentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
                Directory.CreateDirectory(s_PersistentPath);
                return s_PersistentPath;
            }
            set { s_PersistentPath = value; }
        }
        /// <summary>
        /// The system's temp folder itself, where Unity gives a folder under it per company and
        /// product.
        /// </summary>
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static string companyName { get; set; } = "SCB";
        public static string productName { get; set; } = "Assembly-CSharp";
        public static string version { get; set; } = "1.0";
        public static bool isEditor { get; set; }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always a Linux value here, whatever system runs the host; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>Set once Quit is called: the player ends at the end of the frame (see Engine), and the host stops.</summary>
        public static bool isQuitting { get; internal set; }
        public static event Action quitting;
        public static void Quit() { if (isQuitting) return; isQuitting = true; quitting?.Invoke(); }
        /// <summary>
        /// The exit code is ignored here; Unity hands it to the operating system.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }
        /// <summary>
        /// Only logs the URL here; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }
}
