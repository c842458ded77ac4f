/*
 * Specializes the layout search for rooms and doors. Doors connect only to doors facing the
 * opposite way, and the rooms a new room may attach to depend on its category and on Linear.
 * IsLinear checks a finished graph by finding the shortest path from the first room to a teleport
 * room and testing whether that path passes every Block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProceduralDungeon
{
    public class LayoutBuilder : GraphBuilder<Room, Door>
    {
        private bool skipFirstVertex;
        public LayoutBuilder(bool skipFirst)
        {
            skipFirstVertex = skipFirst;
            // With skipFirst, the first room is neither an attach point nor given an outside edge;
            // without it, the first room is both.
            enableOutsideEdge = !skipFirst;
        }

        protected override IEnumerable<Door> SelectCanditateDoors(Room r, Door otherDoor)
        {
            return r.Doors.Where(d => d.OppositeOf(otherDoor.Direction));
        }

        protected override IEnumerable<Room> GetConnectableVertices(Graph<Room, Door> graph, Door door)
        {
            var category = door.Room.Config.Category;
            IEnumerable<Room> vertices = graph.Vertices;
            // With at most one room placed there is nothing to narrow, so even a skipped first
            // room is returned.
            if (vertices.Count() <= 1)
            {
                return vertices;
            }
            if (skipFirstVertex)
            {
                vertices = vertices.Skip(1);
            }
            if (!Linear && category == RoomCategory.Teleport)
            {
                // A teleport room attaches by traversal order reversed, so rooms the sequencer
                // reaches last come first; the first-room skip is applied again because the list
                // was replaced.
                var traverser = new LayoutSequencer();
                graph.Traverse(traverser, true, false);
                vertices = traverser.Rooms;
                if (skipFirstVertex)
                {
                    vertices = vertices.Skip(1);
                }
                vertices = vertices.Reverse();
            }
            // Event and teleport rooms never take further rooms.
            vertices = vertices.Where(m => m.Config.Category != RoomCategory.Event && m.Config.Category != RoomCategory.Teleport);
            if (Linear && category != RoomCategory.Event)
            {
                // Linear mode keeps only the last eligible room in Vertices order, e.g. [A, B, C]
                // gives Skip(2) = [C], so rooms form a chain; event rooms may still attach to any
                // eligible room.
                return vertices.Skip(vertices.Count() - 1);
            }
            return vertices;
        }

        public static bool IsLinear(Graph<Room, Door> graph)
        {
            bool result = false;
            var teleportPath = FindPath(graph, RoomCategory.Teleport);
            if (teleportPath != null)
            {
                Func<Room, bool> func = (Room room) => { return room is Block; };
                // True only when every Block lies on that path, e.g. Blocks A, B and C all on the
                // route to the teleport room.
                result = teleportPath.Count(func) == graph.Vertices.Count(func);
            }
            return result;
        }

        /// <summary>
        /// 广度优先搜索（BFS）
        /// </summary>
        private static List<Room> FindPath(Graph<Room, Door> graph, RoomCategory category)
        {
            // Queues whole paths from Vertices[0], so the first path ending in a room of the
            // category has the fewest steps. Outside edges and rooms already on the path are
            // skipped to avoid loops, and null means no such room is reachable.
            if (graph.Vertices.Count == 0)
            {
                return null;
            }            
            Room origin = graph.Vertices[0];
            Queue<List<Room>> waitlist = new Queue<List<Room>>();
            waitlist.Enqueue(new List<Room>(graph.Vertices.Count) { origin });
            while (waitlist.Count > 0)
            {
                List<Room> rooms = waitlist.Dequeue();
                Room last = rooms.Last();
                
                if (last.Category == category)
                {
                    return rooms;
                }

                IList<Tuple<Door, Door>> list;
                if (graph.GetEdgesOfVertex(last, out list))
                {
                    foreach (var tp in list)
                    {
                        if (tp.Item2 == null || rooms.Contains(tp.Item2.Room))
                        {
                            continue;
                        }
                        List<Room> sublist = new List<Room>(rooms.Capacity);
                        sublist.AddRange(rooms);
                        sublist.Add(tp.Item2.Room);
                        waitlist.Enqueue(sublist);
                    }
                }
            }
            return null;
        }
    }
}
