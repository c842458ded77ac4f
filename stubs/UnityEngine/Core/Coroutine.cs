// Stand-in for Unity's coroutines and yield instructions: a coroutine is a stack of enumerators
// that the player loop resumes in the phase its current yield instruction asks for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame, AsyncDone }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        int m_FrameStarted;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_Owner = owner; m_Root = routine; m_MethodName = method;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        internal void Resume(Phase phase)
        {
            if (m_Done) return;
            var w = m_Wait;
            // As in Unity, a coroutine waiting on an async operation goes on as soon as it completes,
            // before the objects it loaded get their Start.
            if (phase == Phase.AsyncDone) { if (w is AsyncOperation done && done.isDone) Step(); return; }
            switch (w)
            {
                case WaitForFixedUpdate _: if (phase != Phase.FixedUpdate) return; break;
                case WaitForEndOfFrame _: if (phase != Phase.EndOfFrame) return; break;
                default: if (phase != Phase.Update) return; break;
            }
            if (phase == Phase.Update && m_FrameStarted == Time.frameCount) return;
            if (w is WaitForSeconds && Time.time < m_WaitUntil) return;
            if (w is Coroutine c && !c.m_Done) return;
            if (w is AsyncOperation op && !op.isDone) return;
            if (w is CustomYieldInstruction cy && cy.keepWaiting) return;
            Step();
        }

        internal void Step()
        {
            while (!m_Done && m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_FrameStarted = Time.frameCount;
                if (y is WaitForSeconds ws) m_WaitUntil = Time.time + ws.m_Seconds;
                if (y is Coroutine co && co.m_Done) continue;
                return;
            }
            if (m_Stack.Count == 0) Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_End = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_End; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal Action m_Finish;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Gives 0.9 until done and then 1 here, where Unity's progress rises as the load goes on.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { if (m_Done) return; m_Finish?.Invoke(); m_Done = true; completed?.Invoke(this); }
    }
}
