// Stand-in for A* Pathfinding's Path and ABPath: a request from a start to an end point, answered with
// the nodes crossed (path) and their positions (vectorPath). The start snaps to the nearest walkable
// node and the end to the nearest walkable node reachable from it, as A* does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        readonly HashSet<object> m_Claims = new HashSet<object>();
        internal OnPathDelegate callback;
        internal bool done, canceled;

        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error { get; private set; }
        public string errorLog { get; private set; } = "";

        public void Claim(object o) { m_Claims.Add(o); }
        /// <summary>
        /// The silent argument is ignored and releasing only drops the claim, whereas in A*
        /// Pathfinding the path also returns to its pool once no claims remain, and silent only
        /// stops the error logged when o held no claim.
        /// </summary>
        public void Release(object o, bool silent = false) { m_Claims.Remove(o); }

        public IEnumerator WaitForPath()
        {
            while (!done) yield return null;
        }

        internal void Fail(string message) { error = true; errorLog = message; }
        internal virtual void Calculate(AstarPath astar) { }
        internal void Return()
        {
            done = true;
            if (!canceled) callback?.Invoke(this);
        }
    }

    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        internal Vector3 originalEndPoint, startPoint, endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { originalStartPoint = start, originalEndPoint = end, callback = callback };
        }

        internal override void Calculate(AstarPath astar)
        {
            if (canceled) return;
            if (astar == null) { Fail("No AstarPath object in the scene"); return; }
            var start = astar.GetNearest(originalStartPoint, NNConstraint.Default);
            if (start.node == null) { Fail("Couldn't find a node close to the start point"); return; }
            var end = astar.GetNearest(originalEndPoint, new NNConstraint { area = start.node.Area });
            if (end.node == null) { Fail("Couldn't find a node close to the end point"); return; }
            var nodes = start.node.Graph.Search(start.node, end.node);
            if (nodes == null) { Fail("Searched all reachable nodes, but could not find target"); return; }
            startPoint = start.position;
            endPoint = end.position;
            path = nodes;
            vectorPath = nodes.Select(n => (Vector3)n.position).ToList();
        }
    }
}
