// Stand-in for Spine's Animation, Event and EventData: a named length with the timed events it fires.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string name;
        public string Name { get { return name; } }
        public float Duration { get; set; }
        /// Timed events the track fires as it passes them; the host or a test adds them to a placeholder animation.
        public readonly List<Event> Events = new List<Event>();

        internal Animation(string name, float duration) { this.name = name; Duration = duration; }
    }

    public class EventData
    {
        public string Name { get; }
        public EventData(string name) { Name = name; }
    }

    public class Event
    {
        public EventData Data { get; }
        public float Time { get; }
        public float Float { get; set; }

        public Event(float time, EventData data) { Time = time; Data = data; }
    }
}
