// Stand-in for A* Pathfinding's AstarData: the list of graphs the AstarPath object holds.
using System;
using System.Linq;

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public NavGraph AddGraph(Type type)
        {
            var g = (NavGraph)Activator.CreateInstance(type);
            graphs = graphs.Concat(new[] { g }).ToArray();
            return g;
        }

        // The array is compacted, so the game's queries over graphs never meet an empty slot.
        public bool RemoveGraph(NavGraph graph)
        {
            if (!graphs.Contains(graph)) return false;
            graphs = graphs.Where(g => g != graph).ToArray();
            return true;
        }
    }
}
