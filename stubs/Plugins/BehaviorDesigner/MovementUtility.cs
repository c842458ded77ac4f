// Stand-in for the Movement Pack's MovementUtility, with the game's own helpers: how far a unit may go in a direction before an obstacle.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Movement
{
    public static class MovementUtility
    {
        public static LayerMask Mask { get { return LayerMask.GetMask("Default", "Obstacle", "ProgrammableObstacle", "Destructible"); } }

        // The distance along dir to the first collider on mask, less offset (not below 0); the whole distance when nothing is in the way.
        // Without a distance the ray looks 100 units ahead.
        public static float GetTargetDistance(int mask, Vector2 from, Vector2 dir, float distance = 100f, float offset = 0f)
        {
            var hit = Physics2D.Raycast(from, dir.normalized, distance, mask);
            return hit.collider != null ? Mathf.Max(0f, hit.distance - offset) : distance;
        }

        public static Vector3 GetTargetPos(int mask, Vector3 from, Vector3 dir, float distance, float offset)
        {
            var d = (Vector3)((Vector2)dir).normalized;
            return from + d * GetTargetDistance(mask, from, dir, distance, offset);
        }
    }
}
