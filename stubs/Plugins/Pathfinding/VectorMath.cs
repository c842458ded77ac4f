// Stand-in for A* Pathfinding's VectorMath helpers the game uses.
using UnityEngine;

namespace Pathfinding
{
    public static class VectorMath
    {
        // The factor t along p1→p2 where the segment leaves the circle: |p1 + t(p2-p1) - c| = r, larger root.
        public static float LineCircleIntersectionFactor(Vector3 circleCenter, Vector3 linePoint1, Vector3 linePoint2, float radius)
        {
            Vector3 d = linePoint2 - linePoint1;
            float len = d.magnitude;
            if (len <= 0.00001f) return 1f;
            d /= len;
            Vector3 f = linePoint1 - circleCenter;
            float b = Vector3.Dot(f, d);
            float disc = b * b - (f.sqrMagnitude - radius * radius);
            float t = -b + Mathf.Sqrt(Mathf.Max(0f, disc));
            return t / len;
        }
    }
}
