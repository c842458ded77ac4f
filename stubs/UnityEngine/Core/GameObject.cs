// Stand-in for UnityEngine.GameObject: components, hierarchy activation, tags, layers and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Awoken;
        internal bool m_DontDestroy;
        internal SceneManagement.SceneData m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), false) { }
        public GameObject(string name, params Type[] components) : this(name, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform), false)
        {
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, Type transformType, bool clone)
        {
            this.name = name;
            m_Transform = (Transform)Serializer.CreateInstance(transformType);
            AttachComponent(m_Transform);
            s_All.Add(this);
            m_Scene = SceneManagement.SceneManager.GetActiveScene().m_Data;
            if (!clone) m_Awoken = true;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any int is stored as the layer here; Unity keeps layers in the range 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, and null becomes Untagged; Unity accepts only tags
        /// defined in the project and throws for others.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(m_Scene); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Engine.Deactivate(this);
            m_ActiveSelf = value;
            if (value && activeInHierarchy) Engine.Activate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                var nt = (Transform)Serializer.CreateInstance(componentType);
                nt.TakeOver(m_Transform);
                m_Components[m_Components.IndexOf(m_Transform)] = nt;
                nt.m_GameObject = this;
                m_Transform = nt;
                return nt;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Serializer.CreateInstance(componentType);
            Serializer.FillDefaults(c);
            AttachComponent(c);
            if (activeInHierarchy) Engine.AwakeAndEnable(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return ComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return ComponentsInChildren(type, includeInactive).ToArray(); }
        // The object searched is always included; below it, inactive children are left out unless
        // includeInactive (as the scripts rely on when they search a prefab instance they just deactivated).
        IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in m_Transform.m_Children.ToList())
            {
                if (child.m_Destroyed || (!includeInactive && !child.gameObject.m_ActiveSelf)) continue;
                foreach (var c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive) { return ComponentsInParent(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return ComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.GetComponents(type)) yield return c;
            }
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_Components.ToList())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    any |= Engine.Invoke(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// The options argument is ignored: each object on the way up gets the message with
        /// DontRequireReceiver, so no error is logged when nothing receives it, whereas Unity logs
        /// one under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        /// <summary>
        /// No missing-receiver error is ever logged here, since each object gets the message with
        /// DontRequireReceiver and options is only passed down to children; Unity logs an error
        /// under RequireReceiver when no receiver is found.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (var child in m_Transform.m_Children.ToList())
                if (child.gameObject.activeInHierarchy) child.gameObject.BroadcastMessage(methodName, parameter, options);
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split('/');
                foreach (var go in Roots())
                    if (go.name == parts[0])
                    {
                        var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return s_All.FirstOrDefault(g => !g.m_Destroyed && g.name == name && g.activeInHierarchy);
        }
        internal static IEnumerable<GameObject> Roots() { return s_All.Where(g => !g.m_Destroyed && g.m_Transform.m_Parent == null).ToList(); }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// An undefined tag just yields an empty array here; Unity throws for a tag not defined in
        /// the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return s_All.Where(g => !g.m_Destroyed && g.m_Tag == tag && g.activeInHierarchy).ToArray(); }

        internal override void OnEngineDestroy()
        {
            base.OnEngineDestroy();
            s_All.Remove(this);
        }
    }

}
