// The first chapter's assets, as code: the layout config with its room configurations, the
// "UI" scene the dungeon loads into, and the room scenes (Unity loads all of these from files).
using System.Linq;
using LordeTo;
using ProceduralDungeon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Room = LordeTo.Room;

public static partial class Scenes
{
    /// <summary>The hub's exit leads here: safe room → battle room → teleport.</summary>
    static LayoutConfig Chapter1()
    {
        Resources.Register("FireShadow/obstacleCamera", ObstacleCamera());
        Resources.Register("EdgeDecorate/prefab/fillBlack", Prefab("fillBlack", typeof(SpriteRenderer)));
        Resources.Register("VisualEffect/tong_qi_b", Prefab("tong_qi_b", typeof(ParticleSystem)));
        Resources.Register("VisualEffect/Blood", Prefab("Blood"));
        Resources.Register("VisualEffect/BloodFirstTime", Prefab("BloodFirstTime"));
        SceneManager.Register("UI", DungeonUI);
        RoomScene("safe", Door.Dir.Right);
        RoomScene("battle", Door.Dir.Left, Door.Dir.Right);
        RoomScene("teleport", Door.Dir.Left);

        var cfg = ScriptableObject.CreateInstance<LayoutConfig>();
        cfg.name = "Chapter1";
        cfg.SEED = 42;
        cfg.LinearGraph = true;
        cfg.ChapterTitle = "chapter1";
        // the weapons found in the chapter: blue, level 2 (the shipped weapon table's grade and damage)
        cfg.WeaponGradeConfigs = new[] { new SeldaVan.WeaponGradeProbability { Grade = NorviLor.WeaponGradeEnum.BLUE, Probability = 1f } };
        cfg.MinWeaponLevel = cfg.MaxWeaponLevel = 2;
        var battle = RoomConfig("battle", RoomCategory.Battle, 0, Door.Dir.Left, Door.Dir.Right);
        battle.Big = true;
        Set(cfg, "Configurations", new[] { RoomConfig("safe", RoomCategory.Safe, 1, Door.Dir.Right), battle, RoomConfig("teleport", RoomCategory.Teleport, 1, Door.Dir.Left) });
        cfg.RoomCount = 3;
        var exit = Prefab("Exit", typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(NextRoomTrigger));
        exit.GetComponent<BoxCollider2D>().isTrigger = true;
        exit.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        cfg.Exit = cfg.ExitUp = cfg.ExitDown = cfg.ExitLeft = exit.GetComponent<NextRoomTrigger>();
        cfg.DoorH = cfg.DoorV = LockDoor();
        cfg.FacadeLeaves = new[] { Prefab("leaf_shadow_0", typeof(SpriteRenderer)) };
        var level = ScriptableObject.CreateInstance<LevelConfig>();
        level.name = "LevelConfig";
        level.R1 = level.R2 = new[] { cfg };
        Resources.Register("Layout/LevelConfig", level);
        Resources.Register("UnitConfig/Default", ScriptableObject.CreateInstance<SeldaVan.UnitConfig>());
        return cfg;
    }

    /// <summary>The door a big room locks while its enemies live: a blocking box and the door's skeleton.</summary>
    static TunnelDoor LockDoor()
    {
        var door = Prefab("Door", typeof(BoxCollider2D));
        door.GetComponent<BoxCollider2D>().size = new Vector2(0.64f, 1.28f);
        var skeleton = new GameObject("Skeleton", typeof(Spine.Unity.SkeletonAnimation));
        skeleton.transform.SetParent(door.transform, false);
        var tunnel = door.AddComponent<TunnelDoor>();
        Set(tunnel, "OpenAnim", "door0{0}_open");
        Set(tunnel, "CloseAnim", "door0{0}_close");
        return tunnel;
    }

    /// <summary>The fire-shadow camera prefab the dungeon's shadow map loads: a camera whose ShadowLightEffect renders through it.</summary>
    public static GameObject ObstacleCamera()
    {
        var shadows = Prefab("obstacleCamera", typeof(Camera), typeof(ShadowLightEffect));
        shadows.GetComponent<ShadowLightEffect>().obstacleCamera = shadows.GetComponent<Camera>();
        return shadows;
    }

