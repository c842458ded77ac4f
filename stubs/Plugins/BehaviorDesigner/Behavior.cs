// Stand-in for Behavior Designer's Behavior component, BehaviorSource and ExternalBehavior: a small runtime that
// ticks its task tree each frame, binds shared variables by name and delivers events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    /// The tree of a behavior or external behavior: its root task and its named variables. Hosts build it in code.
    [Serializable]
    public class BehaviorSource
    {
        public Task RootTask;
        public List<SharedVariable> Variables = new List<SharedVariable>();
    }

    public class ExternalBehavior : ScriptableObject
    {
        [SerializeField] private BehaviorSource mBehaviorSource = new BehaviorSource();

        public BehaviorSource GetBehaviorSource() { return mBehaviorSource; }
    }

    public abstract class Behavior : MonoBehaviour
    {
        public delegate void BehaviorHandler(Behavior behavior);
        public event BehaviorHandler OnBehaviorEnd;

        [SerializeField] private bool startWhenEnabled = true;
        [SerializeField] private bool restartWhenComplete;
        [SerializeField] private bool resetValuesOnRestart;
        [SerializeField] private string behaviorName = "Behavior";
        [SerializeField] private ExternalBehavior externalBehavior;
        [SerializeField] private BehaviorSource mBehaviorSource = new BehaviorSource();

        public bool StartWhenEnabled { get { return startWhenEnabled; } set { startWhenEnabled = value; } }
        public bool RestartWhenComplete { get { return restartWhenComplete; } set { restartWhenComplete = value; } }
        public bool ResetValuesOnRestart { get { return resetValuesOnRestart; } set { resetValuesOnRestart = value; } }
        public string BehaviorName { get { return behaviorName; } set { behaviorName = value; } }

        private static readonly ConditionalWeakTable<Task, Task> s_Pristine = new ConditionalWeakTable<Task, Task>();
        private BehaviorSource m_ExternalCopy;
        private Task m_Root;
        private readonly List<Task> m_Tasks = new List<Task>();
        private List<object> m_InitialValues;
        private bool m_Started, m_Loaded, m_Running, m_Paused;
        private int m_Tick, m_Generation;
        private readonly List<Coroutine> m_TaskCoroutines = new List<Coroutine>();
        private readonly Dictionary<string, List<Delegate>> m_Events = new Dictionary<string, List<Delegate>>();

        /// The own tree; an ExternalBehavior, when set, runs instead (a copy of it per behavior).
        public BehaviorSource GetBehaviorSource() { return mBehaviorSource; }

        public ExternalBehavior ExternalBehavior
        {
            get { return externalBehavior; }
            set
            {
                if (ReferenceEquals(externalBehavior, value)) return;
                DisableBehavior();
                externalBehavior = value;
                m_ExternalCopy = null;
                m_InitialValues = null;
                CopyExternal();
                if (startWhenEnabled && m_Started && isActiveAndEnabled) EnableBehavior();
            }
        }

        // ---- lifecycle ----
        public void Start()
        {
            m_Started = true;
            if (startWhenEnabled) EnableBehavior();
        }

        private void OnEnable()
        {
            if (m_Paused) m_Paused = false;
            else if (m_Started && startWhenEnabled) EnableBehavior();
        }

        /// <summary>
        /// Disabling always stops the tree in this stub. The library's Behavior has a
        /// pause-when-disabled setting that pauses instead.
        /// </summary>
        private void OnDisable() { DisableBehavior(); }

        /// <summary>
        /// Ticks the tree once per frame from this component's own Update. In the library a
        /// separate BehaviorManager ticks trees, and its update interval can also be set to a
        /// number of seconds or to manual.
        /// </summary>
        private void Update()
        {
            if (!m_Running || m_Paused || m_Root == null) return;
            m_Tick++;
            var gen = m_Generation;
            var status = Tick(m_Root);
            if (gen != m_Generation || status == TaskStatus.Running) return;
            if (restartWhenComplete)
            {
                if (resetValuesOnRestart) RestoreValues();
                return;
            }
            Stop();
        }

        /// <summary>
        /// Only 2D collision enters reach running tasks in this stub. The library also forwards
        /// trigger and 3D collision callbacks to tasks.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (!m_Running || m_Paused) return;
            foreach (var t in m_Tasks.ToArray()) if (t.m_Status == TaskStatus.Running) t.OnCollisionEnter2D(collision);
        }

        public void EnableBehavior()
        {
            if (m_Running) { m_Paused = false; return; }
            Load();
            if (m_Root == null) return;
            m_Running = true;
            m_Paused = false;
            m_Generation++;
        }

        public void DisableBehavior() { DisableBehavior(false); }

        public void DisableBehavior(bool pause)
        {
            if (!m_Running) return;
            if (pause) { m_Paused = true; return; }
            m_Generation++;
            Abort(m_Root);
            foreach (var c in m_TaskCoroutines) StopCoroutine(c);
            m_TaskCoroutines.Clear();
            Stop();
        }

        private void Stop()
        {
            m_Running = false;
            m_Paused = false;
            m_Loaded = false;
            m_TaskCoroutines.Clear();
            foreach (var t in m_Tasks.ToArray()) t.OnBehaviorComplete();
            OnBehaviorEnd?.Invoke(this);
        }

        // ---- loading and variables ----
        private void CopyExternal()
        {
            if (externalBehavior == null || m_ExternalCopy != null) return;
            m_ExternalCopy = (BehaviorSource)new Copier().Copy(externalBehavior.GetBehaviorSource());
        }

        private void Load()
        {
            if (m_Loaded) return;
            CopyExternal();
            var source = externalBehavior != null ? m_ExternalCopy : mBehaviorSource;
            m_Root = source.RootTask;
            if (m_Root == null) return;
            if (m_Root.m_Claim == null)
            {
                s_Pristine.AddOrUpdate(m_Root, (Task)new Copier().Copy(m_Root));
                m_Root.m_Claim = this;
            }
            else if (m_Root.m_Claim != this)   // an Instantiate'd clone still holding the original's tasks runs its own copy
            {
                m_Root = source.RootTask = (Task)new Copier().Copy(s_Pristine.TryGetValue(m_Root, out var pristine) ? pristine : m_Root);
                m_Root.m_Claim = this;
            }
            m_Tasks.Clear();
            Collect(m_Root);
            foreach (var t in m_Tasks)
            {
                t.Bind(this);
                t.m_Status = TaskStatus.Inactive;
                BindVariables(t);
            }
            if (m_InitialValues == null)
            {
                m_InitialValues = new List<object>();
                foreach (var v in AllVariables()) m_InitialValues.Add(v.GetValue());
            }
            m_Loaded = true;
            foreach (var t in m_Tasks.ToArray()) t.OnAwake();
        }

        private void Collect(Task t)
        {
            if (t == null || m_Tasks.Contains(t)) return;
            m_Tasks.Add(t);
            if (t is ParentTask p) foreach (var c in p.Children) Collect(c);
        }

        private IEnumerable<SharedVariable> AllVariables()
        {
            foreach (var v in mBehaviorSource.Variables) if (v != null) yield return v;
            if (m_ExternalCopy != null && externalBehavior != null)
                foreach (var v in m_ExternalCopy.Variables) if (v != null && !HasOwn(v.Name)) yield return v;
        }

        private bool HasOwn(string name) { return mBehaviorSource.Variables.Exists(v => v != null && v.Name == name); }

        private void RestoreValues()
        {
            var i = 0;
            foreach (var v in AllVariables()) { if (i < m_InitialValues.Count) v.SetValue(m_InitialValues[i]); i++; }
        }

        // Every SharedVariable field of the task (also in arrays and lists) named as a variable of the behavior becomes that variable.
        private void BindVariables(Task task)
        {
            for (var type = task.GetType(); type != null && type != typeof(Task); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (typeof(SharedVariable).IsAssignableFrom(ft))
                    {
                        var v = (SharedVariable)f.GetValue(task);
                        if (v == null && !ft.IsAbstract) f.SetValue(task, Activator.CreateInstance(ft));
                        else if (v != null) f.SetValue(task, Resolve(v, ft));
                    }
                    else if (typeof(IList).IsAssignableFrom(ft) && f.GetValue(task) is IList list)
                    {
                        var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
                        if (et == null || !typeof(SharedVariable).IsAssignableFrom(et)) continue;
                        for (var i = 0; i < list.Count; i++) if (list[i] is SharedVariable v) list[i] = Resolve(v, et);
                    }
                }
        }

        private SharedVariable Resolve(SharedVariable v, Type type)
        {
            if (!v.IsShared || string.IsNullOrEmpty(v.Name)) return v;
            var b = GetVariable(v.Name);
            return b != null && type.IsInstanceOfType(b) ? b : v;
        }

        public SharedVariable GetVariable(string name)
        {
            CopyExternal();
            foreach (var v in AllVariables()) if (v.Name == name) return v;
            return null;
        }

        public void SetVariable(string name, SharedVariable item)
        {
            CopyExternal();
            item.Name = name;
            var own = mBehaviorSource.Variables.FindIndex(v => v != null && v.Name == name);
            var ext = m_ExternalCopy == null ? -1 : m_ExternalCopy.Variables.FindIndex(v => v != null && v.Name == name);
            if (own >= 0) mBehaviorSource.Variables[own] = item;
            else if (ext >= 0 && externalBehavior != null) m_ExternalCopy.Variables[ext] = item;
            else mBehaviorSource.Variables.Add(item);
            if (m_Loaded) foreach (var t in m_Tasks) BindVariables(t);
        }

        public void SetVariableValue(string name, object value)
        {
            var v = GetVariable(name);
            if (v != null) v.SetValue(value);
            else Debug.LogError("Error: No variable exists with name " + name);
        }

        // ---- running the tree ----
        private TaskStatus Tick(Task t)
        {
            var gen = m_Generation;
            if (t.m_Status != TaskStatus.Running)
            {
                t.m_Status = TaskStatus.Running;
                t.m_StartedTick = m_Tick;
                if (t is ParentTask p0) { p0.m_RunningChild = null; p0.m_LastChildStatus = TaskStatus.Inactive; p0.m_Pending = null; }
                t.OnStart();
                if (gen != m_Generation) return TaskStatus.Inactive;
            }
            var status = t is ParentTask p ? (p.CanRunParallelChildren() ? TickParallel(p) : TickParent(p)) : t.OnUpdate();
            if (gen != m_Generation) return TaskStatus.Inactive;
            if (status != TaskStatus.Running)
            {
                t.m_Status = status;
                t.OnEnd();
            }
            return status;
        }

        private TaskStatus TickParent(ParentTask p)
        {
            var gen = m_Generation;
            // Only LowerPriority aborts of earlier composite siblings are checked here. The
            // library's Self and Both abort types are never evaluated in this stub.
            var abort = p.m_RunningChild != null ? LowerPriorityAbort(p) : -1;
            if (abort >= 0)
            {
                Abort(p.m_RunningChild);
                p.m_RunningChild = null;
                p.OnConditionalAbort(abort);
            }
            else if (p.m_RunningChild != null)
            {
                var s = Tick(p.m_RunningChild);
                if (gen != m_Generation || s == TaskStatus.Running) return TaskStatus.Running;
                p.m_RunningChild = null;
                p.m_LastChildStatus = s;
                p.OnChildExecuted(s);
            }
            while (p.CanExecute())
            {
                if (gen != m_Generation) return TaskStatus.Running;
                var i = p.CurrentChildIndex();
                if (i < 0 || i >= p.Children.Count || p.Children[i] == null) break;
                var child = p.Children[i];
                if (child.m_StartedTick == m_Tick) return TaskStatus.Running;   // a child runs at most once a frame
                p.OnChildStarted();
                var s = Tick(child);
                if (gen != m_Generation) return TaskStatus.Running;
                if (s == TaskStatus.Running) { p.m_RunningChild = child; return TaskStatus.Running; }
                p.m_LastChildStatus = s;
                p.OnChildExecuted(s);
            }
            var result = p.Decorate(p.m_LastChildStatus);
            return result == TaskStatus.Inactive || result == TaskStatus.Running ? TaskStatus.Success : result;
        }

        // The first earlier child of p, a composite with a lower-priority abort, one of whose leading conditionals now gives another result.
        private int LowerPriorityAbort(ParentTask p)
        {
            var running = p.Children.IndexOf(p.m_RunningChild);
            for (var i = 0; i < running; i++)
            {
                if (!(p.Children[i] is Composite c) || c.AbortType != AbortType.LowerPriority) continue;
                foreach (var t in c.Children)
                {
                    if (!(t is Conditional) || (t.m_Status != TaskStatus.Success && t.m_Status != TaskStatus.Failure)) break;
                    var s = t.OnUpdate();
                    if (s != t.m_Status) return i;
                    if (s == TaskStatus.Failure) break;
                }
            }
            return -1;
        }

        private TaskStatus TickParallel(ParentTask p)
        {
            var gen = m_Generation;
            if (p.m_Pending == null) p.m_Pending = new List<Task>(p.Children);
            foreach (var child in p.m_Pending.ToArray())
            {
                var s = Tick(child);
                if (gen != m_Generation) return TaskStatus.Running;
                if (s == TaskStatus.Running) continue;
                p.m_Pending.Remove(child);
                p.OnChildExecuted(p.Children.IndexOf(child), s);
            }
            var result = p.OverrideStatus();
            if (result != TaskStatus.Running)
                foreach (var child in p.m_Pending.ToArray()) Abort(child);
            return result;
        }

        // Ends a running task and its running children, deepest first.
        private void Abort(Task t)
        {
            if (t == null || t.m_Status != TaskStatus.Running) return;
            if (t is ParentTask p)
            {
                if (p.m_RunningChild != null) Abort(p.m_RunningChild);
                if (p.m_Pending != null) foreach (var c in p.m_Pending.ToArray()) Abort(c);
                p.m_RunningChild = null;
                p.m_Pending = null;
            }
            t.m_Status = TaskStatus.Inactive;
            t.OnEnd();
        }

        internal Coroutine StartTaskCoroutine(IEnumerator routine)
        {
            var c = StartCoroutine(routine);
            if (c != null) m_TaskCoroutines.Add(c);
            return c;
        }

        // ---- events ----
        public void RegisterEvent(string name, System.Action handler) { AddHandler(name, handler); }
        public void RegisterEvent<T>(string name, Action<T> handler) { AddHandler(name, handler); }
        public void RegisterEvent<T, U>(string name, Action<T, U> handler) { AddHandler(name, handler); }
        public void RegisterEvent<T, U, V>(string name, Action<T, U, V> handler) { AddHandler(name, handler); }
        public void UnregisterEvent(string name, System.Action handler) { RemoveHandler(name, handler); }
        public void UnregisterEvent<T>(string name, Action<T> handler) { RemoveHandler(name, handler); }
        public void UnregisterEvent<T, U>(string name, Action<T, U> handler) { RemoveHandler(name, handler); }
        public void UnregisterEvent<T, U, V>(string name, Action<T, U, V> handler) { RemoveHandler(name, handler); }

        public void SendEvent(string name) { foreach (var d in Handlers(name)) if (d is System.Action a) a(); }
        public void SendEvent<T>(string name, T arg1) { foreach (var d in Handlers(name)) if (d is Action<T> a) a(arg1); }
        public void SendEvent<T, U>(string name, T arg1, U arg2) { foreach (var d in Handlers(name)) if (d is Action<T, U> a) a(arg1, arg2); }
        public void SendEvent<T, U, V>(string name, T arg1, U arg2, V arg3) { foreach (var d in Handlers(name)) if (d is Action<T, U, V> a) a(arg1, arg2, arg3); }

        private void AddHandler(string name, Delegate handler)
        {
            if (!m_Events.TryGetValue(name, out var list)) m_Events[name] = list = new List<Delegate>();
            list.Add(handler);
        }

        private void RemoveHandler(string name, Delegate handler)
        {
            if (m_Events.TryGetValue(name, out var list)) list.Remove(handler);
        }

        private Delegate[] Handlers(string name)
        {
            return m_Events.TryGetValue(name, out var list) ? list.ToArray() : Array.Empty<Delegate>();
        }

        // Deep copy of a tree (tasks, shared variables, their lists and serializable objects); Unity objects stay shared.
        private sealed class Copier
        {
            static readonly MethodInfo s_Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            readonly Dictionary<object, object> m_Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            public object Copy(object v)
            {
                if (v == null || v is UnityEngine.Object || v is string || v is Delegate || v is MemberInfo) return v;
                var t = v.GetType();
                if (t.IsValueType) return v;
                if (m_Map.TryGetValue(v, out var done)) return done;
                if (v is Array a)
                {
                    var na = Array.CreateInstance(t.GetElementType(), a.Length);
                    m_Map[v] = na;
                    for (var i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i)), i);
                    return na;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var nl = (IList)Activator.CreateInstance(t);
                    m_Map[v] = nl;
                    foreach (var e in (IList)v) nl.Add(Copy(e));
                    return nl;
                }
                if (!(v is Task || v is SharedVariable || v is BehaviorSource || t.IsDefined(typeof(SerializableAttribute), false))) return v;
                var n = s_Clone.Invoke(v, null);
                m_Map[v] = n;
                for (var ty = t; ty != null && ty != typeof(object); ty = ty.BaseType)
                    foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(n, Copy(f.GetValue(v)));
                return n;
            }
        }
    }
}
