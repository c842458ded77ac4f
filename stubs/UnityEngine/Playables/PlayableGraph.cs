// Stand-in for UnityEngine.Playables.PlayableGraph: owns the playables, resolves exposed references
// through its resolver, and runs the behaviours' graph callbacks on Play, Evaluate, Stop and Destroy.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal sealed class Data
        {
            internal readonly List<PlayableNode> Nodes = new List<PlayableNode>();
            internal IExposedPropertyTable Resolver;
            internal bool Valid = true, Playing;
            internal string Name;
        }

        internal readonly Data m_Data;
        PlayableGraph(Data data) { m_Data = data; }

        public static PlayableGraph Create() { return Create(null); }
        public static PlayableGraph Create(string name) { return new PlayableGraph(new Data { Name = name }); }

        public bool IsValid() { return m_Data != null && m_Data.Valid; }
        public bool IsPlaying() { return IsValid() && m_Data.Playing; }
        public IExposedPropertyTable GetResolver() { return m_Data?.Resolver; }
        public void SetResolver(IExposedPropertyTable resolver) { m_Data.Resolver = resolver; }

        /// Starts the graph: OnGraphStart on every behaviour, then OnBehaviourPlay on those playing.
        public void Play()
        {
            if (!IsValid() || m_Data.Playing) return;
            m_Data.Playing = true;
            var nodes = m_Data.Nodes.ToList();
            foreach (var n in nodes) n.Call((b, p) => b.OnGraphStart(p));
            var info = new FrameData { effectivePlayState = PlayState.Playing, weight = 1f };
            foreach (var n in nodes) if (n.State == PlayState.Playing && !n.Destroyed) n.Call((b, p) => b.OnBehaviourPlay(p, info));
        }

        /// Stops the graph: OnBehaviourPause on the playing behaviours, then OnGraphStop on every one.
        public void Stop()
        {
            if (!IsValid() || !m_Data.Playing) return;
            m_Data.Playing = false;
            var nodes = m_Data.Nodes.ToList();
            var info = new FrameData { effectivePlayState = PlayState.Paused };
            foreach (var n in nodes) if (n.State == PlayState.Playing && !n.Destroyed) n.Call((b, p) => b.OnBehaviourPause(p, info));
            foreach (var n in nodes) n.Call((b, p) => b.OnGraphStop(p));
        }

        /// Advances the playing playables by deltaTime and runs PrepareFrame, then ProcessFrame, on them.
        public void Evaluate(float deltaTime = 0f)
        {
            if (!IsValid()) return;
            var nodes = m_Data.Nodes.Where(n => n.State == PlayState.Playing && !n.Destroyed).ToList();
            var info = new FrameData { deltaTime = deltaTime, weight = 1f, effectivePlayState = PlayState.Playing, evaluationType = FrameData.EvaluationType.Evaluate };
            foreach (var n in nodes) n.Time += deltaTime;
            foreach (var n in nodes) n.Call((b, p) => b.PrepareFrame(p, info));
            foreach (var n in nodes) n.Call((b, p) => b.ProcessFrame(p, info, null));
        }

        public void Destroy()
        {
            if (!IsValid()) return;
            Stop();
            foreach (var n in m_Data.Nodes.ToList()) { n.Call((b, p) => b.OnPlayableDestroy(p)); n.Destroyed = true; }
            m_Data.Valid = false;
        }
    }
}
