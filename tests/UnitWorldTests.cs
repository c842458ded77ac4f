/*
 * Tests for units in the wider game world: spawning from Resources and through network actions, a
 * rival player synced from another client, thrown objects, arrows, drops that home onto the
 * player, roll recovery, pushing and depth sorting. As in the other unit tests, helpers build
 * objects inactive and the test activates them once their fields are set, then drives time with
 * Engine.Step and Engine.Run. Network actions reach ActionDispatcher.shared as raw bytes built by
 * Wire, so the dispatcher decodes the id and the body itself. Dispatched actions find units by the
 * instance ids registered in UnitMgr.shared.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using LordeTo;
using Mivador;
using NorviLor;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using Xunit;

public class UnitWorldTests : TestWorld
{
    // ---- building blocks, as the prefabs hold them ----

    static UnitController Unit(string name, string layer, int hp, Vector3 at)
    {
        // Same unit root as in the other test class, but placed at a position and without action
        // groups; the caller activates it.
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        return uc;
    }

    // ---- 9. spawning and network sync ----

    /// What the network hands a client: the 4-byte action id, then the protobuf body (as GameActionBase.Send frames it).
    static byte[] Wire(int id, object action)
    {
        // BitConverter writes the id as four bytes in the machine's byte order before the body;
        // the non-generic serializer takes the action by its runtime type, so any action object
        // can be passed.
        var ms = new System.IO.MemoryStream();
        ms.Write(System.BitConverter.GetBytes(id), 0, 4);
        ProtoBuf.Serializer.NonGeneric.Serialize(ms, action);
        return ms.ToArray();
    }

    /// <summary>
    /// Gives the spawn wait a MonoBehaviour to run on, and keeps the object WaitForSpawnUnit
    /// reports as last created once the wait ends.
    /// </summary>
    class CoroutineHost : MonoBehaviour
    {
        public GameObject Spawned;
        public System.Collections.IEnumerator Spawn(UnitProperty_Proto unit)
        {
            yield return new WaitForSpawnUnit(unit);
            Spawned = WaitForSpawnUnit.LastCreate;
        }
    }

    [Fact]
    public void SpawnedUnitsComeFromResourcesAndSyncedActionsCreateAndKillThemOnTheClient()
    {
        // The goblin object itself serves as the prefab under "Unit/Goblin"; spawns clone it,
        // which is why the spawned unit is named "Goblin(Clone)".
        var goblin = Unit("Goblin", "EnemyUnit", 30, Vector3.zero);
        Resources.Register("Unit/Goblin", goblin.gameObject);
        // the master: a script waits on WaitForSpawnUnit; UnitMgr finds no handler for "Goblin", loads the prefab and registers the clone
        var host = new GameObject("Host").AddComponent<CoroutineHost>();
        // After one step the first spawned unit is registered under instance id 1000 and is the
        // only unit UnitMgr lists.
        host.StartCoroutine(host.Spawn(new UnitProperty_Proto { UnitTypeID = "Goblin", Position = new Vector3_Proto(1f, 2f, 0f) }));
        Engine.Step();
        var first = UnitMgr.shared.GetUnit(1000);
        Assert.NotNull(first);
        Assert.Same(first, host.Spawned);
        Assert.Equal("Goblin(Clone)", first.name);
        Assert.Equal(new Vector3(1f, 2f, 0f), first.transform.position);
        Assert.Equal(1000, first.GetComponent<UnitController>().UnitInstanceID);
        Assert.Equal(new[] { first }, UnitMgr.shared.GetAllUnits());

        // the local player announces himself (and hands his weapons and items to the HUD); a rival's announcement creates him here
        var hero = Unit("Hero", "PlayerUnit", 100, Vector3.zero);
        // "Unit/Hero" is a separate object from the local hero, so a rival created from it does
        // not share the local player's components.
        Resources.Register("Unit/Hero", Unit("Hero", "PlayerUnit", 100, Vector3.zero).gameObject);
        var sync = hero.gameObject.AddComponent<GameNetWorkPlayerSyncServer>();
        hero.gameObject.SetActive(true);
        // The local player is registered as unit 0; over the next steps the sync server sends
        // SYSTEM_PLAYER_INIT_WEAPON with his Weapons and then disables itself.
        UnitMgr.shared.AddUnitToDict(0, hero.gameObject);
        var told = new List<object>();
        System.Action<object, object> onInit = (w, l) => told.Add(w);
        MessageCenter.shared.Register("SYSTEM_PLAYER_INIT_WEAPON", onInit);
        try { Engine.Step(2); }
        finally { MessageCenter.shared.UnRegister("SYSTEM_PLAYER_INIT_WEAPON", onInit); }
        Assert.Equal(new object[] { hero.Weapons }, told);
        Assert.False(sync.enabled);
        // Action 2 creates a player from the "Unit/Hero" prefab, and the clone is named from its
        // type id and instance id: "Hero-1".
        var create = new GameAction_0002_CreatePlayer();
        create.Properties.UnitTypeID = "Hero";
        create.Properties.UnitInstanceID = 1;
        ActionDispatcher.shared.Dispatch(Wire(2, create), 1);
        Assert.Equal("Hero-1", UnitMgr.shared.GetUnit(1).name);

        // a client: the master's spawn and kill actions arrive as bytes
        var spawn = new GameAction_0101_SpawnUnit { UnitProperty = new UnitProperty_Proto { UnitTypeID = "Goblin", UnitInstanceID = 1001, Position = new Vector3_Proto(2f, 1f, 0f) } };
        // Action 101 carries the instance id the master chose, so the client registers 1001 rather
        // than its own next id; after one step the clone has its full 30 HP.
        ActionDispatcher.shared.Dispatch(Wire(101, spawn), 1);
        var second = UnitMgr.shared.GetUnit(1001);
        Assert.NotNull(second);
        Assert.Equal(new Vector3(2f, 1f, 0f), second.transform.position);
        var uc = second.GetComponent<UnitController>();
        Engine.Step();
        Assert.Equal(30, uc.CurrentHP);
        // Action 102 drops the unit's HP to 0 and removes it from UnitMgr.
        ActionDispatcher.shared.Dispatch(Wire(102, new GameAction_0102_KillUnit { UnitInstanceID = 1001 }), 1);
        Assert.Equal(0, uc.CurrentHP);
        Assert.Null(UnitMgr.shared.GetUnit(1001));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));

        // the room's spawner: configurations named "<difficulty>_..." are picked by the room's difficulty
        var normal = ScriptableObject.CreateInstance<UnitSpawnConfig>();
        normal.name = "Normal_1";
        normal.Units = new List<UnitSpawnConfig.UnitReq> { new UnitSpawnConfig.UnitReq { Prefab = goblin.gameObject, Count = 2 } };
        var hard = ScriptableObject.CreateInstance<UnitSpawnConfig>();
        hard.name = "hard_1";
        hard.Units = new List<UnitSpawnConfig.UnitReq> { new UnitSpawnConfig.UnitReq { Prefab = goblin.gameObject, Count = 5 } };
        var room = new GameObject("Room");
        room.SetActive(false);
        var spawner = room.AddComponent<R2UnitSpawner>();
        Set(spawner, "configurations", new[] { normal, hard });
        // Difficulty is a private nested enum, so the per-room array is built by reflection: room
        // 0 Normal, room 1 Hard, room 2 Extreme.
        var difficulty = typeof(R2UnitSpawner).GetNestedType("Difficulty", System.Reflection.BindingFlags.NonPublic);
        var rooms = System.Array.CreateInstance(difficulty, 3);
        rooms.SetValue(System.Enum.Parse(difficulty, "Normal"), 0);
        rooms.SetValue(System.Enum.Parse(difficulty, "Hard"), 1);
        rooms.SetValue(System.Enum.Parse(difficulty, "Extreme"), 2);
        Set(spawner, "roomDifficulties", rooms);
        room.SetActive(true);
        Assert.Equal(2, spawner.GetUnitRequirement(0)[0].Count);
        Assert.Equal(5, spawner.GetUnitRequirement(1)[0].Count);
        Assert.Empty(spawner.GetUnitRequirement(2));
    }


    [Fact]
    public void ARivalPlayerGlidesBetweenSyncedPositionsAndPlaysTheSyncedAction()
    {
        // UnitMgr holds the rival as unit 1, and its GameNetWorkPlayerSyncClient applies the
        // synced positions and actions the test dispatches.
        var rival = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        var mgr = rival.gameObject.AddComponent<UnitActionMgr>();
        mgr.SpineAnim = Child(rival.gameObject, "skeleton", typeof(Spine.Unity.SkeletonAnimation)).GetComponent<Spine.Unity.SkeletonAnimation>();
        var run = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        run.Key = "run";
        run.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.LEFT, SpineAnimName = "run_side" });
        mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = new List<UnitSpineAnimScriptObject> { run } });
        rival.gameObject.AddComponent<GameNetWorkPlayerSyncClient>();
        rival.gameObject.SetActive(true);
        UnitMgr.shared.AddUnitToDict(1, rival.gameObject);
        Engine.Step(2);

        // The two positions are stamped 500 apart: the test expects the rival near x 1 after 0.25
        // s and exactly at x 2 after 0.65 s, so it glides between them instead of jumping.
        ActionDispatcher.shared.Dispatch(Wire(3, new GameAction_0003_PlayerPosSync { pos = new Vector3_Proto(0f, 0f, 0f), Time = 1000 }), 1);
        ActionDispatcher.shared.Dispatch(Wire(3, new GameAction_0003_PlayerPosSync { pos = new Vector3_Proto(2f, 0f, 0f), Time = 1500 }), 1);
        Engine.Run(0.25f);
        Assert.InRange(rival.transform.position.x, 0.8f, 1.2f);
        Engine.Run(0.4f);
        Assert.Equal(new Vector3(2f, 0f, 0f), rival.transform.position);

        // The action sync sets the orientation and move direction and plays "run" for LEFT, which
        // the run asset maps to "run_side", looping as ActionLoop asks.
        var act = new GameAction_0001_PlayerActionSync { pos = new Vector3_Proto(2f, 1f, 0f), ActionName = "run", Orientation = (int)UnitOrientation.LEFT, MoveDirection = new Vector3_Proto(-1f, 0f, 0f), ActionLoop = true, Time = 2000 };
        ActionDispatcher.shared.Dispatch(Wire(1, act), 1);
        Assert.Equal(UnitOrientation.LEFT, rival.Orientation);
        Assert.Equal(Vector3.left, rival.UnitMovementDirection);
        Assert.Equal("run_side", mgr.SpineAnim.AnimationName);
        Assert.True(mgr.SpineAnim.loop);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 7. throwables ----

    /// A thrown object's prefab: the simulated body at the root, its shadow and its picture (lifted by the fake height) as children.
    static GameObject Throwable<T>(string name) where T : MonoBehaviour
    {
        // Set returns the component it wrote, so the nested calls fill Sim2D, Shadow and Anim on
        // the same T.
        var go = new GameObject(name);
        go.SetActive(false);
        var body = go.AddComponent<Rigidbody2D>();
        var shadow = Child(go, "Shadow");
        var anim = Child(go, "Anim");
        var t = go.AddComponent<T>();
        Set(Set(Set(t, "Sim2D", body), "Shadow", shadow), "Anim", anim);
        return go;
    }

    /// A unit whose tree throws the prefab at the target point once.
    static UnitController Thrower(Vector3 at, GameObject prefab, Vector3 target)
    {
        // The root task is a single UnitThrowItem at speed 3 toward the target, with an empty
        // triggeringGameObject to start with.
        var uc = Unit("Goblin", "EnemyUnit", 30, at);
        var bt = uc.gameObject.AddComponent<BehaviorTree>();
        bt.GetBehaviorSource().RootTask = new UnitThrowItem
        {
            speed = new SharedFloat { Value = 3f }, triggeringGameObject = new SharedGameObject(),
            targetpos = new SharedVector3 { Value = target }, itemPrefabGameObject = new SharedGameObject { Value = prefab },
        };
        uc.gameObject.SetActive(true);
        return uc;
    }

    [Fact]
    public void AThrownBombArcsLandsAndLightsItsFuseAndAThrownStoneBouncesOffAWallIntoAPickup()
    {
        // The fuse tree starts disabled with wait 1; the test expects landing to enable it and set
        // wait to 0.
        var bomb = Throwable<NormalBomb>("Bomb");
        Set(bomb.GetComponent<NormalBomb>(), "m_id", 5);
        var fuse = bomb.AddComponent<BehaviorTree>();
        fuse.SetVariable("wait", new SharedFloat { Value = 1f });
        fuse.enabled = false;
        Resources.MakeAsset(bomb);
        int grounded = 0;
        bomb.GetComponent<NormalBomb>().OnGrounded.AddListener(() => grounded++);
        var thrower = Thrower(Vector3.zero, bomb, new Vector3(0f, 2f, 0f));
        // After 0.1 s of a throw toward (0, 2) at speed 3 the shadow has risen 0.1 to 0.4 in y and
        // the picture sits 0.1 to 0.4 above it, the fake height; the thrown clone records its
        // thrower in UC.
        Engine.Run(0.1f);
        var thrown = Object.FindObjectOfType<NormalBomb>();
        Assert.Same(thrower, thrown.UC);
        var shadow = thrown.Shadow.transform.position;
        var pic = thrown.Anim.transform.position;
        Assert.InRange(shadow.y, 0.1f, 0.4f);
        Assert.Equal(0f, shadow.x, 3);
        Assert.InRange(pic.y - shadow.y, 0.1f, 0.4f);
        Assert.False(thrown.GetComponent<BehaviorTree>().enabled);

        // By 0.7 s the bomb has grounded exactly once, between y 0.45 and 0.7, with the picture
        // back on its shadow and physics simulation off.
        Engine.Run(0.6f);
        Assert.Equal(1, grounded);
        Assert.InRange(thrown.transform.position.y, 0.45f, 0.7f);
        Assert.Equal(thrown.Shadow.transform.position, thrown.Anim.transform.position);
        Assert.False(thrown.Sim2D.simulated);
        Engine.Run(0.3f);
        var tree = thrown.GetComponent<BehaviorTree>();
        Assert.True(tree.enabled);
        Assert.Equal(0f, (float)tree.GetVariable("wait").GetValue());

        // a stone takes the tree's speed, bounces back off a wall and leaves a stone to pick up where it stops
        var stone = Throwable<ThrowStone>("Stone");
        Set(stone.GetComponent<ThrowStone>(), "PrefabPickUpStone", Resources.MakeAsset(new GameObject("Pickup_Stone")));
        var detect = Child(stone, "ObstacleDetection");
        detect.AddComponent<CircleCollider2D>().isTrigger = true;
        detect.GetComponent<CircleCollider2D>().radius = 0.05f;
        detect.AddComponent<CommonObstacleDetection>().Sim2D = stone.GetComponent<Rigidbody2D>();
        Resources.MakeAsset(stone);
        // The wall at x 4.5 stands between the thrower at x 3 and the target at x 6, where the
        // stone's small detection circle will meet it.
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(4.5f, 0f, 0f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 2f);
        Thrower(new Vector3(3f, 0f, 0f), stone, new Vector3(6f, 0f, 0f));
        Engine.Run(0.2f);
        var flying = Object.FindObjectOfType<ThrowStone>();
        // The stone keeps the tree's speed of 3 along x; after the wall its x velocity is −0.6,
        // which is −0.2 times 3.
        Assert.Equal(new Vector2(3f, 0f), flying.Velocity);
        Assert.True(flying.Anim.transform.position.y > 0.2f);
        Engine.Run(0.15f);
        Assert.Equal(-0.6f, flying.Velocity.x, 2);
        // Once the stone stops it is destroyed and leaves a Pickup_Stone clone on the ground line
        // y 0, between x 4 and 4.4, short of the wall.
        Engine.Run(1f);
        Assert.True(flying == null);
        var pickup = GameObject.Find("Pickup_Stone(Clone)");
        Assert.InRange(pickup.transform.position.x, 4f, 4.4f);
        Assert.Equal(0f, pickup.transform.position.y, 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }


    [Fact]
    public void AnEnemyArrowFliesToItsTargetHurtsThePlayerOnceAndIsPutAway()
    {
        // Only the hit effects have to load in this test.
        foreach (var fx in new[] { "Blood", "BloodFirstTime" }) Resources.Register("VisualEffect/" + fx, new GameObject(fx));
        var player = Unit("Player", "PlayerUnit", 100, new Vector3(1.5f, 0f, 0f));
        var defence = Child(player.gameObject, "hit");
        defence.layer = LayerMask.NameToLayer("PlayerUnitDefence");
        defence.AddComponent<CircleCollider2D>().isTrigger = true;
        defence.AddComponent<UnitHit>();
        player.gameObject.SetActive(true);

        // the archer's arrow: a small unit carrying its damage, on the enemy offence layer, sent at a point past the player
        var arrow = Unit("Arrow", "EnemyUnitOffence", 1, Vector3.zero);
        arrow.DefaultDamage = 12;
        arrow.GetComponent<CircleCollider2D>().isTrigger = true;
        arrow.GetComponent<CircleCollider2D>().radius = 0.05f;
        var shot = arrow.gameObject.AddComponent<RangeWeaponBase>();
        shot.Speed = 5f;
        shot.TargetPos = new Vector3(3f, 0f, 0f);
        arrow.gameObject.SetActive(true);
        // Init after activation sends the arrow toward TargetPos at speed 5: 0.15 s covers 0.75,
        // short of the player at 1.5, so HP is still 100.
        shot.Init();
        var beats = new List<UnitDamageParam>();
        System.Action<object, object> onBeat = (w, l) => beats.Add((UnitDamageParam)w);
        MessageCenter.shared.Register("UnitABeatUnitB", onBeat);
        try
        {
            Engine.Run(0.15f);
            Assert.Equal(100, player.CurrentHP);
            Assert.Equal(0.75f, shot.transform.position.x, 1);
            Engine.Run(0.3f);
        }
        finally { MessageCenter.shared.UnRegister("UnitABeatUnitB", onBeat); }
        // One hit of 12 leaves 88; the beat names "Bow" as the weapon type and the arrow as its
        // source, and the spent arrow is deactivated, not destroyed.
        Assert.Equal(88, player.CurrentHP);
        Assert.Single(beats);
        Assert.Equal("Bow", beats[0].WeaponType);
        Assert.Same(arrow, beats[0].Source);
        Assert.False(arrow.gameObject.activeSelf);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 8. drops ----

    [Fact]
    public void AKilledEnemyDropsEnergyOrbsThatHomeOntoThePlayerAndFillHisEnergy()
    {
        foreach (var fx in new[] { "Blood", "BloodFirstTime" }) Resources.Register("VisualEffect/" + fx, new GameObject(fx));
        Resources.Register("VisualEffect/tong_qi_b", new GameObject("tong_qi_b", typeof(ParticleSystem)));
        // The orb's trigger starts disabled, ItemTraceTarget moves it straight to its target at
        // speed 4, and each orb supplies 5 energy.
        var orb = new GameObject("Energy");
        orb.SetActive(false);
        var trigger = orb.AddComponent<CircleCollider2D>();
        trigger.isTrigger = true;
        trigger.radius = 0.1f;
        trigger.enabled = false;
        var trace = orb.AddComponent<ItemTraceTarget>();
        trace.DirectlyMoveToTarget = true;
        trace.SpeedHigh = trace.SpeedLow = 4f;
        orb.AddComponent<EnergySupply>().SupplyCount = 5;
        Resources.Register("ItemDropAfterUnitDeath/Energy", orb);

        var player = Unit("Player", "PlayerUnit", 100, new Vector3(-2f, 0f, 0f));
        player.gameObject.SetActive(true);
        // Registered as unit 0, which the test expects the drop code to pick as the orbs' target.
        UnitMgr.shared.AddUnitToDict(0, player.gameObject);
        var sword = new GameObject("Weapon_Sword");
        sword.SetActive(false);
        var weapon = sword.AddComponent<WeaponSingleHandSword>();
        weapon.WeaponCategoryName = "SingleHandSword";
        weapon.DamageMin = weapon.DamageMax = 50;
        sword.SetActive(true);
        player.Weapons.AddWeapon(weapon);
        sword.SetActive(false);

        // EnergyCount from 2 to 2 makes exactly two orbs; the slime stands 0.3 from the player, so
        // the orbs have little way to travel.
        var enemy = Unit("Slime", "EnemyUnit", 40, new Vector3(-1.7f, 0f, 0f));
        var drop = enemy.gameObject.AddComponent<UnitBaseItemDrop>();
        drop.EnergyCount = new Vector2Int(2, 2);
        var hit = Child(enemy.gameObject, "hit");
        hit.layer = LayerMask.NameToLayer("EnemyUnitDefence");
        hit.AddComponent<CircleCollider2D>().isTrigger = true;
        hit.AddComponent<UnitHit>();
        enemy.gameObject.SetActive(true);
        Engine.Step(2);

        // The atk trigger is added enabled once both units are active, so the sword's 50 damage
        // kills the 40 HP slime within three steps.
        var atk = Child(player.gameObject, "atk");
        atk.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        atk.AddComponent<BoxCollider2D>().isTrigger = true;
        atk.AddComponent<PlayerDamageNotify>();
        Engine.Step(3);
        Assert.False(enemy.Alive);
        var orbs = Object.FindObjectsOfType<EnergySupply>();
        Assert.Equal(2, orbs.Length);
        Assert.All(orbs, o => Assert.Same(player, o.GetComponent<UnitBaseItemDropTargetInfo>().UCTarget));
        // Energy already reads 20 at the kill and rises only when orbs arrive: after 0.5 s they
        // are within 0.1 of the player but not yet counted, and by 1.2 s both have paid their 5,
        // giving 30, and been destroyed.
        Assert.Equal(20, player.CurEnergyCount);

        Engine.Run(0.5f);
        Assert.All(orbs, o => Assert.True(Vector3.Distance(o.transform.position, player.transform.position) < 0.1f));
        Assert.Equal(20, player.CurEnergyCount);
        Engine.Run(0.7f);
        Assert.Equal(30, player.CurEnergyCount);
        Assert.All(orbs, o => Assert.True(o == null));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 10. locomotion helpers ----

    [Fact]
    public void RollsRecoverWithTimeFasterWithTheBoostAndTurnIntoHpUnderStamToHp()
    {
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        var mgr = player.gameObject.AddComponent<UnitActionMgr>();
        mgr.SpineAnim = Child(player.gameObject, "skeleton", typeof(Spine.Unity.SkeletonAnimation)).GetComponent<Spine.Unity.SkeletonAnimation>();
        mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = new List<UnitSpineAnimScriptObject>() });
        // RollRecoveryTime 2 means one roll per 2 s: the count starts full at 2, and from 0 it
        // climbs 0.5 in one second.
        var rolls = player.gameObject.AddComponent<PlayerRollController>();
        rolls.RollRecoveryTime = 2f;
        player.gameObject.SetActive(true);
        Engine.Step(2);
        Assert.Equal(2f, rolls.CurRollCount);

        rolls.CurRollCount = 0f;
        Engine.Run(1f);
        Assert.Equal(0.5f, rolls.CurRollCount, 1);
        // IncreaseRollIncSpeed 1 doubles the rate, adding 0.5 in 0.5 s; the next second would add
        // 1 more, but the count stops at 2.
        player.SetUnitProperty("IncreaseRollIncSpeed", 1f);
        Engine.Run(0.5f);
        Assert.Equal(1f, rolls.CurRollCount, 1);
        Engine.Run(1f);
        Assert.Equal(2f, rolls.CurRollCount);

        // stamina to HP: the recovery heals 10 HP per roll's worth instead, and stamina stays
        rolls.CurRollCount = 1f;
        player.UnderAttack(50);
        player.SetUnitProperty("IncreaseRollIncSpeed", 0f);
        player.SetUnitProperty("StamToHp", 1f);
        Engine.Run(1f);
        Assert.InRange(player.CurrentHP, 54, 56);
        Assert.Equal(1f, rolls.CurRollCount);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }


    [Fact]
    public void PushingIntoABarrelWhileFacingItMovesBothAndLettingGoStops()
    {
        // Pushing reads the stick through the input helper, so it needs the same scenes, helper
        // and camera as the input-driven unit tests.
        Scenes.Register();
        new GameObject("InputMgrHelper").AddComponent<SCBInput.InputMgrHelper>();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        var push = player.gameObject.AddComponent<PlayerPushController>();
        player.gameObject.SetActive(true);
        player.Orientation = UnitOrientation.RIGHT;

        // The barrel's PushCollider child shares the Pushable layer; the test expects it to be
        // switched off while pushed and back on when released.
        var barrel = new GameObject("Barrel");
        barrel.SetActive(false);
        barrel.layer = LayerMask.NameToLayer("Pushable");
        barrel.transform.position = new Vector3(0.3f, 0f, 0f);
        barrel.AddComponent<Rigidbody2D>().gravityScale = 0f;
        barrel.AddComponent<Interaction>();
        var box = Child(barrel, "PushCollider", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        box.size = new Vector2(0.2f, 0.2f);
        box.gameObject.layer = barrel.layer;
        var pushable = barrel.AddComponent<Pushable>();
        Set(pushable, "pushCollider", box.gameObject);
        var fx = new GameObject("PushFx", typeof(ParticleSystem));
        fx.SetActive(false);
        Set(pushable, "pushFx", Resources.MakeAsset(fx));
        barrel.SetActive(true);

        // Holding right while facing the barrel 0.3 away starts a push within 0.2 s; over the next
        // second the barrel moves 0.4 to 0.6 and keeps its 0.3 gap.
        var pad = Rewired.ReInput.players.GetPlayer(0);
        pad.SetAxis("Horizontal", 1f);
        Engine.Run(0.2f);
        Assert.True(push.IsPushing);
        Assert.Same(pushable, push.Target);
        Assert.False(box.enabled);
        float start = barrel.transform.position.x;
        Engine.Run(1f);
        Assert.InRange(barrel.transform.position.x - start, 0.4f, 0.6f);
        Assert.Equal(0.3f, barrel.transform.position.x - player.transform.position.x, 1);

        // Releasing the stick ends the push within 0.1 s, after which the barrel stays put.
        pad.SetAxis("Horizontal", 0f);
        Engine.Run(0.1f);
        Assert.False(push.IsPushing);
        Assert.True(box.enabled);
        float stopped = barrel.transform.position.x;
        Engine.Run(0.3f);
        Assert.Equal(stopped, barrel.transform.position.x, 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // ---- 11. render helpers ----

    [Fact]
    public void UnitsLowerOnScreenDrawInFrontMovingOnesAreResortedAndAShadowMaskFollowsItsOwner()
    {
        // Builds a sorted object with a body sprite and a floor sprite on the Background layer at
        // order 7; UpdateEveryFrame is set only for the moving one.
        GameObject Sorted(string name, float y, bool moving)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = new Vector3(0f, y, 0f);
            Child(go, "body", typeof(SpriteRenderer));
            var floor = Child(go, "floor", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            floor.sortingLayerName = "Background";
            floor.sortingOrder = 7;
            go.AddComponent<SpaceArrangement>().UpdateEveryFrame = moving;
            go.SetActive(true);
            return go;
        }
        var hero = Sorted("Hero", 1f, true);
        var rock = Sorted("Rock", 0.5f, false);
        // the hero's fake shadow: a sprite mask that takes the body's sorting order, with a cut-off mask of the same picture
        var mask = new GameObject("Mask", typeof(SpriteRenderer));
        mask.SetActive(false);
        Resources.Register("FakeShadow/Mask", mask);
        var shadow = new GameObject("Shadow");
        shadow.SetActive(false);
        shadow.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(32, 16), new Rect(0f, 0f, 32f, 16f), new Vector2(0.5f, 0f));
        shadow.AddComponent<SCBSpriteMask>().SortingOrderGameObject = hero.transform.Find("body").GetComponent<SpriteRenderer>();
        shadow.SetActive(true);
        Engine.Step(2);
        int Order(GameObject go, string child) => go.transform.Find(child).GetComponent<SpriteRenderer>().sortingOrder;
        // The body's order is −100 times y, so y 1 gives −100 and y 0.5 gives −50 and the lower
        // unit draws in front; the Background floor keeps 7, and the static rock's
        // SpaceArrangement turns itself off after sorting once.
        Assert.Equal(-100, Order(hero, "body"));
        Assert.Equal(-50, Order(rock, "body"));
        Assert.Equal(7, Order(hero, "floor"));
        Assert.False(rock.GetComponent<SpaceArrangement>().enabled);

        // After moving, only the hero is resorted: y 0.2 gives −20, while the rock keeps −50 even
        // though it now stands lower.
        hero.transform.position = new Vector3(0f, 0.2f, 0f);
        rock.transform.position = new Vector3(0f, -1f, 0f);
        Engine.Step(2);
        Assert.Equal(-20, Order(hero, "body"));
        Assert.Equal(-50, Order(rock, "body"));
        Assert.True(Order(hero, "body") > Order(rock, "body"));
        // The shadow copies the hero body's order, and a Mask clone from Resources is added under
        // it with the shadow's texture and a _Cutoff of 0.2 in its property block.
        Assert.Equal(-20, shadow.GetComponent<SpriteRenderer>().sortingOrder);
        var cut = shadow.transform.Find("Mask(Clone)").GetComponent<SpriteRenderer>();
        Assert.Same(shadow.GetComponent<SpriteRenderer>().sprite.texture, cut.sprite.texture);
        var block = new MaterialPropertyBlock();
        cut.GetPropertyBlock(block);
        Assert.Equal(0.2f, block.GetFloat("_Cutoff"));
        Assert.Equal(7, Order(hero, "floor"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
