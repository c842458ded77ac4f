// Stand-in for A* Pathfinding's PathProcessor.GraphUpdateLock, a handle that pauses graph updates until released.
namespace Pathfinding
{
    public class PathProcessor
    {
        public struct GraphUpdateLock
        {
            public void Release() { }
        }
    }
}
