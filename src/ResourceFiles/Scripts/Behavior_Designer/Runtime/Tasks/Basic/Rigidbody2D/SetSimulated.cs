/*
 * Behavior tree action that turns physics simulation on or off for a 2D rigidbody held in a shared
 * variable.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace LordeTo
{
    [TaskCategory("Basic/Rigidbody2D")]
    public class SetSimulated : Action
    {
        public SharedObject rigidBody2D;
        public SharedBool simulated;

        public override TaskStatus OnUpdate()
        {
            // A value that is not a Rigidbody2D becomes null here, so the task returns Failure
            // instead of changing anything.
            var rigidBody = rigidBody2D.Value as Rigidbody2D;
            if (rigidBody)
            {
                rigidBody.simulated = simulated.Value;
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
