/*
 * Searches for a clear direction around the unit by sweeping clockwise from a random start angle,
 * testing one angle per update. The point Distance away must be a walkable graph node, and the ray
 * toward it must hit nothing on Mask. A clear angle stores that point and succeeds; a blocked one
 * advances by Degree and keeps running; an unwalkable one fails at once. After a full turn, a
 * fallback with a UnitController parent and active A* replaces Orientation through
 * UnitUtility.OppositeOrientation and stores a nearby node in that direction.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCBUtility;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Move")]
    public class CanMoveDirClockwise : Conditional
    {
        public SharedGameObject Target;

        public int Degree = 30;

        public LayerMask Mask = LayerMask.GetMask("Default", "Obstacle", "TransparentFX", "ProgrammableObstacle"
            , "Destructible");

        public SharedFloat Distance;

        public SharedVector3 StorePosition;

        RaycastHit2D[] results;

        /// <summary>
        /// degrees is the offset from baseAngle already reached in this run. Both are reset in
        /// OnStart.
        /// </summary>
        int degrees;
        int baseAngle;
        GameObject obj;

        public override void OnAwake()
        {
            results = new RaycastHit2D[1];
        }

        public override void OnStart()
        {
            degrees = 0;
            baseAngle = Random.Range(0,360);
            obj = GetDefaultGameObject(Target.Value);
        }

        public override TaskStatus OnUpdate()
        {
            // The loop body always returns, so it tests one angle per frame. With Degree 30, the
            // angles 0, 30, … 360 give 13 tries before control falls through.
            while (degrees <= 360)
            {
                // Rotating about Vector3.back turns the right vector clockwise as seen in the x-y
                // plane.
                Vector3 dir = Quaternion.AngleAxis(baseAngle + degrees, Vector3.back) * (Vector3)(Vector2.right);
                var pos = obj.transform.position + dir * Distance.Value;
                if (!CanMovToPosition.IsPositionWalkable(pos))
                {
                    return TaskStatus.Failure;    
                }

                int hit = CanMovToPosition.Raycast(results, obj, dir, Distance.Value, Mask);
                if (hit == 0)
                {
                    StorePosition.Value = pos;
                }
                else
                {
                    degrees += Degree;
                }

                return hit > 0 ? TaskStatus.Running : TaskStatus.Success;
            }
            
            //pathfinding
            UnitController unitController = obj.GetComponentInParent<UnitController>();
            if (unitController && AstarPath.active)
            {
                unitController.Orientation = UnitUtility.OppositeOrientation(unitController.Orientation);
                var direction = UnitUtility.Oritation2Direction(unitController.Orientation);
                // The direction is turned by a random whole angle under 60 degrees either way.
                Vector3 dir = Quaternion.AngleAxis(Random.Range(-60, 60), Vector3.back) * direction;
                var pathNode = AstarPath.active.GetNearest(obj.transform.position + dir * Distance.Value);
                StorePosition.Value = pathNode.position;
                // The unit itself is nudged by up to 0.02 on each axis and snapped to the nearest
                // graph node.
                var x = Random.Range(-0.02f, 0.02f);
                var y = Random.Range(-0.02f, 0.02f);
                var p = obj.transform.position + new Vector3(x, y);
                obj.transform.position = AstarPath.active.GetNearest(p).position;
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
