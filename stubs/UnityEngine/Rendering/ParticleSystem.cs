// Stand-in for UnityEngine.ParticleSystem: no particles are simulated, but the system's play state is:
// it emits from Play for its duration (or until Stop when looping), and is alive while emitted particles
// would still live (start lifetime), so pooling and clean-up code sees what it would in Unity.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] bool m_PlayOnAwake = true, m_Loop = true;
        [SerializeField] float m_Duration = 5f, m_StartLifetime = 5f, m_StartRotation;
        [SerializeField] Mesh m_ShapeMesh;
        bool m_Playing;
        float m_PlayStart;
        float m_LastEmission = float.NegativeInfinity;

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            public Mesh mesh { get { return m_System.m_ShapeMesh; } set { m_System.m_ShapeMesh = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }

        public bool isEmitting { get { return m_Playing && (m_Loop || Time.time - m_PlayStart < m_Duration); } }
        public bool isPlaying { get { return m_Playing && (isEmitting || ParticlesAlive); } }
        bool ParticlesAlive { get { return Time.time < LastEmission + m_StartLifetime; } }
        float LastEmission { get { return m_Playing ? Mathf.Max(m_LastEmission, isEmitting ? Time.time : m_PlayStart + m_Duration) : m_LastEmission; } }

        public void Play() { Play(true); }
        void Play(bool withChildren)
        {
            if (!isEmitting) { m_Playing = true; m_PlayStart = Time.time; }
            if (withChildren) foreach (var c in Children()) c.Play(false);
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            if (m_Playing) m_LastEmission = LastEmission;
            m_Playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_LastEmission = float.NegativeInfinity;
            if (withChildren) foreach (var c in Children()) c.Stop(false, stopBehavior);
        }
        /// <summary>
        /// Unlike Unity, nothing is spawned: any positive count only marks now as the last
        /// emission, so IsAlive stays true for one start lifetime afterwards.
        /// </summary>
        public void Emit(int count) { if (count > 0) m_LastEmission = Time.time; }
        public bool IsAlive(bool withChildren = true)
        {
            if (isEmitting || ParticlesAlive) return true;
            if (withChildren) foreach (var c in Children()) if (c.IsAlive(false)) return true;
            return false;
        }

        System.Collections.Generic.IEnumerable<ParticleSystem> Children()
        {
            foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }

        internal override void OnEngineEnable() { if (m_PlayOnAwake) Play(false); }
    }
}
