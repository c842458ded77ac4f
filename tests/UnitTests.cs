/*
 * Unit tests that build player and enemy units in code, the way their prefabs hold them, and run
 * them through the engine stepper of TestWorld. The helpers create objects inactive, wire
 * components, fields and registered resources, and leave activation to the caller, so Awake and
 * OnEnable see a finished object. Each test drives input, triggers or direct calls, advances time
 * with Engine.Step or Engine.Run, and asserts on HP, orientation, animations, broadcast messages
 * and the shared Errors list. Handlers added to MessageCenter.shared or the static
 * UnitController.OnUnitDead are removed in finally blocks so they do not outlive the test.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using NorviLor;
using SCBInput;
using SCBUI;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class UnitTests : TestWorld
{
    // ---- building blocks, as the unit prefabs hold them ----

    static UnitSpineAnimScriptObject Anim(string key, params (UnitOrientation o, string spine)[] values)
    {
        // Builds an in-memory animation asset whose Key is the action name a group looks up, with
        // one item per orientation naming the Spine animation; an orientation left out gets no
        // entry.
        var so = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        so.Key = key;
        foreach (var v in values) so.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = v.o, SpineAnimName = v.spine });
        return so;
    }

    /// <summary>
    /// Pairs an action group, named by its class name, with the weapon category that selects it and
    /// the animation assets that group may play.
    /// </summary>
    static UnitActionMgrItem Group(string className, string weaponCategory, params UnitSpineAnimScriptObject[] anims)
    {
        return new UnitActionMgrItem { ActionGroupClassName = className, WeapoonCategoryName = weaponCategory, ListAnims = new List<UnitSpineAnimScriptObject>(anims) };
    }

    /// A unit root: Rigidbody2D, circle collider, UnitController, and (with groups) UnitActionMgr over a skeleton child.
    static UnitController Unit(string name, string layer, int hp, params UnitActionMgrItem[] groups)
    {
        // The object stays inactive until HP and the action groups are set, so the components wake
        // on a complete unit.
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        // Without groups the unit gets no UnitActionMgr or skeleton, which suits tests that look
        // only at HP, damage or properties.
        if (groups.Length > 0)
        {
            var skeleton = Child(go, "skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
            var mgr = go.AddComponent<UnitActionMgr>();
            mgr.SpineAnim = skeleton;
            mgr.AllActionCategories.AddRange(groups);
        }
        return uc;
    }

    /// <summary>
    /// Sets up what input-driven components look for: the registered scenes, an InputMgrHelper
    /// object and a camera tagged MainCamera.
    /// </summary>
    static void Input()
    {
        Scenes.Register();
        new GameObject("InputMgrHelper").AddComponent<InputMgrHelper>();
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
    }

    /// <summary>
    /// The tree turns the stick into an orientation, plays that orientation's "run" entry and moves
    /// for 0.1 s; RestartWhenComplete reruns the sequence, so the unit keeps steering for as long
    /// as the test runs.
    /// </summary>
    [Fact]
    public void PlayerMovesAndTurnsWithInputAndPlaysTheGroupsAnimation()
    {
        Input();
        var run = Anim("run", (UnitOrientation.RIGHT, "run_side"), (UnitOrientation.LEFT, "run_side"), (UnitOrientation.UP, "run_back"), (UnitOrientation.DOWN, "run_front"));
        var player = Unit("Player", "PlayerUnit", 100, Group("PlayerDefaultActionGroup", "Default", run));
        var bt = player.gameObject.AddComponent<BehaviorTree>();
        var seq = new Sequence();
        // The second argument is the child index, so the orientation is updated before the
        // animation is picked and before the move reads it.
        seq.AddChild(new BDUpdatePlayerOrientation(), 0);
        seq.AddChild(new BDPlaySpineAnimationOrientation { AnimName = "run", Loop = true }, 1);
        seq.AddChild(new BDUnitMove { Speed = 2f, Duration = 0.1f, UpdateDirectionOnStart = true }, 2);
        bt.GetBehaviorSource().RootTask = seq;
        bt.RestartWhenComplete = true;
        player.gameObject.SetActive(true);

        // At speed 2 for 0.5 s the unit can cover at most 1 unit, so x > 0.5 leaves margin for the
        // steps spent starting the tree.
        Pad.SetAxis("Horizontal", 1f);
        Engine.Run(0.5f);
        var skeleton = player.ActionMgr.SpineAnim;
        Assert.Equal(UnitOrientation.RIGHT, player.Orientation);
        Assert.True(player.transform.position.x > 0.5f, "x=" + player.transform.position.x);
        Assert.Equal("run_side", skeleton.AnimationName);
        Assert.True(skeleton.loop);

        // Switching to the vertical axis must turn the unit UP and pick "run_back", while x stays
        // where it was to two decimals, so no sideways drift carries over.
        Pad.SetAxis("Horizontal", 0f);
        Pad.SetAxis("vertical", 1f);
        float x = player.transform.position.x;
        Engine.Run(0.5f);
        Assert.Equal(UnitOrientation.UP, player.Orientation);
        Assert.Equal("run_back", skeleton.AnimationName);
        Assert.True(player.transform.position.y > 0.5f);
        Assert.Equal(x, player.transform.position.x, 2);
        Assert.Empty(Errors);
    }

    /// The player's sword: the weapon object (inactive in the weapon bar) and the offence trigger its attack enables.
    static (WeaponBase weapon, Collider2D offence) Sword(UnitController player, int damage)
    {
        // Activating the weapon only around AddWeapon lets its components wake before the weapon
        // bar takes it; it then goes back to being inactive.
        var w = new GameObject("Weapon_Sword");
        w.SetActive(false);
        var sword = w.AddComponent<WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        sword.DamageMin = sword.DamageMax = damage;
        w.SetActive(true);
        player.Weapons.AddWeapon(sword);
        w.SetActive(false);
        // The offence box starts disabled; the tests enable it to open an attack window and
        // disable it to close one.
        var atk = Child(player.gameObject, "atk");
        atk.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        var box = atk.AddComponent<BoxCollider2D>();
        atk.AddComponent<PlayerDamageNotify>();
        box.isTrigger = true;
        box.size = new Vector2(1f, 1f);
        box.enabled = false;
        return (sword, box);
    }

    /// <summary>
    /// The enemy has no action groups; its "hit" child on the defence layer carries the trigger and
    /// UnitHit that the player's offence box must overlap.
    /// </summary>
    static UnitController Enemy(string name, int hp, Vector3 at)
    {
        var enemy = Unit(name, "EnemyUnit", hp);
        enemy.transform.position = at;
        var hit = Child(enemy.gameObject, "hit");
        hit.layer = LayerMask.NameToLayer("EnemyUnitDefence");
        hit.AddComponent<CircleCollider2D>().isTrigger = true;
        hit.AddComponent<UnitHit>();
        return enemy;
    }

    /// <summary>
    /// Registers an inactive object under a Resources path, named after the last path segment, for
    /// example "Blood" for "VisualEffect/Blood".
    /// </summary>
    static GameObject Prefab(string path, params System.Type[] components)
    {
        var go = new GameObject(System.IO.Path.GetFileName(path));
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        Resources.Register(path, go);
        return go;
    }

    [Fact]
    public void SwordHitTakesHpThroughTheDamageFormulaAndKillsTheEnemyWithDrops()
    {
        // Registered up front so the loads of these paths during hits and death find an object.
        Prefab("VisualEffect/Blood");
        Prefab("VisualEffect/BloodFirstTime");
        Prefab("VisualEffect/tong_qi_b", typeof(ParticleSystem));
        Prefab("Supply/Pickup_Supply_GoldCoin_Wallet", typeof(SupplyPickUp));
        var player = Unit("Player", "PlayerUnit", 100);
        player.gameObject.SetActive(true);
        var (sword, offence) = Sword(player, 30);
        // With 30 damage and IncreaseBaseDamage 0.5 the hit is 30 × 1.5 = 45, so the enemy's 60 HP
        // drops to 15.
        player.SetUnitProperty("IncreaseBaseDamage", 0.5f);
        // At x 0.3 the goblin lies inside the 1 × 1 offence box centred on the player.
        var enemy = Enemy("Goblin", 60, new Vector3(0.3f, 0f, 0f));
        var loot = Resources.MakeAsset(new GameObject("Pickup_Meat"));
        // Set returns the component it wrote, so the two calls chain; probability 1 makes the meat
        // drop expected.
        Set(Set(enemy.gameObject.AddComponent<ItemDrop>(), "prefab", loot), "probability", 1f);
        enemy.gameObject.SetActive(true);

        var beats = new List<UnitDamageParam>();
        var dead = new List<GameObject>();
        System.Action<object, object> onBeat = (w, l) => beats.Add((UnitDamageParam)w);
        System.Action<GameObject> onDead = go => dead.Add(go);
        MessageCenter.shared.Register("UnitABeatUnitB", onBeat);
        UnitController.OnUnitDead += onDead;
        try
        {
            // Three steps let physics report the overlap; a single beat shows that one open window
            // hurts once, not once per step.
            offence.enabled = true;
            Engine.Step(3);
            Assert.Equal(15, enemy.CurrentHP);
            Assert.Single(beats);
            Assert.Equal(45, beats[0].Damage);
            Assert.Equal(player, beats[0].Source);
            Assert.True(enemy.Alive);

            // Closing and reopening the trigger starts a new overlap, which is what allows a
            // second hit: 15 − 45 leaves 0, not a negative HP.
            offence.enabled = false;
            Engine.Step(2);
            offence.enabled = true;
            Engine.Step(3);
        }
        finally
        {
            MessageCenter.shared.UnRegister("UnitABeatUnitB", onBeat);
            UnitController.OnUnitDead -= onDead;
        }
        Assert.Equal(0, enemy.CurrentHP);
        Assert.False(enemy.Alive);
        Assert.Equal(new[] { enemy.gameObject }, dead);
        Assert.Equal(2, beats.Count);
        // The test expects one wallet pickup holding 20 coins, plus a clone of the meat prefab
        // from ItemDrop.
        Assert.Single(Object.FindObjectsOfType<SupplyPickUp>(), p => p.GoldCoins == 20);
        Assert.NotNull(GameObject.Find("Pickup_Meat(Clone)"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// <summary>
    /// Holds the button for two steps so the press is seen, then releases and waits twelve steps so
    /// what it started can settle before the next press.
    /// </summary>
    static void Press(string button)
    {
        Pad.SetButton(button, true);
        Engine.Step(2);
        Pad.SetButton(button, false);
        Engine.Step(12);
    }

    /// <summary>
    /// Places an inactive trigger object carrying T at a position; the caller sets T's fields and
    /// then activates it.
    /// </summary>
    static T Ground<T>(string name, Vector3 at) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var c = go.AddComponent<T>();
        return c;
    }

    /// A UI panel prefab as the game's Resources hold it: each Text/Image/GameObject field of T points at a child.
    static void Panel<T>(string path) where T : Component
    {
        var go = new GameObject(System.IO.Path.GetFileName(path), typeof(RectTransform));
        go.SetActive(false);
        var panel = go.AddComponent<T>();
        // Only public instance fields are filled: a GameObject field gets a child named after the
        // field, a field typed as a Graphic subclass gets a child with that component, and other
        // fields keep their defaults.
        foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(panel, Child(go, f.Name, typeof(RectTransform)));
            else if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(f.FieldType)) f.SetValue(panel, Child(go, f.Name, typeof(RectTransform), f.FieldType).GetComponent(f.FieldType));
        }
        Resources.Register(path, go);
    }

    /// The tooltips the pickups show, the world canvas they hang under, and a save that has seen the tutorials.
    static void PickupUi()
    {
        Panel<UIPanelPropertiesToolTips>("UI/WeaponPanel/WeaponPanel");
        Panel<UIPanelItemTooltips>("UI/CommonItemDescription");
        Panel<CanvasGroup>("UI/Panel-ItemIconCoverFlow");
        new GameObject("WorldSpaceCanvas", typeof(Canvas)).AddComponent<WorldSpaceCanvas>();
        foreach (var key in new[] { "Tutorial2", "TutorialUseItem", "HammerBreakStone" }) PrefsUtil.CurSaveData.SetValue(key, 1);
    }

    [Fact]
    public void PlayerPicksUpAWeaponAndAnItemThenSwitchesAndConsumesThem()
    {
        Input();
        PickupUi();
        var cast = Resources.MakeAsset(new GameObject("Fx_Cast"));
        var player = Unit("Player", "PlayerUnit", 100,
            Group("PlayerSwordActionGroup", "SingleHandSword"), Group("PlayerTwoHandActionGroup", "TwoHandSword"));
        player.gameObject.tag = "Player";
        player.gameObject.AddComponent<WeaponSwitch>();
        player.gameObject.AddComponent<ItemSwitchAndConsume>();
        var pick = Child(player.gameObject, "ItemPick");
        pick.AddComponent<CircleCollider2D>().isTrigger = true;
        pick.AddComponent<ItemPick>();
        player.gameObject.SetActive(true);
        // The starting sword is added before anything is picked up, so it is the weapon that stays
        // current.
        var (sword, _) = Sword(player, 10);

        var great = Ground<WeaponTwoHandSword>("Weapon_GreatSword", new Vector3(0.3f, 0f, 0f));
        great.WeaponCategoryName = "TwoHandSword";
        great.gameObject.SetActive(true);
        var item = Ground<PickUpCastSkill>("Item_Cast", new Vector3(-0.3f, 0f, 0f));
        item.ID = "cast";
        item.PickupCount = 2;
        item.ItemPickUpPriority = 40;
        item.Prefab = cast;
        item.gameObject.SetActive(true);
        // A few steps let the triggers register both overlaps before the first press.
        Engine.Step(3);

        Press("Interact");
        // A picked-up weapon joins the bar after the one held and goes inactive, while the held
        // weapon stays current.
        Assert.Equal(new IWeapon[] { sword, great }, player.Weapons.AllWeapons());
        Assert.Same(sword, player.Weapons.CurWeapon());
        Assert.False(great.gameObject.activeSelf);
        Press("Interact");
        Assert.Same(item, player.Items.CurItem());
        Assert.False(item.gameObject.activeSelf);

        // Switching to the two-hand sword makes its category "TwoHandSword" select
        // PlayerTwoHandActionGroup from the groups given to Unit.
        Press("NextWeapon");
        Assert.Same(great, player.Weapons.CurWeapon());
        Assert.IsType<PlayerTwoHandActionGroup>(player.ActionMgr.ActiveActionCategory);

        // Consuming takes one of the two charges and starts a cooldown; after 0.2 s the item is
        // ready again and the cast effect has been spawned at the player's position.
        Pad.SetButton("Consume", true);
        Engine.Step(2);
        Pad.SetButton("Consume", false);
        Assert.Equal(1, item.Count);
        Assert.False(item.IsReady);
        Engine.Run(0.2f);
        Assert.True(item.IsReady);
        var fx = GameObject.Find("Fx_Cast(Clone)");
        Assert.NotNull(fx);
        Assert.Equal(player.transform.position, fx.transform.position);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void MultiPhaseHpBarsTellTheTreeAndMovementStopsAtWalls()
    {
        // HP 0 together with MultiHp {30, 20} gives HPMAX 50, split into a phase of 30 and then
        // one of 20.
        var boss = Unit("Boss", "EnemyUnit", 0);
        Set(boss, "MultiHp", new[] { 30, 20 });
        var bt = boss.gameObject.AddComponent<BehaviorTree>();
        var wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer("Obstacle");
        wall.transform.position = new Vector3(1f, 0f, 0f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 2f);
        boss.gameObject.SetActive(true);
        int phaseEvents = 0;
        var phases = new List<int>();
        bt.RegisterEvent("UnitChangePhase", () => phaseEvents++);
        boss.OnHpPhaseChanged += phases.Add;

        Assert.Equal(50, boss.HPMAX);
        // 10 damage leaves 40, which is 20 of the first phase's 30, so the ratio is 20/30.
        boss.UnderAttack(10);
        Assert.Equal(40, boss.CurrentHP);
        Assert.Equal(20f / 30f, boss.CurrentHpRatio, 3);
        // 25 damage would reach 15, but the hit stops at the phase boundary of 20; the phase
        // becomes 1, the tree gets one UnitChangePhase event and the ratio refills to 1.
        boss.UnderAttack(25);
        Assert.Equal(20, boss.CurrentHP);
        Assert.Equal(new[] { 1 }, phases);
        Assert.Equal(1, phaseEvents);
        Assert.Equal(1f, boss.CurrentHpRatio, 3);
        // In the last phase 30 damage takes 20 HP down to 0 and raises no further phase event.
        boss.UnderAttack(30);
        Assert.Equal(0, boss.CurrentHP);
        Assert.False(boss.Alive);
        Assert.Equal(0f, boss.CurrentHpRatio);   // past the last phase the bar reads his HP
        Assert.Equal(1, phaseEvents);
        // Once the unit is dead, writing CurrentHP has no effect and it reads 0 again.
        boss.CurrentHP = 20;
        Assert.Equal(0, boss.CurrentHP);

        var walker = Unit("Walker", "EnemyUnit", 10);
        walker.gameObject.SetActive(true);
        Engine.Step(2);
        // A base of 0.1 plus boosts of 0.25 and 0.5 sums to 0.85; removing the second boost by its
        // Id leaves 0.35.
        walker.SetUnitProperty("IncreaseMoveSpeed", 0.1f);
        walker.AddProperty("IncreaseMoveSpeed", UnitPropBoost.Create(walker, 0.25f, true));
        var second = UnitPropBoost.Create(walker, 0.5f, false);
        walker.AddProperty("IncreaseMoveSpeed", second);
        Assert.Equal(0.85f, walker.GetUnitProperty("IncreaseMoveSpeed"), 3);
        walker.RemoveProperty("IncreaseMoveSpeed", second.Id);
        Assert.Equal(0.35f, walker.GetUnitProperty("IncreaseMoveSpeed"), 3);

        // The orientation follows the sign of the move in x; the test expects x at 0.3 after the
        // first move, 0.25 after the longer one toward the wall, and −0.25 after moving back.
        walker.UnitMove(new Vector3(0.3f, 0f, 0f));
        Assert.Equal(UnitOrientation.RIGHT, walker.Orientation);
        Assert.Equal(0.3f, walker.transform.position.x, 3);
        walker.UnitMove(new Vector3(0.5f, 0f, 0f));
        Assert.Equal(0.25f, walker.transform.position.x, 3);
        walker.UnitMove(new Vector3(-0.5f, 0f, 0f));
        Assert.Equal(UnitOrientation.LEFT, walker.Orientation);
        Assert.Equal(-0.25f, walker.transform.position.x, 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AttackComboPlaysTheOrientedAnimationAtAttackSpeedUntilItCompletes()
    {
        // attack1 has side animations only, while attack2 has RIGHT and UP, so facing UP picks
        // "atk2_back".
        var side = new[] { (UnitOrientation.RIGHT, "atk1_side"), (UnitOrientation.LEFT, "atk1_side") };
        var player = Unit("Player", "PlayerUnit", 100, Group("PlayerSwordActionGroup", "SingleHandSword",
            Anim("attack1", side), Anim("attack2", (UnitOrientation.RIGHT, "atk2_side"), (UnitOrientation.UP, "atk2_back"))));
        player.gameObject.SetActive(true);
        var indices = new List<object>();
        System.Action<object, object> onIndex = (w, l) => indices.Add(w);
        MessageCenter.shared.Register("PLAYER_ATTACK_INDEX", onIndex);
        try
        {
            var skeleton = player.ActionMgr.SpineAnim;
            var group = player.ActionMgr.ActiveActionCategory;
            Assert.IsType<PlayerSwordActionGroup>(group);
            // IncreaseAttackSpeed 1 doubles the skeleton's time scale to 2; the action's index, 2
            // for attack2, is stored as a unit property and broadcast as PLAYER_ATTACK_INDEX.
            player.SetUnitProperty("IncreaseAttackSpeed", 1f);
            player.Orientation = UnitOrientation.UP;
            // A key with no animation asset in the active group is refused and returns false.
            Assert.False(player.DoAction("attack9", false));
            Assert.True(player.DoAction("attack2", false));
            Assert.Equal("atk2_back", skeleton.AnimationName);
            Assert.Equal(2f, skeleton.timeScale);
            Assert.Equal(2f, player.GetUnitProperty("PLAYER_ATTACK_INDEX"));
            Assert.False(group.IsComplete);
            Assert.Equal("attack2", group.CurAction);
            // At double speed the attack is not yet done after 0.3 s but is after 0.6 s, after
            // which the group's CurAction reads empty.
            Engine.Run(0.3f);
            Assert.False(player.LastActionComplete);
            Engine.Run(0.3f);
            Assert.True(player.LastActionComplete);
            Assert.Equal("", group.CurAction);

            // With attack speed back at 0 the time scale is 1, and the listener has seen index 2
            // first and 1 last.
            player.Orientation = UnitOrientation.LEFT;
            player.SetUnitProperty("IncreaseAttackSpeed", 0f);
            Assert.True(player.DoAction("attack1", false));
            Assert.Equal("atk1_side", skeleton.AnimationName);
            Assert.Equal(1f, skeleton.timeScale);
            Assert.Equal(1f, player.GetUnitProperty("PLAYER_ATTACK_INDEX"));
            Assert.Equal(2, indices[0]);
            Assert.Equal(1, indices[indices.Count - 1]);
        }
        finally
        {
            MessageCenter.shared.UnRegister("PLAYER_ATTACK_INDEX", onIndex);
        }
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
