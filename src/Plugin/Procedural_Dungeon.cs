/*
 * Builds procedural dungeon levels from a LayoutConfig and moves the player through them. Generate
 * runs Layout, on a worker task outside the editor, to get a Graph of rooms joined by door pairs.
 * It then either swaps in the whole level through ReplaceRooms or merges the new graph onto a
 * scene-less placeholder room through AppendRooms. CoLoadRoom loads a room's scenes additively and
 * wires its exit triggers, rabbit holes and DoorExitMap, and CoEnterRoom activates the room and
 * sets its lighting. All state is static: every method shares Config, Graph and activeRoom, and
 * prevState holds one saved room for a push/pop detour.
 */
using MoonSharp.Interpreter;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ProceduralDungeon
{
    public static class LayoutMgr
    {
        private enum LayoutError
        {
            None,
            NonLinear,
            SafeOneWayOut,
            NoPreferedPair,
        }

        public static event System.Action OnLevelReplaced;

        public static LayoutConfig Config { get; private set; }

        /// <summary>
        /// The room the player is in. It is set to null when a level is replaced, and CoEnterRoom
        /// uses that null to detect the first room of a level.
        /// </summary>
        private static Room activeRoom;
        public static Room ActiveRoom => activeRoom;
        /// <summary>
        /// Maps each door of loaded rooms to the transform players leave through: the created exit
        /// trigger, or the exit itself when the room creates no triggers. It is rebuilt empty on
        /// every ReplaceRooms.
        /// </summary>
        public static Dictionary<Door, Transform> DoorExitMap { get; private set; } = null;

        /// <summary>
        /// Snapshot taken by PushActiveRoom so PopActiveRoom can return to the previous room, scene
        /// and player position.
        /// </summary>
        private class PrevState
        {
            public Room LastRoom;
            public LordeTo.Room Scene;
            public Vector2 Position;
        }

        public static Graph<Room, Door> Graph { get; private set; }

        /// <summary>
        /// Pairs one rabbit-hole door configuration with the edge-less room it leads to. Entries
        /// are removed once placed, so each pairing is spawned at most once. The map is set to null
        /// when empty.
        /// </summary>
        private static Dictionary<DoorConfiguration, Room> rabbitHoles = null;

        public static NextSceneTrigger Teleporter { get; private set; }

        /// <summary>
        /// Clears the active configuration and the food-shop-only flag. After this, Config is null
        /// until Generate or Load sets it again.
        /// </summary>
        public static void Reset()
        {
            Config = null;
            LayoutConfig.FoodShopOnly = false;
        }

        /// <summary>
        /// Incremented once per successful Generate. It tags log output and exit-trigger names so
        /// they can be matched to a layout.
        /// </summary>
        private static long layoutId = 0;
        private static PrevState prevState = null;

        /// <summary>
        /// Replace discards the current level. Append grafts the new layout onto the placeholder
        /// room of the current Graph.
        /// </summary>
        public enum Mode
        {
            Replace,
            Append
        }

        /// <summary>
        /// An async void entry point: callers cannot await it, and an exception after the await is
        /// not returned to them. Config is set before Layout runs because Layout and CheckLayout
        /// read it.
        /// </summary>
        public static async void Generate(LayoutConfig cfg, Mode mode = Mode.Replace)
        {
            Config = cfg;
            prevState = null;
            cfg.Initialize();

            Room lastRoom = null;
            // Append needs a room with no scene names in the current graph as the graft point.
            // Without one, the call falls back to Replace. The reserved direction is taken from
            // the door that leads into that room.
            if (mode == Mode.Append && Graph != null)
            {
                lastRoom = Graph.Vertices.FirstOrDefault(m => !m.SceneNames.Any());
                if (lastRoom == null) mode = Mode.Replace;
                else cfg.ReservedDoorDirection = FindDoorOfRoom(Graph, lastRoom).Direction;
            }

            var start = System.DateTime.Now;
            // In the editor, Layout runs on the main thread. Otherwise it runs on the thread pool,
            // and ConfigureAwait(true) resumes on the captured context so the Unity calls below
            // run where Unity allows them.
            var graph = Application.isEditor ? Layout() : await Task.Run(Layout).ConfigureAwait(true);
            // Layout returns null when no plan passed the checks, which leaves the current level
            // untouched.
            if (graph == null) return;

            layoutId++;

            LayoutLogger logger = new LayoutLogger(layoutId);
            graph.Traverse(logger, true, true, null);
            logger.CheckDuplicatePlans();
            Debug.Log(logger);

            BlockRule.CopyCurrent();

            Route.PriceMultiplier = cfg.PriceMultiplier;
            SeldaVan.WeaponDataProviderMgr.shared.PriceMultiplier = cfg.WeaponPriceMultiplier;
            DaytimeConfig.GetInstance().SetCustomColors(cfg.WeathrColors.ToDictionary(m => m.Daytime, m => m.Color));

            IList<Tuple<Door, Door>> edges;
            // A new graph whose first room has no edge list cannot be merged, so it is forced to
            // replace the level.
            if (!graph.GetEdgesOfVertex(graph.Vertices[0], out edges)) mode = Mode.Replace;
            switch (mode)
            {
                case Mode.Replace:
                    ReplaceRooms(graph);
                    break;

                case Mode.Append:
                    AppendRooms(graph);

                    // After a merge, the combined Graph is logged instead of the new fragment
                    // alone.
                    logger.Clear();
                    Graph.Traverse(logger, true, true, null);
                    Debug.Log(logger);
                    break;
            }

            // Records the scene names of the new layout (not the merged Graph) in
            // HybridConfiguration.
            OnceOnlyVisitor cityDataVistior = new OnceOnlyVisitor();
            graph.Traverse(cityDataVistior, true, false, null);
            HybridConfiguration.RecordPlan(cityDataVistior.SceneNames);
        }

        /// <summary>
        /// Returns false, so the early returns it guards in ReplaceRooms and AppendRooms do not
        /// fire.
        /// </summary>
        private static bool StopIfEditorNotPlaying()
        {
            return false;
        }

        /// <summary>
        /// Accepts a plan when the entrance, linearity and room-pair rules all hold, or accepts it
        /// unconditionally for custom layouts. The non-short-circuit &amp; evaluates all three
        /// checks.
        /// </summary>
        private static bool CheckLayout(Graph<Room, Door> m)
        {
            IList<Tuple<Door, Door>> edges;
            bool entranceOk = false;
            // With a reserved direction, the entrance is checked later in Layout. Otherwise the
            // first room must have exactly one edge. A first room with no edge list fails.
            if (Config.ReservedDoorDirection != null)
            {
                entranceOk = true;
            }
            else if (m.GetEdgesOfVertex(m.Vertices[0], out edges))
            {
                entranceOk = edges.Count == 1;
            }

            bool linearOk = true;
            if (Config.LinearGraph)
            {
                linearOk = LayoutBuilder.IsLinear(m);
            }

            bool pairsOk = Config.MatchRoomPairs(m);
            return Config.CustomLayout || entranceOk & linearOk & pairsOk;
        }

        /// <summary>
        /// Retries room generation until at least one layout plan survives. It then picks one plan
        /// at random, may attach a single unconnected room to it, and appends isolated rooms as
        /// edge-less vertices.
        /// </summary>
        private static Graph<Room, Door> Layout()
        {
            List<Room> rooms = null;
            LayoutBuilder layout = null;
            List<IGrouping<Room, Door>> doors = new List<IGrouping<Room, Door>>();
            // A lazy query: its Where filter runs again on every Any, Count and ElementAt call
            // below.
            var layPlans = Enumerable.Empty<Graph<Room, Door>>();
            var hasIsolatedRoom = false;

            var done = 0;
            do
            {
                doors.Clear();
                // BlockRule state is cleared on each attempt, so rules from a rejected attempt do
                // not leak into the next.
                BlockRule.Clear();
                try
                {
                    rooms = Config.GenerateRooms();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    // A failed GenerateRooms skips to the retry check. layPlans is still empty at
                    // that point, so the loop tries again.
                    goto SKIP;
                }

                if (rooms.Count > 1)
                {
                    // Rooms are pushed apart before normalization only when there are at least two
                    // of them.
                    RoomSeparator<Room> rsRoom = new RoomSeparator<Room>(3, 1.28f);
                    rsRoom.Separate(rooms);
                }

                GraphUtil.Normalize(rooms);

                var corridor = rooms.Where(m => !m.Isolated);
                // Only non-isolated rooms take part in corridor layout. Isolated rooms are added
                // back as vertices at the end.
                doors.AddRange(corridor.SelectMany(m => m.ToGroup(null)));

                // No door groups means nothing can be connected. The first room alone becomes the
                // level, and the isolated-room append step is skipped.
                if (doors.Count == 0)
                {
                    return new Graph<Room, Door>(1) { Vertices = { rooms[0] } };
                }

                // If every non-isolated room gave at least one group, the groups would be at least
                // as many as the rooms. More rooms than groups therefore means at least one room
                // gave none.
                if (corridor.Count() > doors.Count)
                {
                    hasIsolatedRoom = true;
                }

                // The constructor flag is true only when no entrance direction is reserved, which
                // is the Replace case.
                layout = new LayoutBuilder(Config.ReservedDoorDirection == null)
                {
                    Linear = Config.LinearGraph,
                };
                layout.LayoutRooms(doors);
                // With one or two rooms, every generated plan is accepted. From three rooms on,
                // plans must pass CheckLayout.
                layPlans = rooms.Count < 3 ? layout.Layouts : layout.Layouts.Where(CheckLayout);

            SKIP:
                if (Application.isEditor)
                {
                    // Only the editor caps retries, at 100 attempts, logging the rejected plans
                    // before giving up. Outside the editor the loop runs until a plan exists.
                    if (++done > 99)
                    {
                        Debug.LogError($"failed to generate layout {Config.name} ({done} times)!");
                        LogPlans(layout.Layouts);
                        break;
                    }
                }
            }
            while (!layPlans.Any());

            Debug.Log($"Generated: {done}");

            // When appending, plans whose first room has a free door in the reserved direction are
            // preferred. If none qualify, the unfiltered plans are kept.
            if (Config.ReservedDoorDirection != null)
            {
                var dir = Config.ReservedDoorDirection.Value;
                var planToEntrance = layPlans.Where(m =>
                {
                    IList<Tuple<Door, Door>> edges;
                    m.GetEdgesOfVertex(m.Vertices[0], out edges);

                    return m.Vertices[0].HasDoor(dir) &&
                        !edges.Any(t => t.Item1.Direction == dir);
                });

                if (planToEntrance.Any())
                {
                    layPlans = planToEntrance;
                }
            }

            if (!layPlans.Any()) return null;

            // Picks one surviving plan uniformly with the config's own Random. For example, with 4
            // plans it takes index Next(4), from 0 to 3.
            var graph = layPlans.ElementAt(Config.random.Next(layPlans.Count()));
            // Only attempted when a non-isolated room produced no door group in the final attempt.
            if (hasIsolatedRoom) FixMissingCorridor(graph, rooms.Where(m => !m.Isolated));

            var isolatedRooms = rooms.Where(m => m.Isolated);
            foreach (var room in isolatedRooms)
            {
                graph.Vertices.Add(room);
            }

            return graph;
        }

        /// <summary>
        /// Links a first room that ended up with no edges to the single non-isolated room missing
        /// from the graph. It gives up when the first room already has edges or no doors, or when
        /// zero or several rooms are missing.
        /// </summary>
        private static void FixMissingCorridor(Graph<Room, Door> graph, IEnumerable<Room> rooms)
        {
            if (graph.Vertices.Count == 0) return;

            var first = graph.Vertices[0];
            IList<Tuple<Door, Door>> edges;
            if (graph.GetEdgesOfVertex(first, out edges) && edges.Count > 0) return;

            if (!first.HasDoor()) return;

            var candidates = rooms.Except(graph.Vertices);
            if (!candidates.Any() || candidates.Count() > 1) return;

            var candidate = candidates.First();
            graph.Vertices.Add(candidate);

            // Picks a random existing door of the first room and creates a Down door on the
            // candidate. It links the two both ways but records the edge only on the first room.
            var door = first.Doors.TakeRandom(1).First();
            var counter = Door.Create(Door.Dir.Down, candidate);

            door.Link = counter;
            counter.Link = door;

            graph.AddEdgeOfVertex(first, Tuple.Create(door, counter));
        }

        /// <summary>
        /// Installs the layout as the current Graph, then tears down decorations and the previous
        /// scene. The level is built only once the UI scene exists. The optional first room sets
        /// where play starts.
        /// </summary>
        public static void ReplaceRooms(Graph<Room, Door> layout, Room first = null)
        {
            Graph = layout;
            if (StopIfEditorNotPlaying()) return;

            // Runs either immediately or after the UI scene finishes loading. It resets per-level
            // state and creates a fresh scene to hold the rooms.
            Action callback = () =>
            {
                activeRoom = null;
                DoorExitMap = new Dictionary<Door, Transform>();
                rabbitHoles = CollectRabbitHoles(layout);
                // An empty rabbit-hole map is stored as null, so later checks only need a null
                // test.
                if (rabbitHoles != null && rabbitHoles.Count == 0) rabbitHoles = null;

                // The frame count keeps scene names distinct when the same config is generated
                // again.
                var scene = SceneManager.CreateScene($"{Config.name} @ {Time.frameCount}");
                SceneManager.SetActiveScene(scene);
                OnLevelReplaced?.Invoke();

                // Boss mode starts at the first boss room. If there is none, first becomes null
                // and the next line falls back to vertex 0.
                if (AppConfig.IsBoss)
                {
                    first = layout.Vertices.FirstOrDefault(m => m.Config.Category == RoomCategory.Boss);
                }

                if (first == null) first = layout.Vertices[0];
                // In the editor or with the test hack, every connected room is loaded up front.
                // Otherwise only the starting room is loaded and the others load on entry.
                if (Application.isEditor || PlayerHPTest.IsHackEnabled)
                {
                    LordeTo.DungeonMgr.active.StartCoroutine(CoLoadAllRooms(layout));
                }

                else
                {
                    ChangeActiveRoom(first);
                }
            };

            MivadorLightMgr.shared.Clear();
            var decos = DrawEdgeDecoration.GetInstance().decorations;
            foreach (var deco in decos)
            {
                GameObject.Destroy(deco);
            }
            decos.Clear();

            // If the UI scene is already loaded, the old level scene is unloaded and the callback
            // runs at once. Otherwise the UI scene is loaded first and the callback runs after it.
            var ui = SceneManager.GetSceneByName("UI");
            if (ui.IsValid())
            {
                LoadingImageEffect.FadeIn();
                SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
                MiniMap.active.Clear();
                callback.Invoke();
            }

            else
            {
                LoadingImageEffect.LoadScene("UI", false, callback);
            }

            LoadingImageEffect.ShowTip();
        }

        /// <summary>
        /// Restores a saved layout and enters the saved room through ReplaceRooms.
        /// </summary>
        public static void Load(string save)
        {
            var data = LayoutSerializer.Deserialize(save);
            Config = data.Config;
            var layout = data.Graph;

            var room = layout.Vertices[data.RoomIndex];
            // Prevents VisitActiveRoom from saving the game again as soon as the restored room is
            // entered.
            room.DontSaveOnEntrance = true;
            // A negative door index means no entrance door was saved.
            if (data.DoorIndex >= 0) room.Entrance = room.Doors.ElementAt(data.DoorIndex);

            ReplaceRooms(layout, room);
        }

        /// <summary>
        /// Grafts a new layout onto the scene-less placeholder room of the current Graph, raises
        /// the round level, and enters the new part through the door that leads into the
        /// placeholder.
        /// </summary>
        static void AppendRooms(Graph<Room, Door> layout)
        {
            var index = Graph.Vertices.FindIndex(m => !m.SceneNames.Any());
            if (index < 0) return;

            if (rabbitHoles == null) rabbitHoles = CollectRabbitHoles(layout);

            var last = Graph.Vertices[index];
            // For each new room that must join an existing door, the callback chooses a door of
            // the new room, links it both ways and returns it.
            Graph.Merge(layout, last, (room, otherDoor) =>
            {
                // The default is the door facing the existing one. For example, if the existing
                // door faces Up, the new room uses the door returned by ToOpposite for Up.
                var dir = Door.ToOpposite(otherDoor.Direction);

                IList<Tuple<Door, Door>> edges;
                layout.GetEdgesOfVertex(room, out edges);
                // A room's own entrance overrides the default. If the default direction is missing
                // or already used by an edge, a random unused door direction is picked instead.
                // With no unused door left, the merge throws.
                if(room.TryGetEntrance(out var entranceDir))
                {
                    dir = entranceDir.Value;
                }
                else if (!room.HasDoor(dir) || edges.Any(m => m.Item1.Direction == dir))
                {
                    var remains =
                        room.Doors.Select(m => m.Direction)
                        .Except(edges.Select(m => m.Item1.Direction));

                    if (remains.Any()) dir = remains.ElementAt(UnityEngine.Random.Range(0, remains.Count()));
                    else throw new System.Exception("failed to find any door to match!");
                }

                var nextRoomDoor = room.GetDoor(dir);
                nextRoomDoor.Link = otherDoor;
                otherDoor.Link = nextRoomDoor;

                return nextRoomDoor;
            });

            LordeTo.RoundMgr.IncreaseLevel();

            // After the merge, searches every edge for the door whose room is the vertex at the
            // placeholder's index. The first match is used as the arrival door.
            Door next = null;
            foreach (var room in Graph.Vertices)
            {
                IList<Tuple<Door, Door>> edges;
                if (Graph.GetEdgesOfVertex(room, out edges))
                {
                    foreach (var edge in edges)
                    {
                        if (edge.Item2.Room == Graph.Vertices[index])
                        {
                            next = edge.Item2;
                            goto CHANGE;
                        }
                    }
                }
            }

        CHANGE:
            if (StopIfEditorNotPlaying()) return;

            // Only the macOS editor or the test hack preloads all appended rooms. On every other
            // platform the first new room is entered directly.
            if (Application.platform == RuntimePlatform.OSXEditor ||
                PlayerHPTest.IsHackEnabled)
            {
                LordeTo.DungeonMgr.active?.StartCoroutine(CoLoadAllRooms(layout, next));
            }

            else
            {
                ChangeActiveRoom(layout.Vertices[0], next);
            }
        }

        /// <summary>
        /// Returns the door on the far side of an edge that lands in the given room. If several
        /// edges land there, the last one found wins. Returns null when none do.
        /// </summary>
        private static Door FindDoorOfRoom(Graph<Room, Door> graph, Room room)
        {
            Door entrance = null;
            foreach (var vertex in graph.Vertices)
            {
                IList<Tuple<Door, Door>> edges;
                if (graph.GetEdgesOfVertex(vertex, out edges))
                {
                    foreach (var edge in edges)
                    {
                        if (edge.Item2 != null && edge.Item2.Room == room)
                        {
                            entrance = edge.Item2;
                        }
                    }
                }
            }

            return entrance;
        }

        /// <summary>
        /// Logs every candidate plan under the current layoutId, followed by the plan count.
        /// </summary>
        private static void LogPlans(IEnumerable<Graph<Room, Door>> plans)
        {
            foreach (var plan in plans)
            {
                LayoutLogger logger = new LayoutLogger(layoutId);
                plan.Traverse(logger, true, true, null);
                Debug.Log(logger);
            }

            Debug.Log($"Total plans: {plans.Count()}");
        }

        /// <summary>
        /// Collects vertices that have no edge list or an empty one. These rooms are reached only
        /// by rabbit holes or custom links.
        /// </summary>
        private static IEnumerable<Room> FindIsolatedRooms(Graph<Room, Door> graph)
        {
            List<Room> isolatedRooms = new List<Room>();

            foreach (var room in graph.Vertices)
            {
                IList<Tuple<Door, Door>> edges;
                if (!graph.GetEdgesOfVertex(room, out edges) || edges.Count <= 0)
                {
                    isolatedRooms.Add(room);
                }
            }

            return isolatedRooms;
        }

        /// <summary>
        /// Pairs rabbit-hole doors found inside each room's inner graph with random edge-less rooms
        /// that are not once-only. The count is min(holes, rooms, 1), so at most one pair is made.
        /// For example, 3 holes and 2 rooms give 1 pair, and 0 holes give none.
        /// </summary>
        private static Dictionary<DoorConfiguration, Room> CollectRabbitHoles(Graph<Room, Door> graph)
        {
            var isolatedRooms = FindIsolatedRooms(graph).Where(m => !m.Config.OnceOnly);

            List<DoorConfiguration> holes = new List<DoorConfiguration>();
            Dictionary<DoorConfiguration, Room> mapping = new Dictionary<DoorConfiguration, Room>();

            foreach (var room in graph.Vertices)
            {
                // Rooms without an inner graph have no rabbit-hole doors to collect.
                if (room.Graph == null) continue;

                BlockDoorCollector cityDataCollcetor = new BlockDoorCollector();
                room.Graph.Traverse(cityDataCollcetor, false, true, null);
                holes.AddRange(cityDataCollcetor.PrimaryDoors.Where(m => m.HasRabbitHole));
            }

            var count = Mathf.Min(holes.Count, isolatedRooms.Count(), 1);
            var randomHoles = holes.TakeRandom(count);
            var randomRooms = isolatedRooms.TakeRandom(count);

            for (int i = 0; i < count; i++)
            {
                mapping.Add(randomHoles.ElementAt(i), randomRooms.ElementAt(i));
            }

            return mapping;
        }

        /// <summary>
        /// Spawns the rabbit-hole prefab at exits whose configuration is in the pairing map. This
        /// is skipped for rooms already visited.
        /// </summary>
        private static void ConfigureRabbitHoles(Room room, GameObject root)
        {
            if (room.Visited) return;
            if (rabbitHoles == null || rabbitHoles.Count == 0) return;

            var exits = root.GetComponentsInChildren<LordeTo.RoomExit>(true).Where(m => m.Config != null);
            foreach (var exit in exits)
            {
                Room next;
                if (exit.RabbitHole && rabbitHoles.TryGetValue(exit.Config, out next))
                {
                    // Removing the entry before linking ensures the same hole is not spawned again
                    // in another room.
                    rabbitHoles.Remove(exit.Config);
                    LinkRabbitHole(
                        CreateRabbitHole(exit.RabbitHole, "Environment/RabbitHole").GetComponentInChildren<RabbitHoleTrigger>(),
                        next);
                }
            }
        }

        /// <summary>
        /// While a pushed previous state exists and the room has no rabbit-hole trigger yet, a
        /// return prefab is placed at the player spawn point.
        /// </summary>
        private static void ConfigureBackTrip(GameObject root, Transform spawnPoint)
        {
            if (prevState == null) return;

            if (root.GetComponentInChildren<RabbitHoleTrigger>()) return;

            var back = CreateRabbitHole(spawnPoint);
        }

        /// <summary>
        /// Points the trigger at the target room. If that room has a door, the door also becomes
        /// the trigger's entrance, and its exit gets a trigger of its own.
        /// </summary>
        private static void LinkRabbitHole(RabbitHoleTrigger trigger, Room next)
        {
            if (next.HasDoor())
            {
                var door = next.GetDoor();
                trigger.Entrance = door;

                var exit = next.FindExit(door);
                if (exit) exit.CreateNextTrigger(door);
            }

            trigger.NextRoom = next;
        }

        /// <summary>
        /// Loads the prefab from Resources and parents the instance at the origin of the given
        /// transform.
        /// </summary>
        private static GameObject CreateRabbitHole(Transform pos, string path = "Environment/RabbitBack")
        {
            var prefab = Resources.Load<GameObject>(path);
            var clone = UnityEngine.Object.Instantiate(prefab);
            clone.transform.SetParent(pos);
            clone.transform.localPosition = Vector3.zero;

            return clone;
        }

        /// <summary>
        /// Links a trigger to the first edge-less room whose scene names include the given name.
        /// Returns false when no Graph exists or no room matches.
        /// </summary>
        public static bool LinkCustomRabbitHole(RabbitHoleTrigger trigger, string roomName)
        {
            if (Graph == null) return false;

            var isolatedRooms = FindIsolatedRooms(Graph).Where(m => m.SceneNames.Contains(roomName));
            if (isolatedRooms.Any())
            {
                var room = isolatedRooms.First();
                LinkRabbitHole(trigger, room);
                return true;
            }

            return false;
        }

        public static void ClearPrevState()
        {
            prevState = null;
        }

        /// <summary>
        /// Shows the localized chapter title. After a 3 second delay the text rises 500 units over
        /// 2 seconds and fades over 1 second, using unscaled time. The object is destroyed after 5
        /// seconds.
        /// </summary>
        static void ShowNameOfLevel(string name)
        {
            var prefab = Resources.Load<GameObject>("MISC/NameOfLevel");
            if (prefab)
            {
                var nameOfLevel = UnityEngine.Object.Instantiate(prefab);
                var text = nameOfLevel.GetComponentInChildren<Text>();
                var suffix = LocalizeUtil.Suffix;
                text.text = LocalizeUtil.GetLocalized("level_name", string.Concat("name_", suffix), "name_cn", name);
                var tween = LeanTween.moveLocalY(text.gameObject, 500, 2);
                tween.setDelay(3);
                tween.setEaseOutCubic();
                tween.setIgnoreTimeScale(true);
                var alpha = LeanTween.textAlpha(text.rectTransform, 0, 1);
                alpha.setDelay(3);
                alpha.setEaseOutCubic();
                alpha.setIgnoreTimeScale(true);

                GameObject.Destroy(nameOfLevel, 5);
                // Keeps the title alive across scene loads until its timed destroy.
                GameObject.DontDestroyOnLoad(nameOfLevel);
            }
        }

        /// <summary>
        /// Sets the global light, daytime and puddle state for the room being entered, then moves
        /// the fog edge to the player's position.
        /// </summary>
        static void RandomDayLight(Room nextRoom, Component player)
        {
            if (Camera.main == null) return;
            IEnumerable<LordeTo.Room> rooms = nextRoom.SceneRooms;

            var blend = Camera.main.GetComponent<ScreenBlendWithPenetrate>();
            if (blend == null || rooms == null) return;

            // The UI light turns on only when every scene room of the target has its global light
            // open.
            bool uiLight = rooms.All(m => m.GlobalLightOpen);
            LordeTo.Room.handlerSetUILightState.Invoke(uiLight);

            // This branch also runs when rooms is empty, because All is true for an empty
            // sequence.
            if (rooms.All(m => m.specificDaytime == Daytime.random))
            {
                if (Config.Weather == Daytime.random)
                {
                    DaytimeConfig.randomOn = true;

                    blend.enableBlend = rooms.All(m => m.enableBlend);
                    if (!blend.enableBlend)
                    {
                        DaytimeConfig.CurrentDaytime = Daytime.daylight;
                    }

                    else
                    {
                        // The puddle count runs across rooms. A rainy room sets hasPuddle, the
                        // next room brings the count to 1 and keeps it, and the room after that
                        // (count 2) clears it unless the daytime is still rainy. CurrentDaytime
                        // here is the one from before this room's SetRandomDaytime.
                        if (DaytimeConfig.hasPuddle)
                        {
                            DaytimeConfig.puddleRoomCount++;
                            if (DaytimeConfig.puddleRoomCount > 1 &&
                                DaytimeConfig.CurrentDaytime != Daytime.rainy)
                            {
                                DaytimeConfig.hasPuddle = false;
                                DaytimeConfig.puddleRoomCount = 0;
                            }
                        }

                        else if (DaytimeConfig.CurrentDaytime == Daytime.rainy)
                        {
                            DaytimeConfig.hasPuddle = true;
                        }

                        // Only unvisited rooms roll a new random daytime. Revisited rooms keep the
                        // current one.
                        if(!nextRoom.Visited)
                        {
                            DaytimeConfig.GetInstance().SetRandomDaytime();
                        }
                    }
                }

                else
                {
                    DaytimeConfig.randomOn = false;
                    DaytimeConfig.CurrentDaytime = Config.Weather;
                }
            }

            // 如果配置用的非随机，直接无视大厅设定
            else
            {
                foreach (LordeTo.Room room in rooms)
                {
                    room.SetSpecificDaytime();
                }
                DaytimeConfig.randomOn = false;
                // This branch is reached only when some room failed the All test, so rooms has at
                // least one element here.
                DaytimeConfig.CurrentDaytime = rooms.First().specificDaytime;
            }

            // Both checks below need the first scene room and its fog object.
            if (!rooms.Any()) return;

            var first = rooms.First();
            if (!first.fogOfWarGameObj) return;

            var controller = first.fogOfWarGameObj.GetComponent<edgeMoveController>();
            if (controller != null && player) controller.mapEdgeFog(player.transform.position);            
        }

        /// <summary>
        /// Loads rooms one at a time in traversal order, then enters the first of them through the
        /// optional door.
        /// </summary>
        static IEnumerator CoLoadAllRooms(Graph<Room, Door> layout, Door entrance = null)
        {
            // Hides the current room so it is not active while the other rooms load.
            if (activeRoom != null) activeRoom.SetActive(false);

            LayoutSequencer seq = new LayoutSequencer();
            layout.Traverse(seq, true, true, null);

            var first = seq.Rooms.First();
            foreach (var room in seq.Rooms)
            {
                if (!room.SceneNames.Any()) continue;
                // When there is more than one room, edge-less rooms are skipped here. CoEnterRoom
                // loads such a room when it is entered without its scene loaded.
                if (seq.Rooms.Count > 1)
                {
                    IList<Tuple<Door, Door>> edges = null;
                    if (!layout.GetEdgesOfVertex(room, out edges) || edges.Count == 0) continue;
                }

                // Only the first room in traversal order is flagged to spawn the player.
                var load = CoLoadRoom(room, room == first);
                yield return LordeTo.DungeonMgr.active.StartCoroutine(load);

                // Waits one extra frame between rooms.
                yield return null;
            }

            LordeTo.DungeonMgr.active.StartCoroutine(CoEnterRoom(first, entrance));
        }

        /// <summary>
        /// Additively loads each scene of the room and moves its LordeTo.Room root into the level
        /// scene. It then builds the room map and wires its exits, triggers and extras. At least
        /// one loaded scene must contain a LordeTo.Room root, because Peek throws on an empty
        /// queue.
        /// </summary>
        static IEnumerator CoLoadRoom(Room next, bool firstRoom)
        {
            LoadingImageEffect.ShowTip();

            // The A* object is disabled while scenes load and re-enabled afterwards.
            var astar = AstarPath.active;
            if (astar) astar.gameObject.SetActive(false);

            var scene = SceneManager.GetActiveScene();
            var roomQueue = new Queue<LordeTo.Room>();

            foreach (var sceneName in next.SceneNames)
            {
                var load = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                yield return load;

                var room = SceneManager.GetSceneByName(sceneName);
                var gos = room.GetRootGameObjects();
                for (int i = 0; i < room.rootCount; i++)
                {
                    var go = gos[i];
                    // Only the first root carrying a LordeTo.Room is taken from each scene. It is
                    // hidden and renamed to its scene name.
                    var comp = go.GetComponent<LordeTo.Room>();
                    if (comp)
                    {
                        comp.name = sceneName;
                        comp.testFog = false;
                        comp.gameObject.SetActive(false);
                        roomQueue.Enqueue(comp);
                        SceneManager.MoveGameObjectToScene(go, scene);

                        break;
                    }
                }                

                // Once its room root has been moved out, the source scene is unloaded.
                var unload = SceneManager.UnloadSceneAsync(sceneName);
                yield return unload;
            }

            if (astar) astar.gameObject.SetActive(true);

            var scRoom = roomQueue.Peek();
            var map = next.MapRoom(roomQueue, next.Id, next.Position);
            // Chests are configured everywhere except in boss mode. They receive the room's
            // visited flag.
            if (!AppConfig.IsBoss)
            {
                LayoutRoomMapper.ConfigureChest(map, next.Visited);
            }
            IList<Tuple<Door, Door>> edges = null;
            // Each edge gets its link refreshed and, where the exit exists, a trigger and a
            // DoorExitMap entry.
            if (Graph.GetEdgesOfVertex(next, out edges))
            {
                foreach (var edge in edges)
                {
                    if (edge.Item2 == null) continue;

                    edge.Item1.Link = edge.Item2;

                    var exit = edge.Item1.Room.FindExit(edge.Item1);
                    if (exit)
                    {
                        var exitPos = exit.transform;
                        if (!scRoom.DontCreateExitTrigger)
                        {
                            // 可以进入的门，创建入口trigger
                            var trigger = exit.CreateNextTrigger(edge.Item1);
                            // When a trigger is created, it replaces the bare exit as the recorded
                            // exit position.
                            exitPos = trigger.transform;
                            // last boss的门添加危险的trigger
                            if (edge.Item2.Room.Category == RoomCategory.Boss)
                            {
                                trigger.SetAsDangerous();
                            }
                            // The name combines layoutId, door direction and target room so the
                            // trigger can be identified in the hierarchy.
                            trigger.name = $"G-{layoutId} ({edge.Item1.Direction}) -> {edge.Item2.Room.Name}";
                        }

                        // DoorExitMap is null until the first ReplaceRooms.
                        if(DoorExitMap != null)
                        {
                            DoorExitMap[edge.Item1] = exitPos;
                        }
                    }
                }
            }

            // 在房间中添加 兔子洞出口
            ConfigureRabbitHoles(next, map);
            ConfigureBackTrip(map, scRoom.PlayerSpawnPivot);

            // A NextSceneTrigger in the room leads to the config's next level and can increase the
            // round.
            var picker = map.GetComponentInChildren<NextSceneTrigger>(true);
            if (picker)
            {
                picker.Configure(Config.NextLevel, Config.IncreateRoundOnFinish);
            }

            if (!map.GetComponent<SpaceArrangement>())
            {
                map.AddComponent<SpaceArrangement>();
            }

            // Added after the optional SpaceArrangement. The end-of-frame wait follows before the
            // player spawn flag is set.
            map.AddComponent<LordeTo.RoomGridGraph>();

            yield return new WaitForEndOfFrame();

            if (firstRoom)
            {
                scRoom.SpawnPlayerOnStart = true;
            }

            next.AddMiniMap();
            // Doors are passed for the shadow map only when exit triggers were created.
            var doors = edges != null && !scRoom.DontCreateExitTrigger ?
                edges.Select(m => m.Item1) : Enumerable.Empty<Door>();
            next.CombineShadowMap(doors);
        }

        /// <summary>
        /// Makes the room active, loading it first if needed, and applies lighting. The first room
        /// of a level also gets the title, music and a fade-out. Later rooms place the player at
        /// the arrival door.
        /// </summary>
        static IEnumerator CoEnterRoom(Room next, Door other = null)
        {
            // Read before activeRoom is overwritten. It is true only after ReplaceRooms cleared
            // activeRoom.
            var firstRoom = activeRoom == null;
            activeRoom = next;
            if (!next.SceneLoaded)
            {
                yield return LordeTo.DungeonMgr.active.StartCoroutine(CoLoadRoom(next, firstRoom));
            }
            // enter the room.
            next.SetActive(true);

            // A lighting failure is logged and does not stop room entry.
            try
            {
                RandomDayLight(next, CameraFollower.active);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            var scRoom = next.SceneRooms.First();
            if (firstRoom)
            {
                ShowNameOfLevel(Config.ChapterTitle);
                scRoom.StartCoroutine(BackgroundMusic.CoPlay(Config.BackgroundMusic, 1));
            }

            // The arrival door decides which scene room receives the player. If the door's exit or
            // room is missing, the default entry (null) is used.
            if (other != null)
            {
                var door = other.Room.FindExit(other);
                if (door && door.Room)
                {
                    scRoom = door.Room;
                }
                else
                {
                    other = null;
                }
            }

            // The first room waits for the loading fade to finish. Later rooms enter from the door
            // straight away.
            if (firstRoom)
            {
                LoadingImageEffect.FadeOut();

                while(LoadingImageEffect.active.IsFading)
                {
                    yield return null;
                }
            }
            else
            {
                scRoom.EnterFromDoor(other);
            }

            // Waits one frame so the room is active before the minimap refreshes.
            yield return null;
            MiniMap.active.UpdateMap();
        }

        /// <summary>
        /// Follows the door's link into the linked room. A door with no link returns to the pushed
        /// previous room. StartCoroutine runs CoEnterRoom synchronously up to its first yield, so
        /// activeRoom already holds the new room when it is returned.
        /// </summary>
        public static Room ChangeActiveRoom(Door door)
        {
            var other = door.Link;
            if (other == null) PopActiveRoom();
            else ChangeActiveRoom(other.Room, other);

            return activeRoom;
        }

        /// <summary>
        /// Rooms with scenes are entered. A scene-less EmptyRoom starts generating its next level
        /// in Append mode. Any other scene-less room only leaves the current room deactivated.
        /// </summary>
        public static void ChangeActiveRoom(Room next, Door other = null)
        {
            if (activeRoom != null) activeRoom.SetActive(false);

            if (next.SceneNames.Any())
            {
                LordeTo.DungeonMgr.active.StartCoroutine(CoEnterRoom(next, other));
            }
            else if (next is EmptyRoom empty)
            {
                var daysafe = NextSceneTrigger.GetNextLayout(empty.GotoLevel);
                Generate(daysafe, Mode.Append);
            }
        }

        /// <summary>
        /// Does nothing when no room is active.
        /// </summary>
        public static void ReloadCurrent()
        {
            if (activeRoom == null) return;

            Mivador.CoroutineUtil.shared.StartCoroutine(CoReload());
        }

        /// <summary>
        /// Holds the seed returned by the last DestroyScene during a reload.
        /// </summary>
        public static int? RoomSeed { get; set; }

        /// <summary>
        /// Fades in, waits 0.3 seconds of scaled time, destroys the room's scene while keeping its
        /// seed, then re-enters the same room.
        /// </summary>
        private static IEnumerator CoReload()
        {
            LoadingImageEffect.FadeIn();
            yield return new WaitForSeconds(.3f);

            RoomSeed = activeRoom.DestroyScene();
            ChangeActiveRoom(activeRoom);
        }

        /// <summary>
        /// True between a PushActiveRoom and the matching PopActiveRoom or ClearPrevState.
        /// </summary>
        public static bool HasPrevState => prevState != null;

        /// <summary>
        /// Saves the current room, scene and position, then moves to the next room. A second push
        /// overwrites the saved state, so only one level of return is kept.
        /// </summary>
        public static void PushActiveRoom(LordeTo.Room current, Room next, Door other, Vector2 position)
        {
            prevState = new PrevState
            {
                LastRoom = activeRoom,
                Scene = current,
                Position = position
            };

            ChangeActiveRoom(next, other);
            SCBUtility.UnitUtility.EnableInput(true, nameof(SCBUI.Dialog));
        }

        /// <summary>
        /// Reactivates the pushed room, moves its spawn point to the saved position and re-enters
        /// it with no door. It then clears the saved state, refreshes the minimap, fades out and
        /// re-enables input.
        /// </summary>
        public static void PopActiveRoom()
        {
            if (prevState == null)
            {
                Debug.LogError("No prev state!");
                return;
            }

            if (activeRoom != null)
            {
                activeRoom.SetActive(false);
            }

            prevState.LastRoom.SetActive(true);
            activeRoom = prevState.LastRoom;

            prevState.Scene.MovePlayerSpawnPoint(prevState.Position);
            prevState.Scene.EnterFromDoor(null);

            prevState = null;
            MiniMap.active.UpdateMap();
            LoadingImageEffect.FadeOut();
            SCBUtility.UnitUtility.EnableInput(true, nameof(SCBUI.Dialog));
        }

        public static Vector3? GetPrevStatePosition()
        {
            return prevState?.Position;
        }

        /// <summary>
        /// Marks the active room visited. Unless the room has DontSaveOnEntrance, the player stats
        /// are also stored and the game is saved.
        /// </summary>
        public static void VisitActiveRoom() 
        { 
            if(activeRoom != null) activeRoom.Visited = true;
            if(activeRoom != null && !activeRoom.DontSaveOnEntrance) { PrefsUtil.CurSaveData.PlayerData = SCBUtility.PlayerStats.Save(InitTest.Player); PrefsUtil.CurSaveData.SaveGame(); PrefsUtil.Save(); }
        }
    }
}
