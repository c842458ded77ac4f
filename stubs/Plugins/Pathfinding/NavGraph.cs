// Stand-in for A* Pathfinding's NavGraph, the base of the graphs AstarPath holds.
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
        public string name;

        public NNInfo GetNearest(Vector3 position) { return GetNearest(position, NNConstraint.None); }
        public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);
        internal abstract void ScanInternal();
        internal abstract void UpdateArea(Bounds bounds);
        internal abstract System.Collections.Generic.IEnumerable<GraphNode> Nodes { get; }
    }
}
