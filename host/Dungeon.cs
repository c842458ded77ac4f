// The first chapter's assets, as code: the layout config with its room configurations, the
// "UI" scene the dungeon loads into, and the room scenes (Unity loads all of these from files).
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Unity.SharedVariables;
using LordeTo;
using ProceduralDungeon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Room = LordeTo.Room;

public static partial class Scenes
{
    /// <summary>The hub's exit leads here: safe room → battle room → relic room → teleport.</summary>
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
        RoomScene("relic", Door.Dir.Left, Door.Dir.Right);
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
        Set(cfg, "Configurations", new[] { RoomConfig("safe", RoomCategory.Safe, 1, Door.Dir.Right), battle, RoomConfig("relic", RoomCategory.Relics, 0, Door.Dir.Left, Door.Dir.Right), RoomConfig("teleport", RoomCategory.Teleport, 1, Door.Dir.Left) });
        cfg.RoomCount = 4;
        var exit = Prefab("Exit", typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(NextRoomTrigger));
        exit.GetComponent<BoxCollider2D>().isTrigger = true;
        // RoomExit.CreateNextTrigger puts the exit half a tile above the door's line: its box reaches down across the door's gap in the wall
        exit.GetComponent<BoxCollider2D>().offset = new Vector2(0f, -0.64f);
        exit.GetComponent<BoxCollider2D>().size = new Vector2(1f, 1.28f);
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
    /// spawner, the mini-map, the damage numbers, the pause menu and the weapon choice.</summary>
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
        WeaponChoice();
    }

    /// <summary>A room scene: its root holds the Room (trigger box, on a layer the A* obstacle rays pass; tile marks: a floor units walk on; spawn point),
    /// the walls on its edges and one RoomExit a door.</summary>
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
            Walls(root, box.size, exits);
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
            if (name == "relic") Relics(root, room);
            root.SetActive(true);
        });
    }

    /// <summary>The walls just outside the room's box, on the Obstacle layer (units' moves and the A* grid stop at it): two on each edge,
    /// leaving between them a gap as wide as the door (the lock door's height) where the room has an exit.</summary>
    static void Walls(GameObject root, Vector2 size, Door.Dir[] exits)
    {
        const float thickness = 0.64f;
        foreach (Door.Dir dir in System.Enum.GetValues(typeof(Door.Dir)))
        {
            Vector2 normal = Door.ToVector(dir), along = new Vector2(Mathf.Abs(normal.y), Mathf.Abs(normal.x));
            float length = Vector2.Dot(size, along), gap = exits.Contains(dir) ? 1.28f : 0f;
            foreach (var side in new[] { -1f, 1f })
            {
                var wall = new GameObject("Wall" + dir, typeof(BoxCollider2D));
                wall.layer = LayerMask.NameToLayer("Obstacle");
                wall.transform.SetParent(root.transform, false);
                wall.transform.localPosition = normal * (Mathf.Abs(Vector2.Dot(size, normal)) + thickness) / 2f + along * side * (length + gap) / 4f;
                wall.GetComponent<BoxCollider2D>().size = along * (length - gap) / 2f + new Vector2(Mathf.Abs(normal.x), Mathf.Abs(normal.y)) * thickness;
            }
        }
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

    /// <summary>The relic room: the relic shop, which the room wakes as the player first comes in (one of its objects only active
    /// once it is the current room) and whose clip then sends it Spawn: its relics lie in a row, one to take; and the relic pillar
    /// (PathBonus, its relic ball first), where Interact runs the pillar's flowchart block: it sends the pillar FlashWhite, whose
    /// white light ends in the relic 3-in-1, and gives back the player's body that the talk stopped.</summary>
    static void Relics(GameObject root, Room room)
    {
        var shop = new GameObject("RelicShop", typeof(Animator));
        shop.SetActive(false);
        shop.transform.SetParent(root.transform, false);
        shop.transform.localPosition = new Vector3(0f, -1.5f, 0f);
        shop.GetComponent<Animator>().AddState("appear", Clip("Spawn"));
        shop.AddComponent<NorviLor.PassiveSkillShop>();
        room.ObjectsOnlyActiveForCurrent = new[] { shop };
        var pillar = new GameObject("pillar", typeof(Fungus.Flowchart));
        pillar.transform.SetParent(root.transform, false);
        pillar.transform.localPosition = new Vector3(0f, 2f, 0f);
        var bonus = Ground("PathBonus", pillar, Vector3.zero);
        new GameObject("Ball", typeof(ParticleSystem)).transform.SetParent(bonus.transform, false);
        bonus.AddComponent<Interaction>();
        Set(bonus.AddComponent<PathBonus>(), "predefinedRoute", CampRoute.Ability);
        var chat = pillar.GetComponent<Fungus.Flowchart>();
        Talk(chat, bonus, Send(chat, bonus, "FlashWhite"));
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

    /// <summary>The battle room's enemy, asleep until the player comes in: its body, its skeleton and the attack skeleton whose animation
    /// carries its offence trigger (armed anew at each attack), its hurtbox, and its AI tree: once a blow (UnitHit sets "hit") leaves it
    /// at HP 0 it plays its death and lies still; once the player is beaten down it stands; within reach of the player it winds up and
    /// strikes; else it walks to him by A*. The room's own tree unlocks the doors once it is dead.</summary>
    static void Goblin(GameObject root, Room room)
    {
        var goblin = new GameObject("Goblin", typeof(Rigidbody2D), typeof(CircleCollider2D));
        goblin.transform.SetParent(root.transform, false);
        goblin.transform.localPosition = new Vector3(2f, 0f, 0f);
        goblin.layer = LayerMask.NameToLayer("EnemyUnit");
        goblin.GetComponent<Rigidbody2D>().gravityScale = 0f;
        goblin.GetComponent<CircleCollider2D>().radius = 0.2f;   // its body: the player can't walk through it
        var skeleton = new GameObject("Skeleton", typeof(Spine.Unity.SkeletonAnimation));
        skeleton.transform.SetParent(goblin.transform, false);
        var actions = goblin.AddComponent<SeldaVan.UnitActionMgr>();
        actions.SpineAnim = skeleton.GetComponent<Spine.Unity.SkeletonAnimation>();
        actions.AllActionCategories.Add(new SeldaVan.UnitActionMgrItem { ActionGroupClassName = "UnitDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = { Anim("run"), Anim("attackpre"), Anim("attack"), Anim("die") } });
        var swing = new GameObject("Attack");
        swing.transform.SetParent(goblin.transform, false);
        var swings = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        swings.animationNames = new[] { "attack_side", "attack_back", "attack_front" };
        swing.AddComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset = swings;   // added in the asleep scene: it wakes with its data
        actions.ListSpineAnimAssociated.Add(swing.GetComponent<Spine.Unity.SkeletonAnimation>());
        var atk = new GameObject("atk", typeof(CircleCollider2D), typeof(Spine.Unity.BoundingBoxFollower));
        atk.layer = LayerMask.NameToLayer("EnemyUnitOffence");
        atk.GetComponent<CircleCollider2D>().isTrigger = true;
        atk.transform.SetParent(swing.transform, false);
        goblin.AddComponent<SeldaVan.UnitController>().HP = 10;
        goblin.AddComponent<SeldaVan.AstarPathAgent>();
        var hit = new GameObject("Hit", typeof(CircleCollider2D));
        hit.layer = LayerMask.NameToLayer("EnemyUnitDefence");
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.transform.SetParent(goblin.transform, false);
        hit.AddComponent<SeldaVan.UnitHit>();
        var ai = goblin.AddComponent<BehaviorTree>();
        ai.SetVariable("player", new SharedTransform());
        ai.SetVariable("playerObject", new SharedGameObject());
        ai.SetVariable("target", new SharedVector3());
        ai.SetVariable("hit", new SharedBool());
        ai.SetVariable("hp", new SharedInt());
        var dead = new Sequence { AbortType = AbortType.LowerPriority };
        dead.AddChild(new CompareSharedBool { variable = new SharedBool { Name = "hit" }, compareTo = new SharedBool { Value = true } }, 0);
        dead.AddChild(new SetSharedBool { targetVariable = new SharedBool { Name = "hit" }, targetValue = new SharedBool() }, 1);
        dead.AddChild(new SeldaVan.BDGetHp { HP = new SharedInt { Name = "hp" } }, 2);
        dead.AddChild(new CompareSharedInt { variable = new SharedInt { Name = "hp" }, compareTo = new SharedInt() }, 3);
        dead.AddChild(new SeldaVan.BDPlaySpineAnimationOrientation { AnimName = "die" }, 4);
        dead.AddChild(new Idle(), 5);
        var downed = new Sequence { AbortType = AbortType.LowerPriority };
        downed.AddChild(new SeldaVan.IsPlayerBeatenDown { Player = new SharedGameObject { Name = "playerObject" } }, 0);
        downed.AddChild(new Idle(), 1);
        var attack = new Sequence { AbortType = AbortType.LowerPriority };
        attack.AddChild(new SeldaVan.BDWithinRange { Target = new SharedTransform { Name = "player" }, Distance = 1f }, 0);
        attack.AddChild(new SeldaVan.BDPlaySpineAnimationOrientation { AnimName = "attackpre" }, 1);
        attack.AddChild(new SeldaVan.BDPlaySpineAnimationOrientation { AnimName = "attack" }, 2);
        var chase = new Sequence();
        chase.AddChild(new SeldaVan.BDGetPlayerPosition { StoreValue = new SharedTransform { Name = "player" }, StoreGameObject = new SharedGameObject { Name = "playerObject" }, StorePos = new SharedVector3 { Name = "target" } }, 0);
        chase.AddChild(new SeldaVan.AstarMove { TargetPosition = new SharedVector3 { Name = "target" }, Speed = 1f, MaxSpeed = 1f, Duration = 0.5f, Animation = "run" }, 1);
        var brain = new Selector();
        brain.AddChild(dead, 0);
        brain.AddChild(downed, 1);
        brain.AddChild(attack, 2);
        brain.AddChild(chase, 3);
        ai.GetBehaviorSource().RootTask = brain;
        ai.RestartWhenComplete = true;
        var script = root.AddComponent<BehaviorTree>();
        var clear = new Sequence();
        clear.AddChild(new BDAllEnemiesDead(), 0);
        clear.AddChild(new BDUnlockDoor(), 1);
        script.GetBehaviorSource().RootTask = clear;
    }
}
