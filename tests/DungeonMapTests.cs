using System.Collections.Generic;
using System.Linq;
using LordeTo;
using ProceduralDungeon;
using Rewired;
using SCBInput;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Room = LordeTo.Room;

/// <summary>
/// Builds the dungeon, the "UI" scene and the room scenes that the tests below play through.
/// </summary>
public class DungeonMapTests : TestWorld
{
    // ---- the "UI" scene, the player and the room scenes, as the project holds them ----

    /// The player prefab InitTest spawns: body, skeleton, AI message centre, camera follower, hit box, fog edge detector.
    static GameObject PlayerPrefab()
    {
        // Each object starts inactive, so its components wake only after every field below is set.
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        // Gravity is off for a top-down body, so the player doesn't slide off while standing
        // still.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        go.AddComponent<UnitController>().HP = 100;
        var actions = go.AddComponent<UnitActionMgr>();
        actions.SpineAnim = Child(go, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var anim = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        anim.Key = "idle";
        anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.DOWN, SpineAnimName = "idle" });
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = new List<UnitSpineAnimScriptObject> { anim } });
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<CameraFollower>();
        go.AddComponent<FogEdgeDetector>().edgeFogLayer = LayerMask.GetMask("EdgeFog");
        var hit = Child(go, "hit", typeof(Rigidbody2D), typeof(CircleCollider2D));
        hit.GetComponent<Rigidbody2D>().gravityScale = 0f;
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.AddComponent<PlayerHit>();
        return Resources.MakeAsset(go);
    }

    static void UIScene(GameObject player)
    {
        var main = new GameObject("Main Camera", typeof(Camera));
        main.tag = "MainCamera";
        main.transform.position = new Vector3(0, 0, -5);
        new GameObject("UILight", typeof(Light), typeof(LightStateController));
        new GameObject("DungeonMgr").AddComponent<DungeonMgr>();
        new GameObject("A*").AddComponent<AstarPath>();
        new GameObject("Input").AddComponent<InputMgrHelper>();
        var canvas = new GameObject("MiniMapCanvas", typeof(RectTransform), typeof(CanvasGroup));
        var cam = Child(canvas, "MiniMapCamera", typeof(Camera));
        // The camera stays inactive while MiniMap's serialized fields are filled in, and is
        // switched on again once they are all set.
        cam.SetActive(false);
        Set(cam.AddComponent<MapPalette>(), "colors", new[] { Color.gray, Color.white, Color.yellow });
        var map = cam.AddComponent<MiniMap>();
        var large = Child(canvas, "LargePanel", typeof(RectTransform));
        Set(map, "largeUI", Child(large, "Large", typeof(RectTransform), typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>());
        Set(map, "smallUI", Child(canvas, "Small", typeof(RectTransform), typeof(UnityEngine.UI.RawImage)).GetComponent<UnityEngine.UI.RawImage>());
        Set(map, "playerUI", Child(large, "Player", typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
        var arrow = Child(large, "Arrow", typeof(RectTransform));
        Child(arrow, "Text", typeof(RectTransform), typeof(UnityEngine.UI.Text));
        Set(map, "arrow", arrow.GetComponent<RectTransform>());
        Set(map, "edgeDetection", Shader.Find("Hidden/EdgeDetect"));
        Set(map, "lineMat", new Material(Shader.Find("Unlit/Color")));
        cam.SetActive(true);
        var init = new GameObject("Init");
        init.tag = "Init";
        var initTest = init.AddComponent<InitTest>();
        initTest.PlayerPreb = player;
        // InitTest stays off until Play has generated the dungeon, so it can't spawn the player
        // before any room exists.
        initTest.enabled = false;
    }

    /// Tile marks of a 6.4 x 4 room (40 x 25 cells): a ring of edge fog two cells deep, walkable floor inside.
    static RoomMark Marks()
    {
        // 40 x 25 cells over 6.4 x 4 units makes each cell 0.16 units square (6.4 / 40 = 4 / 25 =
        // 0.16).
        const int w = 40, h = 25;
        var marks = new Tile[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                marks[y * w + x] = Tile.TransparentFX | (x < 2 || y < 2 || x >= w - 2 || y >= h - 2 ? Tile.EdgeFog : Tile.Unit);
        return new RoomMark { Width = w, Height = h, Marks = marks };
    }

    /// A room scene: root (on the layer A* ignores) with the trigger box and the Room, a spawn point, one RoomExit a door.
    static void RoomScene(string name, System.Action<GameObject> extra, params Door.Dir[] exits)
    {
        SceneManager.Register(name, () =>
        {
            var root = new GameObject(name);
            // The root stays inactive until the Room has its marks, spawn pivot, exits and extras,
            // so its Awake sees a finished room.
            root.SetActive(false);
            root.layer = LayerMask.NameToLayer("Ignore Raycast");
            var box = root.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(6.4f, 4f);
            var room = root.AddComponent<Room>();
            Set(room, "UnitMarks", Marks());
            room.PlayerSpawnPivot = Child(root, "Spawn").transform;
            foreach (var dir in exits)
            {
                var exit = Child(root, "Exit" + dir, typeof(RoomExit)).GetComponent<RoomExit>();
                exit.Direction = Door.ToVector(dir);
                // An exit sits 2.5 units from the centre: inside the 3.2 half-width on the sides,
                // but past the 2.0 half-height for up and down.
                exit.transform.localPosition = Door.ToVector(dir) * 2.5f;
            }
            // The extra objects are added before activation, so the room wakes with them in place.
            extra?.Invoke(root);
            root.SetActive(true);
        });
    }

    /// safe → cave (a block: the big hall, then the side room) → teleport, doors right/left; the safe room holds a rock and an edge-fog wall, the teleport room a map mark.
    static LayoutConfig Dungeon()
    {
        Scenes.Register();
        var player = PlayerPrefab();
        SceneManager.Register("UI", () => UIScene(player));
        RoomScene("safe", root =>
        {
            var rock = Child(root, "Rock", typeof(BoxCollider2D));
            rock.layer = LayerMask.NameToLayer("Obstacle");
            rock.transform.localPosition = new Vector3(-1.6f, 0.8f);
            rock.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
            var wall = Child(root, "FogWall", typeof(BoxCollider2D));
            wall.layer = LayerMask.NameToLayer("EdgeFog");
            wall.GetComponent<BoxCollider2D>().isTrigger = true;
            wall.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            wall.transform.localPosition = new Vector3(2f, 0f);
        }, Door.Dir.Right);
        RoomScene("hall", null, Door.Dir.Left, Door.Dir.Right);
        RoomScene("side", null, Door.Dir.Left, Door.Dir.Right);
        RoomScene("teleport", root => Set(Child(root, "Statue").AddComponent<MiniMapCustomMark>(), "icon", Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.one * 0.5f)), Door.Dir.Left);
        var cfg = ScriptableObject.CreateInstance<LayoutConfig>();
        cfg.name = "Dungeon1";
        // A fixed seed, so every run gets the same layout.
        cfg.SEED = 42;
        cfg.LinearGraph = true;
        cfg.ChapterTitle = "chapter1";
        var cave = ScriptableObject.CreateInstance<HybridConfiguration>();
        cave.name = cave.SceneName = "cave";
        cave.Category = RoomCategory.Battle;
        cave.Grids = new Vector2Int(10, 8);
        var hall = Scenes.RoomConfig("hall", RoomCategory.Battle, 1, Door.Dir.Left, Door.Dir.Right);
        hall.Big = true;
        cave.Rooms = new[] { hall, Scenes.RoomConfig("side", RoomCategory.Battle, 1, Door.Dir.Left, Door.Dir.Right) };
        var rooms = new[] { Scenes.RoomConfig("safe", RoomCategory.Safe, 1, Door.Dir.Right), cave, Scenes.RoomConfig("teleport", RoomCategory.Teleport, 1, Door.Dir.Left) };
        // There are three entries, so the linear graph has three vertices. The cave's two rooms
        // count as one entry: Vertices[2] is the teleport room.
        cfg.RoomCount = rooms.Length;
        Set(cfg, "Configurations", rooms);
        var exit = new GameObject("Exit");
        exit.SetActive(false);
        exit.AddComponent<BoxCollider2D>().isTrigger = true;
        exit.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        exit.AddComponent<NextRoomTrigger>();
        cfg.Exit = cfg.ExitUp = cfg.ExitDown = cfg.ExitLeft = Resources.MakeAsset(exit).GetComponent<NextRoomTrigger>();
        cfg.FacadeLeaves = new[] { Prefab("leaf_shadow_0", typeof(SpriteRenderer)) };
        var door = new GameObject("Door");
        door.SetActive(false);
        door.AddComponent<BoxCollider2D>();
        Child(door, "spine", typeof(MeshRenderer), typeof(SkeletonAnimation));
        // Set returns the component, so both animation names are set in one chained call.
        Set(Set(door.AddComponent<TunnelDoor>(), "OpenAnim", "door0{0}_open"), "CloseAnim", "door0{0}_close");
        cfg.DoorH = cfg.DoorV = Resources.MakeAsset(door).GetComponent<TunnelDoor>();
        return cfg;
    }

    /// Generates the dungeon and spawns the player in the first room. The stand-in's LoadSceneAsync resumes the loader
    /// after the room's Start, so the first room's SpawnPlayerOnStart comes too late: spawn as Room.SpawnPlayer does.
    Room Play()
    {
        Engine.Step();   // the thread that steps the frames is the main thread (Unity's synchronization context)
        LayoutMgr.Generate(Dungeon());
        Engine.Run(1f);
        // InitTest is enabled only after a second of generation frames.
        GameObject.FindWithTag("Init").GetComponent<InitTest>().enabled = true;
        Engine.Step(2);
        CameraFollower.active.EnableCameraFollower();
        var safe = LayoutMgr.Graph.Vertices[0].SceneRooms.First();
        safe.EnterFromDoor(null);
        Engine.Run(3f);   // the player appears once the loading screen has faded and the spawn effect has played; the room scans its grid a second later
        // Any error logged while loading fails every test at this point.
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        return safe;
    }


    static void Press(string button)
    {
        // The press and the release each get a frame of their own, so both the button-down and the
        // button-up are seen.
        Pad.SetButton(button, true);
        Engine.Step();
        Pad.SetButton(button, false);
        Engine.Step();
    }

    // ---- mini-map ----

    [Fact]
    public void TheMiniMapShowsRoomsCorridorsAndMarksAndTeleportsToThePickedRoom()
    {
        MiniMap.SplinePath = false;     // the game's line-renderer corridors, whose points can be read back
        var safe = Play();
        var graph = LayoutMgr.Graph;
        // a built game loads a room as the player enters it: go through the rooms and back
        foreach (var room in new[] { graph.Vertices[1], graph.Vertices[2], graph.Vertices[0] })
        {
            LayoutMgr.ChangeActiveRoom(room);
            Engine.Run(1f);
        }
        var mapRoot = GameObject.Find("MINI-MAP").transform;
        var rooms = mapRoot.GetComponentsInChildren<RoomGUI>(true);
        // There is one RoomGUI per graph vertex, named after it and in vertex order.
        Assert.Equal(graph.Vertices.Select(m => m.Name), rooms.Select(m => m.name));
        // the separator keeps the rooms' map areas apart
        for (int i = 0; i < rooms.Length; i++)
            for (int j = i + 1; j < rooms.Length; j++)
                Assert.False(rooms[i].Bounds.Intersects(rooms[j].Bounds), rooms[i].name + " overlaps " + rooms[j].name);
        // corridors: a line from each door to the linked room's door, drawn once the room texture is read back
        var corridors = mapRoot.GetComponentsInChildren<LineRenderer>(true);
        // Three rooms in a linear graph are linked by two edges, so there are two corridors.
        Assert.Equal(2, corridors.Length);
        Assert.All(corridors, m => Assert.True(m.positionCount >= 2));
        var door = rooms[0].DoorMap.Values.Single();
        // The corridor's first point is the door position snapped to the 1.28 grid.
        Assert.Equal((Vector3)SnapToGrid.Snap(door.position, 1.28f), corridors[0].GetPosition(0));

        // open the map (held), pick the next room twice, confirm with Roll
        var ui = Object.FindObjectOfType<CanvasGroup>();
        Pad.SetButton("MiniMap", true);
        Engine.Run(0.5f);
        // Holding the map button for half a second fades the canvas almost fully in.
        Assert.True(ui.alpha > 0.9f);
        // The palette is {gray, white, yellow}: white marks the current room, yellow the picked
        // one, gray the others.
        Assert.Equal(Color.white, rooms[0].Color);
        Press("TeleportR");
        Assert.Equal(Color.yellow, rooms[1].Color);
        Press("TeleportR");
        Assert.Equal(Color.yellow, rooms[2].Color);
        // Moving the pick on returns the previously picked room to gray.
        Assert.Equal(Color.gray, rooms[1].Color);
        Press("Roll");
        Pad.SetButton("MiniMap", false);
        // Two seconds let the teleport load the picked room and switch to it.
        Engine.Run(2f);
        Assert.Same(graph.Vertices[2], LayoutMgr.ActiveRoom);
        Assert.False(safe.gameObject.activeSelf);
        var teleport = graph.Vertices[2].SceneRooms.First();
        Assert.True(teleport.gameObject.activeSelf);
        // the teleport room's statue puts its mark on the room's map area once the room runs
        Assert.Contains(teleport.GetComponentInChildren<MiniMapCustomMark>(), rooms[2].Areas[0].Marks);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- per-room A* grid ----

    [Fact]
    public void TheRoomGridTakesItsWalkableFloorFromTheRoomMarksAndRescansWhenIssued()
    {
        var safe = Play();
        var grid = safe.AstarGraph;
        Assert.Same(grid.Graph, Assert.Single(AstarPath.active.data.graphs));
        // Looks up the nearest A* node at an offset from the safe room's centre.
        Pathfinding.GraphNode Node(Vector3 offset) => AstarPath.active.GetNearest(safe.transform.position + offset).node;
        // entering ran the room's scan: marked floor is walkable at the texture's penalty, the fog ring and the rock are not
        var floor = Node(new Vector3(-1f, -1f));
        Assert.True(floor.Walkable);
        Assert.Equal(254u, floor.Penalty);
        // The fog ring is 2 cells of 0.16 units deep, so x runs from -3.2 to -2.88 on the left;
        // -3.1 lies inside it.
        Assert.False(Node(new Vector3(-3.1f, 0f)).Walkable);
        // At the top the ring spans y from 1.68 to 2.0, so y = 1.9 is fog.
        Assert.False(Node(new Vector3(0.5f, 1.9f)).Walkable);
        var rock = safe.transform.Find("Rock");
        // The 0.3-unit rock at (-1.6, 0.8) is on the Obstacle layer and blocks its node.
        Assert.False(Node(rock.localPosition).Walkable);

        // the rock is moved away: the graph keeps it until the issued scan comes due
        var at = rock.localPosition;
        rock.localPosition = new Vector3(1f, -1f);
        // The scan comes due after 0.5 s. At 0.2 s the old graph still holds; at 0.7 s it has been
        // rescanned.
        grid.IssueScan(0.5f);
        Engine.Run(0.2f);
        Assert.False(Node(at).Walkable);
        Engine.Run(0.5f);
        Assert.True(Node(at).Walkable);
        Assert.False(Node(new Vector3(1f, -1f)).Walkable);
        Assert.Empty(Errors);
    }

    // ---- fog-of-war edges ----

    [Fact]
    public void TheRoomsEdgeFogIsDecoratedFilledAndDriftsAgainstTheCamera()
    {
        var safe = Play();
        var fog = safe.fogOfWarGameObj;
        Assert.Same(safe.transform, fog.transform.parent);
        // fog texture: red where the marks hold edge fog, clear on the floor
        var tex = (Texture2D)fog.GetComponent<Renderer>().material.GetTexture("_OutputTex");
        // The texture has one pixel per mark cell, 40 x 25.
        Assert.Equal(new Vector2Int(40, 25), new Vector2Int(tex.width, tex.height));
        var pixels = tex.GetPixels32();
        // Pixel 0 is cell (0, 0), a corner of the fog ring.
        Assert.Equal(new Color32(255, 0, 0, 255), pixels[0]);
        // Index 12 * 40 + 20 is cell (20, 12), the middle of the floor.
        Assert.Equal(new Color32(0, 0, 0, 0), pixels[12 * 40 + 20]);
        // leaves along the edge of the fog, and the black fill around the room
        var leaves = fog.transform.Cast<Transform>().Where(m => int.TryParse(m.name, out _)).ToList();
        Assert.NotEmpty(leaves);
        // Leaves are the children with numeric names. Each lies beyond 2.4 units across or 1.2
        // units up from the centre, never over the floor's middle.
        Assert.All(leaves, m => Assert.True(Mathf.Abs(m.position.x - fog.transform.position.x) > 2.4f || Mathf.Abs(m.position.y - fog.transform.position.y) > 1.2f, m.position.ToString()));
        // Apart from the leaves, eight sprite children make up the black fill.
        Assert.Equal(8, fog.transform.Cast<Transform>().Except(leaves).Count(m => m.GetComponent<SpriteRenderer>()));

        // the edge wall two units to the player's right lets the fog move; the fog drifts against the camera
        var drift = fog.GetComponent<edgeMoveController>();
        Assert.Same(drift, FogEdgeDetector.edgeController);
        Assert.Equal(5f, drift.currentSpeed);
        var cam = Camera.main.transform;
        var cam0 = cam.position;
        var fog0 = fog.transform.position;
        InitTest.Player.transform.position += new Vector3(0.6f, 0f);
        Engine.Run(0.3f);
        var moved = cam.position.x - cam0.x;
        Assert.True(moved > 0.1f, moved.ToString());
        // The fog moves the opposite way to the camera, by 25-30% of its travel. A camera move of
        // 0.4 units moves the fog 0.1 to 0.12 units.
        Assert.InRange(fog0.x - fog.transform.position.x, 0.25f * moved, 0.3f * moved);
        Assert.Empty(Errors);
    }
}
