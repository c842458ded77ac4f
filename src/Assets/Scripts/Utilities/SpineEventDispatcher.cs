/*
 * Routes Spine animation events to UnityEvents set in the inspector. Start subscribes to the
 * skeleton's event stream, and while the component is enabled each incoming event invokes every
 * handler whose Name matches the event's name.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class SpineEventDispatcher : MonoBehaviour
{
    [Serializable]
    public class Event : UnityEvent
    {
    }

    [Serializable]
    public class EventConfig
    {
        public string Name;
        public Event Event;
    }

    [SerializeField]
    Spine.Unity.SkeletonAnimation optionalComponent;
    Spine.Unity.SkeletonAnimation Anim
    {
        get
        {
            // Uses the serialized skeleton if one is assigned, otherwise the first one found on
            // this object or its children.
            var anim = optionalComponent;
            if (anim == null)
            {
                anim = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            }
            return anim;
        }
    }

    [SerializeField]
    EventConfig[] EventHandlers;

    void Start()
    {
        if (Anim != null && Anim.AnimationState != null)
        {
            Anim.AnimationState.Event += OnSpineEvent;
        }
    }

    void OnSpineEvent(Spine.TrackEntry entry, Spine.Event ev)
    {
        if (!enabled) { return; } // not effective
        var evs = EventHandlers;
        foreach (var e in evs)
        {
            // Duplicate names are allowed, and every match fires.
            if (e.Name.Equals(ev.Data.Name))
            {
                e.Event.Invoke();
            }
        }
    }
}