    public static RoomConfiguration RoomConfig(string scene, RoomCategory category, int count, params Door.Dir[] doors)
    {
        var cfg = ScriptableObject.CreateInstance<RoomConfiguration>();
        cfg.name = cfg.SceneName = scene;
        cfg.Category = category;
        cfg.Count = count;
        cfg.Grids = new Vector2Int(10, 8);
        cfg.Doors = doors.Select(d => new DoorConfiguration { Dir = d, Position = Door.ToVector(d) * 6.4f, acceptableLevels = (Level)~0 }).ToArray();
        return cfg;
    }

    /// <summary>The scene the dungeon is built into: camera, event system, dungeon manager, the weapons' enchant settings, A* with its RVO simulator, the HUD, the player's
    /// spawner, the mini-map, the damage numbers and the pause menu.</summary>
    static void DungeonUI()
    {
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(Rewired.Integration.UnityUI.RewiredStandaloneInputModule));
        new GameObject("DungeonMgr").AddComponent<DungeonMgr>();
        new GameObject("BuffDbConfig").AddComponent<SeldaVan.BuffDbConfig>();
        new GameObject("A*").AddComponent<AstarPath>();
        new GameObject("RVOSimulator").AddComponent<Pathfinding.RVO.RVOSimulator>();
        new GameObject("LightState").AddComponent<LightStateController>();
        Hud();
        var init = new GameObject("Init");
        init.tag = "Init";
        var spawner = init.AddComponent<InitTest>();
        spawner.PlayerPreb = Player();
        spawner.enabled = false;
        var canvas = new GameObject("MiniMapCanvas", typeof(RectTransform), typeof(CanvasGroup));
        var cam = UI("MiniMapCamera", canvas, typeof(Camera));
        cam.SetActive(false);
        Set(cam.AddComponent<MapPalette>(), "colors", new[] { Color.gray, Color.white, Color.yellow });
        var map = cam.AddComponent<MiniMap>();
        var large = UI("LargeMap", canvas);
        Set(map, "largeUI", UI("Large", large, typeof(RawImage)).GetComponent<RawImage>());
        Set(map, "smallUI", UI("Small", canvas, typeof(RawImage)).GetComponent<RawImage>());
        Set(map, "playerUI", UI("Player", large, typeof(Image)).GetComponent<Image>());
        var arrow = UI("Arrow", large);
        UI("Text", arrow, typeof(Text));
        Set(map, "arrow", arrow.GetComponent<RectTransform>());
        Set(map, "edgeDetection", Shader.Find("Hidden/EdgeDetect"));
        Set(map, "lineMat", new Material(Shader.Find("Unlit/Color")));
        cam.SetActive(true);
        DamageNumbers();
        PauseMenu();
    }

    /// <summary>A room scene: its root holds the Room (trigger box, on a layer the A* obstacle rays pass; tile marks: a floor units walk on; spawn point) and one RoomExit a door.</summary>
    static void RoomScene(string name, params Door.Dir[] exits)
    {
        SceneManager.Register(name, () =>
        {
            var root = new GameObject(name);
            root.SetActive(false);
            root.layer = LayerMask.NameToLayer("Ignore Raycast");
            var box = root.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(12.8f, 10.24f);
            var room = root.AddComponent<Room>();
            Set(room, "UnitMarks", new RoomMark { Width = 80, Height = 64, Marks = Enumerable.Repeat(Tile.Unit | Tile.TransparentFX, 80 * 64).ToArray() });
            room.PlayerSpawnPivot = new GameObject("Spawn").transform;
            room.PlayerSpawnPivot.SetParent(root.transform, false);
            foreach (var dir in exits)
            {
                var exit = new GameObject("Exit" + dir).AddComponent<RoomExit>();
                exit.transform.SetParent(root.transform, false);
                exit.Direction = Door.ToVector(dir);
                exit.transform.localPosition = Door.ToVector(dir) * 6f;
            }
            if (name == "safe") Pickups(root);
            if (name == "battle") Goblin(root, room);
            root.SetActive(true);
        });
    }

    /// <summary>What the first room offers beside the spawn point: a great sword and a consumable (two casts of an effect).</summary>
    static void Pickups(GameObject root)
    {
        var weapon = Ground("Weapon_GreatSword", root, new Vector3(0.3f, 0.3f, 0f));
        new GameObject("icon", typeof(SpriteRenderer)).transform.SetParent(weapon.transform, false);
        var great = weapon.AddComponent<NorviLor.WeaponTwoHandSword>();
        great.WeaponCategoryName = "TwoHandSword";
        great.DamageMin = great.DamageMax = 20;
        Set(great, "hitSounds", new[] { 1, 2, 3 }.Select(i => "Play_Weapon_Bsword_hit" + i).ToArray());
        var item = Ground("Item_Cast", root, new Vector3(0.3f, -0.3f, 0f)).AddComponent<NorviLor.PickUpCastSkill>();
        item.ID = "cast";
        item.PickupCount = 2;
        item.ItemPickUpPriority = 40;
        item.Prefab = Prefab("Fx_Cast");
    }

    /// <summary>An object lying in a room, under a trigger box the player's pick-up trigger finds.</summary>
    static GameObject Ground(string name, GameObject root, Vector3 at)
    {
        var go = new GameObject(name, typeof(BoxCollider2D));
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = at;
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        return go;
    }

    /// <summary>The battle room's enemy, asleep until the player comes in, with its AI tree that walks it to the player by A*;
    /// the room's own tree unlocks the doors once it is dead.</summary>
    static void Goblin(GameObject root, Room room)
    {
        var goblin = new GameObject("Goblin", typeof(Rigidbody2D));
        goblin.transform.SetParent(root.transform, false);
        goblin.transform.localPosition = new Vector3(2f, 0f, 0f);
        goblin.layer = LayerMask.NameToLayer("EnemyUnit");
        goblin.GetComponent<Rigidbody2D>().gravityScale = 0f;
        var skeleton = new GameObject("Skeleton", typeof(Spine.Unity.SkeletonAnimation));
        skeleton.transform.SetParent(goblin.transform, false);
        var actions = goblin.AddComponent<SeldaVan.UnitActionMgr>();
        actions.SpineAnim = skeleton.GetComponent<Spine.Unity.SkeletonAnimation>();
        actions.AllActionCategories.Add(new SeldaVan.UnitActionMgrItem { ActionGroupClassName = "UnitDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = { Anim("run") } });
        goblin.AddComponent<SeldaVan.UnitController>().HP = 10;
        goblin.AddComponent<SeldaVan.AstarPathAgent>();
        var hit = new GameObject("Hit", typeof(CircleCollider2D));
        hit.layer = LayerMask.NameToLayer("EnemyUnitDefence");
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.transform.SetParent(goblin.transform, false);
        hit.AddComponent<SeldaVan.UnitHit>();
        var ai = goblin.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        ai.SetVariable("player", new BehaviorDesigner.Runtime.SharedTransform());
        ai.SetVariable("target", new BehaviorDesigner.Runtime.SharedVector3());
        var chase = new BehaviorDesigner.Runtime.Tasks.Sequence();
        chase.AddChild(new SeldaVan.BDGetPlayerPosition { StoreValue = new BehaviorDesigner.Runtime.SharedTransform { Name = "player" }, StorePos = new BehaviorDesigner.Runtime.SharedVector3 { Name = "target" } }, 0);
        chase.AddChild(new SeldaVan.AstarMove { TargetPosition = new BehaviorDesigner.Runtime.SharedVector3 { Name = "target" }, Speed = 1f, MaxSpeed = 1f, Duration = 0.5f, Animation = "run" }, 1);
        ai.GetBehaviorSource().RootTask = chase;
        ai.RestartWhenComplete = true;
        var script = root.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        var clear = new BehaviorDesigner.Runtime.Tasks.Sequence();
        clear.AddChild(new BDAllEnemiesDead(), 0);
        clear.AddChild(new BDUnlockDoor(), 1);
        script.GetBehaviorSource().RootTask = clear;
    }
}
