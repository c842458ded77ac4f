// Stand-in for Unity's main-thread synchronization context: awaited continuations posted to it
// run inside the player loop (Engine.Step), after Update, on the thread that steps the frames.
// Frames take no real time here, so a frame in which the game's async void work is still
// awaiting another thread waits for its continuation (up to a few seconds): runs are repeatable.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext s_Main = new UnitySynchronizationContext();
        readonly Queue<(SendOrPostCallback callback, object state)> m_Posted = new Queue<(SendOrPostCallback, object)>();
        int m_Pending;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Posted) { m_Posted.Enqueue((d, state)); Monitor.PulseAll(m_Posted); }
        }

        public override void Send(SendOrPostCallback d, object state) { d(state); }
        public override void OperationStarted() { Interlocked.Increment(ref m_Pending); }
        public override void OperationCompleted() { Interlocked.Decrement(ref m_Pending); }

        internal static void Install() { SetSynchronizationContext(s_Main); }

        /// <summary>Runs what was posted, as Unity does once a frame.</summary>
        internal void Execute()
        {
            lock (m_Posted)
                if (m_Posted.Count == 0 && m_Pending > 0) Monitor.Wait(m_Posted, 5000);
            while (true)
            {
                (SendOrPostCallback callback, object state) work;
                lock (m_Posted)
                {
                    if (m_Posted.Count == 0) return;
                    work = m_Posted.Dequeue();
                }
                try { work.callback(work.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            lock (m_Posted) m_Posted.Clear();
            m_Pending = 0;
        }
    }
}
