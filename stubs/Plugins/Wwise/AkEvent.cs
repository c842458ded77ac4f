// Stand-in for Wwise's AK.Wwise.Event, the event picked in the inspector: valid once it names an event;
// Post goes through AkSoundEngine.PostEvent.
using System;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public class Event
    {
        /// Host: the Wwise event this field names (set in the inspector in Unity); empty is not valid.
        public string Name { get; set; } = "";

        public bool IsValid() { return !string.IsNullOrEmpty(Name); }
        public uint Post(GameObject gameObject) { return IsValid() ? AkSoundEngine.PostEvent(Name, gameObject) : 0u; }
        public void Stop(GameObject gameObject, int transitionDuration = 0, AkCurveInterpolation curveInterpolation = AkCurveInterpolation.AkCurveInterpolation_Linear) { }
    }
}
