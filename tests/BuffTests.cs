/*
 * Tests the buff system in a simulated Unity world provided by TestWorld. Each test builds
 * GameObjects while they are inactive, sets up their components, activates them, and then advances
 * time with Engine.Step or Engine.Run before checking HP, buff counts and side effects. The
 * constructor subscribes to the "UnitABeatUnitB" message, so every damage event is collected in
 * _beats, and tests use that list to check per-tick damage amounts and buff types. The helpers
 * Unit, Dot, Hazard and Sword build units, periodic-damage handlers, trigger hazards and enchanted
 * weapons. Tests that change shared singletons or add message handlers restore them in finally
 * blocks, and every test checks that Errors stayed empty.
 */
using System;
using System.Collections.Generic;
using Mivador;
using NorviLor;
using ProceduralDungeon;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BuffEnum = SeldaVan.BuffMgr.BuffEnum;

public class BuffTests : TestWorld, IDisposable
{
    /// <summary>
    /// Damage events received since this instance was created. xUnit creates a new class instance
    /// for each test, so the list only holds that test's hits.
    /// </summary>
    readonly List<UnitDamageParam> _beats = new List<UnitDamageParam>();
    /// <summary>
    /// The handler is kept in a field so that Dispose can unregister the same delegate instance it
    /// registered.
    /// </summary>
    readonly Action<object, object> _onBeat;

    public BuffTests()
    {
        // Only payloads of type UnitDamageParam are recorded; any other payload on this message is
        // ignored.
        _onBeat = (w, l) => { if (w is UnitDamageParam p) _beats.Add(p); };
        MessageCenter.shared.Register("UnitABeatUnitB", _onBeat);
    }

    public new void Dispose()
    {
        // The subscription is removed before the base world is torn down, so a later test's damage
        // is not added to this instance's list.
        MessageCenter.shared.UnRegister("UnitABeatUnitB", _onBeat);
        base.Dispose();
    }

    /// <summary>The buff icons BuffMgr loads from Resources "VisualEffect/Buff/(Type)".</summary>
    static void RegisterIcons()
    {
        // Bleed, Ice and Stun icons are registered as Spine skeletons, while Fire and Poison icons
        // are registered as particle systems.
        foreach (var name in new[] { "Bleed", "Ice", "Stun" })
            Resources.Register("VisualEffect/Buff/" + name, Prefab(name, typeof(SkeletonAnimation)));
        foreach (var name in new[] { "Fire", "Poison" })
            Resources.Register("VisualEffect/Buff/" + name, Prefab(name, typeof(ParticleSystem)));
    }

