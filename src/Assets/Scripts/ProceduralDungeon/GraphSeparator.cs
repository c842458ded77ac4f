/*
 * Moves a room's on-screen box during separation and drags its linked rooms along with it. Move
 * looks up the Room behind the ISeparatible through roomMap. Rooms found there are pushed by
 * StrengthApplier, which walks the layout graph outward from that room and halves the push at each
 * step. Anything not in the map falls back to the base movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeon
{
    public class GraphSeparator : RoomSeparator<ISeparatible>
    {
        private Graph<Room, Door> graph;
        private IDictionary<Room, RoomGUI> roomMap;
        public GraphSeparator(Graph<Room, Door> graph, IDictionary<Room, RoomGUI> roomMap) : base(1, 1.28f)
        {
            this.graph = graph;
            this.roomMap = roomMap;
        }

        protected override void Move(ISeparatible room, Vector2 delta)
        {
            // Matching is by value in roomMap, so this scans every entry.
            var pairs = roomMap.Where(m => m.Value.Equals(room));
            if (!pairs.Any())
            {
                base.Move(room, delta);
                return;
            }
            var first = pairs.First();
            StrengthApplier applier = new StrengthApplier(roomMap, graph, first.Key);
            // Two layers: the room moves by the whole delta and its direct neighbours by half,
            // e.g. a delta of (4,0) moves neighbours by (2,0).
            applier.Apply(delta, 2);
        }

        private class StrengthApplier
        {
            private Graph<Room, Door> graph;
            private IDictionary<Room, RoomGUI> roomMap;
            private Queue<Room> pending;
            private HashSet<Room> applied;
            public StrengthApplier(IDictionary<Room, RoomGUI> map, Graph<Room, Door> graph, Room r)
            {
                roomMap = map;
                this.graph = graph;
                pending = new Queue<Room>();
                applied = new HashSet<Room>();
                pending.Enqueue(r);
            }

            /// <summary>
            /// Each call handles one ring of rooms from pending and queues the next ring for the
            /// recursive call at half the strength. It stops when layers reaches zero or no room is
            /// queued.
            /// </summary>
            public void Apply(Vector2 strength, int layers)
            {
                if (layers <= 0)
                {
                    return;
                }
                var arr = pending.ToArray();
                pending.Clear();
                foreach (var item in arr)
                {
                    // Rooms without a RoomGUI are neither moved nor expanded from.
                    if (roomMap.ContainsKey(item))
                    {
                        roomMap[item].Position += strength;
                        applied.Add(item);
                        IList<Tuple<Door, Door>> list;
                        // On the last layer no neighbours are queued, so the push never reaches
                        // further than layers steps from the start room.
                        if (layers == 1 || !graph.GetEdgesOfVertex(item, out list) || list.Count == 0)
                        {
                            continue;
                        }
                        foreach (var t in list)
                        {
                            // Outside edges have a null second door and lead to no room.
                            if (t.Item2 == null)
                                continue;
                            if (t.Item2.Room == null)
                                continue;
                            if (!applied.Contains(t.Item2.Room))
                            {
                                pending.Enqueue(t.Item2.Room);
                            }
                        }
                    }
                }
                if (pending.Count > 0)
                {
                    Apply(strength * 0.5f, layers - 1);
                }
            }
        }
    }
}
