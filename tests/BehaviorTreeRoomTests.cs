/*
 * Tests room scripts, boss set-up, a passive-skill conditional, a timeline clip that runs a tree,
 * a bullet-hell spawn and a follow task, each by running real behavior trees in the engine that
 * TestWorld steps. The helpers build scene objects the way the prefabs hold them: units with a
 * gravity-free body on a named layer, a tagged player with a camera follower, "Action" and "AI"
 * trees and its message bridge, and a room root with one tunnel door. Each test attaches a tree,
 * advances time with Engine.Step or Engine.Run, and checks scene state, tree variables and the
 * shared Errors list. Objects are built inactive and switched on once configured, so each
 * component wakes with its fields already set.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using LordeTo;
using Mivador;
using PassiveSkill;
using SCBInput;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using Room = LordeTo.Room;

public class BehaviorTreeRoomTests : TestWorld
{

    /// <summary>
    /// Adds a tree named after the behavior, with its root task set on the same frame, before any
    /// engine step runs it; RestartWhenComplete is left at its default here.
    /// </summary>
    static BehaviorTree Tree(GameObject go, Task root, string name = "Behavior")
    {
        var bt = go.AddComponent<BehaviorTree>();
        bt.BehaviorName = name;
        bt.GetBehaviorSource().RootTask = root;
        return bt;
    }

    /// <summary>
    /// A null parent makes a root object, otherwise a child of that parent. The object stays
    /// inactive while the layer, body and HP are set, so UnitController wakes with them already in
    /// place.
    /// </summary>
    static UnitController Unit(GameObject parent, string name, string layer, int hp = 10)
    {
        var go = parent == null ? new GameObject(name) : Child(parent, name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        // With zero gravity the top-down body does not fall during Engine.Run.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        go.SetActive(true);
        return uc;
    }

    /// The player as the scene holds it: a unit tagged "Player" with the camera follower, its AI bridge and an AI tree.
    static UnitController Player()
    {
        // A camera tagged MainCamera exists before the player and its CameraFollower are built.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var uc = Unit(null, "Player", "PlayerUnit", 100);
        uc.gameObject.SetActive(false);                           // its trees and AI bridge are on the prefab
        uc.tag = "Player";
        uc.gameObject.AddComponent<CameraFollower>();
        Tree(uc.gameObject, new Sequence(), "Action");
        Tree(uc.gameObject, new Sequence(), "AI");
        // The message bridge is added after both trees already exist on the object.
        uc.gameObject.AddComponent<UnitBehaviorTreeMsgCenter>();
        uc.gameObject.SetActive(true);
        return uc;
    }

    /// A room root with one tunnel door, as the room prefab holds it.
    static (Room room, TunnelDoor door) RoomWithDoor()
    {
        // The root stays inactive until the door is in its Doors list, so Room wakes knowing its
        // door.
        var root = new GameObject("Room");
        root.SetActive(false);
        var room = root.AddComponent<Room>();
        var doorGo = Child(root, "Door", typeof(SkeletonAnimation), typeof(BoxCollider2D));
        var door = doorGo.AddComponent<TunnelDoor>();
        // The animation names are format strings with a {0} slot, written to the door's fields
        // through Set.
        Set(door, "OpenAnim", "door0{0}_open");
        Set(door, "CloseAnim", "door0{0}_close");
        door.Configure(TunnelDoor.Category.Simple);
        // LockDoors and the door-open path reach the door only through this list.
        room.Doors.Add(door);
        root.SetActive(true);
        return (room, door);
    }

    // ---- 11. room scripting ----
    [Fact]
    public void ARoomScriptOpensTheDoorsWhenOnlyNeutralOrFriendlyUnitsAreLeft()
    {
        // The player is built first, as in the scene, though this test never reads it back.
        Player();
        var (room, door) = RoomWithDoor();
        // The goblin and the sleeper are the real enemies here. The sheep sits on the enemy layer
        // but is marked neutral, and the ally is on the player layer, so neither of them keeps the
        // doors shut.
        var goblin = Unit(room.gameObject, "Goblin", "EnemyUnit");
        var sheep = Unit(room.gameObject, "Sheep", "EnemyUnit");
        sheep.SpecialProperties.Add("neutral");
        Unit(room.gameObject, "Ally", "PlayerUnit");
        var sleeper = Unit(room.gameObject, "Sleeper", "EnemyUnit");
        sleeper.gameObject.SetActive(false);                          // not yet woken: still holds the room
        var opened = 0;
        var script = Child(room.gameObject, "Script");
        // Sequence order: BDUnlockDoor runs only once BDAllEnemiesDead succeeds for everything
        // under the room root.
        var bt = Tree(script, new Sequence { Children = { new BDAllEnemiesDead { Root = room.gameObject }, new BDUnlockDoor() } });
        // Counts each DoorOpenEvent seen through this tree, so the test can check that the doors
        // open exactly once.
        bt.RegisterEvent(Room.DoorOpenEvent, () => opened++);
        // One step first, so the script's tree has started before the doors lock.
        Engine.Step();
        room.LockDoors();
        Assert.True(door.Locked);

        // 10 damage equals the goblin's 10 HP, so it dies. The inactive sleeper still counts, so
        // after 1.5 s the door stays locked and no event has fired.
        goblin.UnderAttack(10);
        Engine.Run(1.5f);
        Assert.True(door.Locked);
        Assert.Equal(0, opened);

        // The sleeper is woken and killed, so only neutral and friendly units are left. The door
        // unlocks and the event count becomes exactly 1.
        sleeper.gameObject.SetActive(true);
        sleeper.UnderAttack(10);
        Engine.Run(1.5f);
        Assert.False(door.Locked);
        Assert.Equal(1, opened);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ABossRoomScriptAnnouncesTheBossHoldsInputAndScoresABarrelUntilTheBossDies()
    {
        var player = Player();
        // The player carries two trees; the one named "AI" is the one that BDEnableInput must
        // switch off and on again.
        var ai = player.GetComponents<BehaviorTree>().First(t => t.BehaviorName == "AI");
        // boss HP bar
        var hud = new GameObject("BossHP", typeof(RectTransform));
        hud.SetActive(false);
        var bar = Child(hud, "HP", typeof(RectTransform), typeof(CanvasGroup));
        Child(bar, "bg", typeof(RectTransform), typeof(Image));
        var fill = Child(bar, "fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        var bossHp = hud.AddComponent<BossHP>();
        bossHp.HP = bar;
        bossHp.HPPercent = fill;
        // The indicator is a private field, so it is written through Set.
        Set(bossHp, "indicator", Child(hud, "indicator", typeof(RectTransform)).GetComponent<RectTransform>());
        hud.SetActive(true);
        // score numbers over units
        var number = new GameObject("DamageNumber", typeof(RectTransform));
        number.SetActive(false);
        Child(number, "text", typeof(RectTransform), typeof(Text));
        // The inactive DamageNumber object becomes the prefab for score numbers, and HpDamageUI
        // gets it as prefabNormalDamage.
        Resources.MakeAsset(number);
        new GameObject("WorldSpaceCanvas", typeof(Canvas)).AddComponent<WorldSpaceCanvas>();
        var ui = new GameObject("HpDamageUI");
        ui.SetActive(false);
        Set(ui.AddComponent<HpDamageUI>(), "prefabNormalDamage", number);
        ui.SetActive(true);
        var scoreColor = new GameObject("ScoreColor", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // Red becomes the #FF0000 colour tag in the score text checked later.
        scoreColor.color = Color.red;
        // the room: boss, a tree with leaves, a gate body
        var (room, _) = RoomWithDoor();
        var boss = Unit(room.gameObject, "Boss", "EnemyUnit", 100);
        // The "boss" property marks this unit as the room's boss, with HP 100.
        boss.SpecialProperties.Add("boss");
        var crown = Child(room.gameObject, "Tree", typeof(SpriteRenderer));
        var leaves = Child(crown, "Leaves", typeof(SpriteRenderer), typeof(SCBTreeLeavesSim)).GetComponent<SCBTreeLeavesSim>();
        var gate = Child(room.gameObject, "Gate", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        var said = new List<object>();
        // The handler records both arguments in order, so the test sees the values unwrapped from
        // their shared wrappers.
        MessageCenter.shared.Register("ROOM_SCRIPT_SAY", (w, l) => { said.Add(w); said.Add(l); });

        // The tasks run in order: input off, boss bar on, leaf sim off, gate body off, a score of
        // 3, and a message. The tree then waits at BDAllEnemiesDead, so the final input-on step
        // runs only after the boss dies.
        Tree(Child(room.gameObject, "Script"), new Sequence
        {
            Children =
            {
                new BDEnableInput { enable = false },
                new BDSetBoss { Boss = boss.gameObject },
                new BDEnableTreeLeafSim { target = leaves.gameObject, enable = false },
                new SetSimulated { rigidBody2D = new SharedObject { Value = gate }, simulated = false },
                new SendBarrelBrokenMessage { Target = player.gameObject, ImageUI = scoreColor, Score = 3 },
                new BSSendMessageToScript
                {
                    MessageName = "ROOM_SCRIPT_SAY",
                    ParamW = new SharedGenericVariable { Value = new GenericVariable { value = new SharedString { Value = "boss" } } },
                    ParamL = new SharedGenericVariable { Value = new GenericVariable { value = new SharedInt { Value = 2 } } },
                },
                new BDAllEnemiesDead { Root = room.gameObject },
                new BDEnableInput { enable = true },
            }
        });
        // After three steps every task before the wait has run. Input is off and the AI tree is
        // disabled with it. The bar is shown, the leaves and the gate are stopped, and the message
        // arrived as "boss" and 2.
        Engine.Step(3);
        Assert.False(GameInputOn);
        Assert.False(ai.enabled);
        Assert.True(bar.activeSelf);
        Assert.False(leaves.enabled);
        Assert.False(gate.simulated);
        Assert.Equal(new object[] { "boss", 2 }, said);
        Assert.Contains(CurrentBaseT<WorldSpaceCanvas>.current.GetComponentsInChildren<Text>(), t => t.text == "<color=#FF0000>+ 3</color>");

        Engine.Run(1.2f);                                          // the bar fills, then follows the boss's HP
        // 40 damage out of 100 HP leaves 60, so the fill reads 0.6 to three decimals. Input stays
        // off while the boss lives.
        boss.UnderAttack(40);
        Engine.Step(2);
        Assert.Equal(0.6f, fill.fillAmount, 3);
        Assert.False(GameInputOn);

        // The remaining 60 HP brings the boss to 0. The wait succeeds, and the last task turns
        // input and the AI tree back on.
        boss.UnderAttack(60);
        Engine.Step(3);
        Assert.True(GameInputOn);
        Assert.True(ai.enabled);
        Assert.Empty(Errors);
    }

    // ---- 12. passive-skill conditionals ----
    [Fact]
    public void ACounterSkillFiresOnTheDuelWithItsEnemyAndStopsListeningWhenDone()
    {
        var player = Player();
        // The duel system sits on a child of the player, next to its circle collider.
        var duel = Child(player.gameObject, "duel", typeof(CircleCollider2D)).AddComponent<PlayerDuelSystem>();
        var orc = Unit(null, "Orc", "EnemyUnit", 30);
        var wolf = Unit(null, "Wolf", "EnemyUnit", 20);
        var skill = Child(player.gameObject, "Skill_Counter");
        // IsPlayerCountering stores the dueling enemy in "enemy", and BDGetHp then reads that
        // unit's HP into "hp".
        var bt = Tree(skill, new Sequence
        {
            Children =
            {
                new IsPlayerCountering { Target = new SharedGameObject { Name = "enemy" } },
                new BDGetHp { Target = new SharedGameObject { Name = "enemy" }, HP = new SharedInt { Name = "hp" } },
            }
        });
        // The named variables must exist on the tree, or the tasks' named references have nothing
        // to bind to.
        bt.SetVariable("enemy", new SharedGameObject());
        bt.SetVariable("hp", new SharedInt());
        // This probe tree answers the message sent at the end of the test and writes its reply to
        // the log.
        var probe = Tree(new GameObject("Probe"), new TestMessageCenter());
        Engine.Step(3);
        // With no duel yet, the conditional fails and "enemy" stays unset.
        Assert.Null(bt.GetVariable("enemy").GetValue());

        // The orc is passed as the enemy in the duel. The conditional succeeds, and "hp" picks up
        // the orc's 30.
        duel.TriggerDuel(null, orc, null);
        Engine.Step(2);
        Assert.Same(orc.gameObject, bt.GetVariable("enemy").GetValue());
        Assert.Equal(30, bt.GetVariable("hp").GetValue());

        Engine.Run(0.6f);
        duel.TriggerDuel(null, wolf, null);                         // the skill's tree is done: no longer registered
        Engine.Step(2);
        // "enemy" still holds the orc and not the wolf, which shows the finished tree no longer
        // reacts to duels.
        Assert.Same(orc.gameObject, bt.GetVariable("enemy").GetValue());

        MessageCenter.shared.SendMessage("Test_Behavior_Tree", 7, "seven");
        // Keeping only these entries, the log must read END, then Complete, then the probe's "7:
        // seven", in that order.
        Assert.Equal(new[] { "END", "Complete", "7: seven" }, Log.Where(l => l == "END" || l == "Complete" || l.StartsWith("7:")));
        Assert.Empty(Errors);
    }

    // ---- 13. timeline clip that runs a tree ----
    [Fact]
    public void ATimelineClipRunsItsTreeTemplateWithTheClipsVariablesForTheClipOnly()
    {
        var npc = Unit(null, "Npc", "EnemyUnit");
        // The tree has no root of its own; the clip supplies its template.
        var bt = npc.gameObject.AddComponent<BehaviorTree>();
        var spot = new GameObject("Spot").transform;
        spot.position = new Vector3(4f, 0f);
        var template = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
        // The template's move task reads its target and speed from the named variables "Spot" and
        // "Speed", and both are declared on the template so the clip can fill them.
        template.GetBehaviorSource().RootTask = new BDGameObjectMove { TargetPosition = new SharedVector3 { Name = "Spot" }, Speed = new SharedFloat { Name = "Speed" }, MovementOffset = 0f };
        template.GetBehaviorSource().Variables.Add(new SharedVector3 { Name = "Spot" });
        template.GetBehaviorSource().Variables.Add(new SharedFloat { Name = "Speed" });

        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        var clip = tl.CreateTrack<PlayableTrack>().CreateClip<BehaviorTreePlayableAsset>();
        // The clip covers 0.5 s to 1.5 s of the timeline.
        clip.start = 0.5;
        clip.duration = 1;
        var asset = (BehaviorTreePlayableAsset)clip.asset;
        // The exposed names "npc" and "spot" are resolved through the director's SetReferenceValue
        // calls below.
        asset.Tree = new ExposedReference<BehaviorTree> { exposedName = "npc" };
        asset.Template = template;
        asset.Variables = new[]
        {
            new BehaviorTreePlayableAsset.NamedVariable { Name = "Spot", VarType = BehaviorTreePlayableAsset.NamedVariable.Type.Transform, Position = new ExposedReference<Transform> { exposedName = "spot" } },
            new BehaviorTreePlayableAsset.NamedVariable { Name = "Speed", VarType = BehaviorTreePlayableAsset.NamedVariable.Type.Float, FloatValue = 2f },
        };
        Engine.Step();
        var dir = new GameObject("Director").AddComponent<PlayableDirector>();
        dir.SetReferenceValue("npc", bt);
        dir.SetReferenceValue("spot", spot);
        dir.Play(tl);

        // At 0.4 s the clip has not begun, so the NPC has not moved.
        Engine.Run(0.4f);
        Assert.Equal(0f, npc.transform.position.x);
        // At 1.0 s the NPC has moved for 0.5 s at speed 2, so x is about 1, and the template is
        // the tree's external behavior.
        Engine.Run(0.6f);
        Assert.InRange(npc.transform.position.x, 0.8f, 1.2f);          // 2 units a second since 0.5 s
        Assert.Same(template, bt.ExternalBehavior);
        // At 1.6 s the clip has ended after 1 s of motion, so x is about 2, short of the spot at
        // 4. The external behavior is cleared, and the NPC no longer moves.
        Engine.Run(0.6f);                                               // the timeline ends with the clip
        var stoppedAt = npc.transform.position.x;
        Assert.InRange(stoppedAt, 1.8f, 2.2f);
        Assert.Null(bt.ExternalBehavior);
        Engine.Run(0.5f);
        Assert.Equal(stoppedAt, npc.transform.position.x);
        Assert.Empty(Errors);
    }

    // ---- extra paths of listed jobs ----
    const string RingJson = @"{""bhA"":[{""display"":""Ring"",""fsA"":[{""x"":0,""y"":0,""apA"":[{
        ""mirror"":false,""mirrorDistance"":0,""repeat"":1,""start"":0,
        ""serialAction"":{""waitTime"":0,""fireCount"":1,""fireCountMax"":1,""interval"":0.1,""direction"":0,""directionMAX"":0,
            ""targetPlayer"":false,""targetPlayerOffset"":0,""directionDelta"":0,""fireAngle"":360,""way"":""2*n+2"",""FBC"":1,""FWW"":0,
            ""radius"":100,""radiusDelta"":0,""bulletAngle"":0,""bulletAngleDelta"":0,""bulletSpeedDelta"":0,""bulletName"":""ringorb"",""sound"":"""",
            ""selfExplosion"":0,""SE_Time"":0,""SE_BulletHell"":"""",""SE_DirectionMode"":0,""SE_DirectionOffset"":0,
            ""bulletActionArray"":[{""duration"":0,""speed"":200,""acce"":0,""angularV"":0,""angularA"":0,""rotation"":0}]}}]}]}]}";

    // 9. spawn: a boss tree fires a named bullet hell from the boss on its offence layer, waits for it, then goes on
    [Fact]
    public void ABossTreeFiresItsBulletHellOnTheOffenceLayerAndWaitsForItToFinish()
    {
        var orb = new GameObject("ringorb", typeof(SpriteRenderer));
        orb.SetActive(false);
        // This is the resource path under which the bullet named ringorb in the definition is
        // looked up.
        Resources.Register("GameObjectPool/Bullet/ringorb", orb);
        var loader = new GameObject("BulletHells");
        loader.SetActive(false);
        // The definition text is written to the preloader's private field before the preloader
        // wakes.
        Set(loader.AddComponent<MivadorBulletHellPreLoader>(), "TheBulletHellTextArray", new[] { new TextAsset(RingJson) });
        loader.SetActive(true);
        var boss = Unit(null, "Boss", "EnemyUnit", 80);
        boss.transform.position = new Vector3(5f, 2f);
        // With WaitForComplete set, BDGetHp runs only after the bullet hell is done, so finding
        // "hp" filled in shows that the wait ended.
        var bt = Tree(boss.gameObject, new Sequence
        {
            Children =
            {
                new BDFireBulletHell { BulletHellName = "RING", FireCount = 1, WaitForComplete = true },
                new BDGetHp { HP = new SharedInt { Name = "hp" } },
            }
        });
        bt.SetVariable("hp", new SharedInt());
        Engine.Step(3);
        var bullets = Object.FindObjectsOfType<MivadorBulletActionComponent>();
        // The test expects four bullets from one firing, each on the layer two above EnemyUnit.
        Assert.Equal(4, bullets.Length);
        Assert.All(bullets, b => Assert.Equal(LayerMask.NameToLayer("EnemyUnit") + 2, b.gameObject.layer));
        Assert.Equal(80, bt.GetVariable("hp").GetValue());
        Assert.Empty(Errors);
    }

    // 7. object movement: a pet's body follows its master at an offset until the tree lets it go
    [Fact]
    public void AFollowTaskKeepsTheBodyAtTheTargetsOffsetUntilTheTargetIsCleared()
    {
        var master = Unit(null, "Master", "PlayerUnit");
        var pet = Unit(null, "Pet", "PlayerUnit");
        // The pet follows "master" at an offset of (0.5, 0.5).
        var follow = Tree(pet.gameObject, new BDRigidBodyFollowTarget { TargetUnit = new SharedGameObject { Name = "master" }, Offset = new Vector3(0.5f, 0.5f) });
        follow.SetVariable("master", new SharedGameObject { Value = master.gameObject });
        Engine.Step(3);
        master.transform.position = new Vector3(2f, 1f);
        Engine.Run(0.1f);
        // The master moves to (2, 1), so the pet goes to (2.5, 1.5).
        Assert.Equal(new Vector3(2.5f, 1.5f), pet.transform.position);

        follow.SetVariableValue("master", null);
        follow.EnableBehavior();                                    // the tree runs again with no one to follow
        Engine.Step(2);
        master.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        // With the target cleared, the pet stays where it was when the master moves. No
        // BDRigidBodyFollowTargetInternal component is left on the pet.
        Assert.Equal(new Vector3(2.5f, 1.5f), pet.transform.position);
        Assert.Null(pet.GetComponent<BDRigidBodyFollowTargetInternal>());
        Assert.Empty(Errors);
    }
}
