/*
 * Drives single gameplay systems inside TestWorld's engine: room shields, enemy bullets, kicked
 * and railed pushables, background music and sound lookup, offline network dispatch, object
 * pooling and the world-space canvas, Spine helpers, and the spawn tester and debug menu. The
 * tests build scenes from bare GameObjects and registered prefabs. They often keep objects
 * inactive until fields are set, so component start-up sees the configured values. Time then moves
 * on through Engine.Step or Engine.Run before state is asserted. Shared helpers build units,
 * bullets and music objects and record MessageCenter traffic, and every test requires the Errors
 * log to end empty, except the networking test, which expects exactly two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using LordeTo;
using Mivador;
using NorviLor;
using SCBUtility;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class GameSystemsTests : TestWorld
{
    /// <summary>
    /// Builds a unit on the named physics layer with zero gravity, so it stays where placed, and a
    /// 0.1-radius circle collider. The object stays inactive while components are added, so
    /// UnitController only wakes after HP is already 100.
    /// </summary>
    static UnitController Unit(string name, string layer, Vector3 at)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.1f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.SetActive(true);
        return uc;
    }

    /// <summary>
    /// Collects the first argument of every later MessageCenter message with this name, in arrival
    /// order. The shield test reads its true/false toggles from this list.
    /// </summary>
    static List<object> Listen(string msg)
    {
        var got = new List<object>();
        MessageCenter.shared.Register(msg, (w, l) => got.Add(w));
        return got;
    }

    // ---- 13. shields ----

    [Fact]
    public void ARoomShieldAbsorbsHitsUntilItRunsOutThenFades()
    {
        // The shield effect prefab has start, loop and end parts and is registered at
        // BuffVisualEffect/Shield. The test later finds the instance the buff manager shows
        // through GetBuffVisualEffect("Shield").
        var fx = Prefab("ShieldFx");
        fx.SetActive(true);
        var ve = fx.AddComponent<ShieldVisualEffect>();
        ve.StartFx = Prefab("ShieldStart", typeof(SpriteRenderer));
        ve.LoopFx = Prefab("ShieldLoop", typeof(Animator));
        ve.EndFx = Prefab("ShieldEnd", typeof(SpriteRenderer));
        Resources.Register("BuffVisualEffect/Shield", fx);
        var uc = Unit("Player", "PlayerUnit", Vector3.zero);
        // Passive skill 90 pairs MonitorAlways with an add-shield-on-enter action worth 10 points
        // for 1 second. The test triggers it by broadcasting LOCK_ROOM_DOOR.
        var skill = new GameObject("Passive_90", typeof(PassiveSkillBase), typeof(MonitorAlways));
        skill.GetComponent<PassiveSkillBase>().IDPassive = "90";
        var onEnter = skill.AddComponent<PassiveSkillAction_AddShieldOnEnter>();
        Set(onEnter, "amount", 10);
        Set(onEnter, "duration", 1f);
        uc.ThePassiveSkillMgr.Add(skill.GetComponent<PassiveSkillBase>());
        var toggled = Listen("TOGGLE_SHIELD");
        Engine.Step();

        MessageCenter.shared.SendMessage("LOCK_ROOM_DOOR", null, true);
        Engine.Step();
        // The lock turns the shield on once, and its effect is parented to the unit.
        Assert.Equal(new object[] { true }, toggled);
        var shown = uc.TheBuffMgr.GetBuffVisualEffect("Shield");
        Assert.Same(uc.transform, shown.transform.parent);
        // Two hits of 4 total 8, which is under the shield's 10, so HP stays at 100.
        uc.UnderAttack(4);
        uc.UnderAttack(4);
        Assert.Equal(100, uc.CurrentHP);

        // After the 1-second duration the shield toggles off and its effect object is destroyed;
        // Unity's overloaded == makes the destroyed reference compare equal to null. The next hit
        // lands in full: 100 - 4 = 96.
        Engine.Run(1.1f);
        Assert.Equal(new object[] { true, false }, toggled);
        Assert.True(shown == null);
        uc.UnderAttack(4);
        Assert.Equal(96, uc.CurrentHP);
        Assert.Empty(Errors);
    }

    // ---- 9. projectiles ----

    static GameObject Bullet(string name, Vector3 at, Vector2 velocity, GameObject hitFx)
    {
        // Builds an enemy projectile on EnemyUnitOffence. It has a kinematic body moving at a
        // fixed velocity, a 0.05-radius trigger collider, 10 default damage and the effect to
        // spawn on impact. Activation comes last so the components start with these values.
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer("EnemyUnitOffence");
        go.transform.position = at;
        var body = go.AddComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Kinematic;
        body.velocity = velocity;
        var c = go.AddComponent<CircleCollider2D>();
        c.radius = 0.05f;
        c.isTrigger = true;
        go.AddComponent<UnitController>().DefaultDamage = 10;
        go.AddComponent<BulletObstacleDetection>().HitEffect = hitFx;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Shot leaves the origin at 4 units/s toward the player's hit box, a default 1x1 box centred
    /// at x = 1 whose left edge is at 0.5, and touches it after about 0.11 s. Stray climbs from y =
    /// 2 toward the wall, whose 0.5-high box starts at y = 2.75, and touches it after about 0.175
    /// s. Both contacts fall inside the 0.4 s run.
    /// </summary>
    [Fact]
    public void AnEnemyBulletHurtsThePlayerItReachesAndBreaksOnAWall()
    {
        var player = Unit("Player", "PlayerUnit", new Vector3(1f, 0f, 0f));
        var hit = new GameObject("Hit");
        hit.SetActive(false);
        // The hit box sits on PlayerUnitDefence as a child of the player, and the bullet's damage
        // is then checked on the parent unit.
        hit.layer = LayerMask.NameToLayer("PlayerUnitDefence");
        hit.transform.SetParent(player.transform, false);
        hit.AddComponent<BoxCollider2D>().isTrigger = true;
        hit.AddComponent<UnitHit>();
        hit.SetActive(true);
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 3f, 0f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(4f, 0.5f);
        var fx = Prefab("BulletHitEffect", typeof(SpriteRenderer));
        Resources.Register("VisualEffect/Blood", Prefab("Blood", typeof(SpriteRenderer)));

        var shot = Bullet("Shot", Vector3.zero, new Vector2(4f, 0f), fx);
        var stray = Bullet("Stray", new Vector3(0f, 2f, 0f), new Vector2(0f, 4f), fx);
        Engine.Run(0.4f);
        // 100 HP minus the bullet's DefaultDamage of 10 gives 90. Both bullets are gone after
        // contact, and each leaves one hit-effect clone, giving the count of 2.
        Assert.Equal(90, player.CurrentHP);
        Assert.True(shot == null);
        Assert.True(stray == null);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name == "BulletHitEffect(Clone)"));
        Assert.Empty(Errors);
    }

    // ---- 12. pushable props ----

    [Fact]
    public void KickingABarrelAimsItAtAVisibleEnemyAndItSlowsDownAfterwards()
    {
        // The player faces right at the origin and kicks with force 4. Its behavior tree runs the
        // push task on the kick event.
        var player = Unit("Player", "PlayerUnit", Vector3.zero);
        player.Orientation = UnitOrientation.RIGHT;
        var push = player.gameObject.AddComponent<PlayerPushController>();
        push.KickForce = 4f;
        var tree = player.gameObject.AddComponent<BehaviorTree>();
        // the player's action tree answers "kick" with its BDUnitPush task
        var kick = new BehaviorDesigner.Runtime.Tasks.Sequence();
        kick.AddChild(new BehaviorDesigner.Runtime.Tasks.HasReceivedEvent { eventName = "kick" }, 0);
        kick.AddChild(new BDUnitPush(), 1);
        tree.GetBehaviorSource().RootTask = kick;
        // RestartWhenComplete keeps the tree running after each pass of the sequence, so later
        // kick events are answered too.
        tree.RestartWhenComplete = true;
        UnitSpawn.UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        var enemy = Unit("Slime", "EnemyUnit", new Vector3(3f, 1f, 0f));

        // The barrel sits just right of the player. Its push collider is a separate child on the
        // Pushable layer, handed to Pushable through its private field.
        var barrel = new GameObject("Barrel");
        barrel.SetActive(false);
        barrel.layer = LayerMask.NameToLayer("Pushable");
        barrel.transform.position = new Vector3(0.4f, 0f, 0f);
        var body = barrel.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        barrel.AddComponent<Interaction>();
        var box = Child(barrel, "PushCollider", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        box.size = new Vector2(0.2f, 0.2f);
        box.gameObject.layer = barrel.layer;
        var pushable = barrel.AddComponent<Pushable>();
        Set(pushable, "pushCollider", box.gameObject);
        Set(pushable, "kickFx", Prefab("KickFx", typeof(ParticleSystem)));
        barrel.SetActive(true);
        Engine.Step();

        // OnPickUp starts the kick and makes this barrel Pushable.Current. After 0.1 s the
        // velocity must point from (0.4, 0) to the slime at (3, 1): (2.6, 1) normalized is about
        // (0.933, 0.359). Its speed must equal the kick force of 4.
        pushable.OnPickUp();
        Assert.Same(pushable, Pushable.Current);
        Engine.Run(0.1f);
        var aim = ((Vector2)(enemy.transform.position - new Vector3(0.4f, 0f, 0f))).normalized;
        Assert.True(Vector2.Dot(body.velocity.normalized, aim) > 0.999f);
        Assert.Equal(4f, body.velocity.magnitude, 2);
        // The push collider stays disabled while the kick is in flight.
        Assert.False(box.enabled);
        pushable.OnPickUp();   // no second kick while one is under way
        // 0.5 s later the kick has ended: the collider is back on, drag is raised to 10, and the
        // barrel has moved more than 1.5 units along the aim line.
        Engine.Run(0.5f);
        Assert.True(box.enabled);
        Assert.Equal(10f, body.drag);
        Assert.True(Vector2.Dot(body.position - new Vector2(0.4f, 0f), aim) > 1.5f);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// The block's path runs from (0, 0) to (1, 0), and PushableReturn brings it back toward the
    /// first node. The player stands 3 units below and never touches it.
    /// </summary>
    [Fact]
    public void ABlockLeftOnItsRailSlidesBackToTheStartUnlessThePlayerHoldsIt()
    {
        var player = Unit("Player", "PlayerUnit", new Vector3(0f, -3f, 0f));
        player.gameObject.AddComponent<PlayerPushController>();
        UnitSpawn.UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, player.gameObject);
        var block = new GameObject("Block");
        block.SetActive(false);
        block.layer = LayerMask.NameToLayer("Pushable");
        var body = block.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        block.AddComponent<Interaction>();
        var box = Child(block, "PushCollider", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        box.size = new Vector2(0.2f, 0.2f);
        box.gameObject.layer = block.layer;
        Set(block.AddComponent<Pushable>(), "pushCollider", box.gameObject);
        Set(block.AddComponent<PushablePath>(), "nodes", new[] { Vector2.zero, new Vector2(1f, 0f) });
        block.AddComponent<PushableReturn>();
        block.SetActive(true);
        Engine.Step(2);

        body.position = new Vector2(0.3f, 0.05f);   // pushed along the rail
        // Moved to (0.3, 0.05), the block is put back on y = 0 and slides home. After 1 s its x is
        // between 0.1 and 0.2; after 1.5 s more it rests exactly at the origin with its body
        // asleep.
        Engine.Run(1f);
        Assert.InRange(body.position.x, 0.1f, 0.2f);
        Assert.Equal(0f, body.position.y, 3);   // kept on the rail
        Engine.Run(1.5f);
        Assert.Equal(Vector2.zero, body.position);
        Assert.True(body.IsSleeping());
        Assert.Empty(Errors);
    }

    // ---- 14. audio ----

    static BackgroundMusic Music(string name, AudioClip clip)
    {
        // Builds an inactive BackgroundMusic and sets its private clip through reflection. It is
        // then activated, so the component starts with that clip.
        var go = new GameObject(name);
        go.SetActive(false);
        var music = go.AddComponent<BackgroundMusic>();
        Set(music, "clip", clip);
        go.SetActive(true);
        return music;
    }

    /// <summary>
    /// Level music plays through BackgroundMusic.CurrentSource at volume 0.6. Enabling a second
    /// BackgroundMusic switches that same source to the boss clip, and disabling it restores the
    /// level clip. The later music therefore stacks over the earlier one.
    /// </summary>
    [Fact]
    public void RoomMusicStacksOverTheLevelMusicAndSoundsAreLookedUpInTheDatabase()
    {
        var level = Resources.Load<AudioClip>("Audio/bgm_level1");
        var boss = Resources.Load<AudioClip>("Audio/bgm_boss");
        Music("LevelMusic", level);
        var ui = new GameObject("UI").AddComponent<BgmUtil>();
        // Waits of 1.5 to 2 s give each clip or volume change time to settle before it is checked.
        Engine.Run(1.5f);
        var bgm = BackgroundMusic.CurrentSource;
        Assert.Same(level, bgm.clip);
        Assert.True(bgm.isPlaying);
        Assert.Equal(0.6f, bgm.volume, 3);

        var bossMusic = Music("BossMusic", boss);
        Engine.Run(2f);
        Assert.Same(boss, bgm.clip);
        Assert.Equal(0.6f, bgm.volume, 3);
        ui.ToggleVolume(true);   // the pause menu opens
        Engine.Run(1.5f);
        // With the menu open the volume falls from 0.6 to 0.2, and closing it brings it back to
        // 0.6.
        Assert.Equal(0.2f, bgm.volume, 3);
        ui.ToggleVolume(false);
        Engine.Run(1.5f);
        Assert.Equal(0.6f, bgm.volume, 3);
        // Deactivating the boss object hands the source back to the still-playing level clip and
        // leaves BackgroundMusic no longer busy.
        bossMusic.gameObject.SetActive(false);
        Engine.Run(2f);
        Assert.Same(level, bgm.clip);
        Assert.True(bgm.isPlaying);
        Assert.False(BackgroundMusic.Busy);

        // With a DbUtil present, sound names are looked up as engine events: the kick-barrel sound
        // posts Play_Barrel_Kick and then Stop_Barrel_Kick on the barrel. An unknown name posts
        // nothing and logs no error.
        new GameObject("Db").AddComponent<DbUtil>();
        var barrel = new GameObject("Barrel");
        SoundUtil.Play("action_kick_barrel", barrel);
        SoundUtil.Stop("action_kick_barrel", barrel);
        SoundUtil.Play("no_such_sound", barrel);
        Assert.Equal(new[] { ("Play_Barrel_Kick", barrel), ("Stop_Barrel_Kick", barrel) }, AkSoundEngine.Posted);
        Assert.Empty(Errors);
    }

    // ---- 16. networking (offline) ----

    /// A message as it arrives from another client: 4-byte id, then the protobuf body.
    static byte[] Wire(int id, object message)
    {
        using (var ms = new System.IO.MemoryStream())
        {
            // BitConverter writes the 4-byte id in the machine's byte order. The protobuf body
            // follows it directly, with no length prefix.
            ms.Write(BitConverter.GetBytes(id), 0, 4);
            ProtoBuf.Serializer.NonGeneric.Serialize(ms, message);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Offline, the network manager reports itself connected and master with client index 0. A
    /// create-player action (id 2) sent as if from client 1 spawns the registered Hero prefab. The
    /// hero becomes client 1's unit and is named Hero-7 from its type and instance id.
    /// </summary>
    [Fact]
    public void OfflineTheGameIsMasterAndRemotePlayerMessagesSpawnAndMoveTheirHero()
    {
        var net = GameNetWorkMgr.shared;
        Assert.True(net.IsConnected && net.IsMaster);
        Assert.Equal(0, net.ClientIndex);
        Assert.Equal(GameNetWorkMgr.ConnectionStatusEnum.Connected, net.ConnectionStatus);
        Resources.Register("Unit/Hero", Prefab("Hero", typeof(UnitController), typeof(GameNetWorkPlayerSyncClient)));

        var create = new GameAction_0002_CreatePlayer();
        create.Properties.UnitTypeID = "Hero";
        create.Properties.UnitInstanceID = 7;
        create.Properties.Position = (Vector3_Proto)new Vector3(2f, 1f, 0f);
        create.Properties.LocalScale = (Vector3_Proto)Vector3.one;
        ActionDispatcher.shared.Dispatch(Wire(2, create), 1);
        var hero = UnitSpawn.UnitMgr.shared.GetUnit(1);
        Assert.Equal("Hero-7", hero.name);
        Assert.Equal(new Vector3(2f, 1f, 0f), hero.transform.position);

        // Two position samples 1000 time units apart move the hero from x = 2 to x = 4. Half a
        // second in, it is near x = 3; after 1.2 s in total it sits exactly on the last sample, so
        // 1000 units span about one second.
        var now = net.TimeSinceStart;
        ActionDispatcher.shared.Dispatch(Wire(3, new GameAction_0003_PlayerPosSync { pos = (Vector3_Proto)new Vector3(2f, 1f, 0f), Time = now }), 1);
        ActionDispatcher.shared.Dispatch(Wire(3, new GameAction_0003_PlayerPosSync { pos = (Vector3_Proto)new Vector3(4f, 1f, 0f), Time = now + 1000 }), 1);
        Engine.Run(0.5f);
        Assert.InRange(hero.transform.position.x, 2.8f, 3.2f);
        Engine.Run(0.7f);
        Assert.Equal(new Vector3(4f, 1f, 0f), hero.transform.position);
        Assert.Empty(Errors);

        // An unknown action id and a 2-byte buffer, shorter than the 4-byte id, each log one
        // error. The first error names id 99.
        ActionDispatcher.shared.Dispatch(Wire(99, create), 1);
        ActionDispatcher.shared.Dispatch(new byte[2], 1);
        Assert.Equal(2, Errors.Count);
        Assert.Contains("99", Errors[0]);
    }

    // ---- 11. pooling and the world-space canvas ----

    [Fact]
    public void PooledEffectsGoBackToThePoolWhenSpentAndTheWorldCanvasReusesItsWidgets()
    {
        // The spark is a non-looping 0.3 s burst with 0.2 s particles. The popped instance plays
        // at once and is deactivated within 1.2 s; the next pop hands back that same object and
        // plays it again.
        var spark = Prefab("HitSpark", typeof(ParticleSystem));
        Set(spark.GetComponent<ParticleSystem>(), "m_Loop", false);
        Set(spark.GetComponent<ParticleSystem>(), "m_Duration", 0.3f);
        Set(spark.GetComponent<ParticleSystem>(), "m_StartLifetime", 0.2f);
        var pool = MivadorObjectPool.shared.GetParticleArray(spark);
        var fx = pool.PopObject();
        Assert.True(fx.GetComponent<ParticleSystem>().isPlaying);
        Engine.Run(1.2f);
        Assert.False(fx.activeSelf);
        Assert.Same(fx, pool.PopObject());
        Assert.True(fx.GetComponent<ParticleSystem>().isPlaying);
        Engine.Run(1.2f);
        Assert.False(fx.activeSelf);

        // On start the preloader fills the Coin pool with two inactive clones and destroys itself.
        // Popping from that pool returns one of those clones.
        var coin = Prefab("Coin", typeof(SpriteRenderer));
        var loader = new GameObject("Preload");
        loader.SetActive(false);
        Set(loader.AddComponent<MivadorObjectPoolPreloaderComponent>(), "poolObjectArray",
            new[] { new MivadorObjectPoolPreloaderComponent.poolObject { objectName = "Coin", theGameObject = coin, count = 2 } });
        loader.SetActive(true);
        Engine.Step();
        Assert.True(loader == null);
        var coins = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>(true).Where(r => r.name == "Coin(Clone)").Select(r => r.gameObject).ToList();
        Assert.Equal(2, coins.Count);
        Assert.All(coins, c => Assert.False(c.activeSelf));
        Assert.Contains(MivadorObjectPool.shared.GetGameObjectArray("Coin").PopObject(), coins);

        // The canvas prebuilds three BubbleText clones. GetCachedObject with the UI/ path returns
        // an active one parented to the canvas, and CacheObject deactivates it. The next request
        // reuses that same object.
        var canvasGo = new GameObject("WorldSpaceCanvas", typeof(Canvas));
        canvasGo.SetActive(false);
        Set(canvasGo.AddComponent<WorldSpaceCanvas>(), "uiPrefabs", new[] { Prefab("BubbleText", typeof(RectTransform)) });
        canvasGo.SetActive(true);
        Engine.Step();
        Assert.Equal(3, canvasGo.GetComponentsInChildren<RectTransform>(true).Count(r => r.name == "BubbleText(Clone)"));
        var canvas = CurrentBaseT<WorldSpaceCanvas>.current;
        var bubble = canvas.GetCachedObject("UI/BubbleText");
        Assert.Same(canvasGo.transform, bubble.transform.parent);
        Assert.True(bubble.activeSelf);
        canvas.CacheObject("UI/BubbleText", bubble);
        Assert.False(bubble.activeSelf);
        Assert.Same(bubble, canvas.GetCachedObject("UI/BubbleText"));
        Assert.True(bubble.activeSelf);
        Assert.Empty(Errors);
    }

    // ---- 15. Spine and rendering helpers ----

    [Fact]
    public void SpineEventsReachTheirHandlersAnIkTargetDrivesItsBoneAndIconsStayAboveUnits()
    {
        // Gunner is built inactive, so the event dispatcher, IK controller and icon sorter start
        // with their fields already set.
        var go = new GameObject("Gunner");
        go.SetActive(false);
        var spine = go.AddComponent<SkeletonAnimation>();
        var shots = 0;
        var shoot = new SpineEventDispatcher.Event();
        shoot.AddListener(() => shots++);
        var dispatcher = go.AddComponent<SpineEventDispatcher>();
        Set(dispatcher, "EventHandlers", new[] { new SpineEventDispatcher.EventConfig { Name = "shoot", Event = shoot } });
        var target = Child(go, "AimTarget");
        var ik = target.AddComponent<BoneIKController>();
        ik.TheSkeletonAnimation = spine;
        ik.boneName = "gun";
        var icon = Child(go, "Icon", typeof(SpriteRenderer));
        icon.AddComponent<IconAutoSortingLayer>();
        go.SetActive(true);
        // The attack animation gets a shoot event at 0.3 s, which has a handler, and a step event
        // at 0.5 s, which has none. Both fall inside each 0.6 s run.
        var attack = spine.Skeleton.Data.FindAnimation("attack");
        attack.Events.Add(new Spine.Event(0.3f, new Spine.EventData("shoot")));
        attack.Events.Add(new Spine.Event(0.5f, new Spine.EventData("step")));
        Engine.Step();

        spine.AnimationState.SetAnimation(0, "attack", false);
        Engine.Run(0.6f);
        Assert.Equal(1, shots);
        // With the dispatcher disabled, replaying the attack leaves the shot count at 1.
        dispatcher.enabled = false;
        spine.AnimationState.SetAnimation(0, "attack", false);
        Engine.Run(0.6f);
        Assert.Equal(1, shots);

        // The IK controller on the AimTarget child drives the gun bone onto the target, so one
        // step later the bone's world position is (6, 2, 0).
        go.transform.position = new Vector3(5f, 0f, 0f);
        target.transform.position = new Vector3(6f, 2f, 0f);
        Engine.Step();
        Assert.Equal(new Vector3(6f, 2f, 0f), spine.Skeleton.FindBone("gun").GetWorldPosition(go.transform));

        // The icon is put on the AboveUnit sorting layer and is forced back there one step after
        // being changed to Default.
        var sprite = icon.GetComponent<SpriteRenderer>();
        Assert.Equal("AboveUnit", sprite.sortingLayerName);
        sprite.sortingLayerName = "Default";
        Engine.Step();
        Assert.Equal("AboveUnit", sprite.sortingLayerName);
        Assert.Empty(Errors);
    }

    // ---- 17. dev and test tools ----

    [Fact]
    public void TheSpawnTesterSpawnsItsUnitAndTheDebugMenuOpensWithTabInItsRoom()
    {
        // SpawnTester spawns the prefab registered at Unit/TestBoss on its first step. The clone
        // is registered in UnitMgr under its instance id.
        Resources.Register("Unit/TestBoss", Prefab("TestBoss", typeof(UnitController)));
        var tester = new GameObject("SpawnTester").AddComponent<UnitSpawn.SpawnTester>();
        tester.UnitTypeID = "TestBoss";
        Engine.Step();
        var boss = UnityEngine.Object.FindObjectsOfType<UnitController>().Single(u => u.name == "TestBoss(Clone)");
        Assert.Same(boss.gameObject, UnitSpawn.UnitMgr.shared.GetUnit(boss.UnitInstanceID));

        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("UILight", typeof(Light), typeof(LightStateController));
        // The room's 10x10 trigger around the origin contains the Player-tagged unit, so after
        // three steps the room becomes Area.Current.
        var roomGo = new GameObject("TestRoom");
        roomGo.SetActive(false);
        roomGo.AddComponent<BoxCollider2D>().size = new Vector2(10f, 10f);
        roomGo.GetComponent<BoxCollider2D>().isTrigger = true;
        roomGo.AddComponent<LordeTo.Room>();
        var easy = roomGo.AddComponent<EasyTest>();
        Set(easy, "objects", new[] { Prefab("OilBarrel", typeof(SpriteRenderer)) });
        roomGo.SetActive(true);
        var player = Unit("Player", "PlayerUnit", Vector3.zero);
        player.tag = "Player";
        Engine.Step(3);
        Assert.Same(roomGo.GetComponent<LordeTo.Room>(), LordeTo.Area.Current);

        // OnGUI is sent directly. With Tab held, the debug menu stops physics auto-simulation and
        // shows the cursor; with Tab released, simulation resumes.
        Input.SetKey(KeyCode.Tab, true);
        easy.SendMessage("OnGUI");
        Assert.False(Physics2D.autoSimulation);
        Assert.True(Cursor.visible);
        Input.SetKey(KeyCode.Tab, false);
        easy.SendMessage("OnGUI");
        Assert.True(Physics2D.autoSimulation);
        Assert.Empty(Errors);
    }
}
