// Stand-in for the Timeline package (UnityEngine.Timeline): a TimelineAsset holds tracks of clips, each
// clip a PlayableAsset over [start, end); the PlayableDirector plays them. Built in code by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum TrackBindingFlags { None = 0, AllowCreateComponent = 1, All = AllowCreateComponent }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public readonly TrackBindingFlags flags;
        public TrackBindingTypeAttribute(Type type) : this(type, TrackBindingFlags.All) { }
        public TrackBindingTypeAttribute(Type type, TrackBindingFlags flags) { this.type = type; this.flags = flags; }
    }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public T CreateTrack<T>(string name = null) where T : TrackAsset
        {
            var track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            m_Tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks; }

        public override double duration
        {
            get { return m_Tracks.SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0).Max(); }
        }

        /// <summary>
        /// This gives an empty playable with no behaviour, while Unity's TimelineAsset builds the
        /// full graph of track mixers and clip playables.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public bool muted { get; set; }

        /// Adds a clip playing a new T, placed after the track's last clip, as long as T's duration (else 5 s).
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            var asset = CreateInstance<T>();
            double d = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset, displayName = typeof(T).Name,
                start = m_Clips.Count == 0 ? 0 : m_Clips.Max(c => c.end),
                duration = d > 0 && !double.IsInfinity(d) ? d : 5
            };
            m_Clips.Add(clip);
            return clip;
        }

        public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }

    public class PlayableTrack : TrackAsset { }

    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public double end { get { return start + duration; } }
        public Object asset { get; set; }
        public string displayName { get; set; }
    }
}
