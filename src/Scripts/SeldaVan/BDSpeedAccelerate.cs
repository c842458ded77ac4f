/*
 * Each update moves the shared Speed by Acceleration times frame time, clamps it between zero and
 * TargetSpeed, and succeeds at once.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;

namespace SeldaVan
{
    [TaskCategory("SCB/Movement")]
    public class BDSpeedAccelerate : Action
    {
        public SharedFloat TargetSpeed;
        public SharedFloat Acceleration;
        [SharedRequired]
        public SharedFloat Speed;

   
        public override TaskStatus OnUpdate()
        {
            var newSpeed = Speed.Value + Acceleration.Value * Time.deltaTime;
            // Example: Speed 2, Acceleration 10 and a 0.02 s frame give 2.2; a negative
            // Acceleration lowers Speed but never below zero.
            Speed.Value = Mathf.Clamp(newSpeed, 0f, TargetSpeed.Value);

            return TaskStatus.Success;
        }
    }
}
