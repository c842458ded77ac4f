/*
 * Computes 2D room positions from visited edges. An edge with a null end seeds its room at the
 * origin if that room is not yet placed. A full edge places its unplaced room so that its door
 * meets the placed room's door. An edge whose rooms are both unplaced adds nothing, so visit order
 * decides which rooms get positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralDungeon {
    /// <summary>
    /// Places rooms based on relative distance between doors.
    /// </summary>
    public class BlockPlacer : IVisitor<RoomConfiguration, DoorConfiguration> {

        public Dictionary<RoomConfiguration, Vector2> RoomPositionMap { get; private set; }

        public BlockPlacer() {
            RoomPositionMap = new Dictionary<RoomConfiguration, Vector2>();
        }

        public void VisitEdge(DoorConfiguration d0, DoorConfiguration d1) {
            if(d0 != null && d1 != null) {
                if(RoomPositionMap.ContainsKey(d0.Room) && !RoomPositionMap.ContainsKey(d1.Room)) {
                    AddRoomPosition(d1, d0);
                }
                if(RoomPositionMap.ContainsKey(d1.Room) && !RoomPositionMap.ContainsKey(d0.Room)) {
                    AddRoomPosition(d0, d1);
                }
            } else if(!RoomPositionMap.ContainsKey((d0 ?? d1).Room)) {
                RoomPositionMap.Add((d0 ?? d1).Room, Vector2.zero);
            }
        }

        private void AddRoomPosition(DoorConfiguration target, DoorConfiguration source) {
            // Target position = source room position + source door offset − target door offset;
            // e.g. (10,0) + (4,0) − (−4,0) = (18,0).
            Vector2 pos = RoomPositionMap[source.Room];
            pos += source.SelfOrAnchorPosition;
            pos -= target.SelfOrAnchorPosition;
            RoomPositionMap.Add(target.Room, pos);
        }

        public void VisitVertex(RoomConfiguration vertex) { }
    }
}
