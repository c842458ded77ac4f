/*
 * Builds one composite room out of several room configurations joined as a graph, and tracks where
 * each member room sits and which doors stay open. At runtime, FindRoomsByPlan asks BlockRule for
 * a room selection and BlockBuilder for candidate layouts. It filters them with CheckPlan and
 * hands one random survivor to SetGraph, which places rooms, collects free doors and sizes the
 * block. PlaceRoom then offsets the positions, and MapRoom instantiates scenes into sceneGraph,
 * which FindExit, SceneLoaded, SceneRooms and Serialize read afterwards. FindAllPlans is a
 * separate batch path that enumerates every room combination per level and emits SQL rows
 * describing each valid layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MoonSharp.Interpreter;
using LordeTo;
using SeldaVan;
using UnityEngine;

namespace ProceduralDungeon {

    public class Block : Room {
        /// <summary>
        /// Same list as layout.Vertices once SetGraph has run; null before that, which SceneNames
        /// treats as having no scenes.
        /// </summary>
        private IList<RoomConfiguration> sortedRooms;
        /// <summary>
        /// Positions relative to the block's lower-left room as computed by BlockPlacer, later
        /// shifted by PlaceRoom and used by FindDoors and MapRoom.
        /// </summary>
        private IDictionary<RoomConfiguration, Vector2> roomPositionMap;
        private HybridConfiguration config;
        private Graph<RoomConfiguration, DoorConfiguration> layout;
        /// <summary>
        /// Last selection made by FindRoomsByPlan, kept only so CheckPlan can print it when a
        /// layout fails.
        /// </summary>
        private List<IGrouping<RoomConfiguration, DoorConfiguration>> dbgPlans;
        /// <summary>
        /// Instantiated scene graph built by MapRoom; null until then, which is what SceneLoaded
        /// reports.
        /// </summary>
        private Graph<LordeTo.Room, RoomExit> sceneGraph;
        /// <summary>
        /// Name is the lower-cased type name plus id, so id 3 gives "block_3".
        /// </summary>
        public Block(int id, HybridConfiguration cfg) : base(id) {
            config = cfg;
            doors = new Dictionary<Door.Dir, List<Door>>();
            Name = string.Format("{0}_{1}", typeof(Block).Name.ToLower(), id);
        }

        public override RoomConfiguration Config {
            get { return config; }
        }  

        public override IEnumerable<string> SceneNames {
            get { return sortedRooms != null ? sortedRooms.Select(m => m.SceneName).Distinct() : Enumerable.Empty<string>(); }
        }

        public override IEnumerable<DoorConfiguration> AvailableDoors { get; protected set; }

        public override IEnumerable<RoomCategory> DynamicCategories { get; protected set; }
        public override Graph<RoomConfiguration, DoorConfiguration> Graph {
            get { return layout; }
        }

        /// <summary>
        /// Read by position in MapRoom: the n-th value sets Visited on the n-th vertex of the scene
        /// graph.
        /// </summary>
        public IEnumerable<bool> VisitedState { get; set; }
        /// <summary>
        /// roomCount is clamped to the configured rooms, so asking for 5 with 3 rooms selects 3. If
        /// no layout passes CheckPlan, nothing is set and the block keeps its previous graph, or
        /// none.
        /// </summary>
        public void FindRoomsByPlan(System.Random random, int roomCount, RoomCategory? category) {
            var actual = Mathf.Min(config.Rooms.Length, roomCount);
            var plans = BlockRule.SelectRooms(config.Rooms, random, actual, category);
            dbgPlans = plans;
            var builder = new BlockBuilder();
            builder.LayoutRooms(plans);
            var candidates = builder.Layouts.Where(CheckPlan);
            if (candidates.Any()) {
                var chosen = candidates.TakeRandom(random, 1).First();
                var collector = new BlockDoorCollector();
                chosen.Traverse(collector, false, true, null);
                // Recomputed for the chosen layout because CheckPlan overwrites DynamicCategories
                // with whichever candidate it checked last.
                DynamicCategories = collector.PrimaryDoors.Select(m => m.RoomCategory).Where(m => m != RoomCategory.None).ToArray();
                SetGraph(chosen);
            }
        }

        /// <summary>
        /// Order matters: FindDoors reads both layout and the position map, so placement must run
        /// first.
        /// </summary>
        public void SetGraph(Graph<RoomConfiguration, DoorConfiguration> graph) {
            layout = graph;
            sortedRooms = layout.Vertices;
            var placer = new BlockPlacer();
            layout.Traverse(placer, false, true, null);
            roomPositionMap = placer.RoomPositionMap;
            // 因为每个layout里的room位置是相对的，需要一个放置遍历器走一遍图，来计算出这些相对位置（相对最左下角的block room）
            FindDoors();
            // Width and height are plain sums over all rooms, not the layout's bounding box; rooms
            // of 2x1 and 3x2 grids give (5, 3) * 1.28 = (6.4, 3.84).
            int width = layout.Vertices.Sum(m => m.Grids.x), height = layout.Vertices.Sum(m => m.Grids.y);
            Size = new Vector2(width, height) * 1.28f;
        }

        /// <summary>
        /// Batch path: for every level, writes drop, create and insert statements into one buffer.
        /// It saves them as config.name + ".txt" next to the Assets folder, and runs them through
        /// DbUtil.active when one is set.
        /// </summary>
        public void FindAllPlans(IEnumerable<Level> levels, int maxRoomInBlock, int minRoomInBlock = 1, bool linear = false) {
            var sb = new StringBuilder();
            var roomCombinations = GetRoomCombinations(minRoomInBlock, maxRoomInBlock);

            foreach (var level in levels) {
                FindPlansOfLevel(sb, level, roomCombinations, linear);
            }

            var file = File.CreateText("Assets/../" + config.name + ".txt");
            file.Write(sb);
            file.Close();
            DbUtil.active?.Execute(sb.ToString());
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Concatenates the combinations for each size from min to max inclusive; min greater than
        /// max yields an empty list.
        /// </summary>
        private IEnumerable<List<RoomConfiguration>> GetRoomCombinations(int min, int max) {
            var all = new List<List<RoomConfiguration>>();
            for (var i = min; i <= max; i++) {
                var comb = BlockRule.SelectAllRooms(config.Rooms, 1, i);
                all.AddRange(comb);
            }
            return all;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. "a'b" becomes
        /// "a''b"; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value) {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        private void FindPlansOfLevel(StringBuilder sql, Level level, IEnumerable<List<RoomConfiguration>> allRooms, bool linear = false) {
            var tableName = EscapeSql(config.name + "_" + level);
            // Dropping first lets a rerun replace the table instead of failing on create.
            sql.AppendLine("drop table '" + tableName + "';");
            sql.AppendLine("create table '" + tableName + "' ('room1' text, 'room2' text, 'room3' text, 'category' text, 'graph' text);");

            foreach (var roomList in allRooms) {
                // Expands each room into its door groups for this level and drops rooms with no
                // door for it.
                var groups = roomList
                    .SelectMany(m => m.ToGroup(level))
                    .Where(m => m.Any()).ToList();
                var builder = new BlockBuilder {Linear = linear};
                builder.LayoutRooms(groups);
                var sbLog = new StringBuilder();
                sbLog.AppendLine();
                var layouts = new List<Graph<RoomConfiguration, DoorConfiguration>>(builder.Layouts.Count());
                foreach (var layout in builder.Layouts) {
                    // A layout with fewer vertices than selected rooms has lost a room, so it is
                    // rejected like one with an isolated vertex.
                    if (layout.Vertices.Count < roomList.Count || layout.HasIsolatedVertex()) {
                        // 有隔绝子图的布局就不要了
                        continue;
                    }
                    var collector = new BlockDoorCollector();
                    layout.Traverse(collector, false, true, null);
                    // Layouts whose primary doors mix unit categories are not recorded.
                    if (!BlockRule.SameUnitCategory(collector.PrimaryDoors)) {
                        continue;
                    }
                    layouts.Add(layout);
                    builder.LogGraph(layout, sbLog);
                    sbLog.AppendLine();
                }

                // 每组至少需要有一个生成的组合
                if (layouts.Count > 0) {
                    // Every surviving layout gets its own row; the log buffer is cleared so each
                    // row's graph column holds just that layout.
                    foreach (var layout in layouts) {
                        sbLog.Clear();
                        builder.LogGraph(layout, sbLog);
                        var collector = new BlockDoorCollector();
                        layout.Traverse(collector, false, true, null);
                        RecordRooms(sql, tableName, layout.Vertices, collector.Category, sbLog.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Column list grows with the room count, e.g. two rooms give ('room1', 'room2',
        /// 'category', 'graph') followed by two scene names, the category and the trimmed graph
        /// text.
        /// </summary>
        private void RecordRooms(StringBuilder builder, string tableName, IList<RoomConfiguration> rooms, RoomCategory category, string graph) {
            builder.Append("insert into '" + tableName + "' (");
            for (var i = 0; i < rooms.Count; i++) {
                builder.Append(string.Format("'room{0}', ", i + 1));
            }
            builder.Append("'category', 'graph')" +
                           "\nvalues (");

            for (var i = 0; i < rooms.Count; i++) {
                builder.Append("'" + EscapeSql(rooms[i].SceneName) + "', ");
            }

            builder.AppendLine(string.Format("'{0}', '{1}');", category, EscapeSql(graph.Trim())));
        }

        /// <summary>
        /// Returns the text only when it builds its own buffer; with a caller's buffer it appends
        /// there and returns an empty string.
        /// </summary>
        private string LogRooms(List<RoomConfiguration> list, StringBuilder builder = null) {
            var sb = builder == null ? new StringBuilder() : builder;
            foreach (var item in list) {
                sb.Append(item.SceneName + ", ");
            }
            return builder != null ? string.Empty : sb.ToString();
        }

        /// <summary>
        /// Numbers each combination from 1, one per line.
        /// </summary>
        private void LogRooms(List<List<RoomConfiguration>> combinations) {
            var index = 0;
            var sb = new StringBuilder();
            foreach (var list in combinations) {
                sb.Append(string.Format("{0}: ", ++index));
                LogRooms(list, sb);
                sb.AppendLine();
            }
            Debug.Log("All rooms: \n" + sb);
        }

        private void LogPlans(List<IGrouping<RoomConfiguration, DoorConfiguration>> list) {
            var sb = new StringBuilder();
            foreach (var item in list) {
                sb.AppendLine(item.Key.SceneName + ": ");
                foreach (var door in item) {
                    sb.AppendLine(string.Format("\t{0} - {1}", door.Dir, door.UnitCategory));
                }
            }
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Builds each room's bounds from its placed center and grid size. The first vertex
        /// contributes only its outward entrance door; every other room contributes doors not used
        /// by an edge and not facing into another room.
        /// </summary>
        private void FindDoors() {
            Dictionary<RoomConfiguration, Bounds> roomBoundsMap = roomPositionMap.ToDictionary(m => m.Key,
                m => new Bounds(m.Value, new Vector3(m.Key.Grids.x, m.Key.Grids.y, 1)));
            List<DoorConfiguration> doors = new List<DoorConfiguration>(layout.Vertices.Count * 4);
            // 特化第一个房间为入口（暂时）
            if (layout.GetEdgesOfVertex(layout.Vertices.First(), out var transitions)) {
                // An edge with one null side is a door leading out of the block rather than to
                // another member room.
                var entrances = transitions.Where(m => m.Item1 == null || m.Item2 == null);
                if (entrances.Any()) {
                    var entrance = entrances.First();
                    doors.Add(entrance.Item1 ?? entrance.Item2);
                    // The list holds only the entrance at this point, so only that door is
                    // flagged.
                    foreach (var door in doors) {
                        door.IsEntrance = true;
                    }
                }
            }
            // The first room is skipped because its door was already handled as the entrance.
            foreach (var room in layout.Vertices.Skip(1)) {
                if (layout.GetEdgesOfVertex(room, out transitions)) {
                    var unassigned = transitions.Select(m => m.Item1);
                    // 找到当前遍历到的房间中没有被占用的门（Item1对应当前room，Item2对应其他room）
                    var candidates = room.Doors.Except(unassigned);
                    // 过滤掉会导致其他房间的门可用性
                    doors.AddRange(candidates.Where(m => !IsDoorBlocked(m, roomBoundsMap)));
                }
            }
            AvailableDoors = doors;
        }

        /// <summary>
        /// Casts a ray from the door's position, offset from its room's center, along the door
        /// direction. The door counts as blocked if the ray meets any other room's bounds. A room
        /// absent from the map yields a default Bounds at the origin.
        /// </summary>
        private static bool IsDoorBlocked(DoorConfiguration door, Dictionary<RoomConfiguration, Bounds> roomBounds) {
            roomBounds.TryGetValue(door.Room, out var doorRoomBound);
            var origin = doorRoomBound.center + (Vector3)door.SelfOrAnchorPosition;
            var ray = new Ray(origin, Door.ToVector(door.Dir));
            return roomBounds
                .Where(m => m.Key != door.Room)
                .Select(m => m.Value)
                .Any(m => m.IntersectRay(ray));
        }

        /// <summary>
        /// Checks run in order and the first failure sets the reason: a Big room's plan already
        /// used, a door missing the required level, more than one unit category, then more than one
        /// chest, event or relics category. One chest plus one event gives 2 and fails. Side
        /// effect: DynamicCategories is left set from this graph.
        /// </summary>
        public bool CheckPlan(Graph<RoomConfiguration, DoorConfiguration> graph) {
            var reason = string.Empty;
            var collector = new BlockDoorCollector();
            graph.Traverse(collector, false, true, null);
            var primaryDoors = collector.PrimaryDoors;
            DynamicCategories = primaryDoors.Select(m => m.RoomCategory).Where(m => m != RoomCategory.None).ToArray();
            if (primaryDoors.Any(m => m.Room.Big && BlockRule.PlanAlreadyUsed(m))) {
                reason = "plan already used";
            } else {
                var badDoors = primaryDoors.Where(m => !BlockRule.HasRequiredLevel(m));
                if (badDoors.Any()) {
                    var door = badDoors.First();
                    reason = string.Format("failed to meet level {0}: {1} - {2} - {3}",
                        LayoutMgr.Config.LevelIndex, door.Room.SceneName, door.Dir, door.acceptableLevels);
                } else {
                    var unitCategories = primaryDoors.Select(m => m.UnitCategory).Where(m => m != UnitCategory.None)
                        .Distinct();
                    // None is excluded before counting, so A, None, A is one category and passes.
                    if (unitCategories.Count() > 1) {
                        reason = "multiple unit: ";
                        foreach (var category in unitCategories) {
                            reason += string.Format("{0} ", category);
                        }
                    } else {
                        var chestCount = DynamicCategories.Count(m => m == RoomCategory.Chest);
                        var eventCount = DynamicCategories.Count(m => m == RoomCategory.Event);
                        var relicsCount = DynamicCategories.Count(m => m == RoomCategory.Relics);
                        if (relicsCount + chestCount + eventCount > 1) {
                            reason = string.Format("dynamic category: chest = {0}, event = {1}, relics = {2}", chestCount,
                                eventCount, relicsCount);
                        } else {
                            return true;
                        }
                    }
                }
            }
            // Failures are logged with the full graph and the selection that produced it, and
            // BlockRule.AssertUnitCategory is run on that selection before returning false.
            var logger = new BlockLogger();
            graph.Traverse(logger, true, true, null);
            Debug.LogError(string.Format("fail to pass: {0}\n{1}", reason, logger));
            LogPlans(dbgPlans);
            BlockRule.AssertUnitCategory(dbgPlans);
            return false;
        }

        /// <summary>
        /// Requires a layout; returns primary doors only for rooms that are Big or OnceOnly.
        /// </summary>
        public IEnumerable<DoorConfiguration> GetPlans() {
            var collector = new BlockDoorCollector();
            layout.Traverse(collector, false, true, null);
            return collector.PrimaryDoors.Where(m => m.Room.Big || m.Room.OnceOnly);
        }

        /// <summary>
        /// Keys are copied first because assigning into the dictionary while enumerating its Keys
        /// would throw; repeated calls add up.
        /// </summary>
        public override void PlaceRoom(Vector2 position) {
            foreach (var key in roomPositionMap.Keys.ToArray()) {
                roomPositionMap[key] += position;
            }
        }

        /// <summary>
        /// Vertex entries come from sceneGraph once MapRoom has run, so visited flags are kept;
        /// otherwise only layout config names are stored.
        /// </summary>
        public override NodeData Serialize() {
            BlockNodeData serialized = new BlockNodeData() {
                Id = Id,
                Visited = Visited,
                ConfigName = config.name,
                Graph = sceneGraph != null ?
                   sceneGraph.Vertices.ToDictionary(
                        m => new NodeData() {
                            ConfigName = m.Configuration.name,
                            Visited = m.Visited
                        },
                        m => new List<EdgeData>()) :
                    layout.Vertices.ToDictionary(
                        m => new NodeData() { ConfigName = m.name },
                        m => new List<EdgeData>())
            };
            // 需要把layout也序列化，即把config的名字加入到序列化结果中，以便直接寻找对应的room装配，而不需要读取随机数并查表（因为随机数表随时可能会修改）

            for (var i = 0; i < layout.Vertices.Count; i++) {
                var vertex = layout.Vertices[i];
                if (!layout.GetEdgesOfVertex(vertex, out var edges)) {
                    continue;
                }
                // Edges are attached by position, pairing the i-th layout vertex with the i-th
                // dictionary entry.
                var serializedEdges = serialized.Graph.ElementAt(i).Value;
                foreach (var edge in edges) {
                    // -1 for both values marks an edge leading out of the block.
                    var otherPos = -1;
                    var otherDoor = -1;
                    if (edge.Item2 != null) {
                        otherPos = layout.Vertices.IndexOf(edge.Item2.Room);
                        otherDoor = edge.Item2.Room.GetDoorIndex(edge.Item2);
                    }
                    serializedEdges.Add(new EdgeData() {
                        Door = vertex.GetDoorIndex(edge.Item1),
                        OtherRoomIndex = otherPos,
                        OtherDoor = otherDoor
                    });
                }
            }
            
            return serialized;
        }

        /// <summary>
        /// Runtime doors grouped by direction, filled only through CreateDoor.
        /// </summary>
        private Dictionary<Door.Dir, List<Door>> doors;
        public override IEnumerable<Door> Doors {
            get { return doors.Values.SelectMany(m => m); }
        }

        /// <summary>
        /// With a direction, true only if that direction has at least one door; without one, true
        /// if any door exists.
        /// </summary>
        public override bool HasDoor(Door.Dir? dir = null) {
            if (dir.HasValue) {
                if (doors.TryGetValue(dir.Value, out var list)) {
                    return list.Count > 0;
                }
                return false;
            }
            return Doors.Any();
        }

        /// <summary>
        /// Falls back to the first non-empty direction list when the direction is missing or empty;
        /// First throws if the block has no doors at all.
        /// </summary>
        public override Door GetDoor(Door.Dir? dir = null) {
            if (dir.HasValue) {
                if (doors.TryGetValue(dir.Value, out var list) && list.Count > 0) {
                    return list[0];
                }
            }
            return doors.Values.First(m => m != null && m.Any()).First();
        }

        /// <summary>
        /// Lists are created on first use per direction; a door whose config lacks a room is still
        /// added, only without a scene name.
        /// </summary>
        protected override void CreateDoor(DoorConfiguration cfg, float val) {
            var door = Door.Create(cfg.Dir, this, val);
            door.IsEntrance = cfg.IsEntrance;
            if (cfg.Room != null) {
                door.SceneName = cfg.Room.SceneName;
            } else {
                Debug.LogError("DoorConfiguration's Room value is missing!");
            }
            if (!doors.TryGetValue(cfg.Dir, out var list)) {
                list = new List<Door>();
                doors.Add(cfg.Dir, list);
            }
            list.Add(door);
        }

        /// <summary>
        /// Index in the same flattened order Doors yields; -1 when the door is not in the block.
        /// </summary>
        public override int GetDoorIndex(Door door) {
            return doors.SelectMany(m => m.Value).ToList().IndexOf(door);
        }

        /// <summary>
        /// Produces a single group keyed by this block, or nothing if no door passes the predicate.
        /// </summary>
        public override IEnumerable<IGrouping<Room, Door>> ToGroup(Func<Door, bool> predicate = null) {
            return doors.Values.SelectMany(m => m.Where(n => predicate == null || predicate(n))).GroupBy(m => (Block)this);
        }

        public override bool SceneLoaded {
            get { return sceneGraph != null; }
        }

        public override IEnumerable<LordeTo.Room> SceneRooms {
            get { return sceneGraph.Vertices; }
        }
        
        /// <summary>
        /// Scene positions are keyed by scene name and offset by position. Configuration and
        /// VisitedState are then assigned by index, so the mapper's vertex order must match
        /// layout.Vertices.
        /// </summary>
        public override GameObject MapRoom(Queue<LordeTo.Room> rooms, int id, Vector2 position) {
            var scenePositions = roomPositionMap
                .ToDictionary(m => m.Key.SceneName, m => m.Value + position);
            var mapper = new BlockRoomMapper(layout, rooms, scenePositions);
            layout.Traverse(mapper, true, true, null);
            mapper.Root.name = string.Format("block_{0}", id);
            sceneGraph = mapper.Graph;
            var index = 0;
            foreach (var node in sceneGraph.Vertices) {
                if (VisitedState != null) {
                    node.Visited = VisitedState.ElementAt(index);
                }
                // Graph returns layout, so this pairs each scene node with the layout vertex at
                // the same position.
                node.Configuration = Graph.Vertices[index++];
            }
            root = mapper.Root;
            return root;
        }

        /// <summary>
        /// Enqueues every visited vertex's scene name; edges are ignored by the visitor.
        /// </summary>
        public override void EnqueueSceneName(Queue<string> queue) {
            var visitor = new SceneNameVisitor(queue);
            layout.Traverse(visitor, true, false, null);
        }

        /// <summary>
        /// Returns null before MapRoom or when no scene node carries the door's scene name; logs an
        /// error when the node exists but has no exit in that direction.
        /// </summary>
        public override RoomExit FindExit(Door door) {
            if (sceneGraph == null) {
                return null;
            }
            var queryNode = sceneGraph.Vertices.Where(m => m.name.Equals(door.SceneName));
            if (queryNode.Any()) {
                var exit = queryNode.First().Exits.Where(m => m.GetDir() == door.Direction).FirstOrDefault();
                if (!exit) {
                    Debug.LogError(string.Format("failed to find exit: {0}", door.Direction));
                }
                return exit;
            }
            return null;
        }

        public override void Log(StringBuilder builder, string prefix) {
            var visitor = new BlockLogger {Prefix = prefix + "\t"};
            layout.Traverse(visitor, true, true, null);
            builder.AppendLine(string.Format("{0}V: Block - {1}\n{2}", prefix, Id, visitor));
        }

        /// <summary>
        /// Big rooms are listed alongside OnceOnly ones.
        /// </summary>
        public override void RecordOnceOnlyRooms(IList<string> list) {
            foreach (var vertex in layout.Vertices) {
                if (vertex.Big || vertex.OnceOnly) {
                    list.Add(vertex.SceneName);
                }
            }
        }

        /// <summary>
        /// Same entrance rule as FindDoors: reports the direction of the first outward edge on the
        /// first vertex, or false if there is no layout or no such edge.
        /// </summary>
        public override bool TryGetEntrance(out Door.Dir? doorDir) {
            doorDir = null;
            if (layout == null) {
                return false;
            }
            // 特化第一个房间为入口（暂时）
            if (layout.GetEdgesOfVertex(layout.Vertices[0], out var transitions)) {
                var entrances = transitions.Where(m => m.Item1 == null || m.Item2 == null);
                if (entrances.Any()) {
                    var entrance = entrances.First();
                    doorDir = entrance.Item1 != null ? entrance.Item1.Dir : entrance.Item2.Dir;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Visitor that only collects scene names in traversal order.
        /// </summary>
        class SceneNameVisitor : IVisitor<RoomConfiguration, DoorConfiguration> {
            private Queue<string> queue;
            public SceneNameVisitor(Queue<string> sceneNames) {
                queue = sceneNames;
            }

            public void VisitEdge(DoorConfiguration d0, DoorConfiguration d1) {
            }

            public void VisitVertex(RoomConfiguration vertex) {
                queue.Enqueue(vertex.SceneName);
            }
        }
    }
}
