// Stand-in for A* Pathfinding's Seeker: starts path requests for its object (a new request cancels the
// pending one), applies the start/end modifier and calls pathCallback with the result.
using System;
using UnityEngine;

namespace Pathfinding
{
    [Serializable]
    public class StartEndModifier
    {
        /// <summary>
        /// A* Pathfinding also has Interpolate (2) and NodeConnection (4), which this stub leaves
        /// out.
        /// </summary>
        public enum Exactness { SnapToNode = 0, Original = 1, ClosestOnNode = 3 }

        public bool addPoints;
        public Exactness exactStartPoint = Exactness.ClosestOnNode;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;

        internal void Apply(ABPath p)
        {
            if (p.error || p.vectorPath.Count == 0) return;
            var vp = p.vectorPath;
            Vector3 start = Pick(exactStartPoint, p.originalStartPoint, p.startPoint, vp[0]);
            Vector3 end = Pick(exactEndPoint, p.originalEndPoint, p.endPoint, vp[vp.Count - 1]);
            if (addPoints) { vp.Insert(0, start); vp.Add(end); }
            else if (vp.Count == 1) { vp[0] = start; vp.Add(end); }
            else { vp[0] = start; vp[vp.Count - 1] = end; }
        }

        static Vector3 Pick(Exactness e, Vector3 original, Vector3 closest, Vector3 node)
        {
            return e == Exactness.Original ? original : e == Exactness.ClosestOnNode ? closest : node;
        }
    }

    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        public StartEndModifier startEndModifier = new StartEndModifier();
        Path m_Pending;

        public Path StartPath(Vector3 start, Vector3 end)
        {
            if (m_Pending != null && !m_Pending.done) m_Pending.canceled = true;
            ABPath p = null;
            p = ABPath.Construct(start, end, _ =>
            {
                if (this == null) return;
                startEndModifier.Apply(p);
                pathCallback?.Invoke(p);
            });
            m_Pending = p;
            AstarPath.StartPath(p);
            return p;
        }
    }
}
