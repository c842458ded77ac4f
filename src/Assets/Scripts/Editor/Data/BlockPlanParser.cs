/*
 * Rebuilds a room graph from plan text shaped like BlockBuilder.LogGraph output. Named rooms
 * become vertices in list order, and names with no matching configuration are skipped. Each regex
 * match reads "dir -> [other], ", optionally preceded by "room: ", which switches the current
 * source room for the bare entries that follow. Each match adds an edge on the current room that
 * pairs its door in that direction with the other room's opposite door, or with null when the
 * other name, such as Nil, matches no room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProceduralDungeon {
    /// <summary>
    /// Parses room graph string into graph.
    /// </summary>
    public class BlockPlanParser {
        public IEnumerable<RoomConfiguration> Rooms;

        public BlockPlanParser(IEnumerable<RoomConfiguration> rooms) {
            this.Rooms = rooms;
        }

        public Graph<RoomConfiguration, DoorConfiguration> Parse(List<string> rooms, string plan) {

            Graph<RoomConfiguration, DoorConfiguration> graph = new Graph<RoomConfiguration, DoorConfiguration>(rooms.Count);
            foreach(string room in rooms) {
                RoomConfiguration config = FindRoom(room);
                if(config != null) {
                    graph.Vertices.Add(config);
                }
            }

            string tupleString = @"\[(?<other>[a-z0-9_\.-]+)\]";
            string tuple = @"[a-z0-9_\.-]";
            Regex r = new Regex($"(?<room>{tuple}+): (?<dir>[a-z]+) -> {tupleString},\\s*|(?<dir>[a-z]+) -> {tupleString},\\s*", RegexOptions.IgnoreCase);
            RoomConfiguration currRoom = null;
            DoorConfiguration d0 = null, d1;
            foreach(Match m in r.Matches(plan)) {
                string dir = m.Groups["dir"].Value;
                string srcRoom = m.Groups["room"].Value;
                string dstRoom = m.Groups["other"].Value;

                Door.Dir dd;
                // If parsing fails, dd holds the enum's default value.
                Enum.TryParse(dir, out dd);

                if(!string.IsNullOrEmpty(srcRoom)) {
                    currRoom = FindRoom(srcRoom);
                }

                if(currRoom != null) {
                    // If the current room is unknown, d0 keeps the door from the previous match.
                    d0 = currRoom.FindDoor(dd);
                }

                RoomConfiguration otherRoom = FindRoom(dstRoom);

                if(otherRoom != null) {
                    d1 = otherRoom.FindDoor(Door.ToOpposite(dd));
                } else {
                    d1 = null;
                }

                graph.AddEdgeOfVertex(currRoom, Tuple.Create(d0, d1));
            }
            return graph;
        }

        /// <summary>
        /// Finds room configuration with scene name.
        /// </summary>
        /// <param name="sceneName"></param>
        /// <returns></returns>
        private RoomConfiguration FindRoom(string sceneName) {
            // Returns null when Rooms is null or when no scene name matches exactly.
            return (this.Rooms?.Where(m => m.SceneName.Equals(sceneName))).FirstOrDefault();
        }

    }
}
