/*
 * Slides a pushable back toward the first node of its PushablePath whenever the local player is
 * neither pushing nor touching it. Start waits one frame, then reads the waypoints and the
 * direction from target to origin. FixedUpdate spends its first steps finding the local client's
 * PlayerPushController. After that, each step moves the body through Pushable.Move, which also
 * applies the path projection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LordeTo
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Pushable), typeof(PushablePath))]
    public class PushableReturn : MonoBehaviour
    {
        [SerializeField]
        private float speed = 0.15f;

        private Pushable pushable;
        private SeldaVan.PlayerPushController ctrl;

        private int playerLayerMask;
        private Vector2 origin, target, backDir;

        IEnumerator Start()
        {
            yield return null;

            pushable = GetComponent<Pushable>();
            var waypoints = GetComponent<PushablePath>().Waypoints;
            origin = waypoints.Item1;
            target = waypoints.Item2;
            backDir = Vector3.Normalize(origin - target);
            playerLayerMask = LayerMask.GetMask(new string[]{"PlayerUnit"});
        }

        void FixedUpdate()
        {
            if (!ctrl)
            {
                var unit = UnitSpawn.UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
                if(unit)
                    ctrl = unit.GetComponent<SeldaVan.PlayerPushController>();
                return;
            }
            
            // pushable stays null until Start resumes after its one-frame wait, so physics steps
            // before then do nothing.
            if(!pushable || !pushable.Body)
                return;
            
            if (ctrl.IsPushing && ctrl.Target == pushable)
                return;

            if (pushable.Body.IsTouchingLayers(playerLayerMask))
                return;
            
            // A sleeping body away from origin is woken and resumes returning on the next step; at
            // origin it stays asleep.
            if (pushable.Body.IsSleeping())
            {
                if (!Arrived())
                    pushable.Body.WakeUp();
                return;
            }

            // Within 0.01 units of origin (squared distance under 0.0001), the body is snapped
            // exactly onto origin and put to sleep so it stops drifting.
            if (Arrived())
            {
                pushable.Body.position = origin;
                pushable.Body.Sleep();
                return;
            }
            
            // Example: speed 0.15 with a fixed step of 0.02 moves the body 0.003 units per step.
            pushable.Move(backDir * speed * Time.fixedDeltaTime);
        }

        bool Arrived()
        {
            return Vector2.SqrMagnitude(pushable.Body.position - origin) < 0.0001f;
        }
    }
}
