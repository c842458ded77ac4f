// Stand-in for UnityEngine.SceneManagement. Scenes are engine assets: a scene is what the host
// registered under its name (a builder that creates its objects), else an empty scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name; public int handle; public bool loaded;
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData d) { m_Data = d; }
        public string name { get { return m_Data?.name; } set { if (m_Data != null) m_Data.name = value; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
        public bool IsValid() { return m_Data != null; }
        public int handle { get { return m_Data?.handle ?? 0; } }
        public int buildIndex { get { return m_Data == null ? -1 : SceneManager.BuildIndexOf(m_Data.name); } }
        /// <summary>
        /// Gives the scene name, where Unity gives the asset path of the scene file.
        /// </summary>
        public string path { get { return name; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects() { var d = m_Data; return GameObject.Roots().Where(g => g.m_Scene == d).ToArray(); }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return m_Data?.GetHashCode() ?? 0; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<SceneData> s_Scenes = new List<SceneData> { new SceneData { name = "Boot", handle = 1, loaded = true } };
        static SceneData s_Active = s_Scenes[0];
        static int s_NextHandle = 2;
        /// <summary>Where DontDestroyOnLoad moves an object, as in Unity: not one of the loaded scenes.</summary>
        internal static readonly SceneData s_DontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", handle = -1, loaded = true };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The host's part: what a scene asset holds, as code that creates its objects.</summary>
        public static void Register(string sceneName, Action build) { s_Builders[sceneName] = build; }

        public static int sceneCount { get { return s_Scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(s_Active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !scene.m_Data.loaded) return false;
            var old = s_Active; s_Active = scene.m_Data;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(s_Scenes.FirstOrDefault(s => s.name == name)); }
        public static Scene CreateScene(string sceneName)
        {
            var d = new SceneData { name = sceneName, handle = s_NextHandle++, loaded = true };
            s_Scenes.Add(d);
            return new Scene(d);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.m_Scene = scene.m_Data;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>As in Unity, the load completes at the end of the frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.s_EndOfFrame.Add(() => Load(sceneName, mode)); }
        /// <summary>
        /// Only logs an error and loads nothing, where Unity loads the scene at that build index.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Debug.LogError("Scene with build index " + sceneBuildIndex + " is not registered"); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.m_Finish = () => Load(sceneName, mode);
            Engine.s_EndOfFrame.Add(() => { if (op.allowSceneActivation) op.Complete(); });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(new Scene(s_Scenes.FirstOrDefault(s => BuildIndexOf(s.name) == sceneBuildIndex))); }
        /// <summary>The build index is the order in which the host registered the scenes.</summary>
        internal static int BuildIndexOf(string name) { return s_Builders.Keys.ToList().IndexOf(name); }
        /// <summary>
        /// Unloads at once and returns a finished operation, and also unloads the last loaded
        /// scene; Unity works asynchronously and refuses to unload the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (scene.m_Data != null)
            {
                foreach (var g in scene.GetRootGameObjects()) Object.Destroy(g);
                s_Scenes.Remove(scene.m_Data);
                scene.m_Data.loaded = false;
                if (s_Active == scene.m_Data) s_Active = s_Scenes.FirstOrDefault();
                sceneUnloaded?.Invoke(scene);
            }
            op.Complete();
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in GameObject.Roots())
                    if (!g.m_DontDestroy) Object.DestroyImmediate(g);
                foreach (var s in s_Scenes.ToList()) { s.loaded = false; sceneUnloaded?.Invoke(new Scene(s)); }
                s_Scenes.Clear();
            }
            var d = new SceneData { name = sceneName, handle = s_NextHandle++, loaded = true };
            s_Scenes.Add(d);
            var previous = s_Active;
            // The active scene changes here without raising activeSceneChanged, which Unity raises
            // when a Single load replaces the active scene.
            s_Active = d;
            // An unregistered name still creates an empty loaded scene with a warning, where Unity
            // logs an error and loads nothing.
            if (s_Builders.TryGetValue(sceneName, out var build)) build();
            else Debug.LogWarning("Scene '" + sceneName + "' is not registered by the host: loaded empty.");
            if (mode == LoadSceneMode.Additive && previous != null && previous.loaded) s_Active = previous;
            Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(d), mode);
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Active = new SceneData { name = "Boot", handle = s_NextHandle++, loaded = true };
            s_Scenes.Add(s_Active);
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
