// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the script lifecycle is run by Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.transform; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }
        public void GetComponentsInChildren<T>(List<T> result) { m_GameObject.GetComponentsInChildren(result); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(t, includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }

        // Built-in components hear of their lifecycle through these (colliders register with physics, and so on).
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken, m_Started, m_EnabledCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy) return;
                if (value) Engine.AwakeAndEnable(this); else Engine.Disable(this);
            }
        }
        /// <summary>As in Unity: true from the moment OnEnable is sent until OnDisable.</summary>
        public bool isActiveAndEnabled { get { return m_EnabledCalled && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> m_Invokes = new List<Engine.Invocation>();

        /// <summary>
        /// The value is only stored here; in Unity, setting it false lets the behaviour's OnGUI
        /// skip the GUI layout pass.
        /// </summary>
        public bool useGUILayout { get; set; }
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            m_Coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var r = Engine.Call(this, methodName, value) as IEnumerator;
            if (r == null) return null;
            var co = StartCoroutine(r);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop();
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) { m_Invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1f)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { m_Invokes.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { m_Invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.Method == methodName); }
        public bool IsInvoking() { return m_Invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return m_Invokes.Exists(i => i.Method == methodName); }
    }
}
