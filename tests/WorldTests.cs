/*
 * Tests for the game's world objects. Each test builds GameObjects by hand inside a TestWorld,
 * advances time with Engine.Step and Engine.Run, and then checks state, animations and messages.
 * The Unit and Zone helpers build unit roots and trigger boxes. Listen records MessageCenter
 * messages, and Dispose removes every handler Listen added before the base teardown runs. Every
 * test ends with Assert.Empty(Errors), so any error logged during the run fails it. Components are
 * mostly added to an inactive object that is switched on last, so their fields are set before
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using LordeTo;
using Mivador;
using SeldaVan;
using Spine.Unity;
using UnitSpawn;
using UnityEngine;
using Xunit;
using Room = LordeTo.Room;

public class WorldTests : TestWorld, IDisposable
{
    /// <summary>
    /// Holds each id and handler pair registered by Listen, so Dispose removes exactly those
    /// handlers from the shared MessageCenter instead of leaving them attached after the test.
    /// </summary>
    readonly List<(string id, Action<object, object> h)> _listeners = new List<(string, Action<object, object>)>();

    /// Every message of this id sent through the game's MessageCenter during the test.
    List<object> Listen(string id)
    {
        var got = new List<object>();
        // Records the first argument. When it is null, the id itself is recorded instead, so a
        // message with no payload still counts once.
        Action<object, object> h = (w, l) => got.Add(w ?? id);
        MessageCenter.shared.Register(id, h);
        _listeners.Add((id, h));
        return got;
    }

    /// <summary>
    /// Declared with new, and the class lists IDisposable itself, so disposing through the
    /// interface reaches this method. It unregisters the listeners before base.Dispose tears the
    /// world down.
    /// </summary>
    public new void Dispose()
    {
        foreach (var (id, h) in _listeners) MessageCenter.shared.UnRegister(id, h);
        base.Dispose();
    }

    /// A unit root as the unit prefabs hold it: body, collider, UnitController (and a UnitHit child).
    static UnitController Unit(string name, string layer, Vector3 at, bool hit = false)
    {
        var go = new GameObject(name);
        // The root stays inactive until HP and the optional Hit child are in place, so activation
        // sees a complete unit.
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = at;
        // Zero gravity keeps the body where it was placed instead of letting it fall under 2D
        // gravity.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.1f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        if (hit)
        {
            // The trigger box sits on a separate child that carries UnitHit, not on the root,
            // whose collider is a solid circle.
            var box = Child(go, "Hit").AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.gameObject.AddComponent<UnitHit>();
        }
        go.SetActive(true);
        return uc;
    }

    static BoxCollider2D Zone(string name, Vector2 size, string layer = null)
    {
        var go = new GameObject(name);
        // With no layer given, the zone stays on the default layer.
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = true;
        return box;
    }

    // ---- 5. chests and rewards ----

    [Fact]
    public void OpeningAChestSendsOpenChestAndThrowsTheLootOutAlongItsSpawnBone()
    {
        // The potion is the only prefab in the group keyed "MiniChestL01", which is the chest's
        // key, so any loot the chest throws out must be this potion.
        var potion = Prefab("Potion", typeof(SpriteRenderer), typeof(BoxCollider2D));
        var mgr = WeaponDataProviderMgr.shared;
        // The provider manager is a shared singleton, so groups left by other tests are cleared
        // before this one is added.
        mgr.ClearAll();
        var group = new WeaponDataProvider.DataProviderGroup { key = "MiniChestL01" };
        group.Items.Add(new WeaponDataProvider.DataProviderItem { priority = 1, ListPrefabs = new List<GameObject> { potion } });
        mgr.ListGroup.Add(group);

        var go = new GameObject("Chest");
        go.SetActive(false);
        var spine = go.AddComponent<SkeletonAnimation>();
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<Interaction>();
        var tree = go.AddComponent<BehaviorTree>();
        // The "open" variable must already exist on the tree, because OnPickUp is expected to set
        // it to true.
        tree.SetVariable("open", new SharedBool());
        var bone = Child(go, "item_0").transform;
        // The spawn bone starts 0.2 above the chest. It is moved later to check that the item
        // tracks the bone.
        bone.localPosition = new Vector3(0f, 0.2f, 0f);
        var chest = go.AddComponent<Chest>();
        chest.ChestKey = "MiniChestL01";
        chest.SpawnPositions = new[] { bone };
        chest.ChestEffect = Prefab("ChestFx", typeof(SpriteRenderer));
        go.SetActive(true);
        // Listening starts after the chest is active, so only OPEN_CHEST messages from this point
        // on are recorded.
        var opened = Listen("OPEN_CHEST");
        Engine.Step();

        chest.OnPickUp();
        Assert.Equal(true, tree.GetVariable("open").GetValue());
        // Assert.Single requires exactly one OPEN_CHEST message, and its payload must be the chest
        // itself.
        Assert.Same(chest, Assert.Single(opened));

        // the chest's tree plays the open animation and its event generates the loot
        spine.AnimationState.SetAnimation(0, "chest_iron", false);
        chest.OnGenerateItem();
        Assert.True(chest.Opened);
        Engine.Run(0.3f);
        // After 0.3 s the potion exists, but its collider is still off while it is being thrown
        // out.
        var item = UnityEngine.Object.FindObjectsOfType<BoxCollider2D>().Single(c => c.gameObject.name.StartsWith("Potion"));
        Assert.False(item.enabled);
        // Moving the bone after the item spawned checks that the item follows the bone's world
        // position each frame, not only at spawn.
        bone.localPosition = new Vector3(0.5f, 0.8f, 0f);
        Engine.Step();
        Assert.Equal(bone.position, item.transform.position);
        Assert.NotNull(GameObject.Find("ChestFx(Clone)"));

        // After another second the throw is over: the collider is on, the item is unparented at
        // unit scale, the effect is gone and the chest's tree is disabled.
        Engine.Run(1f);
        Assert.True(item.enabled);
        Assert.Null(item.transform.parent);
        Assert.Equal(Vector3.one, item.transform.localScale);
        Assert.Null(GameObject.Find("ChestFx(Clone)"));
        Assert.False(tree.enabled);
        Assert.Empty(Errors);
    }

    // ---- 4. room fixtures ----

    [Fact]
    public void ARoomClosesItsTunnelDoorsOnLockAndOpensThemWithTheAnimation()
    {
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("Player", typeof(Rigidbody2D)).AddComponent<CameraFollower>();
        var root = new GameObject("Room");
        root.SetActive(false);
        var room = root.AddComponent<Room>();
        var doorGo = Child(root, "Door", typeof(SkeletonAnimation), typeof(BoxCollider2D));
        var door = doorGo.AddComponent<TunnelDoor>();
        // The animation names are format strings. With Category.Simple the asserts show the
        // placeholder filled with 2, so "door0{0}_close" becomes "door02_close".
        Set(door, "OpenAnim", "door0{0}_open");
        Set(door, "CloseAnim", "door0{0}_close");
        var fx = 0;
        ((UnityEngine.Events.UnityEvent)typeof(TunnelDoor).GetField("ExtraCloseFx", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(door)).AddListener(() => fx++);
        door.Configure(TunnelDoor.Category.Simple);
        room.Doors.Add(door);
        root.SetActive(true);
        Engine.Step();
        var spine = doorGo.GetComponent<SkeletonAnimation>();
        // After activation the door idles in "door02_wait" and is not locked.
        Assert.Equal("door02_wait", spine.AnimationName);
        Assert.False(door.Locked);

        room.LockDoors();
        Assert.True(door.Locked);
        Assert.Equal("door02_close", spine.AnimationState.GetCurrent(0).Animation.Name);
        // While locked, the door renders on the Default sorting layer. After it has opened it
        // moves to Foreground.
        Assert.Equal("Default", doorGo.GetComponent<MeshRenderer>().sortingLayerName);

        room.UnlockDoors();
        Assert.Equal("door02_open", spine.AnimationState.GetCurrent(0).Animation.Name);
        // Locked and the sorting layer are checked only after 1.2 s, once the open animation has
        // had time to play.
        Engine.Run(1.2f);
        Assert.False(door.Locked);
        Assert.Equal("Foreground", doorGo.GetComponent<MeshRenderer>().sortingLayerName);
        Assert.Equal(1, fx);
        Assert.Empty(Errors);
    }

    // ---- 8. terrain hazards ----

    [Fact]
    public void AUnitSinksInWaterWhichIceFreezesAndFireMeltsAgain()
    {
        var water = Zone("Pond", new Vector2(2f, 2f), "ProgrammableObstacle");
        // The pond is a solid collider rather than a trigger. It is tagged Water and sits on the
        // ProgrammableObstacle layer.
        water.isTrigger = false;
        water.gameObject.tag = "Water";
        water.gameObject.AddComponent<SpriteRenderer>();
        water.gameObject.AddComponent<ProgrammableObstacleWater>();
        var enemy = Unit("Slime", "EnemyUnit", new Vector3(0.2f, 0.1f, 0f), hit: true);
        // A kinematic unit placed inside the pond is expected, after 0.8 s, to be moved to layer 0
        // with HP at or below zero.
        enemy.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;   // knocked into the water
        Engine.Run(0.8f);
        Assert.Equal(0, enemy.gameObject.layer);
        Assert.True(enemy.CurrentHP <= 0);
        // Sink is a static query at a point. (0.5, 0.5) lies inside the 2 by 2 pond centred at the
        // origin.
        Assert.True(ProgrammableObstacleWater.Sink(new Vector2(0.5f, 0.5f)));

        var ice = Zone("FreezeWater", new Vector2(0.5f, 0.5f));
        // The pond has no rigidbody, so the ice zone needs one for Unity to report trigger
        // contacts between the two.
        ice.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        ice.gameObject.AddComponent<FreezeWater>();
        Engine.Run(1.6f);
        Assert.Equal(ProgrammableObstacleWater.FrozenLayer, water.gameObject.layer);
        Assert.False(ProgrammableObstacleWater.Sink(new Vector2(0.5f, 0.5f)));
        // Unity's overloaded == treats a destroyed object as null, so the freezing zone is
        // expected to remove itself.
        Assert.True(ice == null);

        var fire = Zone("Fire", new Vector2(0.3f, 0.3f));
        fire.gameObject.AddComponent<FireRaiser>();
        // Melting is not immediate: the water is still frozen after 0.5 s and back to normal
        // within a further 1.2 s.
        Engine.Run(0.5f);
        Assert.Equal(ProgrammableObstacleWater.FrozenLayer, water.gameObject.layer);
        Engine.Run(1.2f);
        Assert.Equal(ProgrammableObstacleWater.NormalLayer, water.gameObject.layer);
        Assert.True(ProgrammableObstacleWater.Sink(new Vector2(0.5f, 0.5f)));
        Assert.Empty(Errors);
    }

    [Fact]
    public void MarshAndOilSlowAUnitWhileItsFeetAreInThem()
    {
        // The unit starts at x = 5, clear of both 1 by 1 zones. Moving it to (0, 0) puts it in the
        // mud, and (0, 3) puts it in the oil.
        var unit = Unit("Player", "PlayerUnit", new Vector3(5f, 0f, 0f));
        // A small trigger child named "Marsh" stands for the unit's feet, the collider the zones
        // react to.
        var feet = Child(unit.gameObject, "Marsh", typeof(CircleCollider2D)).GetComponent<CircleCollider2D>();
        feet.isTrigger = true;
        feet.radius = 0.05f;
        var marsh = Zone("Mud", new Vector2(1f, 1f)).gameObject.AddComponent<Marsh>();
        var oil = Zone("Oil", new Vector2(1f, 1f)).gameObject.AddComponent<OilSpeedReduction>();
        oil.transform.position = new Vector3(0f, 3f, 0f);
        oil.UnitMoveSpeedReduction = 0.5f;
        // delay is private and set by reflection. It keeps the oil slowdown after the feet leave.
        Set(oil, "delay", 0.5f);
        Engine.Step();

        unit.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        // The mud applies -0.3 to IncreaseMoveSpeed, and that is removed within 0.1 s of leaving.
        Assert.Equal(-0.3f, unit.GetUnitProperty("IncreaseMoveSpeed"), 3);
        unit.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Run(0.1f);
        Assert.Equal(0f, unit.GetUnitProperty("IncreaseMoveSpeed"), 3);

        unit.transform.position = new Vector3(0f, 3f, 0f);
        Engine.Run(0.1f);
        // The oil applies -UnitMoveSpeedReduction, here -0.5. It stays 0.2 s after leaving and is
        // gone by 0.7 s, consistent with the 0.5 delay.
        Assert.Equal(-0.5f, unit.GetUnitProperty("IncreaseMoveSpeed"), 3);
        unit.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Run(0.2f);
        Assert.Equal(-0.5f, unit.GetUnitProperty("IncreaseMoveSpeed"), 3);
        Engine.Run(0.5f);
        Assert.Equal(0f, unit.GetUnitProperty("IncreaseMoveSpeed"), 3);
        Assert.Empty(Errors);
    }

    // ---- 7. vegetation ----

    [Fact]
    public void GrassBendsUnderATreadingUnitAndIsCutByThePlayersAttack()
    {
        var grass = new GameObject("Grass", typeof(SkeletonAnimation));
        grass.SetActive(false);
        var box = grass.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.3f, 0.3f);
        var tree = grass.AddComponent<BehaviorTree>();
        // "index" tracks the grass state: 1 when a tread enters, 2 when it leaves, 3 once the
        // grass is cut.
        tree.SetVariable("index", new SharedInt());
        grass.AddComponent<GrassBehaviourOptimized>();
        grass.SetActive(true);

        var tread = Unit("Boar", "EnemyUnit", new Vector3(3f, 0f, 0f));
        // Only the tread child is on the UnitTread layer; the unit's own collider is on EnemyUnit.
        Child(tread.gameObject, "Tread", typeof(CircleCollider2D)).layer = LayerMask.NameToLayer("UnitTread");
        Engine.Step();
        tread.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.Equal(1, tree.GetVariable("index").GetValue());
        tread.transform.position = new Vector3(3f, 0f, 0f);
        Engine.Run(0.1f);
        Assert.Equal(2, tree.GetVariable("index").GetValue());

        var slash = Zone("Slash", new Vector2(0.5f, 0.5f), "PlayerUnitOffence");
        // A kinematic trigger on PlayerUnitOffence overlapping the grass cuts it, which also
        // disables the grass collider.
        slash.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Engine.Run(0.1f);
        Assert.Equal(3, tree.GetVariable("index").GetValue());
        Assert.False(box.enabled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void DovesBurstFromAChestFlyUpLandAndAreCleared()
    {
        // The floor uses 3D physics because the dove's Phy body does. Centred at y = -1 with
        // height 1, its top face is at y = -0.5.
        var floor = new GameObject("Platform-Cube", typeof(BoxCollider));
        floor.transform.position = new Vector3(0f, -1f, 0f);
        floor.transform.localScale = new Vector3(50f, 1f, 50f);
        var dove = new GameObject("Dove");
        dove.SetActive(false);
        var inChest = dove.AddComponent<DoveInChest>();
        inChest.Phy = Child(dove, "Phy");
        inChest.Phy.AddComponent<SphereCollider>().radius = 0.1f;
        inChest.Phy.AddComponent<Rigidbody>();
        inChest.DisplaySprite = Child(dove, "Sprite");
        inChest.DisplaySprite.AddComponent<SpriteRenderer>();
        inChest.Shadow = Child(dove, "Shadow");
        Resources.MakeAsset(dove);
        var spawn = new GameObject("DoveSpawn").AddComponent<DoveSpawn>();
        spawn.Prefab = dove;
        // The test expects exactly one dove from this Count range.
        spawn.Count = new Vector2Int(1, 2);

        var top = new Dictionary<DoveInChest, float>();
        // After every frame, records the highest y reached by each dove's physics body.
        Engine.FrameEnded += () => { foreach (var d in UnityEngine.Object.FindObjectsOfType<DoveInChest>()) top[d] = Mathf.Max(top.TryGetValue(d, out var y) ? y : 0f, d.Phy.transform.position.y); };
        Engine.Run(0.5f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<DoveInChest>());
        // The spawner is expected to destroy itself once it has spawned.
        Assert.True(spawn == null);
        // Every dove rose above y = 0.3, well over the floor's top at -0.5.
        Assert.All(top.Values, y => Assert.True(y > 0.3f));
        // Four more seconds is enough for every dove to land and be removed.
        Engine.Run(4f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<DoveInChest>());
        Assert.Empty(Errors);
    }

    [Fact]
    public void AVisitedRoomLeavesItsChestOpenAndItsNpcsSilent()
    {
        var root = new GameObject("Room");
        var chestGo = Child(root, "Chest");
        chestGo.SetActive(false);
        var spine = chestGo.AddComponent<SkeletonAnimation>();
        chestGo.AddComponent<BoxCollider2D>().isTrigger = true;
        chestGo.AddComponent<Interaction>();
        var tree = chestGo.AddComponent<BehaviorTree>();
        var chest = chestGo.AddComponent<Chest>();
        // An empty array gives the chest no spawn bones.
        chest.SpawnPositions = new Transform[0];
        chestGo.SetActive(true);
        var npc = Child(root, "Npc");
        npc.SetActive(false);
        npc.AddComponent<DumbIfVisited>();
        npc.AddComponent<Fungus.Flowchart>();
        Child(npc, "Talk").AddComponent<DialogTrigger>();
        npc.AddComponent<BehaviorTree>();
        Engine.Step();

        // With true, the chest under root is expected to be put straight into its opened state.
        // Its interaction, collider and tree are turned off, and the NPC loses its dialog trigger,
        // flowchart and behavior tree.
        ProceduralDungeon.LayoutRoomMapper.ConfigureChest(root, true);
        Engine.Run(0.1f);
        Assert.True(chest.Opened);
        Assert.False(chest.Available);
        Assert.False(tree.enabled);
        Assert.Null(chestGo.GetComponent<Interaction>());
        Assert.Null(chestGo.GetComponent<Collider2D>());
        Assert.Equal("chest_iron_opened", spine.AnimationName);
        Assert.Null(npc.GetComponentInChildren<DialogTrigger>(true));
        Assert.Null(npc.GetComponent<Fungus.Flowchart>());
        Assert.Null(npc.GetComponent<BehaviorTree>());
        Assert.Empty(Errors);
    }

    // ---- 6. statue and devils ----

    static UnitController PlayerAtHome()
    {
        var player = Unit("Player", "PlayerUnit", Vector3.zero);
        // The unit is deactivated again so UnitActionMgr and PlayerRollController are configured
        // before they activate.
        player.gameObject.SetActive(false);
        var mgr = player.gameObject.AddComponent<UnitActionMgr>();
        mgr.SpineAnim = Child(player.gameObject, "skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default" });
        // RollMax starts at 4, the baseline the devil's trade is checked against.
        player.gameObject.AddComponent<PlayerRollController>().RollMax = 4;
        player.gameObject.SetActive(true);
        // The player is registered in UnitMgr under the local client index.
        UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        return player;
    }

    [Fact]
    public void TheStatueHealsThePlayerAndTheDevilTradesHealthForRolls()
    {
        var player = PlayerAtHome();
        Engine.Step();
        // HP and energy are lowered so that praying must restore both to their maximums.
        player.CurrentHP = 10;
        player.CurEnergyCount = 0;
        var statue = new GameObject("Statue").AddComponent<InGameEvents>();
        statue.PraySfx = Prefab("PrayFx", typeof(SpriteRenderer));
        statue.PrayBeforeSacredStatue();
        Assert.Equal(player.HPMAX, player.CurrentHP);
        Assert.Equal(player.MaxEnergyCount, player.CurEnergyCount);
        Assert.NotNull(GameObject.Find("PrayFx(Clone)"));

        // These localized strings supply the devil's button labels, expected in the order HP,
        // Roll.
        Fungus.Localization.AddLocalizedString("Pray.Hp", "HP");
        Fungus.Localization.AddLocalizedString("Pray.Roll", "Roll");
        var devilGo = new GameObject("FemaleDevil");
        devilGo.AddComponent<InGameEvents>();
        var chart = devilGo.AddComponent<Fungus.Flowchart>();
        // ShowOptions is passed the name of this block, so the flowchart must contain it.
        chart.AddBlock("Sacrificed");
        var devil = devilGo.AddComponent<GameEvents.FemaleDevil>();
        // MaxCount 1 allows one sacrifice. After it, CanSacrifice returns false.
        devil.MaxCount = 1;
        var hpMax = player.HPMAX;
        Assert.True(devil.CanSacrifice());
        devil.ShowOptions("Sacrificed");
        var menu = Fungus.MenuDialog.GetMenuDialog();
        Assert.Equal(new[] { "HP", "Roll" }, menu.CachedButtons.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>(true).text));
        // Choosing button 0 lowers HPMAX by 20 and raises RollMax from 4 to 6.
        menu.Choose(0);
        devil.Sacrifice();
        Assert.Equal(hpMax - 20, player.HPMAX);
        Assert.Equal(6, player.GetComponent<PlayerRollController>().RollMax);
        Assert.False(devil.CanSacrifice());
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheTutorialChecklistShowsLocalizedStepsAndClearsThemOnTheNextRoom()
    {
        new GameObject("Db").AddComponent<DbUtil>();
        // The label's key must resolve to the English text "Save" once the suffix is "en" and
        // DbUtil is present.
        LocalizeUtil.ChangeSuffix("en");
        var label = new GameObject("Label", typeof(RectTransform), typeof(UnityEngine.UI.Text));
        label.SetActive(false);
        label.AddComponent<LocalizedText>().AddTextGroup(label.GetComponent<UnityEngine.UI.Text>(), "存档");
        label.SetActive(true);
        Assert.Equal("Save", label.GetComponent<UnityEngine.UI.Text>().text);

        var unit = new GameObject("CheckListUnit", typeof(RectTransform));
        unit.SetActive(false);
        var tipText = Child(unit, "Text", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        var tip = unit.AddComponent<CheckListUnit>();
        Set(tip, "text_tip", tipText);
        Set(tip, "spine_graphic_tip", Child(unit, "Spine", typeof(RectTransform), typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>());
        // A short start_text_time lets the 0.5 s run below show the localized step texts.
        Set(tip, "start_text_time", 0.2f);
        // CheckListTutorialController builds one unit from this prefab for each added step.
        Resources.MakeAsset(unit);
        var hud = new GameObject("CheckList", typeof(RectTransform));
        hud.SetActive(false);
        Set(hud.AddComponent<CheckListTutorialController>(), "CheckListUnitPrefab", unit);
        hud.SetActive(true);
        var fungus = new GameObject("Plot").AddComponent<CheckListTutorial>();

        fungus.AddTutorialUnit("文件");
        fungus.AddTutorialUnit("删除", true);
        Engine.Run(0.5f);
        var units = hud.GetComponentsInChildren<CheckListUnit>();
        Assert.Equal(2, units.Length);
        Assert.Contains("File", units[0].GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Contains("Delete", units[1].GetComponentInChildren<UnityEngine.UI.Text>().text);
        // Each step is laid out 78 units below the one before it.
        Assert.Equal(-78f, units[1].GetComponent<RectTransform>().anchoredPosition.y - units[0].GetComponent<RectTransform>().anchoredPosition.y, 3);

        fungus.CompleteTutorialUnit(0);
        fungus.CompleteTutorialUnit(1);
        // After both steps are completed, the first plays "loop" while the second is still on
        // "start".
        Assert.Equal("loop", units[0].GetComponentInChildren<SkeletonGraphic>().AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal("start", units[1].GetComponentInChildren<SkeletonGraphic>().AnimationState.GetCurrent(0).Animation.Name);

        // Entering a new area clears the checklist; after 2.5 s no units remain.
        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_AREA_ENTER", null);
        Engine.Run(2.5f);
        Assert.Empty(hud.GetComponentsInChildren<CheckListUnit>());
        Assert.Empty(Errors);
    }
}
