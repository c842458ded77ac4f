// Stand-in for UnityEngine.Object: names, instance ids, Unity's null semantics for destroyed objects,
// Destroy at the end of the frame, Instantiate by cloning serialized fields, and object lookup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = --s_NextId;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return CompareBaseObjects(this, other as Object) && (other is Object || other == null); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { Engine.DestroyLater(obj, t); return; }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            Engine.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so any object is destroyed; Unity refuses to destroy
        /// assets and logs an error unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }
        /// <summary>
        /// Here a child object, or a component on one, marks its whole hierarchy from the root;
        /// Unity applies DontDestroyOnLoad only to root objects and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform.root.gameObject;
            root.m_DontDestroy = true;
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.m_Scene = SceneManagement.SceneManager.s_DontDestroyOnLoad;
        }

        internal virtual void OnEngineDestroy() { m_Destroyed = true; }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, (position, rotation)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, (position, rotation)); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c)
            {
                GameObject go = CloneGameObject(c.gameObject, parent, worldStays, pose, out var map);
                return (Object)map[c];
            }
            if (original is GameObject g)
                return CloneGameObject(g, parent, worldStays, pose, out _);
            var copy = (Object)Serializer.CreateInstance(original.GetType());
            Serializer.CopyFields(original, copy, new Dictionary<object, object>());
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) so.RunCreateMessages();
            return copy;
        }

        static GameObject CloneGameObject(GameObject src, Transform parent, bool worldStays, (Vector3, Quaternion)? pose, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var order = new List<GameObject>();
            GameObject root = CloneNode(src, map, order);
            root.name = src.name + "(Clone)";
            foreach (var kv in map.ToList())
                if (kv.Key is Component sc && !(sc is Transform))
                    Serializer.CopyFields(sc, (Component)kv.Value, map);
            foreach (var kv in map.ToList())
                if (kv.Key is Transform st) Serializer.CopyFields(st, (Transform)kv.Value, map);
            Transform rt = root.transform;
            if (pose.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = pose.Value.Item1;
                rt.rotation = pose.Value.Item2;
            }
            else if (parent != null)
            {
                if (worldStays) { var p = src.transform.position; var r = src.transform.rotation; rt.SetParent(parent, false); rt.position = p; rt.rotation = r; }
                else rt.SetParent(parent, false);
            }
            root.m_Scene = parent != null ? parent.gameObject.m_Scene : SceneManagement.SceneManager.GetActiveScene().m_Data;
            foreach (var go in order) go.m_Scene = root.m_Scene;
            if (root.activeInHierarchy) Engine.Activate(root);
            return root;
        }

        static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<GameObject> order)
        {
            var go = new GameObject(src.name, src.transform.GetType(), true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform; var s = src.transform;
            t.m_LocalPosition = s.m_LocalPosition; t.m_LocalRotation = s.m_LocalRotation; t.m_LocalScale = s.m_LocalScale;
            order.Add(go);
            foreach (var comp in src.m_Components)
            {
                if (comp is Transform || IsNull(comp)) continue;
                var nc = (Component)Serializer.CreateInstance(comp.GetType());
                go.AttachComponent(nc);
                if (comp is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[comp] = nc;
            }
            foreach (Transform child in s.m_Children.ToList())
            {
                if (IsNull(child)) continue;
                var cg = CloneNode(child.gameObject, map, order);
                cg.transform.m_Parent = t;
                t.m_Children.Add(cg.transform);
            }
            return go;
        }

        // ---- lookup ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return FindObjectsOfType(type, includeInactive).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToList())
            {
                if (IsNull(go) || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components)
                    if (!IsNull(c) && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var so in ScriptableObject.s_All)
                if (!IsNull(so) && type.IsInstanceOfType(so)) result.Add(so);
            return result.ToArray();
        }
    }
}
