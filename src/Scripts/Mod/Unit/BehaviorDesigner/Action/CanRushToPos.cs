/*
 * Succeeds when the straight line from the unit to TargetPos crosses no non-trigger collider on
 * the five listed layers, so a rush can go directly there. Any hit fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding.RVO;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Move")]
    public class CanRushToPos : Conditional
    {
        public SharedVector3 TargetPos;

        RaycastHit2D[] results;
        Vector3 localPos;
        
        public override void OnAwake()
        {
            results = new RaycastHit2D[1];
        }

        public override TaskStatus OnUpdate()
        {
            int layerMask = LayerMask.GetMask("Default", "Obstacle", "Destructible", "TransparentFX", "ProgrammableObstacle");
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = false;
            filter.SetLayerMask(layerMask);
            localPos = this.TargetPos.Value;
            
            Vector3 startPos = transform.position;

            var distance = Vector3.Distance(startPos, localPos);
            // Casting exactly the distance to TargetPos ignores anything behind it. A single
            // result slot suffices because only the hit count is read.
            if (Physics2D.Raycast(startPos,localPos-startPos,  filter, results, distance) != 0)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
