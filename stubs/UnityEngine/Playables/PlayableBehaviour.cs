// Stand-in for UnityEngine.Playables.PlayableBehaviour, ScriptPlayable<T> and FrameData: the game's
// clip logic, created by its asset and called back by the graph and the director.
using System;

namespace UnityEngine.Playables
{
    public abstract class PlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct FrameData
    {
        public enum EvaluationType { Evaluate, Playback }

        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        readonly PlayableNode m_Node;
        ScriptPlayable(PlayableNode node) { m_Node = node; }

        /// <summary>
        /// The inputCount argument is ignored here, while Unity gives the new playable that many
        /// input ports.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            if (!graph.IsValid()) throw new InvalidOperationException("The PlayableGraph is not valid.");
            var node = new PlayableNode(graph.m_Data) { Behaviour = new T() };
            node.Call((b, p) => b.OnPlayableCreate(p));
            return new ScriptPlayable<T>(node);
        }

        public T GetBehaviour() { return m_Node?.Behaviour as T; }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.m_Node); }
    }
}
