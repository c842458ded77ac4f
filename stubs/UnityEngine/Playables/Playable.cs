// Stand-in for UnityEngine.Playables.Playable: a handle on a node of a PlayableGraph that keeps its
// local time, duration and play state, and the PlayableBehaviour of a ScriptPlayable.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    internal sealed class PlayableNode
    {
        internal readonly PlayableGraph.Data Graph;
        internal PlayableBehaviour Behaviour;
        internal double Time, LeadTime, Duration = double.MaxValue;
        internal PlayState State = PlayState.Playing;
        internal bool Destroyed;
        internal PlayableNode(PlayableGraph.Data graph) { Graph = graph; graph.Nodes.Add(this); }
        internal bool Valid { get { return !Destroyed && Graph.Valid; } }
        internal Playable Handle { get { return new Playable(this); } }

        // Calls a behaviour callback; like Unity, an exception is logged and the graph goes on.
        internal void Call(Action<PlayableBehaviour, Playable> callback)
        {
            if (Behaviour == null) return;
            try { callback(Behaviour, Handle); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public struct Playable : IEquatable<Playable>
    {
        internal readonly PlayableNode m_Node;
        internal Playable(PlayableNode node) { m_Node = node; }

        public static Playable Null { get { return default; } }
        /// <summary>
        /// The inputCount argument is ignored here, while Unity's Playable.Create gives the new
        /// playable that many input ports.
        /// </summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0) { return new Playable(new PlayableNode(graph.m_Data)); }

        public bool Equals(Playable other) { return ReferenceEquals(m_Node, other.m_Node); }
        public override bool Equals(object obj) { return obj is Playable p && Equals(p); }
        public override int GetHashCode() { return m_Node == null ? 0 : m_Node.GetHashCode(); }
        public static bool operator ==(Playable a, Playable b) { return a.Equals(b); }
        public static bool operator !=(Playable a, Playable b) { return !a.Equals(b); }
    }

    public static class PlayableExtensions
    {
        static PlayableNode Node(Playable p)
        {
            if (p.m_Node == null || !p.m_Node.Valid) throw new InvalidOperationException("This Playable is not valid.");
            return p.m_Node;
        }

        public static bool IsValid(this Playable playable) { return playable.m_Node != null && playable.m_Node.Valid; }
        public static double GetTime(this Playable playable) { return Node(playable).Time; }
        public static void SetTime(this Playable playable, double value) { Node(playable).Time = value; }
        public static double GetDuration(this Playable playable) { return Node(playable).Duration; }
        public static void SetDuration(this Playable playable, double value) { Node(playable).Duration = value; }
        public static double GetLeadTime(this Playable playable) { return Node(playable).LeadTime; }
        public static PlayState GetPlayState(this Playable playable) { return Node(playable).State; }
    }
}
