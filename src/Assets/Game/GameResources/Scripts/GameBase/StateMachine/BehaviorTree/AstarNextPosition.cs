/*
 * Asks the agent for its next step along the path without moving the transform. It stores the
 * step's position and direction in shared variables and turns the unit toward it. The task fails
 * once the target is reached, so a loop around it can stop there.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    [TaskCategory("A* Pathfinding")]
    public class AstarNextPosition : global::BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDesigner.Runtime.SharedVector3 StorePosition;
        public BehaviorDesigner.Runtime.SharedVector3 StoreDirction;

        AstarPathAgent agent;
        UnitController unitCtrl;

        public override void OnStart()
        {
            this.agent = gameObject.GetComponent<AstarPathAgent>();
            this.unitCtrl = gameObject.GetComponent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (agent.targetReached)
            {
                return TaskStatus.Failure;
            }
            Vector3 faceDirection;
            // Only computes the step. Whatever reads StorePosition is responsible for applying it
            // to the transform.
            Vector3 nextPosition = agent.CalculateNextPosition(out faceDirection);
            StorePosition.Value = nextPosition;
            StoreDirction.Value = faceDirection;

            if (unitCtrl)
            {
                // Orientation comes from the offset relative to the agent's feet position, not the
                // transform. The cast to Vector2 drops z.
                var direction = (Vector2)(nextPosition - agent.FeetPosition);
                unitCtrl.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(direction);
            }

            return TaskStatus.Success;

        }

    }
}
