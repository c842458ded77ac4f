/*
 * Makes placeholder rooms that have no scenes and map to a bare GameObject at a given position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = System.Random;
using LordeTo;

namespace ProceduralDungeon
{
    public class EmptyConfiguration : RoomConfiguration
    {
        public override Room CreateRoom(int id, Random random, RoomCategory? desired = null)
        {
            var room = new EmptyRoom(id, this);
            // A non-positive GotoLevel leaves the room's value null.
            if (GotoLevel > 0)
                room.GotoLevel = GotoLevel;
            return room;
        }
    }

    public class EmptyRoom : Room
    {
        public int? GotoLevel { get; set; }

        public override IEnumerable<DoorConfiguration> AvailableDoors { get; protected set; }

        public override IEnumerable<string> SceneNames
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }

        public EmptyRoom(int id, RoomConfiguration cfg)
            : base(id, cfg)
        {
            // Uses the configured doors when there are any; otherwise offers one door for each Dir
            // value, accepting every level.
            var list = new List<DoorConfiguration>();
            if (cfg.Doors != null && cfg.Doors.Length > 0)
            {
                list = cfg.Doors.ToList();
            }
            else
            {
                var dirs = Enum.GetValues(typeof(Door.Dir));
                foreach (Door.Dir dir in dirs)
                {
                    var d = new DoorConfiguration()
                    {
                        Dir = dir,
                        Room = cfg,
                        acceptableLevels = Level.LvTotal,
                    };
                    list.Add(d);
                }
            }

            AvailableDoors = list;
        }

        public override GameObject MapRoom(Queue<LordeTo.Room> rooms, int id, Vector2 position)
        {
            return new GameObject(string.Format("empty_room_{0}", id))
            {
                transform =
                {
                    position = position
                }
            };
        }
    }
}
