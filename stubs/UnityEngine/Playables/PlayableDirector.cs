// Stand-in for UnityEngine.Playables.PlayableDirector: plays a PlayableAsset (a TimelineAsset's clips,
// or one asset from 0 to its duration) as Unity does: builds the graph, OnGraphStart, then each frame
// advances its time and plays, prepares/processes and pauses the clips it enters and leaves; at the end
// it holds, loops, or stops (OnGraphStop, `stopped`).
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        sealed class Entry
        {
            internal double Start, End;
            internal PlayableNode Node;
            internal Object Track;
        }

        readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        readonly List<Entry> m_Entries = new List<Entry>();
        PlayableGraph m_Graph;
        bool m_Playing, m_Ticking, m_AwakeDone;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }
        public PlayState state { get { return m_Playing ? PlayState.Playing : PlayState.Paused; } }
        public PlayableGraph playableGraph { get { return m_Graph; } }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset) { Stop(); playableAsset = asset; }
            Play();
        }

        public void Play()
        {
            if (playableAsset == null || m_Playing) return;
            if (!m_Graph.IsValid()) Build();
            m_Playing = true;
            m_Graph.Play();
            SetTicking(true);
            played?.Invoke(this);
        }

        // Pauses as Unity does: the graph stops (OnBehaviourPause, OnGraphStop) but keeps its playables and time.
        public void Pause()
        {
            if (!m_Playing) return;
            m_Playing = false;
            SetTicking(false);
            m_Graph.Stop();
            paused?.Invoke(this);
        }

        public void Resume() { Play(); }

        public void Stop()
        {
            if (!m_Graph.IsValid()) return;
            m_Playing = false;
            SetTicking(false);
            m_Graph.Destroy();
            m_Entries.Clear();
            time = 0;
            stopped?.Invoke(this);
        }

        // Evaluates the asset at the current time without advancing it.
        public void Evaluate()
        {
            if (playableAsset == null) return;
            if (!m_Graph.IsValid()) Build();
            EvaluateAt(time, 0f, FrameData.EvaluationType.Evaluate, false);
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            m_Bindings[key] = value;
        }

        public Object GetGenericBinding(Object key) { return key != null && m_Bindings.TryGetValue(key, out var v) ? v : null; }

        public void SetReferenceValue(PropertyName id, Object value) { m_References[id] = value; }
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = m_References.TryGetValue(id, out var value);
            return value;
        }
        public void ClearReferenceValue(PropertyName id) { m_References.Remove(id); }

        void Build()
        {
            m_Graph = PlayableGraph.Create(name);
            m_Graph.SetResolver(this);
            m_Entries.Clear();
            if (playableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                {
                    if (track.muted) continue;
                    foreach (var clip in track.GetClips())
                        if (clip.asset is PlayableAsset asset) Add(asset, clip.start, clip.end, track);
                }
            }
            else Add(playableAsset, 0, playableAsset.duration, null);
        }

        void Add(PlayableAsset asset, double start, double end, Object track)
        {
            Playable p;
            try { p = asset.CreatePlayable(m_Graph, gameObject); }
            catch (Exception e) { Debug.LogException(e); return; }
            if (!p.IsValid()) return;
            p.m_Node.Duration = end - start;
            p.m_Node.State = PlayState.Paused;
            m_Entries.Add(new Entry { Start = start, End = end, Node = p.m_Node, Track = track });
        }

        void SetTicking(bool on)
        {
            if (on == m_Ticking) return;
            m_Ticking = on;
            if (on) Engine.FrameStarted += Tick; else Engine.FrameStarted -= Tick;
        }

        void Tick()
        {
            if (!m_Playing || !isActiveAndEnabled || timeUpdateMode == DirectorUpdateMode.Manual) return;
            // DSPClock is treated here like GameTime and uses Time.deltaTime, while Unity drives a
            // DSPClock director from the audio system's clock.
            float dt = timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            double t = time + dt, d = duration;
            if (t < d) { time = t; EvaluateAt(t, dt, FrameData.EvaluationType.Playback, false); return; }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop when d > 0:
                    time = t % d;
                    EvaluateAt(d, dt, FrameData.EvaluationType.Playback, false);
                    EvaluateAt(time, 0f, FrameData.EvaluationType.Playback, false);
                    break;
                case DirectorWrapMode.Hold:
                    time = d;
                    EvaluateAt(d, dt, FrameData.EvaluationType.Playback, true);
                    break;
                default:
                    time = d;
                    EvaluateAt(d, dt, FrameData.EvaluationType.Playback, false);
                    Stop();
                    break;
            }
        }

        // Enters and leaves the clips at time t, then runs PrepareFrame and ProcessFrame on the active ones.
        void EvaluateAt(double t, float dt, FrameData.EvaluationType type, bool holdEnd)
        {
            // Every clip inside its range gets a weight of 1 here, while in Unity a clip's weight
            // comes from its track's mixer and drops during blends and ease-in or ease-out.
            var info = new FrameData { deltaTime = dt, weight = 1f, effectivePlayState = PlayState.Playing, evaluationType = type };
            var active = new List<Entry>();
            foreach (var e in m_Entries.ToArray())
            {
                if (e.Node.Destroyed) continue;
                bool inside = t >= e.Start && (t < e.End || (holdEnd && t <= e.End));
                if (inside)
                {
                    e.Node.Time = t - e.Start;
                    active.Add(e);
                    if (e.Node.State != PlayState.Playing)
                    {
                        e.Node.State = PlayState.Playing;
                        if (m_Graph.IsPlaying()) e.Node.Call((b, p) => b.OnBehaviourPlay(p, info));
                    }
                }
                else if (e.Node.State == PlayState.Playing)
                {
                    e.Node.State = PlayState.Paused;
                    var pause = info;
                    pause.effectivePlayState = PlayState.Paused;
                    pause.weight = 0f;
                    if (m_Graph.IsPlaying()) e.Node.Call((b, p) => b.OnBehaviourPause(p, pause));
                }
            }
            foreach (var e in active) e.Node.Call((b, p) => b.PrepareFrame(p, info));
            foreach (var e in active)
            {
                object player = e.Track != null ? GetGenericBinding(e.Track) : null;
                e.Node.Call((b, p) => b.ProcessFrame(p, info, player));
            }
        }

        internal override void OnEngineEnable()
        {
            if (m_AwakeDone) return;
            m_AwakeDone = true;
            if (playOnAwake && playableAsset != null) Play();
        }

        internal override void OnEngineDestroy()
        {
            Stop();
            base.OnEngineDestroy();
        }
    }
}
