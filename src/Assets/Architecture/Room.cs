/*
 * Models one dungeon room in layout space: a center `Position`, a `Size` taken from its
 * configuration's grid counts, and at most one door per direction. Layout code moves the room with
 * `Move`, which snaps it to the grid and then calls `PlaceRoom`. `MapRoom` then binds a pooled
 * scene room to it. `FindExit`, `CombineShadowMap`, `AddMiniMap` and `DestroyScene` all work
 * through that binding, so they need `MapRoom` to have run first. Most members are virtual so
 * subclasses can replace the single-scene behaviour. `DoorConfiguration` is the serializable
 * per-door data these rooms and their configurations read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProceduralDungeon {
    // scene中场景房间的抽象
    public class Room : ISeparatible {
        /// <summary>
        /// Keyed by direction, so a room holds at most one door per `Door.Dir`, and `CreateDoor`
        /// skips a second config for a direction already taken.
        /// </summary>
        private readonly Dictionary<Door.Dir, Door> doors;
        private   RoomConfiguration                 config;
        /// <summary>
        /// Assigned by `MapRoom` and cleared by `DestroyScene`; `SceneLoaded`, `SceneRooms`,
        /// `FindExit` and `CombineShadowMap` all read it.
        /// </summary>
        private   LordeTo.Room                       sceneRoom;

        protected GameObject root;

        public int Id { get; private set; }

        // 房间名字，一般等于config.SceneName,对于有唯一性的房间，在config的scenename后加id
        public string Name { get; set; }

        public bool Visited { get; set; }

        // 房间位置是否固定，在passing布局时
        public bool Fixed { get; set; }

        public Vector2 Position { get; set; }
        public Vector2 Size { get; protected set; }

        public RoomCategory Category { get; set; }

        /// <summary>
        /// Unity's `Bounds` takes a center and a full size, so the box spans `Position ± Size/2`.
        /// </summary>
        public Bounds Bounds {
            get { return new Bounds(Position, Size); }
        }

        /// <summary>
        /// Adds `Door.ToVector` of every door's direction into one vector; `RoomSeparator` scales
        /// this and subtracts it from the separation force.
        /// </summary>
        public Vector2 Direction {
            get {
                Vector2 ret = Vector2.zero;
                foreach (var dir in Doors.Select(m => m.Direction)) {
                    var vec = Door.ToVector(dir);
                    ret += vec;
                }

                return ret;
            }
        }

        // 入口门，一般是起始点的门那些
        public Door Entrance { get; set; }

        /// <summary>
        /// `Serialize` ORs this into `Visited`, so a room flagged here is saved as visited.
        /// </summary>
        public bool DontSaveOnEntrance { set; get; }

        /// <summary>
        /// Leaves `config`, `Size` and `Name` unset, so a subclass using it has to supply them, for
        /// example by overriding `Config`.
        /// </summary>
        protected Room(int id) {
            this.Id = id;
            doors   = new Dictionary<Door.Dir, Door>(4);
        }

        public Room(int id, RoomConfiguration cfg) {
            this.Id  = id;
            config   = cfg;
            // Each grid cell is 1.28 units, matching `RoomSeparator`'s default grid size; for
            // example, 10×8 grids give 12.8×10.24.
            Size     = (Vector2)cfg.Grids * 1.28f;
            doors    = new Dictionary<Door.Dir, Door>(4);
            // The id suffix keeps names distinct when one configuration is used by several rooms.
            Name     = $"{config.SceneName}_{id}";
        }

        /// <summary>
        /// Does nothing without an active minimap. A scene room with no minimap texture is logged
        /// and left out, and the rest are still registered.
        /// </summary>
        public void AddMiniMap() {
            if (MiniMap.active == null) {
                return;
            }

            var list = new List<Tuple<LordeTo.Area, Bounds, Texture>>(SceneRooms.Count());
            foreach (var m in SceneRooms) {
                if (m.GetMiniMapTexture(out var b, out var t)) {
                    list.Add(Tuple.Create<LordeTo.Area, Bounds, Texture>(m, b, t));
                }
                else {
                    Debug.LogError($"{m.name} has no Minimap Texture!");
                }
            }

            MiniMap.active.AddRoom(this, list);
        }

        public void SetActive(bool active) {
            // In this class `root` is only assigned by `MapRoom`, so calling this before mapping
            // dereferences null.
            root.SetActive(active);
        }

        public void AddCustomDoors(IEnumerable<DoorConfiguration> doorConfigs, float gridSize) {
            foreach (var item in doorConfigs) {
                float val;
                // Directions ordered up to `Down` are treated as vertical doors and placed along
                // x, so the order of the `Door.Dir` enum matters here. The value is rounded to
                // half a grid: with gridSize 1.28 and x = 2.0, 2.0/1.28·2 = 3.125, which rounds to
                // 3, giving 3·0.64 = 1.92.
                if (item.Dir <= Door.Dir.Down) {
                    // vertical, use x
                    val = Mathf.Round(item.Position.x / gridSize * 2) * gridSize / 2f;
                }
                else   // horizontal use y
                {
                    val = Mathf.Round(item.Position.y / gridSize * 2) * gridSize / 2f;
                }

                CreateDoor(item, val);
            }
        }

        // 移动房间并重新排布场景房间位置
        public void Move(Vector2 delta, float gridSize) {
            var bound = Bounds;
            var min = (Vector2)bound.min + delta;
            min.x = Mathf.Round(min.x / gridSize) * gridSize;
            min.y = Mathf.Round(min.y / gridSize) * gridSize;
            bound.SetMinMax(min, min + Size);
            Position = bound.center;
            // Empty in this class; subclasses use it to reposition their scene rooms.
            PlaceRoom(Position);
        }

        /// <summary>
        /// Unlike `Move`, this neither snaps to the grid nor calls `PlaceRoom`.
        /// </summary>
        public void MoveTo(Vector2 pos) {
            var _ = pos - Position;
            Position = pos;
        }

        public override string ToString() {
            // `D2` pads the id to two digits, so id 7 prints as "Room 07: …".
            return $"Room {Id:D2}: {Name}";
        }

        #region 房间逻辑

        public virtual IEnumerable<Door> Doors => doors.Values;

        // 是否有任意直连房间
        public virtual bool HasDoor(Door.Dir? dir = null) {
            if (dir == null) {
                return doors.Count > 0;
            }

            return doors.ContainsKey(dir.Value);
        }

        /// <summary>
        /// A null or absent direction falls back to the first dictionary value; with no doors,
        /// `First` throws `InvalidOperationException`.
        /// </summary>
        public virtual Door GetDoor(Door.Dir? dir = null) {
            if (dir == null || !doors.ContainsKey(dir.Value)) {
                return doors.Values.First();
            }

            return doors[dir.Value];
        }

        /// <summary>
        /// The door's `SceneName` comes from `cfg.Room`. If that is null the error is logged but
        /// the door is still added, without a scene name.
        /// </summary>
        protected virtual void CreateDoor(DoorConfiguration cfg, float val) {
            if (!doors.ContainsKey(cfg.Dir)) {
                var door = Door.Create(cfg.Dir, this, val);

                door.IsEntrance = cfg.IsEntrance;
                if (cfg.Room != null) {
                    door.SceneName = cfg.Room.SceneName;
                }
                else {
                    Debug.LogError("DoorConfiguration's Room value is missing!");
                }

                doors.Add(cfg.Dir, door);
            }
        }

        /// <summary>
        /// Builds a list each call and follows dictionary enumeration order; returns -1 for a door
        /// not in this room.
        /// </summary>
        public virtual int GetDoorIndex(Door door) {
            return doors.Values.ToList().IndexOf(door);
        }

        /// <summary>
        /// Every door that passes the filter goes under the single key `this`, so the result has
        /// one group, or none if no door passes; a null predicate keeps all doors.
        /// </summary>
        public virtual IEnumerable<IGrouping<Room, Door>> ToGroup(Func<Door, bool> predicate = null) {
            return doors.Values.Where(m => predicate == null || predicate(m)).GroupBy(m => this);
        }

        public bool Isolated { get; set; }

        /// <summary>
        /// Uses Unity's implicit bool on `Object`, which is false both for null and for a destroyed
        /// scene room.
        /// </summary>
        public virtual bool SceneLoaded => sceneRoom;

        public virtual IEnumerable<LordeTo.Room> SceneRooms {
            // A one-element array whose element is null before `MapRoom` or after `DestroyScene`.
            get { return new LordeTo.Room[] { sceneRoom }; }
        }

        public virtual RoomConfiguration Config => config;

        public virtual IEnumerable<string> SceneNames => new[] { Config.SceneName };

        public virtual IEnumerable<DoorConfiguration> AvailableDoors {
            get { return Config.Doors; }
            // The setter is empty, so assignments have no effect in this class.
            protected set { }
        }

        public virtual IEnumerable<RoomCategory> DynamicCategories {
            get { return new[] { Config.Category }; }
            protected set { }
        }

        public virtual void PlaceRoom(Vector2 position) {
        }

        public virtual Graph<RoomConfiguration, DoorConfiguration> Graph => null;

        // 创建唯一场景房间
        public virtual GameObject MapRoom(Queue<LordeTo.Room> rooms, int id, Vector2 position) {
            var go = rooms.Dequeue();
            go.transform.position = position;
            go.Visited            = Visited;
            go.Configuration      = Config;
            if (PlayerHPTest.IsHackEnabled) {
                go.gameObject.AddComponent<EasyTest>();
            }

            // Must be set before the big-room branch, because `FindExit` returns null while
            // `sceneRoom` is null.
            sceneRoom = go;

            // 大房间暂时隐藏出口
            if (config.Big) {
                if (LayoutMgr.Graph.GetEdgesOfVertex(this, out var tuples)) {
                    foreach (var t in tuples) {
                        var exit = FindExit(t.Item1);
                        if (exit) {
                            exit.CreateLockDoor();
                        }
                    }
                }
                else {
                    foreach (var exit in go.Exits) {
                        exit.CreateLockDoor();
                    }
                }
            }

            root = go.gameObject;

            return root;
        }

        public virtual void EnqueueSceneName(Queue<string> queue) {
            queue.Enqueue(Config.SceneName);
        }

        /// <summary>
        /// Fills the scene room's exit list lazily the first time it is empty, then picks the first
        /// exit whose `GetDir` equals the door's direction. If none matches it logs an error and
        /// returns null.
        /// </summary>
        public virtual LordeTo.RoomExit FindExit(Door door) {
            if (sceneRoom == null) {
                return null;
            }

            if (!sceneRoom.Exits.Any()) {
                sceneRoom.FindExits();
            }

            var list = sceneRoom.Exits.Where(m => m.GetDir() == door.Direction);

            if (!list.Any()) {
                Debug.LogError($"failed to find exit: {door.Room.Name}");
            }

            return list.FirstOrDefault();
        }

        public virtual void Log(StringBuilder builder, string prefix) {
            builder.AppendLine($"{prefix}V: Room - {this.Id} - {Config.SceneName}");
        }

        public virtual void RecordOnceOnlyRooms(IList<string> list) {
        }

        public virtual bool TryGetEntrance(out Door.Dir? door) {
            door = null;
            return false;
        }

        /// <summary>
        /// Combines shadow data for all scene rooms first, then clears shadow at the exit of each
        /// given door, and only then draws edge fog and the fire shadow camera. Doors without a
        /// matching exit are skipped.
        /// </summary>
        public void CombineShadowMap(IEnumerable<Door> doors) {
            var scenes = SceneRooms.ToList();
            var data   = ShadowMapCombiner.GetInstance().CombineShadowMap(scenes);

            foreach (var door in doors) {
                var exit = FindExit(door);
                if (exit) {
                    ShadowMapCombiner.GetInstance().ClearExitShadow(exit, ref data);
                }
            }

            ShadowMapCombiner.GetInstance().DrawTileMapEdgeFog(data, scenes);

            ShadowMapCombiner.GetInstance().CreateFireShadowCam(scenes);
        }

        /// <summary>
        /// Reads the instance id before destroying, since `sceneRoom` is nulled right after.
        /// Calling this when nothing is mapped dereferences null.
        /// </summary>
        public int DestroyScene() {
            var id = sceneRoom.GetInstanceID();
            UnityEngine.Object.Destroy(sceneRoom.gameObject);
            sceneRoom = null;
            return id;
        }

        public virtual NodeData Serialize() {
            return new RoomNodeData() {
                Id         = Id,
                ConfigName = config.name,
                Visited    = Visited || DontSaveOnEntrance
            };
        }
        #endregion
    }

    /// <summary>
    /// Serializable so Unity stores these inline in a `RoomConfiguration`'s `Doors` array.
    /// </summary>
    [System.Serializable]
    public class DoorConfiguration : IDoor<RoomConfiguration> {
        public Door.Dir     Dir;
        public Vector2      Position;
        public bool         HasAnchor;
        public Vector2      AnchorPosition;
        public RoomCategory RoomCategory;

        public SeldaVan.UnitCategory UnitCategory;

        /// <summary>
        /// Bit flags, tested against a level by `AcceptLevel`.
        /// </summary>
        public Level acceptableLevels;

        // 强制测试时，这个门在入口处是否锁死
        // 由secondDoorRule 设置
        public bool LockOnEnterance;

        public bool ManualLockDoor;
        // 强制测试时，这个门是否有兔子洞？
        // 由secondDoorRule 设置
        public bool HasRabbitHole;

        /// <summary>
        /// Properties are not serialized by Unity, so these are filled at runtime, for example by
        /// `RoomConfiguration.InitDoors` and `FindDoor`.
        /// </summary>
        public RoomConfiguration Room        { get; set; }   //于此门相连的房间
        public bool              IsEntrance  { get; set; }

        /// <summary>
        /// Copies everything except `Dir`, `Room` and `IsEntrance`. `LockOnEnterance` is ORed, so
        /// once true it stays true across merges.
        /// </summary>
        public void CopyFrom(DoorConfiguration m) {
            Position       = m.Position;
            UnitCategory   = m.UnitCategory;
            RoomCategory   = m.RoomCategory;
            acceptableLevels = m.acceptableLevels;
            HasAnchor      = m.HasAnchor;
            HasRabbitHole  = m.HasRabbitHole;
            AnchorPosition = m.AnchorPosition;
            LockOnEnterance |= m.LockOnEnterance;
            this.ManualLockDoor = m.ManualLockDoor;
        }

        public bool OppositeOf(Door.Dir dir) {
            return Dir == Door.ToOpposite(dir);
        }

        public Vector2 SelfOrAnchorPosition => HasAnchor ? AnchorPosition : Position;

        public bool MatchUnitCategory(SeldaVan.UnitCategory category) {
            // `None` on the door side works as a wildcard that matches any unit category.
            return UnitCategory == category || UnitCategory == SeldaVan.UnitCategory.None;
        }

        public bool AcceptLevel(Level level) {
            // True when the two share any flag bit; an `acceptableLevels` of zero accepts no
            // level.
            return (level & acceptableLevels) != 0;
        }

        public override string ToString() {
            var builder = new StringBuilder();
            // Every enum value overlapping the flags is appended with " | " after it, so a
            // non-empty result ends in that separator.
            foreach (Level l in System.Enum.GetValues(typeof(Level))) {
                if ((l & acceptableLevels) != 0) {
                    builder.Append($"{l} | ");
                }
            }

            return $"{Dir}-{UnitCategory}-{builder}";
        }
    }
}
