namespace Dreamteck
{
    using UnityEngine;

    public static class LinearAlgebraUtility
    {
        /// <summary>
        /// Calculates the projection of a point on a to-from vector
        /// </summary>
        /// <param name="fromPoint">Start point</param>
        /// <param name="toPoint">End point</param>
        /// <param name="project">The point to project on the from-to vector</param>
        public static Vector3 ProjectOnLine(Vector3 fromPoint, Vector3 toPoint, Vector3 project)
        {
            // The projection is clamped to the segment. For a segment from (0,0,0) to (2,0,0), the
            // point (3,1,0) gives (2,0,0) and (-1,1,0) gives (0,0,0).
            Vector3 projection = Vector3.Project(project - fromPoint, toPoint - fromPoint) + fromPoint;

            Vector3 fromTo = toPoint - fromPoint;
            Vector3 fromProj = projection - fromPoint;

            // A dot product of zero, which includes a zero-length segment, returns fromPoint.
            if (Vector3.Dot(fromProj, fromTo) > 0)
            {
                if (fromProj.sqrMagnitude <= fromTo.sqrMagnitude)
                {
                    return projection;
                }
                else return toPoint;
            }
            else return fromPoint;
        }

        /// <summary>
        /// The reverse LinearLerp to Vector3
        /// </summary>
        public static float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
        {
            // The result is not clamped, so a point past b gives more than 1. For example,
            // a=(0,0,0), b=(4,0,0) and value=(1,3,0) give 0.25. If a equals b, the division is by
            // zero.
            var AB = b - a;
            return Vector3.Dot(value - a, AB) / Vector3.Dot(AB, AB);
        }
    }
}
