// Stand-in for A* Pathfinding's nearest-node queries: which nodes count (NNConstraint) and the answer
// (NNInfo: the node and the closest point on it).
using UnityEngine;

namespace Pathfinding
{
    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        internal uint area;

        public static NNConstraint Default { get { return new NNConstraint(); } }
        public static NNConstraint None { get { return new NNConstraint { constrainWalkability = false }; } }

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable) return false;
            return area == 0 || node.Area == area;
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;

        internal NNInfo(GraphNode node, Vector3 position) { this.node = node; this.position = position; }
        public Vector3 clampedPosition { get { return position; } }
    }
}
