// Stand-in for A* Pathfinding's GraphNode: a cell of a grid graph with its position, walkability and
// penalty; Area numbers the connected walkable regions found by the last scan.
namespace Pathfinding
{
    public class GraphNode
    {
        internal GraphNode(GridGraph graph, int x, int z) { Graph = graph; X = x; Z = z; }
        internal readonly GridGraph Graph;
        internal readonly int X, Z;
        internal uint Area;

        public Int3 position { get; internal set; }
        public bool Walkable { get; set; }
        public uint Penalty { get; set; }
    }
}
