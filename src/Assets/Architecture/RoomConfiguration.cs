/*
 * Holds a room type as a `ScriptableObject` asset: its scene name, grid size, door configurations
 * and placement flags. `CreateRoom` turns it into a runtime `Room`. `InitDoors`, `FindDoor` and
 * `ToGroup` stamp this configuration onto its doors' `Room` before handing them out. `UpdateDoors`
 * merges a door list into the existing one by direction. The static members keep one process-wide
 * cached list of accomplished scene names, loaded from the current save data on first use and
 * written back by `Save`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeon {
    // rooms in resources foler
    public class RoomConfiguration : ScriptableObject {
        public string   SceneName;
        public Vector2Int Grids; // how large is the room
        public int      Count; // maximum count generated in one dungeon
        public string   Unique; // if it's not empty, then there can only one unit of the same unique
        public RoomCategory       Category;
        public DoorConfiguration[] Doors;

        public bool Big;
        public bool OnceOnly;

        public int GotoLevel;

        public string ExclusiveScene;

        // deprecated
        public virtual string Name {
            get { return SceneName; }
            set { }
        }

        public virtual IEnumerable<DoorConfiguration> AvailableDoors {
            get { return Doors;}
            protected set { }
        }

        /// <summary>
        /// Records this configuration with `BlockRule` before building a plain `Room`.
        /// </summary>
        public virtual Room CreateRoom(int id, System.Random random, RoomCategory? desired = null) {
            BlockRule.RecordCurrentRoom(this);
            return new Room(id, this);
        }

        /// <summary>
        /// Resets every door to point at this configuration with `IsEntrance` false, since doors
        /// may have been left marked by earlier use.
        /// </summary>
        public virtual void InitDoors() {
            foreach (var door in Doors) {
                door.Room       = this;
                door.IsEntrance = false;
            }
        }

        /// <summary>
        /// An empty or null `Doors` is replaced outright. Otherwise null entries are dropped and
        /// each incoming door either updates the existing door with the same `Dir` via `CopyFrom`
        /// or is appended. For example, existing Up and Left merged with Left and Right gives Up,
        /// Left (updated) and Right.
        /// </summary>
        public void UpdateDoors(IEnumerable<DoorConfiguration> doors) {
            if (Doors == null || Doors.Length == 0) {
                Doors = doors.ToArray();
                return;
            }
            else {
                var list = new List<DoorConfiguration>(Doors.Where(m => m != null));
                foreach (var door in doors) {
                    var d = list.Find(m => m.Dir == door.Dir);
                    if (d == null) {
                        list.Add(door);
                        continue;
                    }

                    d.CopyFrom(door);
                }
               
                Doors = list.ToArray();
            }
        }

        /// <summary>
        /// Returns null when no door faces `dir`; a found door gets its `Room` set to this
        /// configuration.
        /// </summary>
        public DoorConfiguration FindDoor(Door.Dir dir) {
            var doorConfig = Doors.FirstOrDefault(m => m.Dir == dir);
            if (doorConfig != null) {
                doorConfig.Room = this;
            }
            return doorConfig;
        }

        public int GetDoorIndex(DoorConfiguration door) {
            return Doors.ToList().IndexOf(door);
        }

        public virtual RoomCategory? ChooseRoomCategory(List<RoomCategory> list, System.Random random) {
            return null;
        }

        public override string ToString() {
            var char1 = Big ? 'B' : 'S';
            return $"{SceneName}, {char1}";
        }

        /// <summary>
        /// Calls `InitDoors` first so every returned door has `Room` set to this and `IsEntrance`
        /// cleared; the accepted doors come back as one group keyed by this configuration.
        /// </summary>
        public IEnumerable<IGrouping<RoomConfiguration, DoorConfiguration>> ToGroup(Level level) {
            InitDoors();
            return Doors.Where(m => m.AcceptLevel(level)).GroupBy(m => this);
        }

        public bool IsAccomplished() {
            return IsAccomplished(SceneName);
        }

        /// <summary>
        /// Shared by every configuration; once filled, the save data is not read again by these
        /// methods.
        /// </summary>
        private static List<string> accomplished;
        
        public static bool IsAccomplished(string sceneName)
        {
            bool ret = false;
            try
            {
                // If the save data has no list, an empty list is created and cached, so later
                // calls keep using it. Any exception leaves the result false.
                var list = accomplished ?? PrefsUtil.CurSaveData.UnlockedNpcRooms ?? new List<string>();
                accomplished = list;
                ret          = list.Contains(sceneName);
            }
            catch (Exception) {
                // ignored
            }

            return ret;
        }

        public static void RemoveAccomplished(string sceneName) {
            try
            {
            
                var list = accomplished ?? PrefsUtil.CurSaveData.UnlockedNpcRooms ?? new List<string>();
                accomplished = list;
                list.Remove(sceneName);
            }
            catch (Exception) {
                // ignored
            }
        }
	
        /// <summary>
        /// Not wrapped in try, and adding a name already present does nothing. Assigning the cached
        /// list into the save data makes both refer to the same list.
        /// </summary>
        public static void Save(string sceneName) {
            var list = accomplished ?? PrefsUtil.CurSaveData.UnlockedNpcRooms ?? new List<string>();
            if (list.Contains(sceneName)) {
                return;
            }

            list.Add(sceneName);
            accomplished = list;
            PrefsUtil.CurSaveData.UnlockedNpcRooms = list;
        }
    }
}
