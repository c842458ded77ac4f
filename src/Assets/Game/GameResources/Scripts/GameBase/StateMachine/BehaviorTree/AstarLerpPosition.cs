/*
 * Moves the transform a fraction Speed of the remaining distance toward TargetPosition on every
 * tick and succeeds at once. For example, Speed 0.5 halves the gap each tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    public class AstarLerpPosition : global::BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDesigner.Runtime.SharedVector3 TargetPosition;
        public BehaviorDesigner.Runtime.SharedFloat Speed = 0.5f;


        public override TaskStatus OnUpdate()
        {
            transform.position = Vector3.Lerp(transform.position, TargetPosition.Value, Speed.Value);
            return TaskStatus.Success;
        }
    }
}
