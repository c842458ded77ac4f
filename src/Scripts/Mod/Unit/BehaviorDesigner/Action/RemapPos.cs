/*
 * Finds a reachable substitute for a target position by turning the direction toward it in
 * 10-degree steps and snapping each candidate to the room's grid graph. OnStart takes the graph
 * from the nearest RoomGridGraph among the parents of the task's own object, and OnUpdate fails
 * without it. The first candidate whose straight line from the unit is free of colliders on the
 * listed layers is stored and succeeds. If every candidate is blocked, the task fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using LordeTo;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Move")]
    public class RemapPos : Conditional
    {
        public SharedVector3 target;

        public SharedVector3 StorePosition;

        RaycastHit2D[] results;

        /// <summary>
        /// Assigned only in OnStart, when a RoomGridGraph parent exists and A* is active.
        /// </summary>
        GridGraph graph;

        public override void OnStart()
        {
            var gameObject = GetDefaultGameObject(null);
            var room = gameObject.GetComponentInParent<RoomGridGraph>();
            results = new RaycastHit2D[1];
            if (room && AstarPath.active)
            {
                graph = room.Graph;
            }
            else
            {
                Debug.LogErrorFormat("Flee: fail to get Area component in parent: {0}", gameObject.name);
            }
        }

        public override TaskStatus OnUpdate()
        {
            var targetPos = target.Value;
            if (graph == null)
            {
                return TaskStatus.Failure;
            }

            Vector3 dir = (targetPos - transform.position).normalized;
            Vector3 newTargetPos = targetPos;
            int layerMask = LayerMask.GetMask("Default", "Obstacle", "TransparentFX", "ProgrammableObstacle" ,"Destructible");
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = false;
            filter.SetLayerMask(layerMask);
            // Tries +10..+90 degrees first (counterclockwise about z), then -10..-90, for nine
            // angles per side and 18 in all. The unrotated direction is never tried. With the
            // target 5 units east, the first candidate is about (4.92, 0.87) from the unit before
            // snapping.
            float start = 10f;
            float end = 90f;
            float degreeStep = 10f;
            var length = Vector2.Distance(targetPos, transform.position);

            for (var i = start; i <= end; i += degreeStep)
            {
                var rot = Quaternion.AngleAxis(i, Vector3.forward);
                Vector3 newDir = transform.position + rot * dir * length;
                // clampedPosition is the point snapped onto the graph, so the distance and ray
                // below are measured to it rather than to the rotated point.
                newTargetPos = graph.GetNearest(newDir, NNConstraint.Default).clampedPosition;
                var distance = Vector3.Distance(transform.position, newTargetPos);
                int hit = Physics2D.Raycast(transform.position, (newTargetPos - transform.position).normalized,
                    filter, results, distance);
                // Each tested line stays visible in the Scene view for 100 seconds.
                Debug.DrawLine(transform.position, newTargetPos, Color.black, 100f);
                if (hit == 0)
                {
                    StorePosition.Value = newTargetPos;
                    return TaskStatus.Success;
                }
            }

            start = -10;
            end = -90;
            for (var i = start; i >= end; i -= degreeStep)
            {
                var rot = Quaternion.AngleAxis(i, Vector3.forward);
                Vector3 newDir = transform.position + rot * dir * length;
                newTargetPos = graph.GetNearest(newDir, NNConstraint.Default).clampedPosition;
                var distance = Vector3.Distance(transform.position, newTargetPos);
                int hit = Physics2D.Raycast(transform.position, (newTargetPos - transform.position).normalized,
                    filter, results, distance);
                Debug.DrawLine(transform.position, newTargetPos, Color.black, 100f);
                if (hit == 0)
                {
                    StorePosition.Value = newTargetPos;
                    return TaskStatus.Success;
                }
            }

            return TaskStatus.Failure;
        }
    }
}
