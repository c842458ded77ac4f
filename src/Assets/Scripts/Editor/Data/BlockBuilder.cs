using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProceduralDungeon {
    using REdge = Tuple<DoorConfiguration, DoorConfiguration>;

    /// <summary>
    /// Creates blocks.
    /// </summary>
    public class BlockBuilder : GraphBuilder<RoomConfiguration, DoorConfiguration> {

        /// <summary>
        /// Outside edges are allowed; LogGraph prints an edge with a null second door as Nil.
        /// </summary>
        public BlockBuilder() {
            this.enableOutsideEdge = true;
        }

        /// <summary>
        /// Prints the room graph in console.
        /// </summary>
        /// <param name="graph">Graph to print.</param>
        /// <param name="builder">Builder to hold the text.</param>
        public void LogGraph(Graph<RoomConfiguration, DoorConfiguration> graph, StringBuilder builder) {
            foreach(RoomConfiguration room in graph.Vertices) {
                builder.Append(room.SceneName + ": ");
                IList<REdge> edges;
                // A room with no edge list still gets its own line, so every vertex is printed
                // once.
                if(!graph.GetEdgesOfVertex(room, out edges)) {
                    builder.AppendLine();
                    continue;
                }
                foreach(Tuple<DoorConfiguration, DoorConfiguration> edge in edges) {
                    string node = edge.Item2 == null ? "Nil" : edge.Item2.Room.SceneName;
                    builder.Append(string.Format("{0} -> [{1}], ", edge.Item1.Dir, node));
                }
                builder.AppendLine();
            }
        }

        public override void LogGraph(Graph<RoomConfiguration, DoorConfiguration> graph) {
            StringBuilder builder = new StringBuilder();
            this.LogGraph(graph, builder);
            Debug.Log(builder);
        }

        /// <summary>
        /// Filters the vertices that this builder can use to enlarge the graph.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="door"></param>
        /// <returns></returns>
        protected override IEnumerable<RoomConfiguration> GetConnectableVertices(Graph<RoomConfiguration, DoorConfiguration> graph, DoorConfiguration door) {
            IEnumerable<RoomConfiguration> config = graph.Vertices;
            // In linear mode only the last vertex is offered, so the graph grows as a chain; with
            // 4 vertices Skip(3) keeps the fourth.
            if(Linear && config.Count() > 1)
                config = config.Skip(config.Count() - 1);
            return config;
        }

        /// <summary>
        /// Filters the doors this builder can connect.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="otherDoor"></param>
        /// <returns></returns>
        protected override IEnumerable<DoorConfiguration> SelectCanditateDoors(RoomConfiguration r, DoorConfiguration otherDoor) {
            // A room without doors logs an error and yields no candidates instead of throwing.
            if(r.Doors == null) {
                Debug.LogError("No doors in " + r.SceneName);
                return Enumerable.Empty<DoorConfiguration>();
            }
            // Only doors for which OppositeOf(otherDoor.Dir) holds can pair with otherDoor.
            return r.Doors.Where(d => d.OppositeOf(otherDoor.Dir));
        }
    }
}
