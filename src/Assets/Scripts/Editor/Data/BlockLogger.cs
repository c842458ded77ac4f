/*
 * Builds a text trace of a graph walk: each vertex visit adds an "n:" line with its scene name,
 * and each edge visit adds a tab-indented "e:" line describing both doors. A null vertex or door
 * prints as OUT. Prefix starts every line, and ToString returns the text gathered so far.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ProceduralDungeon {
    public class BlockLogger : IVisitor<RoomConfiguration, DoorConfiguration> {
        readonly HashSet<RoomConfiguration> visited;
        readonly StringBuilder builder;

        public string Prefix { get; set; } = string.Empty;

        public BlockLogger() {
            this.visited = new HashSet<RoomConfiguration>();
            this.builder = new StringBuilder();
        }

        public void VisitEdge(DoorConfiguration d0, DoorConfiguration d1) {
            // Each door prints as its scene name followed, in parentheses, by unit category,
            // direction and an optional " entrance" marker.
            string door0 = d0 == null ? "OUT" : string.Format("{0} ({1}-{2}{3})", d0.Room.SceneName, d0.UnitCategory, d0.Dir, d0.IsEntrance ? " entrance" : "");
            string door1 = d1 == null ? "OUT" : string.Format("{0} ({1}-{2}{3})", d1.Room.SceneName, d1.UnitCategory, d1.Dir, d1.IsEntrance ? " entrance" : "");
            builder.AppendLine(Prefix + "\te: " + door0 + " -> " + door1);
        }

        public void VisitVertex(RoomConfiguration vertex) {
            this.visited.Add(vertex);
            string sceneName = vertex == null ? "OUT" : vertex.SceneName;
            builder.AppendLine(Prefix + "n: " + sceneName);
        }

        public override string ToString() {
            return builder.ToString();
        }
    }
}
