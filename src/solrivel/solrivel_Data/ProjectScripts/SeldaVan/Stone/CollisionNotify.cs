/*
 * Relays each 3D OnCollisionEnter to a serialized UnityEvent, so listeners set in the inspector
 * receive the Collision.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public class CollisionNotify : MonoBehaviour
{
    [Serializable]
    public class Event:UnityEvent<Collision>
    {

    }
    [SerializeField]
    Event @event;

    void OnCollisionEnter(Collision collision)
    {
        @event.Invoke(collision);
    }
}
