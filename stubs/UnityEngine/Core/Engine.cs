// The engine stand-in's player loop. Unity itself runs this; here the host (or a test) calls
// Engine.Step() for each frame: fixed steps with physics, Start, Update, coroutines, Invoke,
// LateUpdate, end of frame, then the objects destroyed during the frame go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public readonly string Method; public float At; public readonly float Repeat;
            public Invocation(string method, float at, float repeat) { Method = method; At = at; Repeat = repeat; }
        }

        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> s_Delayed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Action> s_EndOfFrame = new List<Action>();
        /// <summary>Called once a frame after Update and LateUpdate (input stand-ins clear their per-frame state here).</summary>
        public static event Action FrameEnded;
        /// <summary>Called once a frame before the scripts run.</summary>
        public static event Action FrameStarted;

        /// <summary>A built player runs in its own folder (beside its data folder, Application.dataPath).</summary>
        static Engine() { System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Application.dataPath)); }

        /// <summary>Runs frames of dt seconds of real time each.</summary>
        public static void Step(int frames = 1, float dt = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Frame(dt);
        }

        /// <summary>Runs frames until the game's scaled time has advanced by seconds (or it stands still: timeScale 0).</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                Frame(dt);
                if (Time.timeScale <= 0f) break;
            }
        }

        /// <summary>Destroys every object and clears the engine's state (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_All.ToList()) if (go.transform.m_Parent == null) DestroyNow(go);
            s_DestroyQueue.Clear(); s_Delayed.Clear(); s_EndOfFrame.Clear();
            ScriptableObject.s_All.Clear();
            SceneManagement.SceneManager.Reset();
            Resources.Clear();
            Time.Reset();
            Animator.Clear();
            Application.isEditor = false;
            Application.isQuitting = s_Quit = false;
            FrameStarted = null;
            FrameEnded = null;
            ResetHooks?.Invoke();
            UnitySynchronizationContext.s_Main.Clear();
            UnitySynchronizationContext.Install();
        }
        /// <summary>Stand-ins register here to clear their own static state on Reset.</summary>
        public static event Action ResetHooks;

        static void Frame(float dt)
        {
            if (s_Quit) return;
            UnitySynchronizationContext.Install();
            Time.BeginFrame(dt);
            FrameStarted?.Invoke();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixed();
                ForEachBehaviour(b => Message(b, "FixedUpdate"));
                if (Physics2D.autoSimulation) Physics2D.Simulate(Time.fixedDeltaTime);
                ForEachBehaviour(b => ResumeCoroutines(b, Coroutine.Phase.FixedUpdate));
                Time.EndFixed();
            }
            // Start runs after the fixed steps here, so a script started this frame gets its first
            // FixedUpdate only in the next frame; in Unity, Start comes before that frame's
            // FixedUpdate.
            ForEachBehaviour(RunStart, includeDisabled: false);
            ForEachBehaviour(b => Message(b, "Update"));
            ForEachBehaviour(b => RunInvokes(b));
            // ForEachBehaviour skips disabled scripts, so their coroutines pause here until the
            // script is enabled again; in Unity they keep running until the object is deactivated
            // or the script destroyed.
            ForEachBehaviour(b => ResumeCoroutines(b, Coroutine.Phase.Update));
            UnitySynchronizationContext.s_Main.Execute();
            Animator.UpdateAll();
            ForEachBehaviour(b => Message(b, "LateUpdate"));
            foreach (var d in s_Delayed.Where(x => x.at <= Time.time).ToList()) { s_Delayed.Remove(d); Object.Destroy(d.obj); }
            var endOfFrame = s_EndOfFrame.ToArray();
            s_EndOfFrame.Clear();
            // Nothing is drawn here, so end of frame follows LateUpdate directly; Unity resumes
            // these after the frame is rendered.
            foreach (var a in endOfFrame) a();
            ForEachBehaviour(b => ResumeCoroutines(b, Coroutine.Phase.AsyncDone));
            ForEachBehaviour(b => ResumeCoroutines(b, Coroutine.Phase.EndOfFrame));
            FrameEnded?.Invoke();
            // Destroyed objects go only now, after the end-of-frame callbacks and coroutines;
            // Unity removes them after the update loop and before rendering, so ahead of
            // end-of-frame coroutines.
            FlushDestroyed();
            if (Application.isQuitting && !s_Quit) Shutdown();
        }

        static bool s_Quit;

        /// <summary>The player's end, as Unity's after Application.Quit: OnApplicationQuit to every script, then every
        /// object is destroyed (OnDisable, OnDestroy), the last created first.</summary>
        static void Shutdown()
        {
            s_Quit = true;
            ForEachBehaviour(b => Call(b, "OnApplicationQuit", null), includeDisabled: true);
            foreach (var go in GameObject.Roots().Reverse()) DestroyNow(go);
        }

        static void ForEachBehaviour(Action<MonoBehaviour> action, bool includeDisabled = false)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken && (mb.m_Enabled || includeDisabled) && go.activeInHierarchy)
                        action(mb);
            }
        }

        static void RunStart(MonoBehaviour b)
        {
            if (b.m_Started) return;
            b.m_Started = true;
            var r = Call(b, "Start", null);
            if (r is System.Collections.IEnumerator e) b.StartCoroutine(e);
        }

        static void Message(MonoBehaviour b, string method)
        {
            if (!b.m_Started) return;
            Call(b, method, null);
        }

        static void RunInvokes(MonoBehaviour b)
        {
            foreach (var inv in b.m_Invokes.ToArray())
            {
                if (inv.At > Time.time || !b.m_Invokes.Contains(inv)) continue;
                if (inv.Repeat > 0f) inv.At += inv.Repeat; else b.m_Invokes.Remove(inv);
                Call(b, inv.Method, null);
            }
        }

        static void ResumeCoroutines(MonoBehaviour b, Coroutine.Phase phase)
        {
            foreach (var co in b.m_Coroutines.ToArray())
                if (!co.m_Done && !b.m_Destroyed) co.Resume(phase);
        }

        // ---- lifecycle ----
        internal static void AwakeAndEnable(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b.m_Awoken)
                {
                    b.m_Awoken = true;
                    if (b is MonoBehaviour mb) Call(mb, "Awake", null);
                    if (b.m_Destroyed || !b.gameObject.activeInHierarchy) return;
                }
                if (b.m_Enabled && !b.m_EnabledCalled)
                {
                    b.m_EnabledCalled = true;
                    b.OnEngineEnable();
                    if (b is MonoBehaviour mb) Call(mb, "OnEnable", null);
                }
            }
            else c.OnEngineEnable();
        }

        internal static void Disable(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b.m_EnabledCalled) return;
                b.m_EnabledCalled = false;
                b.OnEngineDisable();
                if (b is MonoBehaviour mb) Call(mb, "OnDisable", null);
            }
            else c.OnEngineDisable();
        }

        internal static void Activate(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all, true);
            foreach (var g in all)
            {
                g.m_Awoken = true;
                foreach (var c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && g.activeInHierarchy) AwakeAndEnable(c);
            }
        }

        internal static void Deactivate(GameObject go, bool hierarchyAlreadyChanged = false)
        {
            var all = new List<GameObject>();
            Collect(go, all, true);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    Disable(c);
                    if (c is MonoBehaviour mb) foreach (var co in mb.m_Coroutines.ToArray()) co.Stop();
                }
        }

        static void Collect(GameObject go, List<GameObject> into, bool onlyActiveSelf)
        {
            if (onlyActiveSelf && !go.m_ActiveSelf) return;
            into.Add(go);
            foreach (var c in go.transform.m_Children.ToArray()) Collect(c.gameObject, into, onlyActiveSelf);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj) { s_DestroyQueue.Add(obj); }
        internal static void DestroyLater(Object obj, float t) { s_Delayed.Add((obj, Time.time + t)); }

        static void FlushDestroyed()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var list = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in list) if (!o.m_Destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = new List<GameObject>();
                Collect(go, all, false);
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_Awoken) Call(mb, "OnDestroy", null);
                        c.OnEngineDestroy();
                    }
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (var g in all) g.OnEngineDestroy();
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c.gameObject != null && c.gameObject.activeInHierarchy) Disable(c);
                if (c is MonoBehaviour mb) { foreach (var co in mb.m_Coroutines.ToArray()) co.Stop(); if (mb.m_Awoken) Call(mb, "OnDestroy", null); }
                c.OnEngineDestroy();
                c.gameObject?.m_Components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject so) { Call(so, "OnDisable", null); Call(so, "OnDestroy", null); ScriptableObject.s_All.Remove(so); }
                obj.OnEngineDestroy();
            }
        }

        // ---- messages by name ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            s_Methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message by name, as Unity does; exceptions are logged, not thrown.</summary>
        internal static object Call(object target, string method, object arg)
        {
            var m = FindMethod(target.GetType(), method);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool Invoke(MonoBehaviour target, string method, object arg)
        {
            if (FindMethod(target.GetType(), method) == null) return false;
            Call(target, method, arg);
            return true;
        }

        /// <summary>Sends a message to every active MonoBehaviour of the object (used by physics for trigger and collision events).</summary>
        public static void SendToScripts(GameObject go, string method, object arg)
        {
            if (go == null || go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken && FindMethod(mb.GetType(), method) != null)
                    Call(mb, method, arg);
        }
    }
}
