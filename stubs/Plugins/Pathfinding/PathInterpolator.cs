// Stand-in for A* Pathfinding's PathInterpolator: a cursor that moves along a polyline by distance.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Keeps the caller's list itself and the distance walked along it, summing segment lengths on
    /// each query. The distance setter clamps to 0..total length, so for points (0,0,0), (3,0,0),
    /// (3,4,0), a length of 7, setting 10 reads 7; MoveToClosestPoint projects onto each segment
    /// and keeps the first closest.
    /// </summary>
    public class PathInterpolator
    {
        List<Vector3> m_Path;
        float m_Distance;

        public bool valid { get { return m_Path != null && m_Path.Count > 0; } }
        float TotalLength
        {
            get
            {
                float t = 0f;
                for (int i = 0; i + 1 < m_Path.Count; i++) t += Vector3.Distance(m_Path[i], m_Path[i + 1]);
                return t;
            }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = valid ? Mathf.Clamp(value, 0f, TotalLength) : 0f; }
        }
        public float remainingDistance { get { return valid ? TotalLength - m_Distance : 0f; } }

        public int segmentIndex
        {
            get
            {
                float d = m_Distance;
                for (int i = 0; i + 2 < m_Path.Count; i++)
                {
                    float len = Vector3.Distance(m_Path[i], m_Path[i + 1]);
                    if (d < len) return i;
                    d -= len;
                }
                return Mathf.Max(0, m_Path.Count - 2);
            }
        }

        public Vector3 position
        {
            get
            {
                if (!valid) return Vector3.zero;
                float d = m_Distance;
                for (int i = 0; i + 1 < m_Path.Count; i++)
                {
                    float len = Vector3.Distance(m_Path[i], m_Path[i + 1]);
                    if (d <= len) return len > 0f ? Vector3.Lerp(m_Path[i], m_Path[i + 1], d / len) : m_Path[i];
                    d -= len;
                }
                return m_Path[m_Path.Count - 1];
            }
        }

        public void SetPath(List<Vector3> path) { m_Path = path; m_Distance = 0f; }
        public void ClearPath() { m_Path = null; m_Distance = 0f; }

        public void MoveToSegment(int index, float fractionAlongSegment)
        {
            if (!valid) return;
            index = Mathf.Clamp(index, 0, Mathf.Max(0, m_Path.Count - 2));
            float d = 0f;
            for (int i = 0; i < index; i++) d += Vector3.Distance(m_Path[i], m_Path[i + 1]);
            if (index + 1 < m_Path.Count) d += Vector3.Distance(m_Path[index], m_Path[index + 1]) * fractionAlongSegment;
            distance = d;
        }

        public void MoveToClosestPoint(Vector3 point)
        {
            if (!valid) return;
            float best = float.PositiveInfinity, bestDist = 0f, walked = 0f;
            if (m_Path.Count == 1) { m_Distance = 0f; return; }
            for (int i = 0; i + 1 < m_Path.Count; i++)
            {
                Vector3 a = m_Path[i], b = m_Path[i + 1];
                float len = Vector3.Distance(a, b);
                float t = len > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, b - a) / (len * len)) : 0f;
                float sq = (a + (b - a) * t - point).sqrMagnitude;
                if (sq < best) { best = sq; bestDist = walked + t * len; }
                walked += len;
            }
            m_Distance = bestDist;
        }
    }
}