    /// <summary>A unit as its prefab holds it: UnitController with HP, a Spine body under an action manager.</summary>
    static UnitController Unit(string name, string layer, int hp, bool spine = true, string actionGroup = null)
    {
        var go = new GameObject(name);
        // While the object is inactive, adding components does not run their Awake or OnEnable.
        // UnitController therefore starts on SetActive(true) with HP, the body and the hit child
        // already in place.
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        if (spine)
        {
            var body = Child(go, "body");
            body.AddComponent<MeshRenderer>();
            body.AddComponent<SkeletonAnimation>();
            var actions = go.AddComponent<UnitActionMgr>();
            // Adding an action category is optional; the test for equip boosts passes
            // "PlayerDefaultActionGroup" here.
            if (actionGroup != null) actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = actionGroup, WeapoonCategoryName = "SingleHandSword" });
        }
        // The kinematic Rigidbody2D lets the trigger colliders of hazards and bullets register
        // contacts with the unit without physics moving it.
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        // The child named "hit" carries the collider and UnitHit that hazards and bullets detect.
        // It takes the parent's layer so that layer-based filtering treats it as the unit.
        var hit = Child(go, "hit");
        hit.layer = go.layer;
        hit.AddComponent<BoxCollider2D>();
        hit.AddComponent<UnitHit>();
        go.SetActive(true);
        return uc;
    }

    static BuffPeriodicDamage_Handler Dot(BuffEnum type, float damage, float interval, float duration)
    {
        // Builds a periodic-damage handler. For example, Dot(FIRE, 5, 1, 3) deals 5 per tick,
        // ticks every second and lasts 3 seconds.
        return new BuffPeriodicDamage_Handler { BuffType = type, Damage = damage, DamageInterval = interval, Duration = duration };
    }

    [Fact]
    public void BuffMgrTicksStacksFreezesAndClearsTheUnitsStatuses()
    {
        RegisterIcons();
        var canvas = new GameObject("WorldSpaceCanvas");
        canvas.SetActive(false);
        // The HP bar prefab needs an Image assigned to its "Percent" field, because the test later
        // reads fillAmount from it.
        var hpBar = Prefab("UnitHP", typeof(RectTransform), typeof(UIUnitHP));
        Set(hpBar.GetComponent<UIUnitHP>(), "Percent", Child(hpBar, "fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(canvas.AddComponent<WorldSpaceCanvas>(), "uiPrefabs", new[] { hpBar });
        canvas.SetActive(true);
        new GameObject("player", typeof(CameraFollower));

        var enemy = Unit("Enemy", "EnemyUnit", 100);
        var monitor = Child(enemy.gameObject, "monitor", typeof(BuffMonitor));
        // One step lets the unit's components initialise, after which TheBuffMgr and
        // ActionMgr.SpineAnim are available.
        Engine.Step();
        var mgr = enemy.TheBuffMgr;
        var spine = enemy.ActionMgr.SpineAnim;
        var added = new List<BuffEnum>();
        var removed = new List<BuffEnum>();
        mgr.OnBuffAdded += added.Add;
        mgr.OnBuffRemoved += removed.Add;
        Assert.False(mgr.GameobjectUIHP.activeSelf);

        // fire: 5 HP a second for 3 seconds, then it is gone
        mgr.AddBuff(Dot(BuffEnum.FIRE, 5, 1, 3));
        Assert.Equal(1, mgr.HasBuffType(BuffEnum.FIRE));
        // At 3.5 s three ticks have run: 100 − 3 × 5 = 85 HP, with three beats, all of type FIRE.
        Engine.Run(3.5f);
        Assert.Equal(85, enemy.CurrentHP);
        Assert.Equal(3, _beats.Count);
        Assert.All(_beats, b => Assert.Equal(BuffEnum.FIRE, b.Buff));
        Assert.Equal(0, mgr.HasBuffType(BuffEnum.FIRE));
        Assert.Equal(new[] { BuffEnum.FIRE }, removed);
        Assert.True(mgr.GameobjectUIHP.activeSelf);
        // The bar's fill tracks the HP ratio: 85 / 100 gives 0.85.
        Assert.Equal(0.85f, mgr.GameobjectUIHP.GetComponent<UIUnitHP>().Percent.fillAmount, 3);

        // cold slows the skeleton by a third a stack; ice stops it and hides the monitor
        mgr.AddBuff(Dot(BuffEnum.COLD, 0, 1, 10));
        // With one COLD stack the skeleton's timeScale is 1 − 1/3 = 2/3.
        Assert.Equal(2f / 3f, spine.timeScale, 3);
        mgr.AddBuff(Dot(BuffEnum.ICE, 0, 1, 1));
        Assert.Equal(0f, spine.timeScale);
        Assert.False(monitor.activeSelf);
        // ICE lasts 1 s, so after 1.2 s it has ended and the remaining COLD stack sets timeScale
        // back to 2/3.
        Engine.Run(1.2f);
        Assert.Equal(2f / 3f, spine.timeScale, 3);

        // immune statuses are refused
        mgr.Immune.Add(BuffEnum.POISON);
        mgr.AddBuff(Dot(BuffEnum.POISON, 5, 1, 3));
        Assert.Equal(0, mgr.HasBuffType(BuffEnum.POISON));
        // POISON does not appear in the added list, so a refused immune buff also does not raise
        // OnBuffAdded.
        Assert.Equal(new[] { BuffEnum.FIRE, BuffEnum.COLD, BuffEnum.ICE }, added);

        // death clears every status
        enemy.CurrentHP = 0;
        // A single step after HP reaches zero removes every buff and restores the skeleton's
        // timeScale to 1.
        Engine.Step();
        Assert.Equal(0, mgr.BuffCount());
        Assert.Equal(1f, spine.timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void DamageOverTimeTakesFlatFractionalAndHpShareDamageWithCaps()
    {
        RegisterIcons();
        // This unit has 203 HP, so the percentage-based cases later in the test produce the
        // specific expected numbers.
        var enemy = Unit("Enemy", "EnemyUnit", 203, spine: false);
        var mgr = enemy.TheBuffMgr;

        // flat damage below 1 a tick adds up: 1.5 a second for 2 s takes 1 then 2
        mgr.AddBuff(Dot(BuffEnum.FIRE, 1.5f, 1, 2));
        Engine.Run(2.2f);
        // The fractional part carries between ticks: 1.5 gives 1 (remainder 0.5), then 0.5 + 1.5
        // gives 2, so 203 − 3 = 200.
        Assert.Equal(200, enemy.CurrentHP);

        // bleed by share of current HP
        var bleed = Dot(BuffEnum.BLEED, 0, 1, 2);
        bleed.DamagePercent = 0.5f;
        mgr.AddBuff(bleed);
        Engine.Run(2.2f);
        // Bleed takes half of current HP at each tick: 200 loses 100, then 100 loses 50, leaving
        // 50.
        Assert.Equal(50, enemy.CurrentHP);

        // poison by share of max HP, capped a hit, rolled from the weapon's data; a second stack is refused
        var weapon = new GameObject("weapon");
        weapon.SetActive(false);
        var poison = weapon.AddComponent<BuffPeriodicDamagePoisonByHP>();
        poison.DamageMin = poison.DamageMax = 0.1f;
        poison.DamageLimitPerHit = 3;
        poison.DurationMin = poison.DurationMax = 2;
        // The buff's data component is activated before use so that its Buff is built from these
        // min and max values.
        weapon.SetActive(true);
        WeaponBase.ApplyBuffOnTarget(poison.Buff, enemy, b => { }, false);
        // A second application while the first is still active is refused, and the count stays at
        // 1.
        WeaponBase.ApplyBuffOnTarget(poison.Buff, enemy, b => { }, false);
        Assert.Equal(1, mgr.HasBuffType(BuffEnum.POISON));
        Engine.Run(2.2f);
        // 10 % of max HP (203) is about 20, which is capped at 3 per hit. Two ticks take 50 down
        // to 44.
        Assert.Equal(44, enemy.CurrentHP);

        // by max HP with a limit, as the ice enchant adds it
        mgr.AddBuff(new BuffPeriodicDamageByHPWithLimit_Handler { Duration = 1, DamageInterval = 1, DamagePercent = 0.05f, DamageLimitPerHit = 20, BuffType = BuffEnum.COLD });
        Engine.Run(1.2f);
        // The single tick is expected to deal 11, below the 20 cap, which takes 44 down to 33.
        Assert.Equal(33, enemy.CurrentHP);

        // The collected beats record each tick in order across all four buffs, which confirms the
        // per-hit amounts traced above.
        Assert.Equal(new[] { 1, 2, 100, 50, 3, 3, 11 }, _beats.ConvertAll(b => b.Damage));
        Assert.Equal(new[] { BuffEnum.FIRE, BuffEnum.FIRE, BuffEnum.BLEED, BuffEnum.BLEED, BuffEnum.POISON, BuffEnum.POISON, BuffEnum.COLD }, _beats.ConvertAll(b => b.Buff));
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Builds a trigger circle with an applier of type T that deals 8 per second for 2 seconds. The
    /// object stays inactive until the fields are set, so the applier starts with them.
    /// </summary>
    static GameObject Hazard<T>(string name, BuffEnum type, Vector3 position, float radius) where T : Utility_BuffBase
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        var c = go.AddComponent<CircleCollider2D>();
        c.isTrigger = true;
        c.radius = radius;
        var applier = go.AddComponent<T>();
        applier.BuffType = type;
        applier.DamagePerSecond = 8;
        applier.Duration = 2;
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void HazardsPutTheirStatusOnUnitsInsideForTheirFirstFrames()
    {
        RegisterIcons();
        var enemy = Unit("Enemy", "EnemyUnit", 100, spine: false);
        var player = Unit("Player", "PlayerUnit", 100, spine: false);
        player.transform.position = new Vector3(1f, 0f, 0f);
        var pool = Hazard<Utility_BuffBase>("poison pool", BuffEnum.POISON, Vector3.zero, 2f);
        // After six frames both units inside the radius have POISON: the enemy at the centre and
        // the player 1 unit away, within radius 2. The pool's collider has been switched off by
        // then.
        Engine.Step(6);
        Assert.Equal(1, enemy.TheBuffMgr.HasBuffType(BuffEnum.POISON));
        Assert.Equal(1, player.TheBuffMgr.HasBuffType(BuffEnum.POISON));
        Assert.False(pool.GetComponent<Collider2D>().enabled);

        // enemies lose 8 a second, the player 3 % of its HP
        Engine.Run(1f);
        // The same hazard deals a flat 8 per second to the enemy, but 3 % of HP to the player: 100
        // becomes 97.
        Assert.Equal(92, enemy.CurrentHP);
        Assert.Equal(97, player.CurrentHP);

        // a unit coming in later is spared: the collider is off
        var late = Unit("Late", "EnemyUnit", 100, spine: false);
        Engine.Step(3);
        // Because the collider is already disabled, a unit created inside the pool after those
        // frames receives no buff.
        Assert.Equal(0, late.TheBuffMgr.BuffCount());

        // an ice bullet chills twice, then freezes
        var bullet = new GameObject("ice bullet").AddComponent<BuffIceBullet>().gameObject;
        var hit = late.GetComponentInChildren<UnitHit>().GetComponent<Collider2D>();
        // The bullet's trigger callback is invoked directly three times with the late unit's hit
        // collider.
        for (int i = 0; i < 3; i++) Engine.SendToScripts(bullet, "OnTriggerEnter2D", hit);
        // Straight after the three hits no COLD stack remains; one step later the unit carries
        // ICE.
        Assert.Equal(0, late.TheBuffMgr.HasBuffType(BuffEnum.COLD));
        Engine.Step();
        Assert.Equal(1, late.TheBuffMgr.HasBuffType(BuffEnum.ICE));
        Assert.Empty(Errors);
    }

    [Fact]
    public void HammerBlastFreezesWaterAndAFireBlastMeltsIt()
    {
        var water = new GameObject("water");
        water.SetActive(false);
        var body = Child(water, "surface");
        // The water is detected through the "Water" tag and NormalLayer on its child collider, a 2
        // × 2 box that the blasts at x = 0.5 overlap.
        body.tag = "Water";
        body.layer = ProgrammableObstacleWater.NormalLayer;
        body.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        water.AddComponent<ProgrammableObstacleWater>();
        water.SetActive(true);
        var melted = new List<object>();
        Action<object, object> onMelt = (w, l) => melted.Add(w);
        // The melt handler is unregistered in finally, so that a failing assert does not leave it
        // subscribed for other tests.
        MessageCenter.shared.Register("IceMelt", onMelt);
        try
        {
            Hazard<Utility_BuffHammerHorror>("ice blast", BuffEnum.ICE, new Vector3(0.5f, 0f, 0f), 1f);
            Engine.Run(1.5f);
            Assert.True(water.GetComponent<ProgrammableObstacleWater>().Frozen);

            Hazard<Utility_BuffHammerHorror>("fire blast", BuffEnum.FIRE, new Vector3(0.5f, 0f, 0f), 1f);
            Engine.Step();
            // Exactly one IceMelt message follows the fire blast, and the water reports not frozen
            // after a further second.
            Assert.Single(melted);
            Engine.Run(1f);
            Assert.False(water.GetComponent<ProgrammableObstacleWater>().Frozen);
            Assert.Empty(Errors);
        }
        finally { MessageCenter.shared.UnRegister("IceMelt", onMelt); }
    }

    /// <summary>A sword prefab with its enchant data components, picked up by the player.</summary>
    static WeaponBase Sword(UnitController player, int damage, Action<GameObject> enchant)
    {
        var w = new GameObject("Weapon_Sword");
        w.SetActive(false);
        // The enchant callback adds data components before the sword component exists, so they are
        // already on the object when the sword activates.
        enchant(w);
        var sword = w.AddComponent<WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        sword.DamageMin = sword.DamageMax = damage;
        w.SetActive(true);
        player.Weapons.AddWeapon(sword);
        // The weapon object is deactivated again after being handed to the player's Weapons.
        w.SetActive(false);
        return sword;
    }

    [Fact]
    public void WeaponEnchantsChangeTheHitsDamageAndPutStatusesOnTheTarget()
    {
        RegisterIcons();
        var player = Unit("Player", "PlayerUnit", 100, spine: false);
        var enemy = Unit("Enemy", "EnemyUnit", 100, spine: false);
        var sword = Sword(player, 10, w =>
        {
            var extra = w.AddComponent<BuffExtraDamage>();
            extra.RandomExtraDamageMin = extra.RandomExtraDamageMax = 0.5f;
            w.AddComponent<BuffHammerPunish>();
            w.AddComponent<BuffHammerBreaker>();
            var bleed = w.AddComponent<BuffBleedSpecial>();
            bleed.BuffIndex = 1;
            bleed.BuffBleedSpecialDamage = 0.5f;
        });
        // Each of the four enchant components becomes an entry in WeaponBuffs.
        Assert.Equal(4, sword.WeaponBuffs.Count);
        Engine.Step();

        // target above half HP: x2 (punish), +50 % of that (extra damage), and stunned
        sword.OnHitTarget(enemy, null);
        // Against 100 HP, which is above half, the 10 base damage is doubled by punish to 20, and
        // extra damage adds 50 % of that, for 30.
        Assert.Equal(70, enemy.CurrentHP);
        Assert.Equal(30, _beats[0].Damage);
        Assert.Equal(1, enemy.TheBuffMgr.HasBuffType(BuffEnum.STUN));

        // below half: base plus extra only, no new stun; a bleeding target heals the wielder by half his missing HP
        enemy.CurrentHP = 40;
        enemy.TheBuffMgr.RemoveBuff(BuffEnum.STUN);
        enemy.TheBuffMgr.AddBuff(Dot(BuffEnum.BLEED, 0, 1, 5));
        player.CurrentHP = 60;
        sword.OnHitTarget(enemy, null);
        // At 40 HP, below half, only the extra damage applies: 10 + 5 = 15, which takes 40 to 25.
        Assert.Equal(25, enemy.CurrentHP);
        Assert.Equal(0, enemy.TheBuffMgr.HasBuffType(BuffEnum.STUN));
        // The wielder is missing 40 HP; half of that heals him from 60 to 80.
        Assert.Equal(80, player.CurrentHP);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EquipBoostsLastWhileTheWeaponIsHeldAndAKillGivesATimedDamageBoost()
    {
        RegisterIcons();
        Resources.Register("Tutorials", Prefab("Tutorials", typeof(PlayerIntroduction)));
        // This unit has the Spine body and "PlayerDefaultActionGroup", because picking up the
        // weapon goes through the player's action manager.
        var player = Unit("Player", "PlayerUnit", 100, true, "PlayerDefaultActionGroup");
        var w = new GameObject("Weapon_Sword");
        w.SetActive(false);
        Child(w, "icon").AddComponent<SpriteRenderer>();
        w.AddComponent<BuffIncreaseBaseDamage>().RandomDamageIncMin = 0.5f;
        w.GetComponent<BuffIncreaseBaseDamage>().RandomDamageIncMax = 0.5f;
        w.AddComponent<BuffIncreaseHP>();
        var zealot = w.AddComponent<BuffHandSwordZealot>();
        zealot.DurationMin = zealot.DurationMax = 2f;
        var sword = w.AddComponent<WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        sword.DamageMin = sword.DamageMax = 10;
        w.SetActive(true);
        Engine.Step();

        // picked up: one more HP cell (20) and +50 % base damage while held
        sword.TriggerUnitController = player;
        // Picking up the weapon applies the equip boosts: HPMAX goes to 120 and base damage goes
        // from 10 to 15.
        sword.OnPickUp();
        Assert.Equal(120, player.HPMAX);
        var first = Unit("Enemy1", "EnemyUnit", 15, spine: false);
        var second = Unit("Enemy2", "EnemyUnit", 100, spine: false);
        sword.OnHitTarget(first, null);
        // The boosted 15 damage exactly kills the 15-HP enemy, which triggers the zealot boost.
        Assert.False(first.Alive);

        // the kill adds 10 % for 2 seconds
        sword.OnHitTarget(second, null);
        // With the timed boost active, the hit takes 16 instead of 15: 100 → 84.
        Assert.Equal(84, second.CurrentHP);
        Engine.Run(2.2f);
        sword.OnHitTarget(second, null);
        // After 2.2 s the 2-second boost has lapsed, so the hit takes 15 again: 84 → 69.
        Assert.Equal(69, second.CurrentHP);

        sword.OnDropOff();
        // Dropping the weapon removes the HP boost and returns HPMAX to 100.
        Assert.Equal(100, player.HPMAX);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EnchantValuesAndDescriptionsComeFromTheDatabase()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        new GameObject("BuffDbConfig").AddComponent<BuffDbConfig>();
        var provider = new GameObject("WeaponDataProvider");
        provider.SetActive(false);
        var data = Child(provider, "ExtraDamage").AddComponent<BuffExtraDamage>();
        data.Grade = WeaponGradeEnum.BLUE;
        var component = provider.AddComponent<WeaponDataProvider>();
        provider.SetActive(true);
        Engine.Step(3);
        Assert.True(WeaponDataProviderMgr.shared.BuffConfigured);
        // Unity's overloaded == reports the destroyed WeaponDataProvider component as null once
        // configuration has run.
        Assert.True(component == null);
        Assert.Equal(0.2f, data.RandomExtraDamageMin);
        Assert.Equal(0.2f, data.RandomExtraDamageMax);

        // a blue "extra damage" enchant rolled for a weapon takes the configured 20 %; a green one keeps the component's defaults
        var blue = WeaponPropertiesActivator.shared.CreateBuff(new BuffExtraDamage_Handler(), WeaponGradeEnum.BLUE);
        Assert.Equal(20f, blue.CalDamage(null, null, 100f), 3);
        LocalizeUtil.ChangeSuffix("en");
        // The description is checked with the "en" suffix; the suffix is then set back to "cn".
        Assert.Equal("Deals 20% extra damage", blue.Description);
        LocalizeUtil.ChangeSuffix("cn");
        var green = WeaponPropertiesActivator.shared.CreateBuff(new BuffExtraDamage_Handler(), WeaponGradeEnum.GREEN);
        var extra = green.CalDamage(null, null, 100f);
        // The green roll keeps the component's own range, so only bounds are checked, not an exact
        // value.
        Assert.InRange(extra, 30f, 100f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LootRollsAWeaponFromTheGroupWithDamageFromTheDatabaseAndPricesByGrade()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        var sword = new GameObject("SingleSword01");
        sword.SetActive(false);
        Child(sword, "icon").AddComponent<SpriteRenderer>();
        var wb = sword.AddComponent<WeaponSingleHandSword>();
        wb.WeaponDisplayNameID = "SingleSword01";
        wb.DamageMin = wb.DamageMax = 1;
        // The prefab's damage of 1 is later replaced by database values, which is why the loot
        // shows 8 to 12.
        Resources.MakeAsset(sword);
        var group = new WeaponDataProvider.DataProviderGroup { key = "Weapon" };
        group.Items.Add(new WeaponDataProvider.DataProviderItem { priority = 1, ListPrefabs = { sword } });
        var provider = new GameObject("WeaponDataProvider");
        provider.SetActive(false);
        provider.AddComponent<WeaponDataProvider>().ListGroup.Add(group);
        var prices = provider.AddComponent<WeaponPrice>();
        // PricePerGrade is a non-public nested type, so the price table is built and assigned
        // through reflection.
        var perGrade = typeof(WeaponPrice).GetNestedType("PricePerGrade", System.Reflection.BindingFlags.NonPublic);
        var blue = Activator.CreateInstance(perGrade);
        perGrade.GetField("Grade").SetValue(blue, WeaponGradeEnum.BLUE);
        perGrade.GetField("Price").SetValue(blue, 100);
        var config = Array.CreateInstance(perGrade, 1);
        config.SetValue(blue, 0);
        Set(prices, "config", config);
        provider.SetActive(true);

        // the level being played says: blue weapons of level 2
        var layout = ScriptableObject.CreateInstance<LayoutConfig>();
        layout.MinWeaponLevel = layout.MaxWeaponLevel = 2;
        layout.WeaponGradeConfigs = new[] { new WeaponGradeProbability { Grade = WeaponGradeEnum.BLUE, Probability = 1f } };
        layout.Initialize();
        var configProperty = typeof(LayoutMgr).GetProperty("Config");
        // LayoutMgr.Config is static and shared, so it is set through reflection here and cleared
        // in finally.
        configProperty.SetValue(null, layout);
        try
        {
            Engine.Step();
            var loot = WeaponDataProviderMgr.shared.GenerateGameObject("Weapon");
            var weapon = loot.GetComponent<WeaponBase>();
            // The loot is a new instance rather than the registered prefab.
            Assert.NotSame(sword, loot);
            Assert.Equal(WeaponGradeEnum.BLUE, weapon.WeaponGrade);
            Assert.Equal(2, weapon.WeaponLevel);
            Assert.Equal(8, weapon.DamageMin);
            Assert.Equal(12, weapon.DamageMax);
            // Asking for a key with no group returns null.
            Assert.Null(WeaponDataProviderMgr.shared.GenerateGameObject("Drug"));

            WeaponDataProviderMgr.shared.PriceMultiplier = 1.5f;
            // GetPrice applies the multiplier (100 × 1.5 = 150), while GetDefaultPrice does not. A
            // grade with no configured entry gives 0.
            Assert.Equal(150, WeaponDataProviderMgr.shared.GetPrice(WeaponGradeEnum.BLUE));
            Assert.Equal(100, WeaponDataProviderMgr.shared.GetDefaultPrice(WeaponGradeEnum.BLUE));
            Assert.Equal(0, WeaponDataProviderMgr.shared.GetPrice(WeaponGradeEnum.RED));
            Assert.Empty(Errors);
        }
        finally
        {
            configProperty.SetValue(null, null);
            // PriceMultiplier is on a shared singleton, so it is reset to 1 here for the tests
            // that follow.
            WeaponDataProviderMgr.shared.PriceMultiplier = 1f;
        }
    }

    [Fact]
    public void ScriptedBuffsRunTheirDelegatesAndShareOneRefCountedEffect()
    {
        Resources.Register("BuffVisualEffect/Haste", Prefab("Haste", typeof(ParticleSystem)));
        var player = Unit("Player", "PlayerUnit", 100, spine: false);
        float speed = 0f;
        // Each haste buff adds 0.5 MoveSpeed when it starts and removes it when it ends. speed
        // records the value AddUnitProperty returns.
        Func<float, CommonBuffProperties> haste = d => new CommonBuffProperties
        {
            Duration = d, DamageInterval = 1f, VisualEffectName = "Haste",
            DelegateOnBuffStart = uc => speed = uc.AddUnitProperty("MoveSpeed", 0.5f),
            DelegateOnBuffEnd = uc => speed = uc.AddUnitProperty("MoveSpeed", -0.5f),
        };
        player.TheBuffMgr.AddBuff(haste(1f));
        player.TheBuffMgr.AddBuff(haste(2f));
        // Both buffs have started, so speed is 1. Only one Haste effect exists under the player,
        // so the two buffs share it.
        Assert.Equal(1f, speed, 3);
        var fx = player.TheBuffMgr.GetBuffVisualEffect("Haste");
        Assert.Same(player.transform, fx.transform.parent);
        Assert.Single(player.GetComponentsInChildren<ParticleSystem>());

        Engine.Run(1.2f);
        Assert.Equal(0.5f, speed, 3);
        // After the 1-second buff ends, speed drops to 0.5, and the effect survives because the
        // 2-second buff still holds it.
        Assert.True(fx != null);
        Engine.Run(1f);
        Assert.Equal(0f, speed, 3);
        // When the last holder ends, speed returns to 0 and the effect is destroyed, which Unity's
        // == reports as null.
        Assert.True(fx == null);
        Assert.Empty(Errors);
    }
}
