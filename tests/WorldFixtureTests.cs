/*
 * Builds small game scenes out of GameObjects, runs them through a simulated engine and checks
 * what players would see. The scenes cover the tutorial and hub start-up, the hand-over of the
 * player from one level to the next, the lift entrance, several rooms, rewards, terrain hazards
 * and vegetation. Shared builders (PlayerPrefab, ScenePlayer, ChestRoom, Zone, Relic) assemble
 * objects while they are inactive, so component start-up only happens once the wiring is complete.
 * Each test then advances time with Engine.Step (frames) or Engine.Run (seconds) and asserts on
 * state. GameplayInput is the common check for whether control sits with the player or with a
 * dialog, and every test ends by requiring Errors to be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using LordeTo;
using Mivador;
using Rewired;
using SeldaVan;
using Spine.Unity;
using UnitSpawn;
using UnityEngine;
using Xunit;
using Room = LordeTo.Room;

/// <summary>
/// The fixtures rely on helpers from TestWorld: Child, Set, Resources, Engine and Errors.
/// </summary>
public class WorldFixtureTests : TestWorld
{
    /// <summary>
    /// Creates the camera that Camera.main returns, which Unity finds by the MainCamera tag. It
    /// sits at z -10, in front of the z 0 plane where every fixture object lives.
    /// </summary>
    static void MainCamera()
    {
        var cam = new GameObject("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 0f, -10f);
    }

    /// The player prefab: body, skeleton with its actions, AI message centre, camera follower, hit box.
    static GameObject PlayerPrefab(params string[] actions)
    {
        // Kept inactive until it is handed out, so UnitController and UnitActionMgr only wake on
        // the spawned copy, after every field and child below has been set.
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        // The PlayerUnit layer is the one that player-only layer masks elsewhere in the scenes
        // test against.
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        go.AddComponent<UnitController>().HP = 100;
        var mgr = go.AddComponent<UnitActionMgr>();
        mgr.SpineAnim = Child(go, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        // Each requested action key, with "idle" always added, becomes one animation entry. The
        // entry maps all four orientations to key + "_" + the lower-cased orientation. For
        // example, "Sit" with LEFT gives "Sit_left", which the tutorial test expects.
        var anims = new List<UnitSpineAnimScriptObject>();
        foreach (var key in actions.Concat(new[] { "idle" }))
        {
            var anim = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
            anim.Key = key;
            foreach (var o in new[] { UnitOrientation.RIGHT, UnitOrientation.LEFT, UnitOrientation.UP, UnitOrientation.DOWN })
                anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = o, SpineAnimName = key + "_" + o.ToString().ToLower() });
            anims.Add(anim);
        }
        // All the animations go into one category, with group class PlayerDefaultActionGroup and
        // category name Default. Calling PlayerPrefab() with no actions still leaves the idle
        // entry.
        mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = anims });
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<CameraFollower>();
        // The hit child is its own trigger body carrying PlayerHit. Its gravity is zeroed like the
        // main body's, so it stays with the top-down unit.
        var hit = Child(go, "hit", typeof(Rigidbody2D), typeof(CircleCollider2D));
        hit.GetComponent<Rigidbody2D>().gravityScale = 0f;
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.AddComponent<PlayerHit>();
        return Resources.MakeAsset(go);
    }

    /// <summary>
    /// Returns the name of the animation on track 0, or null when nothing plays there. The
    /// null-conditional keeps the assertions from throwing on an empty track.
    /// </summary>
    static string Playing(SkeletonAnimation spine) => spine.AnimationState.GetCurrent(0)?.Animation.Name;

    /// Whether the player's "Default" (gameplay) input maps are on; dialog mode switches to the other category.
    static bool GameplayInput() =>
        ReInput.players.GetPlayer(0).controllers.maps.GetAllMapsInCategory(0).All(m => m.enabled);

    // ---- 3. run flow ----

    [Fact]
    public void TheTutorialPlotSeatsThePlayerWithDialogInputAndStandsHimUpToPlay()
    {
        var module = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        module.SetActive(false);
        var ui = module.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        ui.enabled = false;
        module.SetActive(true);
        // The input manager is left inactive and handed to the tutorial as a prefab. After
        // start-up exactly one InputManager must exist in the scene.
        var input = new GameObject("RewiredInputManager");
        input.SetActive(false);
        input.AddComponent<InputManager>();
        var root = new GameObject("Tutorial");
        root.SetActive(false);
        var tutorial = root.AddComponent<Tutorial>();
        Set(tutorial, "prefab", Resources.MakeAsset(input).GetComponent<InputManager>());
        Set(tutorial, "inputMudule", ui);
        // The player prefab gets the Sit and Getup poses, plus idle from the builder.
        Set(tutorial, "PlayerPrefab", PlayerPrefab("Sit", "Getup"));
        var spawn = new GameObject("SpawnPosition").transform;
        // The spawn point (2, 1, 0) is asserted as the player's position once SpawnPlayer has run.
        spawn.position = new Vector3(2f, 1f, 0f);
        Set(tutorial, "SpawnPosition", spawn);
        // Activating the root wakes Tutorial with prefab, input module, player prefab and spawn
        // point already set.
        root.SetActive(true);
        // After three frames the tutorial is in dialog mode. The UI module is on, the gameplay
        // (category 0) maps are off, and exactly one map across all categories is enabled.
        Engine.Step(3);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<InputManager>());
        Assert.True(ui.enabled);
        Assert.False(GameplayInput());
        Assert.Single(ReInput.players.GetPlayer(0).controllers.maps.GetAllMaps(), m => m.enabled);

        // the plot's Fungus commands call the tutorial by message
        root.SendMessage("SpawnPlayer");
        // Two frames after the message, the player stands on the spawn point. It carries the
        // client's index as its unit id, its behaviour-tree message centre is off so it cannot
        // act, and it is seated facing left.
        Engine.Step(2);
        var player = UnityEngine.Object.FindObjectOfType<UnitController>();
        Assert.Equal(spawn.position, player.transform.position);
        Assert.Equal(GameNetWorkMgr.shared.ClientIndex, player.UnitInstanceID);
        Assert.False(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.Equal("Sit_left", Playing(player.ActionMgr.SpineAnim));

        // PlayerStandup switches the pose at once, with no frame stepped, to the Getup animation
        // facing left.
        tutorial.PlayerStandup("Getup");
        Assert.Equal("Getup_left", Playing(player.ActionMgr.SpineAnim));
        // EnablePlayer(true) is what hands control back. It turns the message centre and the
        // gameplay input maps on together.
        tutorial.EnablePlayer(true);
        Assert.True(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.True(GameplayInput());
        Assert.Empty(Errors);
    }

    [Fact]
    public void BackAtTheHubAFinishedTutorialPlayerGetsUpOnHisOwnAndCanPause()
    {
        // Loading the hub requires the scenes to be registered and the save data initialized. The
        // save is marked as past the tutorial, so the hub runs its finished-tutorial path.
        Scenes.Register();
        PrefsUtil.Initialize();
        PrefsUtil.CurSaveData.TutorialStage = Tutorial.Stage.Finished;
        UnityEngine.SceneManagement.SceneManager.LoadScene(Home.SceneName);
        // Half a second in, the hub player exists with the hub's HP maximum, is still without
        // control, and the Fungus block is idle.
        Engine.Run(0.5f);
        // (the host's player prefab has an "Action" tree that always runs, so the Sit/Lookup/Getup poses are overplayed)
        var player = UnityEngine.Object.FindObjectOfType<UnitController>();
        Assert.Equal(999999, player.HPMAX);
        Assert.False(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.False(UnityEngine.Object.FindObjectOfType<Fungus.Block>().IsExecuting());
        Engine.Run(1.6f);
        Assert.False(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Engine.Run(1.6f);
        Assert.True(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.True(GameplayInput());

        // Holding Pause for exactly one frame opens the PauseUI with its FadeIn state. It takes
        // both the gameplay maps and the message centre away from the player.
        var pad = ReInput.players.GetPlayer(0);
        pad.SetButton("Pause", true);
        Engine.Step();
        pad.SetButton("Pause", false);
        Assert.True(GameObject.Find("PauseUI").GetComponent<Animator>().IsPlayingState("FadeIn"));
        Assert.False(GameplayInput());
        Assert.False(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ThePlayerIsSpawnedOnceAndCarriedIntoTheNextLevelWithHisItemsAndWeaponsAnnounced()
    {
        MainCamera();
        // No extra actions are passed, so the prefab only has its idle animation.
        var prefab = PlayerPrefab();
        // Mimics a level's start-up object. InitTest gets the shared prefab and a spawn point
        // before it is activated, so its wake-up sees both.
        InitTest Level(Vector2 spawn)
        {
            var init = new GameObject("Init");
            init.SetActive(false);
            var it = init.AddComponent<InitTest>();
            it.PlayerPreb = prefab;
            it.SpawnPosition = spawn;
            init.SetActive(true);
            return it;
        }
        // In the first level the player spawns at (1, 1), which lands at z 0, and is registered
        // under the client's index.
        var first = Level(new Vector2(1f, 1f));
        Engine.Step(2);
        var player = InitTest.Player;
        Assert.Equal("Player", player.name);
        Assert.Equal(new Vector3(1f, 1f, 0f), player.transform.position);
        Assert.Equal(GameNetWorkMgr.shared.ClientIndex, player.GetComponent<UnitController>().UnitInstanceID);

        var announced = new List<object>();
        // Both handlers record only the first argument, so announced collects exactly what each
        // message sent, in order.
        System.Action<object, object> onItems = (w, l) => announced.Add(w), onWeapons = (w, l) => announced.Add(w);
        MessageCenter.shared.Register("SYSTEM_PLAYER_INIT_ITEM", onItems);
        MessageCenter.shared.Register("SYSTEM_PLAYER_INIT_WEAPON", onWeapons);
        // The try/finally unregisters the handlers even when a step throws, so the shared
        // MessageCenter keeps no reference to this test's list.
        try
        {
            UnityEngine.Object.Destroy(first.gameObject);   // the next level's scene replaces the first
            Engine.Step();
            // DisablePlayerByDefault is set after activation. Only code that reads it after
            // wake-up sees the value.
            Level(new Vector2(-3f, 2f)).DisablePlayerByDefault = true;
            Engine.Step(2);
        }
        finally
        {
            MessageCenter.shared.UnRegister("SYSTEM_PLAYER_INIT_ITEM", onItems);
            MessageCenter.shared.UnRegister("SYSTEM_PLAYER_INIT_WEAPON", onWeapons);
        }
        // The same player object survives the level change, and no second UnitController exists,
        // counting inactive ones.
        Assert.Same(player, InitTest.Player);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UnitController>(true));
        var uc = player.GetComponent<UnitController>();
        // The second level announces the player's Items, then Weapons, both as the objects the
        // player holds.
        Assert.Equal(new object[] { uc.Items, uc.Weapons }, announced);
        // The carried player is moved to the new spawn (-3, 2), is left inactive because of
        // DisablePlayerByDefault, and stays registered in UnitMgr.
        Assert.Equal(new Vector3(-3f, 2f, 0f), player.transform.position);
        Assert.False(player.activeSelf);
        Assert.Same(player, UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ALiftEntranceDropsThePlayerInAndRollsHimOutWhenTheDoorBooms()
    {
        MainCamera();
        new GameObject("UILight", typeof(Light), typeof(LightStateController));
        var init = new GameObject("Init");
        init.SetActive(false);
        // The roll action gives the player the roll_left animation, which the lift plays once the
        // door has boomed.
        init.AddComponent<InitTest>().PlayerPreb = PlayerPrefab("roll");
        init.SetActive(true);

        // The room is a 6 by 4 trigger box. The lift carries the SceneEntrance, whose sfx, crack
        // and player position children are wired before the room wakes.
        var root = new GameObject("lift_room");
        root.SetActive(false);
        var box = root.AddComponent<BoxCollider2D>();
        box.size = new Vector2(6f, 4f);
        box.isTrigger = true;
        var room = root.AddComponent<Room>();
        var lift = Child(root, "Lift", typeof(MeshRenderer), typeof(SkeletonAnimation));
        var entrance = lift.AddComponent<SceneEntrance>();
        var sfx = Child(lift, "Sfx", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var crack = Child(lift, "Crack");
        crack.SetActive(false);
        var pos = Child(lift, "PlayerPos").transform;
        // PlayerPos at (1, -1, 0) is where the player is dropped. The roll later ends one unit to
        // its left, at (0, -1, 0).
        pos.position = new Vector3(1f, -1f, 0f);
        Set(entrance, "standbyAnimName", "idle");
        Set(entrance, "doorAnimName", "door");
        Set(entrance, "sfx", sfx);
        Set(entrance, "crack", crack);
        Set(entrance, "playerPos", pos);
        root.SetActive(true);
        // The lift's renderer must report the Default sorting layer as soon as the room is active.
        Assert.Equal("Default", lift.GetComponent<MeshRenderer>().sortingLayerName);
        Engine.Step(2);
        var player = InitTest.Player;
        Assert.NotNull(player);
        Assert.Same(player, UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex));
        // Adds a "boom" event 0.4 s into the sfx skeleton's door animation. This gives the
        // entrance the cue it waits for before rolling the player out.
        sfx.skeleton.Data.FindAnimation("door").Events.Add(new Spine.Event(0.4f, new Spine.EventData("boom")));

        // Entering with no door starts the lift flow. One frame later the lift plays "back" and
        // the player already stands on PlayerPos.
        room.EnterFromDoor(null);
        Engine.Step();
        Assert.Equal("back", Playing(lift.GetComponent<SkeletonAnimation>()));
        Assert.Equal(pos.position, player.transform.position);
        // Times add up from the entry. The crack shows by 0.3 s, and by 1.1 s the lift is back on
        // its standby animation while the sfx plays the door.
        Engine.Run(0.3f);
        Assert.True(crack.activeSelf);
        Engine.Run(0.8f);
        Assert.Equal("idle", Playing(lift.GetComponent<SkeletonAnimation>()));
        Assert.Equal("door", Playing(sfx));
        // At 2.1 s the player is rolling left. By 2.9 s he has moved one unit left of PlayerPos,
        // the sfx is hidden, and his body is simulated again.
        Engine.Run(1f);
        Assert.Equal("roll_left", Playing(player.GetComponent<UnitController>().ActionMgr.SpineAnim));
        Engine.Run(0.8f);
        Assert.Equal(pos.position + Vector3.left, player.transform.position);
        Assert.False(sfx.gameObject.activeSelf);
        Assert.True(player.GetComponent<UnitController>().Body.simulated);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 4. room fixtures ----

    /// The player in the scene: a unit tagged "Player" with its AI message centre and the camera follower.
    static UnitController ScenePlayer(Vector3 at)
    {
        // Unlike PlayerPrefab, this builds a live scene object at a given spot, with no action
        // manager or hit child. It is activated before it is returned.
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        // The PlayerUnit layer is what the door-switch plate's layer mask selects.
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<CameraFollower>();
        go.SetActive(true);
        return uc;
    }

    [Fact]
    public void ABossRoomShowsTheBossThenWakesItAndItsDeathOpensTheDoorAndDropsAChest()
    {
        MainCamera();
        new GameObject("UILight", typeof(Light), typeof(LightStateController));
        var root = new GameObject("boss_room");
        root.SetActive(false);
        // The room sits at x 10 with an 8 by 6 trigger, so it covers x 6 to 14 and y -3 to 3. Its
        // door at local x -4 lands on the west edge at world x 6.
        root.transform.position = new Vector3(10f, 0f, 0f);
        var box = root.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(8f, 6f);
        var room = root.AddComponent<Room>();
        var doorGo = Child(root, "Door", typeof(BoxCollider2D));
        doorGo.transform.localPosition = new Vector3(-4f, 0f, 0f);
        Child(doorGo, "spine", typeof(MeshRenderer), typeof(SkeletonAnimation));
        var door = doorGo.AddComponent<TunnelDoor>();
        // The open and close animation names are format strings with one {0} slot.
        Set(door, "OpenAnim", "door0{0}_open");
        Set(door, "CloseAnim", "door0{0}_close");
        room.Doors.Add(door);
        var boss = Child(root, "Golem", typeof(Rigidbody2D)).AddComponent<UnitController>();
        boss.gameObject.layer = LayerMask.NameToLayer("EnemyUnit");
        boss.GetComponent<Rigidbody2D>().gravityScale = 0f;
        // Local (2, 1) under the room puts the boss at world (12, 1). That is where the bonus
        // chest drops and what the intro camera frames.
        boss.transform.localPosition = new Vector3(2f, 1f, 0f);
        boss.HP = 50;
        var brain = boss.gameObject.AddComponent<BehaviorTree>();
        var intro = root.AddComponent<BossIntro>();
        intro.Boss = boss.transform;
        // The camera target is the boss position plus this offset: (12, 1) + (0, -0.5) gives (12,
        // 0.5), as asserted at 310.
        intro.Offset = new Vector3(0f, -0.5f, 3f);
        // The intro flies for Duration 0.5 s and then waits 0.3 s. The Wake event therefore fires
        // at about 0.8 s, after the 0.6 s check and before the 0.9 s check.
        intro.Duration = 0.5f;
        intro.Wait = 0.3f;
        intro.DisableTime = 1f;
        intro.CameraSize = 4f;
        intro.Target = brain;
        intro.FinishEvent = "Wake";
        intro.BossName = "Golem";
        intro.BonusChest = Resources.MakeAsset(new GameObject("BonusChest", typeof(SpriteRenderer)));
        root.SetActive(true);
        var woke = 0;
        // Counts how often the intro raises its FinishEvent on the boss's behaviour tree.
        brain.RegisterEvent("Wake", () => woke++);
        // The player starts at the origin, outside the room's x 6 to 14 span, so the intro cannot
        // start yet.
        var player = ScenePlayer(new Vector3(0f, 0f, 0f));
        Engine.Step(3);

        // Moving to (7, 0) puts the player inside the room. Two frames later the room is current,
        // its door locked, the player held and the camera under the intro's control.
        player.transform.position = new Vector3(7f, 0f, 0f);
        Engine.Step(2);
        Assert.Same(room, Area.Current);
        Assert.True(door.Locked);
        Assert.False(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.False(GameplayInput());
        Assert.True(room.CustomCameraControl);
        Engine.Run(0.6f);
        var cam = Camera.main;
        Assert.Equal(new Vector2(12f, 0.5f), (Vector2)cam.transform.position);
        Assert.Equal(4f, cam.orthographicSize, 3);
        Assert.Equal(0, woke);
        Engine.Run(0.3f);
        Assert.Equal(1, woke);

        // At 4.1 s the intro has switched itself off. The camera is back to the room's size, the
        // player has control again, and the door stays locked while the boss lives.
        Engine.Run(3.2f);
        Assert.False(intro.enabled);
        Assert.False(room.CustomCameraControl);
        Assert.Equal(room.CameraSize, cam.orthographicSize, 2);
        Assert.True(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.True(GameplayInput());
        Assert.True(door.Locked);

        // The boss's death is raised directly. Within 1.5 s the door unlocks and a clone of
        // BonusChest sits at the boss's world position (12, 1, 0).
        boss.CurrentHP = 0;
        boss.NotifyDeath();
        Engine.Run(1.5f);
        Assert.False(door.Locked);
        var chest = GameObject.Find("BonusChest(Clone)");
        Assert.Equal(new Vector3(12f, 1f, 0f), chest.transform.position);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ADoorSwitchBlocksItsWayUntilUnlockedAndItsPlateTellsTheTreeWhenThePlayerStepsOn()
    {
        var go = new GameObject("DoorSwitch");
        go.SetActive(false);
        var interact = go.AddComponent<Interaction>();
        var tree = go.AddComponent<BehaviorTree>();
        // The tree must own a prefix variable before DoorSwitch wakes, because SetDir(Left) leads
        // to prefix "left" (asserted at 360).
        tree.SetVariable("prefix", new SharedString());
        var spine = Child(go, "spine", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var left = Child(go, "collider_left", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        var right = Child(go, "collider_right", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        var sw = go.AddComponent<DoorSwitch>();
        // With direction Left, only the left collider blocks and the spine waits on left_wait.
        sw.SetDir(ProceduralDungeon.Door.Dir.Left);
        var plate = Child(go, "plate", typeof(BoxCollider2D));
        // The plate sits 3 units below the switch and only reacts to bodies on the PlayerUnit
        // layer.
        plate.transform.localPosition = new Vector3(0f, -3f, 0f);
        plate.GetComponent<BoxCollider2D>().isTrigger = true;
        var trigger = plate.AddComponent<BehaviorTrigger2D>();
        trigger.Tree = tree;
        Set(trigger, "layer", (LayerMask)LayerMask.GetMask("PlayerUnit"));
        go.SetActive(true);
        var events = new List<string>();
        tree.RegisterEvent("TriggerEnter2D", () => events.Add("enter"));
        tree.RegisterEvent("TriggerExit2D", () => events.Add("exit"));
        // The crate stands on the plate on the Default layer. The events list staying empty shows
        // that the mask filters out non-player bodies.
        var crate = new GameObject("Crate", typeof(Rigidbody2D), typeof(BoxCollider2D));
        crate.GetComponent<Rigidbody2D>().gravityScale = 0f;
        crate.transform.position = new Vector3(0f, -3f, 0f);
        Engine.Step(2);
        Assert.Equal("left", tree.GetVariable("prefix").GetValue());
        Assert.Equal("left_wait", spine.AnimationName);
        Assert.True(left.enabled);
        Assert.False(right.enabled);
        Assert.Empty(events);

        // A player placed on the plate raises TriggerEnter2D. Moving him to (5, 5) raises
        // TriggerExit2D, in that order.
        var player = ScenePlayer(new Vector3(0f, -3f, 0f));
        Engine.Step(2);
        Assert.Equal(new[] { "enter" }, events);
        player.transform.position = new Vector3(5f, 5f, 0f);
        Engine.Step(2);
        Assert.Equal(new[] { "enter", "exit" }, events);

        // Unlock takes effect without a frame. The Interaction is disabled and the left collider
        // stops blocking.
        sw.Unlock();
        Assert.False(interact.enabled);
        Assert.False(left.enabled);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// A room prefab whose SetupChest holds its chest.
    static Room ChestRoom(string name, out Chest chest)
    {
        // The room is returned inactive so its caller can add children and flags before anything
        // in it wakes.
        var root = new GameObject(name);
        root.SetActive(false);
        root.AddComponent<BoxCollider2D>().isTrigger = true;
        var room = root.AddComponent<Room>();
        var chestGo = Child(root, "Chest");
        // The chest is set up inactive so Chest sees its empty SpawnPositions and Golden flag on
        // wake. Reactivating it only sets activeSelf, because the root is still inactive.
        chestGo.SetActive(false);
        Child(chestGo, "spine", typeof(SkeletonAnimation));
        chestGo.AddComponent<Interaction>();
        chestGo.AddComponent<BehaviorTree>();
        chest = chestGo.AddComponent<Chest>();
        chest.SpawnPositions = new Transform[0];
        chest.Golden = true;
        chestGo.SetActive(true);
        // SetupChest is given the chest it manages.
        Set(root.AddComponent<SetupChest>(), "m_chest", chest);
        return room;
    }

    [Fact]
    public void ARevisitedRoomShowsItsChestOpenedItsArmStandsFallenAndItsBonfireBurntOut()
    {
        // Builds a level config with one layout for R1 under the resource path it is loaded from.
        // Together with a fresh save and round 0, this is the setting in which the fresh chest
        // below gets its key.
        var config = ScriptableObject.CreateInstance<ProceduralDungeon.LevelConfig>();
        config.R1 = new[] { ScriptableObject.CreateInstance<ProceduralDungeon.LayoutConfig>() };
        Resources.Register("Layout/LevelConfig", config);
        PrefsUtil.Initialize();
        RoundMgr.Reset();
        RoundMgr.IncreaseRound(0);

        var room = ChestRoom("armory", out var chest);
        var root = room.gameObject;
        var chestGo = chest.gameObject;
        var lid = chestGo.GetComponentInChildren<SkeletonAnimation>(true);
        // The arm stand has a sword skeleton, a guard unit and a tree, all of which the visited
        // state must collapse.
        var stand = Child(root, "ArmStand");
        stand.SetActive(false);
        var sword = Child(stand, "sword_2", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        Child(stand, "guard", typeof(Rigidbody2D)).AddComponent<UnitController>();
        stand.AddComponent<BehaviorTree>();
        stand.AddComponent<ArmStand>();
        stand.SetActive(true);
        // The bonfire's smoke starts hidden. Its flame and brazier children are what a burnt-out
        // fire removes.
        var fire = Child(root, "Bonfire");
        var smoke = Child(fire, "smoke", typeof(ParticleSystem));
        smoke.SetActive(false);
        Child(fire, "flame", typeof(SkeletonAnimation));
        Child(fire, "brazier", typeof(Rigidbody2D)).AddComponent<UnitController>();
        Set(fire.AddComponent<Bonfire>(), "smoke", smoke.GetComponent<ParticleSystem>());
        room.Visited = true;    // the layout loader restores it before the room starts
        root.SetActive(true);
        // A second, unvisited room is activated alongside as the control case. Its chest must stay
        // interactive.
        var fresh = ChestRoom("vault", out var freshChest);
        fresh.gameObject.SetActive(true);

        // The chest of the visited room is configured with the flag true before any frame runs.
        ProceduralDungeon.LayoutRoomMapper.ConfigureChest(root, true);
        Engine.Step(3);
        // Unity's == reports a destroyed object as null. The visited chest's Chest, Interaction
        // and BehaviorTree are all gone, but its lid still shows chest_opened.
        Assert.True(chest == null);
        Assert.Null(chestGo.GetComponent<Interaction>());
        Assert.Null(chestGo.GetComponent<BehaviorTree>());
        Assert.Equal("chest_opened", lid.AnimationName);
        Assert.Equal("GoldenChestL01", freshChest.ChestKey);
        Assert.NotNull(freshChest.GetComponent<Interaction>());

        // The sword plays start_02 with track time past its duration, and the stand has lost its
        // guard unit and its tree.
        var track = sword.AnimationState.GetCurrent(0);
        Assert.Equal("start_02", track.Animation.Name);
        Assert.True(track.TrackTime >= track.Animation.Duration);   // held on its last (fallen) frame
        Assert.Null(stand.GetComponentInChildren<UnitController>(true));
        Assert.Null(stand.GetComponent<BehaviorTree>());

        // A burnt-out bonfire shows its smoke and has lost both its flame and its brazier.
        Assert.True(smoke.activeSelf);
        Assert.Null(fire.transform.Find("flame"));
        Assert.Null(fire.transform.Find("brazier"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ABrokenRabbitHoleSaysSorryUntilThePlayerLearnsToRepairItAndClearsTheRubbleAroundIt()
    {
        PrefsUtil.Initialize();
        var player = ScenePlayer(new Vector3(3f, 0f, 0f));
        // The rubble is a hit collider on the Destructible layer under a Rock that carries a
        // UnitController. After the hole wakes, the hit collider no longer has that parent.
        var rubble = Child(new GameObject("Rock", typeof(Rigidbody2D)), "hit", typeof(BoxCollider2D));
        rubble.layer = LayerMask.NameToLayer("Destructible");
        rubble.transform.parent.gameObject.AddComponent<UnitController>();
        var hole = new GameObject("RabbitHole", typeof(Rigidbody2D), typeof(SkeletonAnimation));
        hole.SetActive(false);
        var chart = hole.AddComponent<Fungus.Flowchart>();
        // The Rigidbody2D variable keyed "body" is where Teleport stores the player's body for the
        // Sorry block.
        var body = hole.AddComponent<Fungus.Rigidbody2DVariable>();
        body.Key = "body";
        var wait = hole.AddComponent<Fungus.Wait>();
        wait._duration = 1f;
        // The Sorry block waits 1 s, so it is still executing when it is checked right after
        // Teleport.
        chart.AddBlock("Sorry").CommandList.Add(wait);
        var trigger = hole.AddComponent<RabbitHoleTrigger>();
        var baseAnim = Child(hole, "Base", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        Set(trigger, "baseAnim", baseAnim);
        Set(trigger, "repairCollider", Child(hole, "Repair", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>());
        Set(trigger, "teleportAnim", "teleport");
        trigger.NextRoom = new ProceduralDungeon.Room(1, ScriptableObject.CreateInstance<ProceduralDungeon.RoomConfiguration>());
        hole.SetActive(true);
        Engine.Step(2);
        Assert.True(rubble.transform.parent == null);

        // Before the repair skill is learnt, Teleport only apologizes. The Sorry block runs, the
        // player's body stops simulating, and the hole's own body stays simulated.
        Assert.False(trigger.CanRepair());
        trigger.Teleport();
        Assert.True(chart.GetComponent<Fungus.Block>().IsExecuting());
        Assert.Same(player.GetComponent<Rigidbody2D>(), body.Value);
        Assert.False(player.GetComponent<Rigidbody2D>().simulated);
        Assert.True(hole.GetComponent<Rigidbody2D>().simulated);

        // The unlock is checked after PrefsUtil.Initialize has run again. CanRepair turns true
        // once the skill is learnt.
        trigger.LearnRepairSkill();
        PrefsUtil.Initialize();
        Assert.True(PrefsUtil.CurSaveData.RabbitHoleUnlocked);
        Assert.True(trigger.CanRepair());
        // AllowRepair(false) switches off the Repair collider, found here by its child name.
        trigger.AllowRepair(false);
        Assert.False(hole.transform.Find("Repair").GetComponent<BoxCollider2D>().enabled);
        // Repair starts the hole on "start". By 1.2 s both the hole and its base loop.
        trigger.Repair();
        Assert.Equal("start", Playing(hole.GetComponent<SkeletonAnimation>()));
        Engine.Run(1.2f);
        Assert.Equal("loop", Playing(hole.GetComponent<SkeletonAnimation>()));
        Assert.Equal("loop", Playing(baseAnim));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void RandomObjectsEachTakeADifferentRandomSpot()
    {
        // Four spots lie at x 0, 2, 4 and 6 with y 1, and there are three vases. Every vase must
        // end on a spot and no two may share one, so one spot stays empty.
        var spots = Enumerable.Range(0, 4).Select(i => new GameObject("Spot" + i).transform).ToArray();
        for (var i = 0; i < spots.Length; i++) spots[i].position = new Vector3(i * 2f, 1f, 0f);
        var items = Enumerable.Range(0, 3).Select(i => new GameObject("Vase" + i).transform).ToArray();
        var go = new GameObject("Placer");
        go.SetActive(false);
        var placer = go.AddComponent<PlaceRandomObjects>();
        Set(placer, "Objects", items);
        Set(placer, "Positions", spots);
        go.SetActive(true);
        Engine.Step();
        var taken = items.Select(t => t.position).ToList();
        Assert.All(taken, p => Assert.Contains(spots, s => s.position == p));
        Assert.Equal(3, taken.Distinct().Count());
        Assert.Empty(Errors);
    }

    // ---- 5. rewards ----

    [Fact]
    public void TheTravelingMerchantLaysOutItsLevelsWaresKeepsTheLastStandForALockedGiftAndTalksWhenOneIsTaken()
    {
        PrefsUtil.Initialize();
        // The save already holds the gift flag, and Lantern is unlocked at run time through
        // ItemPick rather than in the config.
        PrefsUtil.CurSaveData.SetValue("gift", 1);
        ItemPick.Unlocked.Add("Lantern");
        var player = ScenePlayer(Vector3.zero);
        UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        GameObject Ware(string name) => Resources.MakeAsset(new GameObject(name, typeof(SpriteRenderer)));
        var config = ScriptableObject.CreateInstance<SalesConfig>();
        // Apple (unlocked, level 0) and Lantern (levels 0 and 1, unlocked at run time) are the
        // ordinary wares. Crown is a level 0 ware that is not unlocked. Anvil is listed only for
        // level 2 and does not appear on any stand.
        config.Configs = new[]
        {
            new SalesConfig.SalesItem { Name = "Apple", Prefab = Ware("Apple"), Levels = new[] { 0 }, Weight = 1f, Unlocked = true },
            new SalesConfig.SalesItem { Name = "Lantern", Prefab = Ware("Lantern"), Levels = new[] { 0, 1 }, Weight = 1f },
            new SalesConfig.SalesItem { Name = "Crown", Prefab = Ware("Crown"), Levels = new[] { 0 }, Weight = 1f },
            new SalesConfig.SalesItem { Name = "Anvil", Prefab = Ware("Anvil"), Levels = new[] { 2 }, Weight = 1f, Unlocked = true },
        };
        var stand = Resources.MakeAsset(new GameObject("Stand", typeof(ItemForSale)));
        var go = new GameObject("Merchant");
        go.SetActive(false);
        var chart = go.AddComponent<Fungus.Flowchart>();
        // The flowchart owns the intro and gift booleans that TravelingSales reads and writes.
        foreach (var key in new[] { "intro", "gift" }) go.AddComponent<Fungus.BooleanVariable>().Key = key;
        var wait = go.AddComponent<Fungus.Wait>();
        wait._duration = 1f;
        // The Camp Sales block waits 1 s, so it is still running one frame after it starts.
        chart.AddBlock("Camp Sales").CommandList.Add(wait);
        var sales = go.AddComponent<TravelingSales>();
        sales.Anchors = Enumerable.Range(0, 3).Select(i => Child(go, "Anchor" + i).transform).ToArray();
        sales.Prefab = stand;
        sales.config = config;
        go.SetActive(true);
        Engine.Step();

        // After one frame, intro is false and gift is true, matching the save. Anchors 0 and 1
        // hold Apple and Lantern in either order, and the last anchor keeps the locked Crown.
        Assert.False(chart.GetVariable<Fungus.BooleanVariable>("intro").Value);
        Assert.True(chart.GetVariable<Fungus.BooleanVariable>("gift").Value);
        // Each anchor holds an ItemForSale, whose first child is the ware clone.
        string WareAt(int i) => sales.Anchors[i].GetComponentInChildren<ItemForSale>().transform.GetChild(0).name;
        Assert.Equal(new[] { "Apple(Clone)", "Lantern(Clone)" }, new[] { WareAt(0), WareAt(1) }.OrderBy(n => n));
        Assert.Equal("Crown(Clone)", WareAt(2));

        // Nothing plays while all wares sit on their stands.
        var block = chart.GetComponent<Fungus.Block>();
        Engine.Step();
        Assert.False(block.IsExecuting());
        // Unparenting the crown from its stand counts as taking it. The next frame starts Camp
        // Sales.
        var taken = sales.Anchors[2].GetComponentInChildren<ItemForSale>().transform.GetChild(0);
        taken.SetParent(null);
        Engine.Step();
        Assert.True(block.IsExecuting());

        // Only SavePlayerPrefs with the "intro" key is checked here: afterwards the save holds a
        // value for it.
        sales.SavePlayerPrefs("intro");
        Assert.True(PrefsUtil.CurSaveData.HasValue("intro"));
        // The player's body and the active camera follower are switched off first, so that Finish
        // can be seen turning both back on.
        player.GetComponent<Rigidbody2D>().simulated = false;
        CameraFollower.active.enabled = false;
        sales.Finish();
        Assert.True(player.GetComponent<Rigidbody2D>().simulated);
        Assert.True(CameraFollower.active.enabled);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void GearBoostsThePlayerWhileWornAndAReplacedPieceDropsBackWithItsBoostsTakenOff()
    {
        var player = ScenePlayer(new Vector3(1f, 2f, 0f));
        player.gameObject.SetActive(false);
        var actions = player.gameObject.AddComponent<UnitActionMgr>();
        actions.SpineAnim = Child(player.gameObject, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        // The player gets an action manager and a roll controller with 4 rolls. The assertions
        // below measure gear by changes in HPMAX and RollMax.
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default" });
        player.gameObject.AddComponent<PlayerRollController>().RollMax = 4;
        player.gameObject.SetActive(true);
        Engine.Step();
        var hpMax = player.HPMAX;
        NorviLor.Gear Dress(string name, float min, float max)
        {
            var go = new GameObject(name, typeof(SpriteRenderer));
            go.SetActive(false);
            var g = go.AddComponent<NorviLor.Gear>();
            g.Type = NorviLor.GearType.Dress;
            g.DisplayName = name;
            g.Min = min;
            g.Max = max;
            go.SetActive(true);
            return g;
        }
        var robe = Dress("Robe", 2f, 3f);
        // The description is the name followed by two stat lines, with carriage returns stripped
        // so the check does not depend on line endings. For Min 2 and Max 3, the lines read 2 and
        // 1.
        Assert.Equal("Robe\n生命上限: 2\n体力上限: 1\n", robe.Description.Replace("\r", ""));

        player.Gear.Add(robe);
        robe.TriggerUnitController = player;
        // Picking up the robe hides it and adds 40 to HPMAX and one roll (4 to 5). The numbers fit
        // 20 HP per point of the first stat and one roll per point of the second.
        robe.OnPickUp();
        Assert.False(robe.gameObject.activeSelf);
        Assert.Equal(hpMax + 40, player.HPMAX);
        Assert.Equal(5, player.GetComponent<PlayerRollController>().RollMax);

        var cloak = Dress("Cloak", 1f, 2f);
        player.Gear.Add(cloak);
        // The cloak replaces the robe, which reappears at the player's feet. HPMAX is then base +
        // 20 for the cloak's first stat of 1, so the robe's boost is gone. RollMax stays at 5 from
        // the cloak's second stat of 1.
        cloak.OnPickUp();
        Assert.True(robe.gameObject.activeSelf);
        Assert.Equal(player.transform.position, robe.transform.position);
        Assert.Equal(hpMax + 20, player.HPMAX);
        Assert.Equal(5, player.GetComponent<PlayerRollController>().RollMax);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void OfferingFoodAtTheShrineGrantsItsBoostFromTheNextLevelForOneLevel()
    {
        var player = ScenePlayer(Vector3.zero);
        Engine.Step();
        var foodGo = new GameObject("Skewer", typeof(SpriteRenderer));
        foodGo.SetActive(false);
        var food = foodGo.AddComponent<NorviLor.TakeAwayPickup>();
        // The food's dbId 7001 matches the shrine configuration's DbId, which is how the shrine
        // recognizes the skewer.
        Set(food, "dbId", 7001);
        food.ItemDescriptionTitle = "Skewer";
        player.Items.AddItem(food, false);
        var shrine = new GameObject("Shrine");
        shrine.SetActive(false);
        var chart = shrine.AddComponent<Fungus.Flowchart>();
        chart.AddBlock("Confirm");
        chart.AddBlock("Cancel");
        var recycle = shrine.AddComponent<FoodRecycle>();
        // Offering a Skewer grants 0.2 move speed.
        Set(recycle, "configurations", new[] { new FoodRecycle.Config { ItemName = "Skewer", DbId = 7001, Effect = FoodRecycle.FoodEffect.MoveSpeed, Count = 0.2f } });
        shrine.SetActive(true);
        var started = new List<object>();
        var ended = new List<object>();
        System.Action<object, object> onStart = (w, l) => started.Add(w), onEnd = (w, l) => ended.Add(w);
        MessageCenter.shared.Register(FoodRecycle.StartMessage, onStart);
        MessageCenter.shared.Register(FoodRecycle.EndMessage, onEnd);
        try
        {
            Assert.True(recycle.HasFood());
            // ChooseFood opens a two-button menu headed by the food's title and returns that
            // title. The Confirm and Cancel blocks are passed for the two outcomes.
            Assert.Equal("Skewer", recycle.ChooseFood(7001, chart, "Confirm", "Cancel"));
            var menu = Fungus.MenuDialog.GetMenuDialog();
            Assert.Equal("Skewer", menu.CachedButtons[0].GetComponentInChildren<UnityEngine.UI.Text>(true).text);
            Assert.Equal(2, menu.CachedButtons.Length);
            menu.Choose(0);
            Assert.Equal(0, menu.LastSelected);

            // The offer takes the food at once and sends the food object in the start message. The
            // move-speed boost stays 0 until the next level applies pending properties.
            recycle.OfferFood("Skewer");
            Assert.Equal(new object[] { food }, started);
            Assert.False(recycle.HasFood());
            Assert.Equal(0f, player.GetUnitProperty("IncreaseMoveSpeed"), 3);

            player.ApplyPendingProperties();    // the next level's entrance
            Assert.Equal(0.2f, player.GetUnitProperty("IncreaseMoveSpeed"), 3);
            player.ApplyPendingProperties();    // and the one after
            Assert.Equal(0f, player.GetUnitProperty("IncreaseMoveSpeed"), 3);
            // The end message comes after the boost expires. It carries the food's dbId 7001
            // behind a T.
            Assert.Equal(new object[] { "T7001" }, ended);
        }
        finally
        {
            MessageCenter.shared.UnRegister(FoodRecycle.StartMessage, onStart);
            MessageCenter.shared.UnRegister(FoodRecycle.EndMessage, onEnd);
        }
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 8. terrain hazards ----

    [Fact]
    public void APuddleWetsThePlayersFeetWhileHeIsInItAndItsExplosionSplashesAndHidesIt()
    {
        var puddle = new GameObject("Puddle");
        var body = Child(puddle, "Body", typeof(Rigidbody2D), typeof(CircleCollider2D));
        // The puddle is a kinematic trigger circle at the origin.
        body.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        body.GetComponent<CircleCollider2D>().isTrigger = true;
        body.AddComponent<puddleCircle>();
        var player = ScenePlayer(new Vector3(3f, 0f, 0f));
        var ground = player.gameObject.AddComponent<PlayerGroundState>();
        Engine.Step(2);
        // At x 3 the player is outside the puddle and on Ground. At x 0.2 he overlaps it and is in
        // Water, and moving back to x 3 restores Ground.
        Assert.Equal(PlayerGroundState.GroundState.Ground, ground.groundState);
        player.transform.position = new Vector3(0.2f, 0f, 0f);
        Engine.Step(2);
        Assert.Equal(PlayerGroundState.GroundState.Water, ground.groundState);
        player.transform.position = new Vector3(3f, 0f, 0f);
        Engine.Step(2);
        Assert.Equal(PlayerGroundState.GroundState.Ground, ground.groundState);

        // an oil puddle: its bubbles mark where the blast goes off, then every renderer of the puddle goes dark
        var oil = new GameObject("OilPuddle", typeof(SpriteRenderer));
        oil.SetActive(false);
        oil.transform.position = new Vector3(5f, 5f, 0f);
        // Each bubble becomes a ParticleSystem child placed at its world position. These positions
        // are where the blasts later appear.
        var bubbles = new[] { new Vector3(5.5f, 5f, 0f), new Vector3(4.5f, 5.2f, 0f) }.Select(p =>
        {
            var b = Child(oil, "bubble", typeof(ParticleSystem));
            b.transform.position = p;
            return b.GetComponent<ParticleSystem>();
        }).ToArray();
        var blast = oil.AddComponent<PuddleExplosion>();
        Set(blast, "sfxPrefab", Resources.MakeAsset(new GameObject("Blast", typeof(SpriteRenderer))));
        Set(blast, "root", oil);
        oil.SetActive(true);
        foreach (var b in bubbles) b.Play();
        // Explode stops every bubble and flashes the sprite through a property block while it
        // stays visible.
        blast.Explode();
        Assert.All(bubbles, b => Assert.False(b.isPlaying));
        Assert.True(oil.GetComponent<SpriteRenderer>().HasPropertyBlock());   // flashed white
        Assert.True(oil.GetComponent<SpriteRenderer>().enabled);
        // By 0.3 s one Blast clone stands at each bubble, with x 5.5 ahead of x 4.5 in the ordered
        // check, and the puddle's sprite is off.
        Engine.Run(0.3f);
        var splashes = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == "Blast(Clone)").Select(r => r.transform.position).ToList();
        Assert.Equal(new[] { new Vector3(5.5f, 5f, 0f), new Vector3(4.5f, 5.2f, 0f) }, splashes.OrderByDescending(p => p.x));
        Assert.False(oil.GetComponent<SpriteRenderer>().enabled);
        // After five more seconds no Blast clone remains.
        Engine.Run(5f);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<SpriteRenderer>(), r => r.name == "Blast(Clone)");
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void SpiltOilSpreadsItsMeshAndColliderFromTheBarrelToItsFullSize()
    {
        var go = new GameObject("OilSpill", typeof(MeshFilter), typeof(MeshRenderer), typeof(PolygonCollider2D));
        go.SetActive(false);
        // The main mesh draws at order 5, so the detail mesh is expected one below, at 4.
        go.GetComponent<MeshRenderer>().sortingOrder = 5;
        var detail = Child(go, "Detail", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>();
        var slow = Child(go, "Slow", typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>();
        var oil = go.AddComponent<OilBarrelBezierCurve>();
        oil.DetailMeshFilter = detail;
        oil.ListPolygonCollider2D.Add(slow);
        // With both random factors 0 the shape is a plain circle. It grows from the 0.2 start
        // radii to Radius 1 over Duration 1 s. The final reach is 1, not CRadius 1.5.
        oil.Radius = 1f;
        oil.CRadius = 1.5f;
        oil.RandomFactor = 0f;
        oil.RadiusStart = oil.CRadiusStart = 0.2f;
        oil.RandomFactorStart = 0f;
        oil.PointCountPerCurve = 10;
        oil.Duration = 1f;
        go.SetActive(true);
        float Reach(Vector2[] path) => path[0].magnitude;   // the first curve starts on the rim

        Engine.Step();
        var mesh = go.GetComponent<MeshFilter>().mesh;
        // The main mesh holds three vertices per curve point, that is CurveCount × 10 × 3. Vertex
        // 2 sits near the 0.2 start radius after the first frame.
        Assert.Equal(oil.CurveCount * oil.PointCountPerCurve * 3, mesh.vertices.Length);
        var first = mesh.vertices[2].magnitude;
        Assert.InRange(first, 0.15f, 0.6f);
        Assert.Equal(4, detail.GetComponent<MeshRenderer>().sortingOrder);
        Assert.True(go.GetComponent<PolygonCollider2D>().isTrigger);

        // At 0.3 s the slow collider has reached at least 0.1 beyond the first-frame reach, but
        // not 0.95.
        Engine.Run(0.3f);
        var half = Reach(slow.GetPath(0));
        Assert.InRange(half, first + 0.1f, 0.95f);
        // By 1.3 s the main collider reaches 1. The slow collider carries the same path, and the
        // detail mesh's vertex 2 is also at 1.
        Engine.Run(1f);
        Assert.Equal(1f, Reach(go.GetComponent<PolygonCollider2D>().GetPath(0)), 2);
        Assert.Equal(go.GetComponent<PolygonCollider2D>().GetPath(0), slow.GetPath(0));
        Assert.Equal(1f, detail.mesh.vertices[2].magnitude, 2);

        // the room is left and entered again: the spill spreads once more to its full size
        go.SetActive(false);
        go.SetActive(true);
        // Reactivation restarts the spread, and 1.3 s later it is back at full reach.
        Engine.Run(1.3f);
        Assert.Equal(1f, Reach(go.GetComponent<PolygonCollider2D>().GetPath(0)), 2);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 6. devils ----

    [Fact]
    public void TheMaleDevilTakesAnItemForAnExtraRollOnlyOnceAndRefusesWhatThePlayerLacks()
    {
        var player = ScenePlayer(Vector3.zero);
        player.gameObject.SetActive(false);
        var actions = player.gameObject.AddComponent<UnitActionMgr>();
        actions.SpineAnim = Child(player.gameObject, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default" });
        // The player starts with 4 rolls. A sacrifice is seen as RollMax 5.
        player.gameObject.AddComponent<PlayerRollController>().RollMax = 4;
        player.gameObject.SetActive(true);
        UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        Engine.Step();
        foreach (var name in new[] { "Bomb", "Potion" })
        {
            var go = new GameObject(name, typeof(SpriteRenderer));
            go.SetActive(false);
            var item = go.AddComponent<NorviLor.TakeAwayPickup>();
            // The item's dbId is its name length, which gives Bomb 4 and Potion 6 and keeps the
            // two ids apart.
            Set(item, "dbId", name.Length);
            item.ItemDescriptionTitle = item.ID = name;
            player.Items.AddItem(item, false);
        }
        var devilGo = new GameObject("MaleDevil");
        var chart = devilGo.AddComponent<Fungus.Flowchart>();
        chart.AddBlock("Sacrificed");
        chart.AddBlock("Enable Player");
        var devil = devilGo.AddComponent<GameEvents.MaleDevil>();
        devil.PraySfx = Resources.MakeAsset(new GameObject("DevilFx", typeof(SpriteRenderer)));

        // The player holds items but no weapons or relics, so only the item kind can be
        // sacrificed.
        Assert.True(devil.CanSacrifice("item"));
        Assert.False(devil.CanSacrifice("Weapon"));
        Assert.False(devil.CanSacrifice("Relic"));
        Assert.False(devil.CanSacrifice("Soul"));
        devil.ShowItems("Sacrificed");
        var menu = Fungus.MenuDialog.GetMenuDialog();
        // The menu lists the held items in order, followed by a fixed closing entry. Choose(1)
        // picks Potion.
        Assert.Equal(new[] { "Bomb", "Potion", "取消" }, menu.CachedButtons.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>(true).text));
        menu.Choose(1);
        // The sacrifice removes Potion, leaves Bomb, adds one roll and spawns the pray effect.
        devil.Sacrifice();
        Assert.Equal(5, player.GetComponent<PlayerRollController>().RollMax);
        Assert.Equal(new[] { "Bomb" }, player.Items.AllItems.Cast<NorviLor.ItemBase>().Select(i => i.ItemDescriptionTitle));
        Assert.NotNull(GameObject.Find("DevilFx(Clone)"));
        // Although Bomb is still held, no further item can be sacrificed, and AllSacrificed stays
        // false.
        Assert.False(devil.CanSacrifice("Item"));
        Assert.False(devil.CanSacrificeAny());
        Assert.False(devil.AllSacrificed);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 7. vegetation ----

    static BoxCollider2D Zone(string name, string layer, Vector3 at)
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = at;
        // The kinematic body lets the trigger box meet other triggers without falling. Unity only
        // reports 2D trigger contacts when one of the pair has a Rigidbody2D.
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.4f, 0.4f);
        return box;
    }

    [Fact]
    public void AWaterPlantSwaysUnderATreadFreezesUnderIceAndShattersUnderAStrikeWhenFrozen()
    {
        var plant = new GameObject("WaterPlant", typeof(SkeletonAnimation));
        plant.SetActive(false);
        var box = plant.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.3f, 0.3f);
        var tree = plant.AddComponent<BehaviorTree>();
        // The plant's state lives in the tree's index variable, which has to exist before
        // WaterPlant wakes.
        tree.SetVariable("index", new SharedInt());
        var water = plant.AddComponent<WaterPlant>();
        water.FreezeObstacle = Child(plant, "IceBlock", typeof(BoxCollider2D));
        water.FreezeObstacle.SetActive(false);
        plant.SetActive(true);
        int Index() => (int)tree.GetVariable("index").GetValue();
        var seen = new List<int>();
        water.OnIndexChanged += (i, hammer) => seen.Add(i);

        // The tread starts 3 units away and is then moved onto the plant. Entering sets the
        // NORMAL_ATTACK state and leaving sets MOVING.
        var tread = Zone("Tread", "UnitTread", new Vector3(3f, 0f, 0f));
        Engine.Step(2);
        tread.transform.position = Vector3.zero;
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.NORMAL_ATTACK, Index());
        tread.transform.position = new Vector3(3f, 0f, 0f);
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.MOVING, Index());

        // A FreezingImpl zone overlapping the plant freezes it and shows the ice block. The ICE
        // state holds after the frost is destroyed.
        var frost = Zone("FrostNova", "Default", new Vector3(0.1f, 0f, 0f));
        frost.gameObject.AddComponent<FreezingImpl>();
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE, Index());
        Assert.True(water.FreezeObstacle.activeSelf);
        UnityEngine.Object.Destroy(frost.gameObject);
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE, Index());

        // A strike on the PlayerUnitOffence layer shatters frozen ice into ICE_HIT and switches
        // off the plant's own trigger.
        Zone("Slash", "PlayerUnitOffence", new Vector3(-0.1f, 0f, 0f));
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT, Index());
        Assert.False(box.enabled);
        // OnIndexChanged reports exactly three values over the whole run: 2, then 5, then 6.
        Assert.Equal(new[] { 2, 5, 6 }, seen);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void OneGrassInFiveCarriesADandelionThatBlowsAwayWhenItsGrassIsCut()
    {
        var patch = new GameObject("GrassPatch");
        patch.SetActive(false);
        // Five grasses stand 2 units apart at sorting order 3, each with its own index variable
        // and GrassBehaviourOptimized.
        for (var i = 0; i < 5; i++)
        {
            var grass = Child(patch, "Grass" + i, typeof(MeshRenderer), typeof(SkeletonAnimation));
            grass.transform.position = new Vector3(i * 2f, 0f, 0f);
            grass.GetComponent<MeshRenderer>().sortingOrder = 3;
            var box = grass.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.3f, 0.3f);
            grass.AddComponent<BehaviorTree>().SetVariable("index", new SharedInt());
            grass.AddComponent<GrassBehaviourOptimized>();
        }
        var dandelion = new GameObject("Dandelion", typeof(SpriteRenderer));
        dandelion.SetActive(false);
        dandelion.AddComponent<BoneFollower>();
        var deco = patch.AddComponent<GrassDecoration>();
        Set(deco, "DandelionOnGrass", Resources.MakeAsset(dandelion).GetComponent<BoneFollower>());
        Set(deco, "DandelionFx", Resources.MakeAsset(new GameObject("DandelionFx", typeof(ParticleSystem))).GetComponent<ParticleSystem>());
        Set(deco, "boneNames", new[] { "flower_0" });
        patch.SetActive(true);
        Engine.Step(2);

        // With five grasses exactly one dandelion is created. It is a child of one grass's
        // skeleton, follows it on bone flower_0, and draws one order above the grass.
        var flower = Assert.Single(UnityEngine.Object.FindObjectsOfType<BoneFollower>());
        var host = flower.transform.parent.GetComponent<SkeletonAnimation>();
        Assert.Same(host, flower.SkeletonRenderer);
        Assert.Equal("flower_0", flower.boneName);
        Assert.Equal(4, flower.GetComponent<SpriteRenderer>().sortingOrder);

        // A strike on that grass destroys the dandelion and spawns a DandelionFx clone.
        Zone("Slash", "PlayerUnitOffence", host.transform.position);
        Engine.Step(2);
        Assert.True(flower == null);
        Assert.NotNull(GameObject.Find("DandelionFx(Clone)"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TreeLeavesSwayAboveTheirCrownWithinTheirReach()
    {
        var crown = new GameObject("Tree", typeof(SpriteRenderer));
        crown.GetComponent<SpriteRenderer>().sortingOrder = 7;
        var leaves = Child(crown, "Leaves", typeof(SpriteRenderer));
        leaves.SetActive(false);
        leaves.transform.localPosition = new Vector3(0f, 1f, 0f);
        var sim = leaves.AddComponent<SCBTreeLeavesSim>();
        // Both ranges are collapsed to single values: 1 s durations, 0.5 sideways and no vertical
        // sway.
        sim.Duration = new Vector2(1f, 1f);
        sim.MovenmentX = new Vector2(0.5f, 0.5f);
        sim.MovenmentY = new Vector2(0f, 0f);
        leaves.SetActive(true);
        var farthest = 0f;
        // Records the largest sideways offset reached at the end of any frame during the run.
        Engine.FrameEnded += () => farthest = Mathf.Max(farthest, leaves.transform.localPosition.x);
        Engine.Run(0.6f);
        // The leaves draw one order above the crown (7 + 1). After 0.6 s they have swayed more
        // than 0.005 but never past 0.5, and y stays at its local 1.
        Assert.Equal(8, leaves.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.True(farthest > 0.005f);
        Assert.True(farthest <= 0.5f);
        Assert.Equal(1f, leaves.transform.localPosition.y, 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 5. relic 3-in-1 ----

    static void Relic(long id, string name)
    {
        // Adds a category 1 passive skill row with the given id, name and description for the
        // skill and pickup to look up.
        DbUtil.active.Execute($"insert into passive_skill (id, category, name_en, desc_en) values ({id}, 1, '{name}', 'about {name}')");
        var skill = new GameObject("Passive_" + id, typeof(NorviLor.PassiveSkillBase), typeof(NorviLor.MonitorAlways));
        skill.GetComponent<NorviLor.PassiveSkillBase>().IDPassive = id.ToString();
        var pickup = new GameObject("pickup_" + id);
        pickup.SetActive(false);
        pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
        Child(pickup, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        // The pickup prefab is registered under a four-digit id. For example, id 41 gives
        // PassiveSkill/Passive_pickup_0041.
        Resources.Register($"PassiveSkill/Passive_pickup_{id:D4}", Resources.MakeAsset(pickup));
    }

    [Fact]
    public void ThePillarsRelicThreeInOneOffersRelicsOnceAndDropsThePickedOneAtThePlayer()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        PrefsUtil.Initialize();
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        var player = ScenePlayer(new Vector3(2f, -1f, 0f));
        player.gameObject.SetActive(false);
        player.gameObject.AddComponent<NorviLor.PassiveSkillMgr>();
        player.gameObject.AddComponent<PlayerAbility>();
        player.gameObject.SetActive(true);
        // The player has a passive-skill manager and abilities, and is registered under the
        // client's index, which is where a dropped relic is placed.
        UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        Relic(41, "Thorns");
        Relic(42, "Swift Feet");
        // the Relics3in1 prefab (as in UiShopTests)
        var canvas = new GameObject("Relics3in1", typeof(RectTransform));
        canvas.SetActive(false);
        Child(canvas, "Sfx", typeof(RectTransform)).SetActive(false);
        Child(canvas, "Desc", typeof(RectTransform), typeof(CanvasGroup));
        var panel = Child(canvas, "Panel", typeof(RectTransform), typeof(CanvasGroup));
        var list = Child(Child(panel, "Frame", typeof(RectTransform), typeof(UnityEngine.UI.Image)), "List", typeof(RectTransform), typeof(UnityEngine.UI.ToggleGroup));
        // The tooltip template is a toggle in the list's group and is kept inactive. The selector
        // clones it once per offered relic.
        var tip = Child(list, "RelicTooltip", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Toggle));
        tip.GetComponent<UnityEngine.UI.Toggle>().group = list.GetComponent<UnityEngine.UI.ToggleGroup>();
        tip.SetActive(false);
        var tooltip = tip.AddComponent<UIPanelItemTooltips>();
        tooltip.Icon = Child(tip, "Icon", typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        tooltip.Title = Child(tip, "Title", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        tooltip.Description = Child(tip, "Desc", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        var selector = canvas.AddComponent<SCBUI.UIRelicSelector>();
        Set(selector, "prefab", tooltip);
        Set(selector, "toggleGroup", list.GetComponent<UnityEngine.UI.ToggleGroup>());
        Resources.Register("UI/Relics3in1", Resources.MakeAsset(canvas));

        // The pillar's BehaviorTree is gone after three frames, once the PathBonus below it wakes.
        var pillar = new GameObject("pillar");
        pillar.AddComponent<BehaviorTree>();
        var bonusGo = Child(pillar, "PathBonus");
        bonusGo.SetActive(false);
        Child(bonusGo, "Ball").SetActive(false);
        bonusGo.AddComponent<Interaction>();
        var bonus = bonusGo.AddComponent<PathBonus>();
        Set(bonus, "flashWhiteAnim", new GameObject("flash").AddComponent<Animator>());
        bonusGo.SetActive(true);
        Engine.Step(3);
        Assert.Null(pillar.GetComponent<BehaviorTree>());

        // ShowSelection instantiates the registered selector UI. After 1 s it lists exactly the
        // two registered relics.
        bonus.ShowSelection();
        var widget = UnityEngine.Object.FindObjectOfType<SCBUI.UIRelicSelector>();
        Engine.Run(1f);
        var offered = widget.GetComponentsInChildren<UIPanelItemTooltips>().Select(o => o.Title.text).ToList();
        Assert.Equal(new[] { "Swift Feet", "Thorns" }, offered.OrderBy(t => t));
        // A submit event on the widget picks the first listed relic, because the expected pickup's
        // id follows offered[0].
        UnityEngine.EventSystems.ExecuteEvents.Execute(widget.gameObject, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.submitHandler);
        // Two frames later the bonus object is destroyed. Exactly one active pickup lies at the
        // player's position, and gameplay input is on.
        Engine.Step(2);
        Assert.True(bonus == null);
        var relic = UnityEngine.Object.FindObjectsOfType<PassiveSkill_ItemPickUp>().Single(p => p.gameObject.activeInHierarchy);
        Assert.Equal(player.transform.position, relic.transform.position);
        Assert.StartsWith("pickup_" + (offered[0] == "Thorns" ? 41 : 42), relic.name);
        Assert.True(GameplayInput());
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AHammerShatteringFrozenGrassThrowsStunningIceFragmentsButABladeDoesNot()
    {
        GameObject FrozenGrass(string name, Vector3 at)
        {
            var grass = new GameObject(name, typeof(SkeletonAnimation));
            grass.SetActive(false);
            grass.transform.position = at;
            var box = grass.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.3f, 0.3f);
            // The grass starts frozen, since its index is preset to ICE before
            // GrassBehaviourOptimized wakes.
            grass.AddComponent<BehaviorTree>().SetVariable("index", new SharedInt { Value = (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE });
            grass.AddComponent<GrassBehaviourOptimized>();
            // The fragments child spawns the IceStun effect, which appears only on a hammer
            // strike.
            Set(Child(grass, "Fragments").AddComponent<IceFragmentSpawn>(), "stunFx", Resources.MakeAsset(new GameObject("IceStun", typeof(SpriteRenderer))));
            grass.SetActive(true);
            return grass;
        }
        UnitController Striker(string category, Vector3 at)
        {
            var uc = ScenePlayer(at);
            var w = new GameObject("Weapon_" + category);
            w.SetActive(false);
            var weapon = w.AddComponent<NorviLor.WeaponHammer>();
            weapon.WeaponCategoryName = category;
            w.SetActive(true);
            // After it is added to the unit's weapons, the weapon object is deactivated again. The
            // category string is what tells a hammer from a blade.
            uc.Weapons.AddWeapon(weapon);
            w.SetActive(false);
            return uc;
        }
        var blade = Striker("SingleHandSword", new Vector3(10f, 0f, 0f));
        var hammer = Striker("Hammer", new Vector3(20f, 0f, 0f));
        var a = FrozenGrass("GrassA", Vector3.zero);
        var b = FrozenGrass("GrassB", new Vector3(5f, 0f, 0f));
        Engine.Step(2);

        // Parenting with worldPositionStays keeps the slash on grass A while tying it to the blade
        // user. The ice shatters, but no stun effect spawns.
        var slash = Zone("Slash", "PlayerUnitOffence", Vector3.zero);
        slash.transform.SetParent(blade.transform, true);
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT, a.GetComponent<BehaviorTree>().GetVariable("index").GetValue());
        Assert.Null(GameObject.Find("IceStun(Clone)"));

        // The hammer's smash on grass B also shatters the ice and spawns IceStun at the grass, at
        // (5, 0, 0). The effect is gone 3.1 s later.
        var smash = Zone("Smash", "PlayerUnitOffence", new Vector3(5f, 0f, 0f));
        smash.transform.SetParent(hammer.transform, true);
        Engine.Step(2);
        Assert.Equal((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT, b.GetComponent<BehaviorTree>().GetVariable("index").GetValue());
        Assert.Equal(new Vector3(5f, 0f, 0f), GameObject.Find("IceStun(Clone)").transform.position);
        Engine.Run(3.1f);
        Assert.Null(GameObject.Find("IceStun(Clone)"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
