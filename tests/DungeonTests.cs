/*
 * Tests the dungeon from layout assets to loaded scenes. Helper builders create layout and room
 * configuration assets in memory and register room scenes as builder callbacks. Each test then
 * drives LayoutMgr through generation, scene loading or save-and-restore. The tests first create a
 * DungeonMgr, step one frame, call LayoutMgr, and step or run frames again before reading
 * LayoutMgr.Graph or the active scene. Each test ends by requiring the shared Errors log to be
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using LordeTo;
using ProceduralDungeon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using PDRoom = ProceduralDungeon.Room;
using Room = LordeTo.Room;

public class DungeonTests : TestWorld
{
    // ---- the assets, as the project holds them ----

    static DoorConfiguration DoorCfg(Door.Dir dir, float x = 0, float y = 0)
    {
        // The door's position is (x, y), and acceptableLevels has every bit set by casting ~0, so
        // as a flag mask it covers every Level value.
        return new DoorConfiguration { Dir = dir, Position = new Vector2(x, y), acceptableLevels = (Level)~0 };
    }

    static T RoomCfg<T>(string scene, RoomCategory category, int count, params DoorConfiguration[] doors) where T : RoomConfiguration
    {
        // Generic over the configuration type so the same builder makes plain rooms and
        // HybridConfiguration blocks. Both name and SceneName are the scene string: tests identify
        // vertices by Config.name, and RoomScene registers scenes under that same string.
        var cfg = ScriptableObject.CreateInstance<T>();
        cfg.name = scene;
        cfg.SceneName = scene;
        cfg.Category = category;
        cfg.Count = count;
        cfg.Grids = new Vector2Int(10, 8);
        cfg.Doors = doors;
        return cfg;
    }

    static RoomConfiguration RoomCfg(string scene, RoomCategory category, params DoorConfiguration[] doors)
    {
        // A plain room whose Count is 1.
        return RoomCfg<RoomConfiguration>(scene, category, 1, doors);
    }

    static LayoutConfig Layout(string name, params RoomConfiguration[] rooms)
    {
        // RoomCount follows the number of rooms passed, and the seed is fixed at 42 so generation
        // repeats from run to run. Configurations is assigned through Set by field name rather
        // than through a property.
        var cfg = ScriptableObject.CreateInstance<LayoutConfig>();
        cfg.name = name;
        cfg.RoomCount = rooms.Length;
        cfg.SEED = 42;
        cfg.LinearGraph = true;
        cfg.ChapterTitle = "chapter1";
        Set(cfg, "Configurations", rooms);
        return cfg;
    }

    /// Safe → a block of two rooms (a hybrid: the big hall, then the side room) → teleport, doors left/right.
    static LayoutConfig LinearLayout()
    {
        // Both rooms of the block have a left door at x -6.4 and a right door at 6.4; the hall is
        // also marked Big and locks its left door on entrance.
        var hall = RoomCfg("hall", RoomCategory.Battle, DoorCfg(Door.Dir.Left, -6.4f), DoorCfg(Door.Dir.Right, 6.4f));
        hall.Big = true;
        hall.Doors[0].LockOnEnterance = true;
        var side = RoomCfg("side", RoomCategory.Battle, DoorCfg(Door.Dir.Left, -6.4f), DoorCfg(Door.Dir.Right, 6.4f));
        // The hybrid gets a Count of 0 and no doors of its own. Its Rooms order, hall then side,
        // is what the generation test expects back as the block's SceneNames.
        var cave = RoomCfg<HybridConfiguration>("cave", RoomCategory.Battle, 0);
        cave.Rooms = new[] { hall, side };
        // The order of the rooms passed here becomes the vertex order: safe, cave, teleport.
        return Layout("Dungeon1",
            RoomCfg("safe", RoomCategory.Safe, DoorCfg(Door.Dir.Right, 6.4f)),
            cave,
            RoomCfg("teleport", RoomCategory.Teleport, DoorCfg(Door.Dir.Left, -6.4f)));
    }

    static void Dungeon()
    {
        // Scenes are registered before the DungeonMgr is added to the current scene.
        Scenes.Register();
        new GameObject("DungeonMgr").AddComponent<DungeonMgr>();
    }

    /// The "UI" scene the dungeon loads into: the dungeon manager and the mini-map camera with its images.
    static void UIScene()
    {
        // Runs as the builder of the "UI" scene that PlayableLayout registers, so the dungeon's
        // new scene gets its camera, managers and mini-map.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("DungeonMgr").AddComponent<DungeonMgr>();
        new GameObject("A*").AddComponent<AstarPath>();
        new GameObject("LightState").AddComponent<LightStateController>();
        var init = new GameObject("Init");
        init.tag = "Init";
        var spawner = init.AddComponent<InitTest>();
        spawner.PlayerPreb = Prefab("Player", typeof(Rigidbody2D), typeof(SeldaVan.UnitController), typeof(SeldaVan.UnitBehaviorTreeMsgCenter), typeof(CameraFollower));
        Resources.Register("UnitConfig/Default", ScriptableObject.CreateInstance<SeldaVan.UnitConfig>());
        // The spawner gets its player prefab and a default UnitConfig resource, but it is left
        // disabled.
        spawner.enabled = false;
        var canvas = new GameObject("MiniMapCanvas", typeof(RectTransform), typeof(CanvasGroup));
        var cam = Child(canvas, "MiniMapCamera", typeof(Camera));
        // The camera stays inactive while MiniMap and MapPalette fields are filled in. Their Awake
        // and OnEnable only run at the SetActive(true) at the end, once every field is set.
        cam.SetActive(false);
        Set(cam.AddComponent<MapPalette>(), "colors", new[] { Color.gray, Color.white, Color.yellow });
        var map = cam.AddComponent<MiniMap>();
        Set(map, "largeUI", Child(canvas, "Large", typeof(RectTransform), typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>());
        Set(map, "smallUI", Child(canvas, "Small", typeof(RectTransform), typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>());
        Set(map, "playerUI", Child(canvas, "Player", typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
        var arrow = Child(canvas, "Arrow", typeof(RectTransform));
        Child(arrow, "Text", typeof(RectTransform), typeof(UnityEngine.UI.Text));
        Set(map, "arrow", arrow.GetComponent<RectTransform>());
        Set(map, "edgeDetection", Shader.Find("Hidden/EdgeDetect"));
        Set(map, "lineMat", new Material(Shader.Find("Unlit/Color")));
        cam.SetActive(true);
    }

    /// A room scene: its root holds the Room (trigger box, tile marks) and one RoomExit a door.
    static void RoomScene(string name, params Door.Dir[] exits)
    {
        // Registers a builder under the scene name. The root stays inactive until UnitMarks, the
        // spawn pivot and the exits are in place, so the Room wakes with them already set.
        SceneManager.Register(name, () =>
        {
            var root = new GameObject(name);
            root.SetActive(false);
            var box = root.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(3.2f, 2.56f);
            var room = root.AddComponent<Room>();
            // A 20 × 16 mark grid, 320 tiles, all TransparentFX.
            Set(room, "UnitMarks", new RoomMark { Width = 20, Height = 16, Marks = Enumerable.Repeat(Tile.TransparentFX, 20 * 16).ToArray() });
            room.PlayerSpawnPivot = Child(root, "Spawn").transform;
            foreach (var dir in exits)
            {
                // Each exit faces its door direction and sits 1.5 units from the root along it.
                var exit = Child(root, "Exit" + dir, typeof(RoomExit)).GetComponent<RoomExit>();
                exit.Direction = Door.ToVector(dir);
                exit.transform.localPosition = Door.ToVector(dir) * 1.5f;
            }
            root.SetActive(true);
        });
    }

    static NextRoomTrigger ExitPrefab(string name)
    {
        var go = new GameObject(name);
        // Built inactive with a kinematic trigger body, then turned into an asset the layout can
        // instantiate.
        go.SetActive(false);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var trigger = go.AddComponent<NextRoomTrigger>();
        Resources.MakeAsset(go);
        return trigger;
    }

    static TunnelDoor DoorPrefab(string name)
    {
        var go = new GameObject(name);
        // Inactive, like the exit prefab, before it becomes an asset.
        go.SetActive(false);
        var door = go.AddComponent<TunnelDoor>();
        Resources.MakeAsset(go);
        return door;
    }

    static LayoutConfig PlayableLayout()
    {
        var cfg = LinearLayout();
        // Every exit slot points at the one prefab named ExitLeft.
        cfg.Exit = cfg.ExitUp = cfg.ExitDown = cfg.ExitLeft = ExitPrefab("ExitLeft");
        cfg.DoorH = cfg.DoorV = DoorPrefab("Door");
        cfg.FacadeLeaves = new[] { Prefab("leaf_shadow_0", typeof(SpriteRenderer)) };
        // Registers the UI scene and one room scene per SceneName used by the layout's rooms; the
        // block's hall and side each get their own scene.
        SceneManager.Register("UI", UIScene);
        RoomScene("safe", Door.Dir.Right);
        RoomScene("hall", Door.Dir.Left, Door.Dir.Right);
        RoomScene("side", Door.Dir.Left, Door.Dir.Right);
        RoomScene("teleport", Door.Dir.Left);
        return cfg;
    }

    // ---- layout generation ----

    [Fact]
    public void GenerateBuildsALinearRoomGraphFromTheLayoutConfig()
    {
        Dungeon();
        var cfg = LinearLayout();

        Engine.Step();   // the thread that steps the frames is the main thread (Unity's synchronization context)

        // Generation alone, without the playable assets or scenes, is enough to build the graph.
        LayoutMgr.Generate(cfg);
        Engine.Step();

        var graph = LayoutMgr.Graph;
        Assert.Equal(new[] { "safe", "cave", "teleport" }, graph.Vertices.Select(m => m.Config.name));
        // The hybrid becomes a Block vertex that keeps its rooms' scene order and exposes a Right
        // door but no Up door.
        var block = Assert.IsType<Block>(graph.Vertices[1]);
        Assert.Equal(new[] { "hall", "side" }, block.SceneNames);
        Assert.True(block.HasDoor(Door.Dir.Right));
        Assert.False(block.HasDoor(Door.Dir.Up));
        // The safe room has exactly one edge: its Right door leads into the block. The teleport's
        // single edge also leads into the block.
        Assert.True(graph.GetEdgesOfVertex(graph.Vertices[0], out var edges));
        var door = Assert.Single(edges);
        Assert.Equal(Door.Dir.Right, door.Item1.Direction);
        Assert.Same(block, door.Item2.Room);
        Assert.True(graph.GetEdgesOfVertex(graph.Vertices[2], out edges));
        Assert.Same(block, Assert.Single(edges).Item2.Room);
        Assert.Contains(Log, m => m.Contains("V: Block") && m.Contains(".Right - "));
        Assert.Empty(Errors);
    }

    // ---- room instantiation and wiring ----

    [Fact]
    public void GeneratedRoomsAreLoadedPlacedAndWiredInANewScene()
    {
        Dungeon();
        var cfg = PlayableLayout();

        Engine.Step();   // the thread that steps the frames is the main thread (Unity's synchronization context)

        LayoutMgr.Generate(cfg);
        // One second of frames lets the layout scene load and the first room be placed.
        Engine.Run(1f);

        var scene = SceneManager.GetActiveScene();
        // The new scene is named after the layout, followed by " @ ".
        Assert.StartsWith("Dungeon1 @ ", scene.name);
        var roots = scene.GetRootGameObjects().ToDictionary(m => m.name);
        var graph = LayoutMgr.Graph;
        var block = (Block)graph.Vertices[1];
        // a built game loads the first room; the others load as the player enters them
        Assert.True(roots["safe"].activeSelf);
        Assert.False(roots.ContainsKey(block.Name));
        Assert.False(roots.ContainsKey("teleport"));
        Assert.Equal((Vector3)graph.Vertices[0].Position, roots["safe"].transform.position);
        // The safe room's exit trigger is named after its door direction and the room it leads to.
        var toBlock = roots["safe"].GetComponentInChildren<NextRoomTrigger>();
        Assert.EndsWith("(Right) -> " + block.Name, toBlock.name);
        Assert.NotNull(roots["safe"].GetComponent<RoomGridGraph>());
        // Only the loaded room has a pathfinding graph, named after it.
        Assert.Equal("safe", Assert.Single(AstarPath.active.data.graphs).name);
        Assert.Equal(1, roots["MINI-MAP"].transform.childCount);
        Assert.NotNull(roots["safe"].GetComponentInChildren<edgeMoveController>(true));
        Assert.Empty(Errors);
    }

    // ---- layout save and restore ----

    [Fact]
    public void SavingTheRunKeepsTheLayoutAndContinuingRebuildsIt()
    {
        Dungeon();
        var cfg = PlayableLayout();
        // The layout and a LevelConfig whose R1 and R2 both hold it are registered by resource
        // path.
        Resources.Register("Dungeon/Dungeon1", cfg);
        var level = ScriptableObject.CreateInstance<LevelConfig>();
        level.name = "LevelConfig";
        level.R1 = level.R2 = new[] { cfg };
        Resources.Register("Layout/LevelConfig", level);
        RoundMgr.Reset();
        Engine.Step();   // the thread that steps the frames is the main thread (Unity's synchronization context)
        LayoutMgr.Generate(cfg);
        Engine.Run(1f);
        var saved = LayoutMgr.Graph;

        var run = PrefsUtil.CurSaveData;
        // The tutorial is marked finished before saving, and the test then expects the run to be
        // continuable.
        run.TutorialStage = LordeTo.Tutorial.Stage.Finished;
        run.SaveGame();
        Assert.True(run.CanContinueLastGame);

        // Loading from the saved layout builds a new graph object with the same vertex names and
        // block scenes. It makes the first vertex the active room, with the safe room shown.
        LayoutMgr.Load(run.Layout);
        Engine.Run(1f);

        var graph = LayoutMgr.Graph;
        Assert.NotSame(saved, graph);
        Assert.Equal(saved.Vertices.Select(m => m.Name), graph.Vertices.Select(m => m.Name));
        Assert.Equal(new[] { "hall", "side" }, graph.Vertices[1].SceneNames);
        Assert.Same(graph.Vertices[0], LayoutMgr.ActiveRoom);
        Assert.True(SceneManager.GetActiveScene().GetRootGameObjects().Single(m => m.name == "safe").activeSelf);
        Assert.Empty(Errors);
    }
}
