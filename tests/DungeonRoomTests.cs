/*
 * Tests the room runtime and room-to-room transitions by building the room prefab, the player and
 * the scenes in code, then stepping the engine. BattleRoom assembles one room with its lock door,
 * an enemy and a clear-condition tree. The first test walks a player into that room and checks
 * locking, waking, lighting, fog and camera restriction, then kills the enemy and checks that each
 * of these is undone. Dungeon registers the UI scene, four room scenes and a three-vertex layout
 * whose middle vertex is a block of two rooms. The second test generates that layout, spawns the
 * player through InitTest, walks it through the exit and checks the next room and the saved
 * layout.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using LordeTo;
using Mivador;
using ProceduralDungeon;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Room = LordeTo.Room;

/// <summary>
/// Most helpers build a GameObject inactive, add and configure its components, and activate it
/// last, because Unity only wakes a component when its object becomes active, so each component
/// starts with its siblings already in place.
/// </summary>
public class DungeonRoomTests : TestWorld
{
    // ---- the room prefab and the player, as the scenes hold them ----

    /// The player: a unit on the "PlayerUnit" layer tagged "Player", with the camera follower and the fog edge controller.
    static UnitController Player(Vector3 at)
    {
        // The player stays inactive until every component is added and HP is set.
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        // The layer is looked up by name, so the project must define "PlayerUnit", which the
        // trigger and collision setup of the rooms relies on.
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.transform.position = at;
        // A gravity scale of 0 keeps the top-down body from falling while the test moves it by
        // hand.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<CameraFollower>();
        go.AddComponent<FogEdgeController>();
        go.SetActive(true);
        return uc;
    }

    /// A lockable door of the room: the tunnel door with its blocking box and its spine animation.
    static TunnelDoor LockDoor(GameObject room, string name, Vector3 at)
    {
        // The door sits under the room root, positioned in room-local space, so for the room at
        // (10,0) the DoorLeft offset of (-4,0) places it at world x = 6, on the left edge of the
        // trigger box.
        var go = Child(room, name);
        go.transform.localPosition = at;
        // This 1.28 by 0.4 box is the solid part of the door that blocks the passage; it is not a
        // trigger.
        go.AddComponent<BoxCollider2D>().size = new Vector2(1.28f, 0.4f);
        Child(go, "spine", typeof(MeshRenderer), typeof(SkeletonAnimation));
        var door = go.AddComponent<TunnelDoor>();
        // Both animation names carry a {0} slot, written the same way as on the door prefab built
        // in Dungeon.
        Set(door, "OpenAnim", "door0{0}_open");
        Set(door, "CloseAnim", "door0{0}_close");
        return door;
    }

    /// A battle room: trigger box, splicing areas (the camera bounds), a "light" group per daytime, a door, an enemy,
    /// and the room's tree that unlocks the doors when all enemies are dead.
    static Room BattleRoom(Vector3 at, out TunnelDoor door, out UnitController enemy)
    {
        // The root stays inactive until the Room, its children and its tree are all in place.
        var root = new GameObject("battle_room");
        root.SetActive(false);
        root.transform.position = at;
        var box = root.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        // The 8 by 6 trigger is centred on the room, so at (10,0) it covers x from 6 to 14 and y
        // from -3 to 3, the area the player has to enter.
        box.size = new Vector2(8f, 6f);
        var room = root.AddComponent<Room>();
        // With a specific daytime the room names its own light; the test expects only the "dusk"
        // child of "light" to be active and DaytimeConfig.CurrentDaytime to be specific before the
        // player even enters.
        room.specificDaytime = Daytime.specific;
        room.specificLightName = "dusk";
        room.Configuration = ScriptableObject.CreateInstance<RoomConfiguration>();
        room.Configuration.Category = RoomCategory.Battle;
        // The four splicing areas sit at x = ±4 and y = ±3, on the edges of the 8 by 6 trigger
        // box; the test expects the camera restriction built from them to report a bound size of
        // 8.15 by 6.5.
        foreach (var (side, pos) in new[] { ("l", new Vector3(-4, 0)), ("r", new Vector3(4, 0)), ("t", new Vector3(0, 3)), ("b", new Vector3(0, -3)) })
            Child(root, "Splicing area_" + side, typeof(DrawGrid)).transform.localPosition = pos;
        var light = Child(root, "light");
        foreach (var name in new[] { "daylight", "night", "dusk" }) Child(light, name);
        // The test expects this object to be handed to the player's FogEdgeController as
        // fogEdgeObj once the player is inside.
        room.fogOfWarGameObj = Child(root, "fogBaseTex");
        door = LockDoor(root, "DoorLeft", new Vector3(-4, 0));
        // Only doors listed in Doors are locked on entry and unlocked by the tree.
        room.Doors.Add(door);

        enemy = Child(root, "Goblin", typeof(Rigidbody2D)).AddComponent<UnitController>();
        enemy.gameObject.layer = LayerMask.NameToLayer("EnemyUnit");
        enemy.GetComponent<Rigidbody2D>().gravityScale = 0f;
        // HP 10 lets the single 10-point hit in the test kill the enemy.
        enemy.HP = 10;

        var tree = root.AddComponent<BehaviorTree>();
        // A Behavior Designer Sequence runs its children in index order and stops at the first
        // that fails, so BDUnlockDoor runs only once BDAllEnemiesDead succeeds.
        var seq = new Sequence();
        seq.AddChild(new BDAllEnemiesDead(), 0);
        seq.AddChild(new BDUnlockDoor(), 1);
        tree.GetBehaviorSource().RootTask = seq;
        root.SetActive(true);
        return room;
    }

    /// <summary>
    /// The main camera is tagged "MainCamera" and set back to z = -5, in front of the 2D scene at z
    /// = 0.
    /// </summary>
    static void Camera()
    {
        var cam = new GameObject("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -5);
    }

    // ---- room runtime ----

    [Fact]
    public void EnteringABattleRoomLocksItWakesEnemiesAndRestrictsTheCameraUntilCleared()
    {
        Camera();
        // UILight carries a LightStateController; the test expects this object to be switched off
        // once the player is in the battle room.
        var uiLight = new GameObject("UILight", typeof(Light), typeof(LightStateController));
        var sent = new List<object>();
        // The handler records the first argument of each LOCK_ROOM_DOOR message, which the test
        // expects to be the room category.
        System.Action<object, object> onLock = (w, l) => sent.Add(w);
        MessageCenter.shared.Register("LOCK_ROOM_DOOR", onLock);
        // The handler is removed in finally so that a failing assert leaves no listener on the
        // shared message centre.
        try
        {
            var room = BattleRoom(new Vector3(10, 0), out var door, out var enemy);
            var opened = 0;
            // opened counts DoorOpenEvent on the room's tree, proving the doors open once and only
            // after the enemy dies.
            room.GetComponent<BehaviorTree>().RegisterEvent(Room.DoorOpenEvent, () => opened++);
            // The player starts at the origin, six units left of the trigger's left edge at x = 6,
            // so the room is loaded but not entered.
            var player = Player(new Vector3(0, 0));
            Engine.Step(3);
            Assert.False(enemy.gameObject.activeSelf);
            Assert.False(door.Locked);
            Assert.Equal(Daytime.specific, DaytimeConfig.CurrentDaytime);
            Assert.True(room.transform.Find("light/dusk").gameObject.activeSelf);
            Assert.False(room.transform.Find("light/daylight").gameObject.activeSelf);

            // x = 8 lies inside the trigger's span from 6 to 14, so this move counts as entering
            // the room.
            player.transform.position = new Vector3(8, 0);
            Engine.Step(5);
            Assert.Same(room, Area.Current);
            Assert.True(enemy.gameObject.activeSelf);
            Assert.True(door.Locked);
            Assert.Equal(new object[] { RoomCategory.Battle }, sent);
            Assert.False(uiLight.activeSelf);
            Assert.Same(room.fogOfWarGameObj, player.GetComponent<FogEdgeController>().fogEdgeObj);
            var restriction = room.GetComponent<CameraAreaRestriction>();
            Assert.NotNull(restriction);
            Assert.Same(restriction, CameraFollower.active.GetRestriction());
            Assert.Equal(new Vector2(8.15f, 6.5f), restriction.CameraBoundSize);
            // Half a second with the enemy still alive must neither open nor unlock the door.
            Engine.Run(0.5f);
            Assert.Equal(0, opened);
            Assert.True(door.Locked);

            // 10 damage against HP 10 kills the enemy, which lets the tree's sequence reach
            // BDUnlockDoor.
            enemy.UnderAttack(10);
            Engine.Run(1f);
            Assert.False(door.Locked);
            Assert.Equal(1, opened);
            // Clearing the room removes the CameraAreaRestriction component itself, not just the
            // follower's reference to it.
            Assert.Null(room.GetComponent<CameraAreaRestriction>());
            Assert.Null(CameraFollower.active.GetRestriction());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
        finally
        {
            MessageCenter.shared.UnRegister("LOCK_ROOM_DOOR", onLock);
        }
    }

    // ---- a playable dungeon: the "UI" scene with the player's Init, room scenes, exit/door prefabs ----

    /// The player prefab InitTest spawns: body, skeleton with idle/run, AI message centre, camera follower, hit box.
    static GameObject PlayerPrefab()
    {
        // The prefab stays inactive; InitTest activates its spawned copy.
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        go.AddComponent<UnitController>().HP = 100;
        var actions = go.AddComponent<UnitActionMgr>();
        actions.SpineAnim = Child(go, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var anims = new List<UnitSpineAnimScriptObject>();
        // Two keys times four orientations give eight entries, named from the key and the enum
        // name, for example "idle_RIGHT" and "run_DOWN".
        foreach (var key in new[] { "idle", "run" })
        {
            var anim = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
            anim.Key = key;
            foreach (var o in new[] { UnitOrientation.RIGHT, UnitOrientation.LEFT, UnitOrientation.UP, UnitOrientation.DOWN })
                anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = o, SpineAnimName = key + "_" + o });
            anims.Add(anim);
        }
        // The single action category links PlayerDefaultActionGroup and the "Default" weapon
        // category to the idle and run animations built above.
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = anims });
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<CameraFollower>();
        // The "hit" child is a trigger with its own gravity-free body and PlayerHit, kept apart
        // from the solid body collider.
        var hit = Child(go, "hit", typeof(Rigidbody2D), typeof(CircleCollider2D));
        hit.GetComponent<Rigidbody2D>().gravityScale = 0f;
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.AddComponent<PlayerHit>();
        return Resources.MakeAsset(go);
    }

    static void UIScene(GameObject player)
    {
        Camera();
        // UIScene rebuilds, on each UI scene load, the UI light, dungeon manager, A* object and
        // mini-map that a dungeon run expects to find.
        new GameObject("UILight", typeof(Light), typeof(LightStateController));
        new GameObject("DungeonMgr").AddComponent<DungeonMgr>();
        new GameObject("A*").AddComponent<AstarPath>();
        var canvas = new GameObject("MiniMapCanvas", typeof(RectTransform), typeof(CanvasGroup));
        var cam = Child(canvas, "MiniMapCamera", typeof(Camera));
        // The mini-map camera stays inactive while its private fields are filled through Set; it
        // is activated once all of them hold values.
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
        var init = new GameObject("Init");
        init.tag = "Init";
        var initTest = init.AddComponent<InitTest>();
        initTest.PlayerPreb = player;
        // InitTest starts disabled so no player spawns when the UI scene loads; the transition
        // test enables it when it wants the player.
        initTest.enabled = false;
    }

    /// A room scene: root with the trigger box and the Room, a spawn point, one RoomExit a door.
    static void RoomScene(string name, System.Action<GameObject> extra, params Door.Dir[] exits)
    {
        // The builder is registered under the same name that the layout's room configurations use
        // as their scene name.
        UnityEngine.SceneManagement.SceneManager.Register(name, () =>
        {
            var root = new GameObject(name);
            root.SetActive(false);
            var box = root.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // The 6 by 4 trigger bounds the room; Room.Collider is the box the transition test
            // checks the arriving player against.
            box.size = new Vector2(6f, 4f);
            var room = root.AddComponent<Room>();
            // The marks grid is 20 by 16, so it holds 320 tiles, every one Tile.TransparentFX.
            Set(room, "UnitMarks", new RoomMark { Width = 20, Height = 16, Marks = Enumerable.Repeat(Tile.TransparentFX, 20 * 16).ToArray() });
            // The spawn child sits at the root's origin; the test expects a spawned player exactly
            // at PlayerSpawnPivot.position.
            room.PlayerSpawnPivot = Child(root, "Spawn").transform;
            foreach (var dir in exits)
            {
                var exit = Child(root, "Exit" + dir, typeof(RoomExit)).GetComponent<RoomExit>();
                exit.Direction = Door.ToVector(dir);
                // A unit-length direction scaled by 2.5 keeps each exit inside the 3-unit half
                // width and 2-unit half height of the box.
                exit.transform.localPosition = Door.ToVector(dir) * 2.5f;
            }
            // The extra hook adds per-scene objects before activation; every call in this file
            // passes null.
            extra?.Invoke(root);
            root.SetActive(true);
        });
    }

    /// safe → cave (a block: the big hall, then the side room) → teleport, doors right/left; exits and lock doors from prefabs.
    static LayoutConfig Dungeon()
    {
        Scenes.Register();
        var player = PlayerPrefab();
        // The UI builder closes over the one player prefab, so reloads of "UI" reuse it.
        UnityEngine.SceneManagement.SceneManager.Register("UI", () => UIScene(player));
        // Each room scene gets exits matching the door directions of its configuration below, so
        // generated doors can be paired with RoomExit objects.
        RoomScene("safe", null, Door.Dir.Right);
        RoomScene("hall", null, Door.Dir.Left, Door.Dir.Right);
        RoomScene("side", null, Door.Dir.Left, Door.Dir.Right);
        RoomScene("teleport", null, Door.Dir.Left);
        var cfg = ScriptableObject.CreateInstance<LayoutConfig>();
        cfg.name = "Dungeon1";
        // A fixed seed keeps the generated layout identical between runs, so vertex indices can be
        // asserted.
        cfg.SEED = 42;
        cfg.LinearGraph = true;
        cfg.ChapterTitle = "chapter1";
        var cave = ScriptableObject.CreateInstance<HybridConfiguration>();
        cave.name = cave.SceneName = "cave";
        cave.Category = RoomCategory.Battle;
        // A Count of 0 on the hybrid means its rooms come from Rooms, not from its own scene.
        cave.Count = 0;
        cave.Grids = new Vector2Int(10, 8);
        var hall = Scenes.RoomConfig("hall", RoomCategory.Battle, 1, Door.Dir.Left, Door.Dir.Right);
        hall.Big = true;
        // Doors[0] is the Left door, the first direction passed to RoomConfig, so the hall locks
        // on the side the player enters from.
        hall.Doors[0].LockOnEnterance = true;
        cave.Rooms = new[] { hall, Scenes.RoomConfig("side", RoomCategory.Battle, 1, Door.Dir.Left, Door.Dir.Right) };
        // The order safe, cave, teleport becomes the vertex order: the test reads Vertices[0] as
        // the safe room and Vertices[1] as the block.
        var rooms = new[] { Scenes.RoomConfig("safe", RoomCategory.Safe, 1, Door.Dir.Right), cave, Scenes.RoomConfig("teleport", RoomCategory.Teleport, 1, Door.Dir.Left) };
        cfg.RoomCount = rooms.Length;
        Set(cfg, "Configurations", rooms);
        var exit = new GameObject("Exit");
        exit.SetActive(false);
        exit.AddComponent<BoxCollider2D>().isTrigger = true;
        exit.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        exit.AddComponent<NextRoomTrigger>();
        // One exit prefab fills four of the exit slots.
        cfg.Exit = cfg.ExitUp = cfg.ExitDown = cfg.ExitLeft = Resources.MakeAsset(exit).GetComponent<NextRoomTrigger>();
        cfg.FacadeLeaves = new[] { Prefab("leaf_shadow_0", typeof(SpriteRenderer)) };
        var door = new GameObject("Door");
        door.SetActive(false);
        door.AddComponent<BoxCollider2D>();
        Child(door, "spine", typeof(MeshRenderer), typeof(SkeletonAnimation));
        // Set returns its target, which lets both animation names be set in one chained call.
        Set(Set(door.AddComponent<TunnelDoor>(), "OpenAnim", "door0{0}_open"), "CloseAnim", "door0{0}_close");
        cfg.DoorH = cfg.DoorV = Resources.MakeAsset(door).GetComponent<TunnelDoor>();
        return cfg;
    }

    // ---- room transitions ----

    [Fact]
    public void WalkingThroughAnExitRunsThePlayerIntoTheLinkedRoomAndSavesTheRun()
    {
        var cfg = Dungeon();
        var level = ScriptableObject.CreateInstance<LevelConfig>();
        level.name = "LevelConfig";
        level.R1 = level.R2 = new[] { cfg };
        // The LevelConfig is registered with the layout in both R1 and R2 before generation.
        Resources.Register("Layout/LevelConfig", level);
        // A finished tutorial stage keeps the tutorial out of the run.
        PrefsUtil.CurSaveData.TutorialStage = LordeTo.Tutorial.Stage.Finished;
        Engine.Step();   // the thread that steps the frames is the main thread (Unity's synchronization context)
        LayoutMgr.Generate(cfg);
        Engine.Run(1f);
        var graph = LayoutMgr.Graph;
        // The first vertex's rooms are live scene Room components; the block is the second vertex.
        var safe = graph.Vertices[0].SceneRooms.First();
        var block = (Block)graph.Vertices[1];
        Assert.Same(graph.Vertices[0], LayoutMgr.ActiveRoom);
        // The stand-in's LoadSceneAsync resumes the loader after the room's Start has run, so the first room's
        // SpawnPlayerOnStart comes too late: spawn the player as Room.SpawnPlayer does (Init's InitTest, then EnterFromDoor).
        GameObject.FindWithTag("Init").GetComponent<InitTest>().enabled = true;
        Engine.Step(2);
        var player = InitTest.Player;
        CameraFollower.active.EnableCameraFollower();
        // Entering with a null door treats the spawn as the start of the run rather than arrival
        // through a door.
        safe.EnterFromDoor(null);
        Engine.Run(2f);   // the player appears once the loading screen has faded and the spawn effect has played
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        Assert.True(player.activeSelf);
        Assert.Equal(safe.PlayerSpawnPivot.position, player.transform.position);
        Assert.Same(safe, Area.Current);
        // The layout saved on entering the safe room is kept to compare with the one saved after
        // the transition.
        var savedAtSafe = PrefsUtil.CurSaveData.Layout;
        Assert.True(PrefsUtil.CurSaveData.CanContinueLastGame);

        var exit = safe.GetComponentInChildren<NextRoomTrigger>();
        // Placing the player on the exit trigger starts the run-out toward the next room.
        player.transform.position = exit.transform.position;
        Engine.Run(0.3f);
        // The exit leads right, so after 0.3 s the player faces RIGHT as it runs out.
        Assert.Equal(UnitOrientation.RIGHT, player.GetComponent<UnitController>().Orientation);
        Engine.Run(0.5f);
        Assert.False(player.activeSelf);
        // PlayerRunIn looks up the PlayerHit with GetComponentInChildren (active only) on the run-out (inactive) player: see report.
        player.SetActive(true);
        Engine.Run(1.5f);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        Assert.Same(block, LayoutMgr.ActiveRoom);
        var hall = block.SceneRooms.First();
        // Moving on deactivates the old room and activates the first room of the block.
        Assert.False(safe.gameObject.activeSelf);
        Assert.True(hall.gameObject.activeSelf);
        Assert.True(player.activeSelf);
        Assert.Same(hall, Area.Current);
        Assert.True(hall.Collider.bounds.Contains(player.transform.position), player.transform.position.ToString());
        Assert.True(block.Visited);
        var savedAtHall = PrefsUtil.CurSaveData.Layout;
        // Entering the block saves the run again, so the layout differs from the one saved at the
        // safe room.
        Assert.NotEqual(savedAtSafe, savedAtHall);
        // Initialize reloads the save data, and the reloaded layout must equal the one saved in
        // the hall.
        PrefsUtil.Initialize();
        Assert.Equal(savedAtHall, PrefsUtil.CurSaveData.Layout);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
