/*
 * Turns a planned room graph into instantiated rooms. The constructor parents each positioned room
 * under an inactive root and fills a new graph with the queued rooms in plan order. Edge visits
 * then configure the matching RoomExits. A one-sided edge enables its exit's plan and may mark its
 * room for locking. A two-sided edge unblocks both exits and links them both ways. Lock doors
 * depend on edge order, because roomToLock is set only by earlier one-sided edges.
 */
using LordeTo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeon {
    /// <summary>
    /// Maps room plans and graphs to actual instantiated rooms.
    /// </summary>
    public class BlockRoomMapper : IVisitor<RoomConfiguration, DoorConfiguration> {
        RoomConfiguration roomToLock;

        public GameObject Root { get; private set; }
        public Graph<LordeTo.Room, RoomExit> Graph { get; private set; }

        public BlockRoomMapper(Graph<RoomConfiguration, DoorConfiguration> graph, Queue<LordeTo.Room> rooms, Dictionary<string, Vector2> roomPosMap) {
            Root = new GameObject();
            Root.SetActive(false);
            if(roomPosMap.Count > 0) {
                Vector2 average = Vector2.zero;
                average.x = roomPosMap.Sum(m => m.Value.x);
                average.y = roomPosMap.Sum(m => m.Value.y);
                // The root sits at the mean of all positions; e.g. (0,0) and (10,4) give (5,2).
                Root.transform.position = average / roomPosMap.Count;
            }
            Graph = new Graph<LordeTo.Room, RoomExit>(graph.Vertices.Count);

            //assuming principle: index in vertices == index in rooms
            for(int i = 0; i < graph.Vertices.Count; i++) {
                // One room is dequeued per plan vertex, so the queue must hold at least that many
                // rooms. A room with no position entry is left unparented and keeps its active
                // state.
                LordeTo.Room room = rooms.Dequeue();
                if(roomPosMap.ContainsKey(room.name)) {
                    room.transform.SetParent(Root.transform);
                    room.transform.position = roomPosMap[room.name];
                    room.gameObject.SetActive(true);
                }
                Graph.Vertices.Add(room);
            }
        }

        /// <summary>
        /// Adds a room graph edge.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="d1"></param>
        public void VisitEdge(DoorConfiguration d0, DoorConfiguration d1) {
            // With one end null, only the present door's exit is set up.
            if(d0 == null || d1 == null) {
                DoorConfiguration d = d0 ?? d1;
                RoomExit door = FindDoor(d);
                if(door) {
                    door.EnablePlan();
                    if(d.LockOnEnterance) {
                        door.CreateLockDoor();
                        roomToLock = d.Room;
                    }
                    if(d.ManualLockDoor) {
                        door.Room.AutoLockDoors = false;
                    }
                    door.Config = d;
                }

                return;
            }
            
            RoomExit d0Target = FindDoor(d0);
            RoomExit d1Target = FindDoor(d1);

            if(d0Target && d1Target) {
                // Both exits are unblocked, but only d1Target has its plan enabled here.
                d0Target.Block(false);
                d1Target.Block(false);

                d1Target.EnablePlan();
                d0Target.Config = d0;
                d1Target.Config = d1;

                if(d0.Room == roomToLock) {
                    d0Target.CreateLockDoor();
                }
                if(d1.Room == roomToLock) {
                    d1Target.CreateLockDoor();
                }

                // The edge is stored from both rooms so that each one lists the connection.
                Graph.AddEdgeOfVertex(d0Target.Room, System.Tuple.Create(d0Target, d1Target));
                Graph.AddEdgeOfVertex(d1Target.Room, System.Tuple.Create(d1Target, d0Target));
            }
        }

        /// <summary>
        /// Finds the room exit with misc config.
        /// </summary>
        /// <param name="door"></param>
        /// <returns></returns>
        private RoomExit FindDoor(DoorConfiguration door) {
            // Matches a room's GameObject name to the scene name, then takes the first exit facing
            // the door's direction; returns null if either lookup finds nothing.
            IEnumerable<LordeTo.Room> rs = Graph.Vertices.Where(m => m.name.Equals(door.Room.SceneName));
            if(rs.Any()) {
                IEnumerable<RoomExit> rms = rs.First().Exits.Where(m => m.GetDir() == door.Dir);
                if(rms.Any()) {
                    return rms.First();
                }
            }
            return null;
        }

        public void VisitVertex(RoomConfiguration vertex) {
            // An EasyTest component is added to a big room only while PlayerHPTest.IsHackEnabled
            // is set.
            if (PlayerHPTest.IsHackEnabled && vertex.Big) {
                var room = Graph.Vertices.FirstOrDefault(m => m.name.Equals(vertex.SceneName));
                if (room) {
                    room.gameObject.AddComponent<EasyTest>();
                }
            }
        }
    }
}
