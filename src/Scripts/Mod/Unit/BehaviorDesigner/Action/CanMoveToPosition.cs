/*
 * Succeeds when Position is on a walkable A* node and a ray of length Distance from the unit
 * toward it hits nothing on Mask. The two static helpers are also called by CanMoveDirClockwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Move")]
    public class CanMovToPosition : Conditional
    {
        public SharedGameObject Target;

        public LayerMask Mask = LayerMask.GetMask("Default", "Obstacle", "TransparentFX", "ProgrammableObstacle"
            , "Destructible");

        public SharedVector3 Position;

        public SharedFloat Distance;

        RaycastHit2D[] results;

        public override void OnAwake()
        {
            results = new RaycastHit2D[1];
        }

        public override TaskStatus OnUpdate()
        {
            var member = GetDefaultGameObject(Target.Value);
            var selfPos = member.transform.position;
            if (!IsPositionWalkable(Position.Value))
                return TaskStatus.Failure;
            // The ray is cast for Distance units, which can be shorter or longer than the gap to
            // Position.
            if (Raycast(results, member, Position.Value - selfPos, Distance.Value, Mask) != 0)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        /// <summary>
        /// The ray starts at obj's position and ignores trigger colliders. The return value is the
        /// number of hits written into results, capped by its length.
        /// </summary>
        public static int Raycast(RaycastHit2D[] results, GameObject obj, Vector2 dir, float distance,
            LayerMask mask)
        {
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = false;
            filter.SetLayerMask(mask);
            return Physics2D.Raycast(obj.transform.position, dir, filter, results, distance);
        }

        /// <summary>
        /// A point is walkable when the nearest graph node lies within 0.1 units of it (squared
        /// distance under 0.01). With no active A* graph, every point counts as unwalkable.
        /// </summary>
        public static bool IsPositionWalkable(Vector2 position)
        {
            if (!AstarPath.active) return false;
            return Vector2.SqrMagnitude((Vector2)AstarPath.active.GetNearest(position).position - position) < 0.01F;
        }
    }
}
