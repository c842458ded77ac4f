/*
 * Enumerates every way a sequence of rooms can be joined door to door into a graph. LayoutRooms
 * takes the first plan's room and tries its entrance doors, or all its doors if none is an
 * entrance. For each door, AddEdgeToGraph returns one copied graph per compatible door on a room
 * already placed. Each resulting graph then recurses on the remaining plans, and finished graphs
 * collect in Layouts. Subclasses steer the search through SelectCanditateDoors and
 * GetConnectableVertices, and enableOutsideEdge decides whether the first room gets an edge to the
 * outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProceduralDungeon
{
    public abstract class GraphBuilder<R, D> where R : class where D : class, IDoor<R>
    {
        /// <summary>
        /// When true, the first room placed gets an edge whose second door is null, and every door
        /// of the first room is tried instead of just one.
        /// </summary>
        protected bool enableOutsideEdge;
        private readonly List<Graph<R, D>> results;

        public bool Linear { get; set; }

        public IEnumerable<Graph<R, D>> Layouts { get { return results; } }

        protected GraphBuilder()
        {
            results = new List<Graph<R, D>>();
        }

        public void LayoutRooms(List<IGrouping<R, D>> allPlans, Graph<R, D> graph = null, int layer = 0)
        {
            if (allPlans.Count == 0)
            {
                return;
            }
            List<Graph<R, D>> graphlist = new List<Graph<R, D>>();
            // Entrance doors are preferred; with none marked, any door of the room may be the one
            // that connects it.
            IEnumerable<D> currentLayerDoors = allPlans.First().Where(m => m.IsEntrance);
            if (!currentLayerDoors.Any())
            {
                currentLayerDoors = allPlans.First();
            }
            // A room without doors can't be linked, so it is only added as a vertex, and this
            // branch returns without laying out further plans.
            if (!currentLayerDoors.Any())
            {
                if (graph == null)
                {
                    graph = new Graph<R, D>(allPlans.Count);
                }
                graph.Vertices.Add(allPlans.First().Key);
                results.Add(graph);
                return;
            }
            Action<D> action = (door) =>
            {
                var working = graph == null ? new Graph<R, D>(allPlans.Count) : graph;
                var blist = AddEdgeToGraph(working, door);
                graphlist.AddRange(blist);
            };
            // In an empty graph the first room's door choice changes nothing unless an outside
            // edge records it, so one door is enough; trying each door would only yield duplicate
            // layouts.
            if (layer == 0 && !enableOutsideEdge)
            {
                action(currentLayerDoors.First());
            }
            else
            {
                foreach (var door in currentLayerDoors)
                {
                    action(door);
                }
            }
            // The last plan has been placed, so every graph built for it is a finished layout.
            if (allPlans.Count == 1)
            {
                results.AddRange(graphlist);
                return;
            }
            // Each branch recurses on a copy without the placed plan; a branch where
            // AddEdgeToGraph found no match adds nothing to graphlist and so dies out.
            List<IGrouping<R, D>> nextPlans = new List<IGrouping<R, D>>(allPlans);
            nextPlans.Remove(allPlans.First());
            foreach (var item in graphlist)
            {
                LayoutRooms(nextPlans, item, layer + 1);
            }
        }

        protected abstract IEnumerable<D> SelectCanditateDoors(R r, D otherDoor);

        private List<Graph<R, D>> AddEdgeToGraph(Graph<R, D> graph, D door)
        {
            List<Graph<R, D>> result = new List<Graph<R, D>>();
            if (graph.Vertices.Count == 0)
            {
                graph.Vertices.Add(door.Room);
                if (enableOutsideEdge)
                {
                    var exit = new Tuple<D, D>(door, default(D));
                    graph.AddEdgeOfVertex(door.Room, exit);
                }
                result.Add(graph);
                return result;
            }

            var connectableRooms = GetConnectableVertices(graph, door);
            var anotherDoors = connectableRooms.SelectMany(m => SelectCanditateDoors(m, door));

            foreach (var anotherDoor in anotherDoors)
            {
                // A door already used in the graph, or one on the same room, is skipped; each
                // accepted pairing gets its own copy of the graph so sibling branches don't share
                // edges.
                if (!graph.Contains(anotherDoor) && anotherDoor.Room != door.Room)
                {
                    Graph<R, D> ng = new Graph<R, D>(graph);
                    ng.Vertices.Add(door.Room);
                    // Edges are stored from each room's side as (own door, neighbour's door), so
                    // both rooms list the link.
                    ng.AddEdgeOfVertex(door.Room, Tuple.Create(door, anotherDoor));
                    ng.AddEdgeOfVertex(anotherDoor.Room, Tuple.Create(anotherDoor, door));
                    result.Add(ng);
                }
            }
            // An empty list means no placed room had a usable door, which drops this partial
            // layout.
            return result;
        }

        /// <summary>
        /// By default any room already placed can take the new room; subclasses narrow this.
        /// </summary>
        protected virtual IEnumerable<R> GetConnectableVertices(Graph<R, D> graph, D door)
        {
            return graph.Vertices;
        }

        public virtual void LogGraph(Graph<R, D> graph)
        {
        }
    }
}
