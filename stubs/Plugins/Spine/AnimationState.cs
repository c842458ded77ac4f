// Stand-in for Spine's AnimationState and TrackEntry: each track's entry advances with time, fires
// its animation's timed events as it passes them and Complete at the end of each play (every loop
// when looping); a finished non-looping entry holds its last pose and stays current, as in Spine.
// A queued entry (AddAnimation) takes over when its delay is reached: the old entry gets Interrupt
// and End, the new one Start. SetAnimation and ClearTrack(s) end the current entry at once.
// Update queues the time-driven events; Apply delivers them (SkeletonAnimation calls both).
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Start, Interrupt, End, Complete;
        public event TrackEntryEventDelegate Event;

        static readonly Animation s_Empty = new Animation("<empty>", 0f);
        readonly SkeletonData m_Data;
        readonly List<Action> m_Queue = new List<Action>();
        bool m_Draining;

        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        internal AnimationState(SkeletonData data) { m_Data = data; }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Find(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            var entry = new TrackEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry, GetCurrent(trackIndex));
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Find(animationName);
            var last = GetCurrent(trackIndex);
            while (last != null && last.next != null) last = last.next;
            var entry = new TrackEntry(trackIndex, animation, loop);
            if (last == null)
            {
                entry.delay = Math.Max(0f, delay);
                SetCurrent(trackIndex, entry, null);
                Drain();
                return entry;
            }
            if (delay <= 0f)
            {
                // Counted from the end of the last queued play: the end of its current loop when looping.
                float duration = last.AnimationEnd - last.AnimationStart;
                if (last.Loop && duration > 0f) delay += duration * (1 + (int)(last.TrackTime / duration));
                else delay += Math.Max(duration, last.TrackTime);
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            return SetAnimation(trackIndex, s_Empty, false);
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            Tracks.Items[trackIndex] = null;
            current.next = null;
            m_Queue.Add(() => End?.Invoke(current));
            Drain();
        }

        internal void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                var current = Tracks.Items[i];
                if (current == null) continue;
                Tracks.Items[i] = null;
                current.next = null;
                m_Queue.Add(() => End?.Invoke(current));
            }
            Tracks.Count = 0;
            Drain();
        }

        public void Update(float delta)
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                var entry = Tracks.Items[i];
                if (entry == null) continue;
                float d = delta * entry.TimeScale;
                if (entry.delay > 0f)
                {
                    entry.delay -= d;
                    if (entry.delay > 0f) continue;
                    d = -entry.delay;
                    entry.delay = 0f;
                }
                Advance(entry, d);
                while (entry.next != null && entry.TrackTime >= entry.next.delay)
                {
                    var next = entry.next;
                    float over = entry.TrackTime - next.delay;
                    float rest = entry.TimeScale > 0f ? over / entry.TimeScale * next.TimeScale : 0f;
                    entry.next = null;
                    next.delay = 0f;
                    SetCurrent(i, next, entry);
                    entry = next;
                    Advance(entry, rest);
                }
            }
        }

        public void Apply(Skeleton skeleton) { Drain(); }

        Animation Find(string animationName)
        {
            var animation = m_Data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return animation;
        }

        void SetCurrent(int trackIndex, TrackEntry entry, TrackEntry current)
        {
            Tracks.EnsureCount(trackIndex + 1);
            Tracks.Items[trackIndex] = entry;
            if (current != null)
            {
                m_Queue.Add(() => Interrupt?.Invoke(current));
                m_Queue.Add(() => End?.Invoke(current));
            }
            m_Queue.Add(() => Start?.Invoke(entry));
        }

        // Moves the entry's time on by d and queues the events and completions it passes.
        void Advance(TrackEntry entry, float d)
        {
            if (d <= 0f) return;
            float start = entry.TrackTime, end = start + d, last = entry.trackLast;
            entry.TrackTime = entry.trackLast = end;
            float duration = entry.AnimationEnd - entry.AnimationStart;
            if (entry.Loop)
            {
                if (duration <= 0f) return;
                int first = (int)(start / duration), final = (int)(end / duration);
                first = Math.Max(first, final - 1000);
                for (int k = first; k <= final; k++)
                {
                    float cycle = k * duration;
                    QueueEvents(entry, Math.Max(start, cycle) - cycle, Math.Min(end, cycle + duration) - cycle, false);
                    if (cycle + duration <= end && cycle + duration > start) QueueComplete(entry);
                }
            }
            else
            {
                bool completes = end >= duration && last < duration;
                QueueEvents(entry, start, Math.Min(end, duration), completes);
                if (completes) QueueComplete(entry);
            }
        }

        void QueueEvents(TrackEntry entry, float from, float to, bool includeEnd)
        {
            foreach (var e in entry.Animation.Events)
            {
                float at = e.Time - entry.AnimationStart;
                if (at >= from && (at < to || (includeEnd && at <= to)))
                    m_Queue.Add(() => { entry.OnEvent(e); Event?.Invoke(entry, e); });
            }
        }

        void QueueComplete(TrackEntry entry)
        {
            m_Queue.Add(() => { entry.OnComplete(); Complete?.Invoke(entry); });
        }

        void Drain()
        {
            if (m_Draining) return;
            m_Draining = true;
            try { for (int i = 0; i < m_Queue.Count; i++) m_Queue[i](); }
            finally { m_Queue.Clear(); m_Draining = false; }
        }
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        // On a current entry: time left before it starts playing; on a queued one: the previous
        // entry's track time at which it takes over.
        internal float delay;
        // The track time at the end of the last update (-1 before the first): a play completes once
        // when an update carries it from before its end to its end.
        internal float trackLast = -1f;

        public Animation Animation { get; }
        public int TrackIndex { get; }
        public float trackTime;
        public bool Loop { get; set; }
        public float TrackTime { get { return trackTime; } set { trackTime = value; } }
        public float TimeScale { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public bool IsComplete { get { return TrackTime >= AnimationEnd - AnimationStart; } }

        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
            AnimationEnd = animation.Duration;
        }

        internal void OnComplete() { Complete?.Invoke(this); }
        internal void OnEvent(Event e) { Event?.Invoke(this, e); }
    }
}
