/*
 * xUnit tests on TestWorld, which steps the engine, feeds the pad and collects Errors. Each test
 * builds a minimal scene of GameObjects with Behavior Designer trees defined in code, steps it,
 * and checks what the tasks did. The areas covered are unit list iteration, AI message delivery,
 * roll and charge gating, player movement and attacks, A* navigation, object movement, target
 * queries, spawning, immunity settings and camera effects. Listen registers MessageCenter
 * handlers, and Dispose unregisters them and resets PlayerRollController.Disabled. Most tests end
 * by asserting that no errors were logged.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class BehaviorTreeTests : TestWorld, IDisposable
{
    /// <summary>
    /// Handlers registered by Listen, kept so Dispose can unregister each one.
    /// </summary>
    readonly List<(string id, Action<object, object> h)> _listeners = new List<(string, Action<object, object>)>();

    /// Every message of this id sent through the game's MessageCenter during the test.
    List<object> Listen(string id)
    {
        var got = new List<object>();
        // Stores the first argument, or the message id when that argument is null, so a count is
        // possible even for messages with no data.
        Action<object, object> h = (w, l) => got.Add(w ?? id);
        MessageCenter.shared.Register(id, h);
        _listeners.Add((id, h));
        return got;
    }

    /// <summary>
    /// Hides the base Dispose, undoing static state the tests change before the world is torn down.
    /// </summary>
    public new void Dispose()
    {
        foreach (var (id, h) in _listeners) MessageCenter.shared.UnRegister(id, h);
        PlayerRollController.Disabled = false;
        base.Dispose();
    }


    /// <summary>
    /// Maps RIGHT, LEFT, UP and DOWN to the given Spine names in that order, repeating the last
    /// name when fewer are given; Anim("run","run") therefore uses "run" for all four.
    /// </summary>
    static UnitSpineAnimScriptObject Anim(string key, params string[] spine)
    {
        var so = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        so.Key = key;
        var os = new[] { UnitOrientation.RIGHT, UnitOrientation.LEFT, UnitOrientation.UP, UnitOrientation.DOWN };
        for (var i = 0; i < os.Length; i++) so.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = os[i], SpineAnimName = spine[Math.Min(i, spine.Length - 1)] });
        return so;
    }

    /// The player prefab as it holds its "Action" tree: body, collider, UnitController, roll controller, action groups over a skeleton.
    static UnitController Player(Task root, params UnitSpineAnimScriptObject[] anims)
    {
        Scenes.Register();
        new GameObject("InputMgrHelper").AddComponent<InputMgrHelper>();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        // Clears any pressed or held Roll and Atk state so input from an earlier test cannot fire
        // this tree.
        foreach (var b in new[] { "Roll", "Atk" }) { InputMgr.shared.ClearButtonDown(b); InputMgr.shared.ClearButton(b); }
        var uc = ActingUnit("Player", "PlayerUnit", "PlayerDefaultActionGroup", anims);
        uc.gameObject.AddComponent<PlayerRollController>();
        // Restart makes the Action tree run again after every pass, so each button press is
        // checked anew.
        Tree(uc.gameObject, root, "Action", restart: true);
        uc.gameObject.SetActive(true);
        return uc;
    }

    /// A unit prefab (left inactive): body, collider, UnitController, an action group over a skeleton child.
    static UnitController ActingUnit(string name, string layer, string group, params UnitSpineAnimScriptObject[] anims)
    {
        var go = new GameObject(name);
        // The object is built inactive so every component is configured before Unity runs their
        // Awake on activation.
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        var skeleton = Child(go, "skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var mgr = go.AddComponent<UnitActionMgr>();
        mgr.SpineAnim = skeleton;
        mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = group, WeapoonCategoryName = "Default", ListAnims = new List<UnitSpineAnimScriptObject>(anims) });
        return uc;
    }

    static GameObject Wall(Vector2 at, Vector2 size, string layer = "Obstacle")
    {
        var wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer(layer);
        wall.transform.position = at;
        wall.AddComponent<BoxCollider2D>().size = size;
        return wall;
    }

    /// The room's A* object with the grid a RoomGridGraph lays over the room (XY plane, 2D ray collision), scanned.
    static void Grid(Vector2 size)
    {
        var astar = new GameObject("A*").AddComponent<AstarPath>();
        new GameObject("RVO").AddComponent<Pathfinding.RVO.RVOSimulator>();
        var g = (Pathfinding.GridGraph)astar.data.AddGraph(typeof(Pathfinding.GridGraph));
        g.collision = new Pathfinding.GraphCollision { use2D = true, type = Pathfinding.ColliderType.Ray, mask = LayerMask.GetMask("Default", "Obstacle") };
        g.nodeSize = 0.16f;
        g.rotation = Vector3.right * 90;
        g.unclampedSize = size;
        astar.Scan();
    }

    /// <summary>
    /// Holds the button for exactly one engine step, then releases it.
    /// </summary>
    static void Press(string button)
    {
        Pad.SetButton(button, true);
        Engine.Step();
        Pad.SetButton(button, false);
    }

    /// <summary>
    /// A bare unit with only a UnitController and HP, without body, collider or action manager.
    /// </summary>
    static GameObject Unit(string name, int hp, Vector3 pos = default)
    {
        var go = new GameObject(name);
        go.transform.position = pos;
        go.AddComponent<UnitController>().HP = hp;
        return go;
    }

    static BehaviorTree Tree(GameObject go, Task root, string name = "Behavior", bool restart = false)
    {
        var bt = go.AddComponent<BehaviorTree>();
        bt.BehaviorName = name;
        bt.RestartWhenComplete = restart;
        bt.GetBehaviorSource().RootTask = root;
        return bt;
    }

    // ---- 1. BD source classes + ForEachUnit ----
    [Fact]
    public void ForEachUnitRunsItsChildOnEveryUnitOfTheListAndStopsAtAFailure()
    {
        var a = Unit("a", 30);
        var b = Unit("b", 70);
        var host = new GameObject("Boss");
        var bt = Tree(host, new ForEachUnit
        {
            FromUnitList = new SharedGameObjectList { Name = "units" },
            Unit = new SharedGameObject { Name = "unit" },
            endOnFailure = true,
            Children = { new BDGetHp { Target = new SharedGameObject { Name = "unit" }, HP = new SharedInt { Name = "hp" } } }
        });
        bt.SetVariable("units", new SharedGameObjectList { Value = new List<GameObject> { a, b } });
        bt.SetVariable("unit", new SharedGameObject());
        bt.SetVariable("hp", new SharedInt());
        Engine.Step(2);
        Assert.Equal(70, bt.GetVariable("hp").GetValue());
        Assert.Same(b, bt.GetVariable("unit").GetValue());

        // a prop without a unit fails its turn: with endOnFailure the rest of the list is skipped
        var prop = new GameObject("prop");
        var c = Unit("c", 5);
        var bt2 = Tree(new GameObject("Boss2"), new ForEachUnit
        {
            FromUnitList = new SharedGameObjectList { Name = "units" },
            Unit = new SharedGameObject { Name = "unit" },
            endOnFailure = true,
            Children = { new BDGetHp { Target = new SharedGameObject { Name = "unit" }, HP = new SharedInt { Name = "hp" } } }
        });
        bt2.SetVariable("units", new SharedGameObjectList { Value = new List<GameObject> { a, prop, c } });
        bt2.SetVariable("unit", new SharedGameObject());
        bt2.SetVariable("hp", new SharedInt());
        Engine.Step(2);
        Assert.Equal(30, bt2.GetVariable("hp").GetValue());
        Assert.Same(prop, bt2.GetVariable("unit").GetValue());
        Assert.Empty(Errors);
    }

    // ---- 2. AI message bridge ----
    static (GameObject go, BehaviorTree action, BehaviorTree ai) AIUnit(string name, int hp)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<UnitController>().HP = hp;
        var action = Tree(go, new Sequence(), "Action");
        var ai = Tree(go, new Sequence
        {
            Children =
            {
                new HasReceivedAIMessage { MsgName = "Hit", Parameters = { new SharedFloat { Name = "dmg" } } },
                new BDGetHp { HP = new SharedInt { Name = "hp" } },
            }
        }, "AI", restart: true);
        ai.SetVariable("dmg", new SharedFloat());
        ai.SetVariable("hp", new SharedInt());
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.SetActive(true);
        return (go, action, ai);
    }

    [Fact]
    public void AIMessagesPostedToAUnitReachItsAITreesWithTheirArguments()
    {
        var (enemy, action, ai) = AIUnit("Enemy", 40);
        Assert.False(ai.enabled);            // held until the network is up (Start)
        Assert.True(action.enabled);
        Engine.Step(3);
        Assert.True(ai.enabled);
        Assert.Equal(0, ai.GetVariable("hp").GetValue());

        // another unit's tree posts the message with an argument
        var sender = new GameObject("Sender");
        Tree(sender, new PostMessage2AI
        {
            targetGameObject = enemy,
            msgName = "Hit",
            Parameters = { new SharedFloat { Value = 12.5f } }
        });
        Engine.Step(3);
        Assert.Empty(Errors);
        Assert.Equal(12.5f, ai.GetVariable("dmg").GetValue());
        Assert.Equal(40, ai.GetVariable("hp").GetValue());
        Assert.Empty(Errors);
    }

    [Fact]
    public void ACancelledAIMessageIsNotSeenAndTheActionTreeIsNotAnAIReceiver()
    {
        var (enemy, action, ai) = AIUnit("Enemy", 40);
        Engine.Step(2);
        var center = enemy.GetComponent<UnitBehaviorTreeMsgCenter>();
        Assert.DoesNotContain(action, center.AIControllers);
        Tree(new GameObject("Sender"), new Sequence
        {
            Children = { new PostMessage2AI { targetGameObject = enemy, msgName = "Hit" }, new CancelMessage2AI { targetGameObject = enemy, msgName = "Hit" } }
        });
        Engine.Step(3);
        Assert.Equal(0, ai.GetVariable("hp").GetValue());

        center.PostAIMessage("Other");
        Engine.Step(2);
        Assert.Equal(0, ai.GetVariable("hp").GetValue());
        center.PostAIMessage("Hit", new List<object> { 3f });
        Engine.Step(2);
        Assert.Equal(3f, ai.GetVariable("dmg").GetValue());
        Assert.Equal(40, ai.GetVariable("hp").GetValue());
        Assert.Empty(Errors);
    }

    // ---- 3. player action gating ----
    [Fact]
    public void TheRollButtonRollsOnlyWhileTheRollControllerHasRollsLeft()
    {
        var player = Player(new Sequence
        {
            Children =
            {
                new BDConditoinCheckInput { buttonName = "Roll", BtnStatus = BDConditoinCheckInput.BtnStatusEnum.DOWN, BtnCacheDuration = 0f },
                new BDPlayerCanRoll(),
                new BdPlayerRollCountDecrease(),
            }
        });
        var rolls = player.GetComponent<PlayerRollController>();
        Engine.Step(3);
        Assert.Equal(2f, rolls.CurRollCount, 2);
        Press("Roll");
        Engine.Step(1);
        Assert.InRange(rolls.CurRollCount, 1f, 1.1f);
        Engine.Step(10);
        Assert.InRange(rolls.CurRollCount, 1f, 1.1f);      // one press, one roll

        PlayerRollController.Disabled = true;
        Press("Roll");
        Engine.Step(1);
        Assert.InRange(rolls.CurRollCount, 1f, 1.2f);
        PlayerRollController.Disabled = false;

        Press("Roll");
        Engine.Step(1);
        Assert.InRange(rolls.CurRollCount, 0f, 0.2f);
        var before = rolls.CurRollCount;
        Press("Roll");                                        // less than one roll left
        Engine.Step(1);
        Assert.True(rolls.CurRollCount > before);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AChargePassesThroughOnlyWhenTheLandingSpotIsFree()
    {
        var charged = 0;
        System.Action count = () => charged++;
        BDPlayerCanCharge.OnPlayerCharged += count;
        try
        {
            var player = Player(new BDPlayerCanCharge { ChargeDistance = 2f });
            var collider = player.GetComponent<CircleCollider2D>();
            Engine.Step(2);
            Assert.True(collider.enabled);                       // no "PlayerCharge" property: no charge

            Wall(new Vector2(0.35f, 0f), new Vector2(0.2f, 2f)); // flush in front of the player
            player.UnitMovementDirection = Vector3.right;
            player.SetUnitProperty("PlayerCharge", 1f);
            Engine.Step(2);
            Assert.True(collider.enabled);
            Assert.Equal(0f, player.GetUnitProperty("BDPlayerCanCharge_PlayerCharging"));

            player.UnitMovementDirection = Vector3.left;          // open ground behind
            Engine.Step(2);
            Assert.False(collider.enabled);
            Assert.Equal(1f, player.GetUnitProperty("BDPlayerCanCharge_PlayerCharging"));
            var after = charged;
            Engine.Step(2);                                       // already charging: no second charge
            Assert.Equal(after, charged);
            Assert.Equal(1f, player.GetUnitProperty("BDPlayerCanCharge_PlayerCharging"));
        }
        finally { BDPlayerCanCharge.OnPlayerCharged -= count; }
        Assert.Empty(Errors);
    }

    // ---- 4. player movement ----
    [Fact]
    public void ARollMovesThePlayerAlongTheStickAndAttackDuringItSprints()
    {
        var sprints = Listen("PLAYER_SPRINT");
        var player = Player(new Sequence
        {
            Children =
            {
                new BDConditoinCheckInput { buttonName = "Roll", BtnStatus = BDConditoinCheckInput.BtnStatusEnum.DOWN },
                new BDUpdatePlayerOrientation(),
                new BDUnitMove { Speed = 6f, Duration = 0.2f },
                new BDPlayerSprint { NormalRollDuration = 0.3f },
            }
        });
        var w = new GameObject("Weapon_Sword");
        w.SetActive(false);
        var sword = w.AddComponent<NorviLor.WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        player.Weapons.AddWeapon(sword);
        BDPlayerSprint.WeaponCategories.Add("SingleHandSword");
        try
        {
            Engine.Step(2);
            Pad.SetAxis("Horizontal", -1f);
            Press("Roll");
            Engine.Run(0.2f);
            Assert.Equal(UnitOrientation.LEFT, player.Orientation);
            Assert.InRange(player.transform.position.x, -1.4f, -1f);
            Assert.Empty(sprints);
            Press("Atk");
            Engine.Step(2);
            Assert.Single(sprints);

            Pad.SetAxis("Horizontal", 0f);
            Engine.Run(0.5f);
            Press("Atk");                               // no roll going on: no sprint
            Engine.Step(2);
            Assert.Single(sprints);
        }
        finally { BDPlayerSprint.WeaponCategories.Clear(); }
        Assert.Empty(Errors);
    }

    // ---- 5. attack / animation ----
    [Fact]
    public void AnAttackPlaysTheGroupsActionAndWaitsForItToFinish()
    {
        var attacks = Listen("PLAYER_ATTACK");
        var player = Player(new Sequence
        {
            Children =
            {
                new BDConditoinCheckInput { buttonName = "Atk", BtnStatus = BDConditoinCheckInput.BtnStatusEnum.DOWN },
                new BDPlayerAttack { AnimName = "attack" },
                new BDPlaySpineAnimation { AnimName = "idle_front", Loop = true },
            }
        }, Anim("attack", "attack_side", "attack_side", "attack_back", "attack_front"));
        var skeleton = player.ActionMgr.SpineAnim;
        Engine.Step(2);
        player.Orientation = UnitOrientation.DOWN;
        Press("Atk");
        Assert.Single(attacks);
        Assert.Equal("attack_front", skeleton.AnimationName);
        Engine.Run(0.5f);
        Assert.Equal("attack_front", skeleton.AnimationName);   // still attacking
        Engine.Run(0.6f);
        Assert.Equal("idle_front", skeleton.AnimationName);
        Assert.Single(attacks);
        Assert.Empty(Errors);
    }

    // ---- 6. enemy A* navigation ----
    [Fact]
    public void AnEnemyWalksTheGridPathAroundAWallToItsTarget()
    {
        Wall(new Vector2(0f, 0.5f), new Vector2(0.4f, 3f));
        Grid(new Vector2(6f, 6f));
        var enemy = ActingUnit("Enemy", "EnemyUnit", "UnitDefaultActionGroup", Anim("run", "run"));
        enemy.transform.position = new Vector3(-1.5f, 0f);
        enemy.gameObject.AddComponent<Pathfinding.Seeker>();
        enemy.gameObject.AddComponent<AstarPathAgent>().moveNextDist = 0.3f;
        var walk = Tree(enemy.gameObject, new Selector
        {
            Children =
            {
                new Sequence
                {
                    Children =
                    {
                        new CanMovToPosition { Position = new SharedVector3 { Name = "target" }, Distance = 5f },
                        new AstarLerpPosition { TargetPosition = new SharedVector3 { Name = "target" }, Speed = 1f },
                    }
                },
                new AstarMove { TargetPosition = new SharedVector3 { Name = "target" }, Speed = 2f, MaxSpeed = 2f, Animation = "run" },
            }
        }, restart: true);
        walk.SetVariable("target", new SharedVector3 { Value = new Vector3(1.5f, 0f) });
        enemy.gameObject.SetActive(true);
        float minY = float.MaxValue;
        for (var i = 0; i < 240 && (enemy.transform.position - new Vector3(1.5f, 0f)).magnitude > 0.2f; i++)
        {
            Engine.Step();
            Assert.False(Mathf.Abs(enemy.transform.position.x) < 0.2f && enemy.transform.position.y > -1f && enemy.transform.position.y < 2f, "walked through the wall at " + enemy.transform.position);
            minY = Mathf.Min(minY, enemy.transform.position.y);
        }
        Assert.True((enemy.transform.position - new Vector3(1.5f, 0f)).magnitude < 0.3f, "at " + enemy.transform.position);
        Assert.True(minY < -1f);                                           // went round below the wall

        // arrived, it stays arrived when sent to the same place again, and holds no path left to release
        walk.DisableBehavior();
        var agent = enemy.GetComponent<AstarPathAgent>();
        var below = new Vector3(1.5f, -1f);
        agent.SetDestination(below);
        for (var i = 0; i < 120 && !agent.targetReached; i++)
        {
            enemy.transform.position = agent.CalculateNextPosition(out _);
            Engine.Step();
        }
        agent.SetDestination(below);
        Assert.True(agent.targetReached);
        Tree(enemy.gameObject, new AstarReleasePath()).EnableBehavior();
        Engine.Step();
        Assert.Equal("run", enemy.ActionMgr.SpineAnim.AnimationName);
        Assert.Empty(Errors);
    }

    // ---- 7. object movement ----
    [Fact]
    public void AMoveTaskLerpsTheUnitAtItsSpeedAndStopsShortOfAWall()
    {
        var enemy = Unit("Enemy", 10);
        var bt = Tree(enemy, new BDGameObjectMove { TargetPosition = new Vector3(3f, 0f), Speed = 2f, MovementOffset = 0.3f });
        Engine.Run(0.5f);
        Assert.InRange(enemy.transform.position.x, 0.9f, 1.1f);            // 2 units a second
        Engine.Run(1.2f);
        Assert.Equal(3f, enemy.transform.position.x, 3);
        Assert.Equal(Vector3.right, enemy.GetComponent<UnitController>().UnitMovementDirection);

        var other = Unit("Other", 10);
        Wall(new Vector2(2f, 0f), new Vector2(0.2f, 2f), "Default");
        Tree(other, new BDGameObjectMove { TargetPosition = new Vector3(3f, 0f), Speed = 4f, MovementOffset = 0.3f });
        Engine.Run(1f);
        Assert.Equal(1.6f, other.transform.position.x, 2);                  // wall face at 1.9, less the offset
        Assert.Empty(Errors);
    }

    // ---- 8. target queries ----
    [Fact]
    public void AnEnemyFindsTheNearestPlayerUnlessADecoyIsSet()
    {
        UnitSpawn.UnitMgr.shared.Reset();
        try
        {
            var near = Unit("Player0", 100, new Vector3(2f, 0f));
            var far = Unit("Player1", 100, new Vector3(-5f, 0f));
            UnitSpawn.UnitMgr.shared.AddUnitToDict(0, far);
            UnitSpawn.UnitMgr.shared.AddUnitToDict(1, near);
            var enemy = new GameObject("Enemy");
            var bt = Tree(enemy, new BDGetPlayerPosition { StoreValue = new SharedTransform { Name = "player" }, StorePos = new SharedVector3 { Name = "pos" } }, restart: true);
            bt.SetVariable("player", new SharedTransform());
            bt.SetVariable("pos", new SharedVector3());
            Engine.Step(2);
            Assert.Same(near.transform, bt.GetVariable("player").GetValue());
            Assert.Equal(new Vector3(2f, 0f), bt.GetVariable("pos").GetValue());

            var decoy = new GameObject("Decoy");
            decoy.transform.position = new Vector3(8f, 8f);
            Tree(new GameObject("DecoySkill"), new BDSetFakePlayer { Object = decoy });
            Engine.Step(2);
            Assert.Same(decoy.transform, bt.GetVariable("player").GetValue());

            UnityEngine.Object.Destroy(decoy);
            Engine.Step(2);
            Assert.Same(near.transform, bt.GetVariable("player").GetValue());
            Assert.Empty(Errors);
        }
        finally { UnitSpawn.UnitMgr.shared.Reset(); }
    }

    // ---- 9. spawn / throw / buff ----
    [Fact]
    public void ABossSpawnsRandomMinionsInARingAroundItself()
    {
        var minion = new GameObject("Minion");
        minion.SetActive(false);
        var boss = new GameObject("Boss");
        boss.transform.position = new Vector3(10f, 10f);
        Tree(boss, new BDRandomInstantiateGameObject
        {
            PrefabList = new List<SharedGameObject> { minion },
            CountMin = 4, CountMax = 5, DistanceMin = 1f, DistanceMax = 2f,
            XPosMin = -5f, XPosMax = 5f, YPosMin = -5f, YPosMax = 5f,
        });
        Engine.Step(2);
        var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.name == "Minion(Clone)");
        Assert.Equal(4, spawned.Length);
        foreach (var t in spawned) Assert.InRange((t.position - boss.transform.position).magnitude, 1f, 2f);

        // spawn points outside the allowed box are skipped
        var none = new GameObject("Boss2");
        Tree(none, new BDRandomInstantiateGameObject
        {
            PrefabList = new List<SharedGameObject> { minion },
            CountMin = 4, CountMax = 5, DistanceMin = 3f, DistanceMax = 4f,
            XPosMin = -1f, XPosMax = 1f, YPosMin = -1f, YPosMax = 1f,
        });
        Engine.Step(2);
        Assert.Equal(4, Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.name == "Minion(Clone)").Length);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AVolleyAlongACurveLaysItsPrefabsOnTheArcEvenWhenTheTargetIsNear()
    {
        var spike = new GameObject("Spike");
        spike.SetActive(false);
        // an arc of about 2 units, shorter than the space between two spikes
        var task = new BDInstantiateGameObjectAlongBezierCurve
        {
            Prefab = spike, InstantiateInterval = 0f, Space = 3f,
            StartPoint = Vector3.zero, EndPoint = new Vector3(2f, 0f), ControlPoint = new Vector3(1f, 0f),
        };
        Tree(new GameObject("Caster"), task);
        Engine.Step(10);
        var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.name == "Spike(Clone)");
        Assert.Equal(6, spawned.Length);
        foreach (var t in spawned) Assert.InRange((t.position - new Vector3(1f, -2f)).magnitude, 2.2f, 2.3f);
        Assert.Equal(TaskStatus.Success, task.OnUpdate());
    }

    [Fact]
    public void ImmunitySettingsAddAndRemoveBuffTypesOnTheUnitsBuffMgr()
    {
        var unit = Unit("Golem", 50);
        var mgr = unit.GetComponent<BuffMgr>();
        mgr.Immune.Add(BuffMgr.BuffEnum.STUN);
        Tree(unit, new Sequence
        {
            Children =
            {
                new BDUnitImmuneSetting { Operation = BDUnitImmuneSetting.OperationEnum.Add, buffs = { BuffMgr.BuffEnum.ICE, BuffMgr.BuffEnum.STUN } },
                new BDUnitImmuneSetting { Operation = BDUnitImmuneSetting.OperationEnum.Remove, buffs = { BuffMgr.BuffEnum.STUN } },
            }
        });
        Engine.Step(2);
        Assert.Equal(new[] { BuffMgr.BuffEnum.ICE }, mgr.Immune);
        Assert.Empty(Errors);
    }

    // ---- 10. camera effects ----
    [Fact]
    public void CutsceneTreeZoomsShakesAndStopsTheCameraFollower()
    {
        var cam = new GameObject("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        var camera = cam.GetComponent<Camera>();
        camera.orthographicSize = 5f;
        cam.transform.localPosition = new Vector3(1f, 1f, -10f);
        var follower = cam.AddComponent<CameraFollower>();
        var bt = Tree(new GameObject("Cutscene"), new Sequence
        {
            Children =
            {
                new BDEnableCameraFollower { enable = false },
                new BDCameraSize { Duration = 0.5f, TargetSize = 3f },
                new BDShakeScreen { Duration = 0.3f, ShakeAmount = 0.2f, DecreaseFactor = 0f },
                new BDEnableCameraFollower { enable = true },
            }
        });
        Engine.Step(2);
        Assert.False(follower.enabled);
        Engine.Run(0.25f);
        Assert.InRange(camera.orthographicSize, 3.5f, 4.5f);
        Engine.Run(0.3f);
        Assert.Equal(3f, camera.orthographicSize);
        var moved = false;
        for (var i = 0; i < 12; i++)
        {
            Engine.Step();
            var d = cam.transform.localPosition - new Vector3(1f, 1f, -10f);
            Assert.True(d.magnitude <= 0.2001f && d.z == 0f);
            moved |= d.magnitude > 0.001f;
        }
        Assert.True(moved);
        Engine.Run(0.3f);
        Assert.True(follower.enabled);
        Assert.Empty(Errors);
    }
}
