// Stand-in for UnityEngine.Events: UnityEvent keeps runtime listeners in a plain list and calls them on Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A listener is kept as target + method (not as a delegate) so that Instantiate's copy
        // re-points a target inside the cloned hierarchy, as Unity does for persistent listeners.
        [Serializable]
        internal sealed class Listener
        {
            public object m_Target;
            public MethodInfo m_Method;
            [NonSerialized] public Delegate m_Call;
            Listener() { }
            internal Listener(Delegate d) { m_Target = d.Target; m_Method = d.Method; m_Call = d; }
            internal T Get<T>() where T : Delegate
            {
                if (!(m_Call is T)) m_Call = m_Target == null ? Delegate.CreateDelegate(typeof(T), m_Method) : Delegate.CreateDelegate(typeof(T), m_Target, m_Method);
                return (T)m_Call;
            }
        }

        internal List<Listener> m_Listeners = new List<Listener>();

        internal void Add(Delegate d)
        {
            if (d == null) return;
            foreach (var one in d.GetInvocationList()) m_Listeners.Add(new Listener(one));
        }
        internal void Remove(Delegate d)
        {
            if (d == null) return;
            // Unity's RemoveListener drops every runtime listener with this target and method.
            // This stub drops only the most recently added match, so a listener added twice needs
            // two removals.
            int i = m_Listeners.FindLastIndex(l => ReferenceEquals(l.m_Target, d.Target) && l.m_Method == d.Method);
            if (i >= 0) m_Listeners.RemoveAt(i);
        }
        internal IEnumerable<T> Calls<T>() where T : Delegate { foreach (var l in m_Listeners.ToArray()) yield return l.Get<T>(); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }
        /// <summary>
        /// Always zero: listeners set in the Inspector are not modelled, whereas Unity counts them
        /// here.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (var a in Calls<UnityAction>()) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (var a in Calls<UnityAction<T0>>()) a(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var a in Calls<UnityAction<T0, T1>>()) a(arg0, arg1); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var a in Calls<UnityAction<T0, T1, T2>>()) a(arg0, arg1, arg2); }
    }
}
