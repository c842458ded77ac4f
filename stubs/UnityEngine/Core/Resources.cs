// Stand-in for UnityEngine.Resources. Text data is read from the game's Resources folders under
// Application.dataPath; prefabs and other assets are what the host registered under a path;
// art (sprites, textures, shaders, materials, fonts, audio) is a blank placeholder on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_Assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly HashSet<Type> s_ArtTypes = new HashSet<Type>();

        /// <summary>The host's part: an asset (a prefab's root object, a ScriptableObject) as Unity would find it under path.
        /// A prefab is built inactive (so that its scripts do not wake), then registered: it leaves the scene and its clones are active.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject prefab) MakeAsset(prefab);
            if (!s_Assets.TryGetValue(path, out var l)) s_Assets[path] = l = new List<Object>();
            l.Add(asset);
        }
        public static void Clear() { s_Assets.Clear(); }

        /// <summary>Takes a GameObject built inactive out of the scene, as a prefab asset; its clones are active.</summary>
        public static GameObject MakeAsset(GameObject prefab)
        {
            foreach (var t in prefab.GetComponentsInChildren<Transform>(true)) GameObject.s_All.Remove(t.gameObject);
            prefab.m_Scene = null;
            prefab.m_ActiveSelf = true;
            return prefab;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Assets.TryGetValue(path, out var list))
                foreach (var o in list)
                {
                    if (o == null) continue;
                    if (systemTypeInstance.IsInstanceOfType(o)) return o;
                    if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) { var c = go.GetComponent(systemTypeInstance); if (c != null) return c; }
                }
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                var file = FindFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            // Asks for an art type give a new blank object named after the path even when nothing
            // exists there, where Unity's Resources.Load returns null.
            if (IsArt(systemTypeInstance)) { var o = (Object)Serializer.CreateInstance(systemTypeInstance); o.name = Path.GetFileName(path); return o; }
            return null;
        }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The load runs at once and the request is already done when returned, where Unity's
        /// ResourceRequest finishes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest { asset = Load(path, type) }; r.Complete(); return r; }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            var prefix = path.TrimEnd('/');
            var result = new List<Object>();
            foreach (var kv in s_Assets)
                if (kv.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase) || prefix == "")
                    foreach (var o in kv.Value)
                    {
                        if (o == null) continue;
                        if (type.IsInstanceOfType(o)) result.Add(o);
                        else if (o is GameObject go && typeof(Component).IsAssignableFrom(type) && go.GetComponent(type) is Component c) result.Add(c);
                    }
            // Every file under a matching Resources folder comes back as a TextAsset, whatever its
            // kind, where Unity gives each asset as its imported type.
            if (type == typeof(TextAsset) || type == typeof(Object))
                foreach (var root in ResourceRoots())
                {
                    var dir = Path.Combine(root, prefix);
                    if (!Directory.Exists(dir)) continue;
                    foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
                        result.Add(new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) });
                }
            return result.ToArray();
        }
        /// <summary>
        /// Does nothing in this stub; Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Frees nothing and is done at once, where Unity unloads unreferenced assets
        /// asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        static bool IsArt(Type t)
        {
            foreach (var a in s_ArtTypes) if (a.IsAssignableFrom(t) && !t.IsAbstract) return true;
            return false;
        }

        static IEnumerable<string> ResourceRoots()
        {
            var data = Application.dataPath;
            if (!Directory.Exists(data)) yield break;
            foreach (var d in Directory.GetDirectories(data, "Resources", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal)) yield return d;
        }

        static string FindFile(string path)
        {
            foreach (var root in ResourceRoots())
            {
                var dir = Path.GetDirectoryName(Path.Combine(root, path));
                if (!Directory.Exists(dir)) continue;
                var name = Path.GetFileName(path);
                var hit = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && !f.EndsWith(".cs")).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
                if (hit != null) return hit;
            }
            return null;
        }
    }
}
