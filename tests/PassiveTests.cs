/*
 * Tests the passive skill (relic) system through its effects on a UnitController. Helpers build
 * player or enemy units and assemble skill GameObjects from PassiveSkillBase, one monitor
 * component and action components, optionally wrapped as asset prefabs or pickups. Each test hands
 * skills to the unit's ThePassiveSkillMgr, either directly or through a pickup, shop, tester or
 * option. It then sends MessageCenter.shared messages or lands weapon hits, and asserts HP, rolls,
 * coins, unit properties or static ability flags. Engine.Step is called wherever parenting,
 * eviction, destruction or behaviour trees need frames to settle. Each test ends requiring Errors
 * to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using SeldaVan;
using UnityEngine;
using Xunit;

public class PassiveTests : TestWorld
{
    /// <summary>
    /// The object is inactive while UnitController is added, so HP is set before the component
    /// wakes; the PlayerUnit layer is what kill and enemy-mask checks compare against.
    /// </summary>
    static UnitController Player(int hp = 100)
    {
        var go = new GameObject("Player");
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        go.SetActive(true);
        return uc;
    }

    // A skill prefab: PassiveSkillBase + one monitor + actions.
    static GameObject Skill(string id, System.Type monitor, params System.Type[] actions)
    {
        // The monitor is any component type, added alongside PassiveSkillBase in one constructor
        // call; actions follow in the order given.
        var go = new GameObject("Passive_" + id, typeof(PassiveSkillBase), monitor);
        go.GetComponent<PassiveSkillBase>().IDPassive = id;
        foreach (var a in actions) go.AddComponent(a);
        return go;
    }

    static List<object> Listen(string msg)
    {
        var got = new List<object>();
        MessageCenter.shared.Register(msg, (w, l) => got.Add(w));
        return got;
    }

    [Fact]
    public void AddedSkillsActivateAndTheOldestIsEvictedBeyondTheLimit()
    {
        var uc = Player();
        var changed = Listen("PLAYER_PASSIVE_CHANGED");
        var mgr = uc.ThePassiveSkillMgr;
        // With a limit of 2, the third add must evict one skill; the skills raise max HP by 10, 20
        // and 30.
        mgr.MaxPassiveSkillCount = 2;
        int hpMax = uc.HPMAX;
        var skills = new List<GameObject>();
        for (int i = 1; i <= 3; i++)
        {
            var go = Skill(i.ToString(), typeof(MonitorAlways), typeof(PassiveSkillAction_UnitProperty));
            var act = go.GetComponent<PassiveSkillAction_UnitProperty>();
            act.HpMaxInc = true;
            act.HpMaxIncValue = 10 * i;
            skills.Add(go);
            mgr.Add(go.GetComponent<PassiveSkillBase>());
        }
        // A frame is stepped so the evicted skill's destruction completes before the checks.
        Engine.Step();

        Assert.Same(uc.transform, skills[1].transform.parent);
        // Unity's overloaded equality makes a destroyed object compare equal to null: skill 1, the
        // oldest, is gone.
        Assert.True(skills[0] == null);
        Assert.Equal(new[] { "2", "3" }, mgr.AllSkills().Select(s => s.ID));
        // Only skills 2 and 3 count: hpMax + 20 + 30.
        Assert.Equal(hpMax + 20 + 30, uc.HPMAX);
        // The change message fires 4 times across the three adds and the eviction.
        Assert.Equal(4, changed.Count);

        // Re-adding a skill the unit already owns sends no further change message.
        mgr.Add(skills[1].GetComponent<PassiveSkillBase>());
        Assert.Equal(4, changed.Count);

        // Removing by the numeric id 2 takes away its +20, leaving only +30.
        mgr.Remove(2L);
        Assert.Equal(hpMax + 30, uc.HPMAX);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Turns a built GameObject into an asset, returned so it can serve as a prefab.
    /// </summary>
    static GameObject Prefab(GameObject go) { return Resources.MakeAsset(go); }

    // A relic pickup prefab: sprite child + PassiveSkill_ItemPickUp pointing at the skill prefab.
    static PassiveSkill_ItemPickUp Pickup(GameObject skillPrefab, string name = null)
    {
        // Built inactive with a relic icon sprite; callers activate it or wrap it as a prefab.
        var go = new GameObject(name ?? "Passive_pickup_" + skillPrefab.name);
        go.SetActive(false);
        Child(go, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/relic");
        var p = go.AddComponent<PassiveSkill_ItemPickUp>();
        p.PassiveSkillPrefab = skillPrefab;
        return p;
    }

    static GameObject HpSkill(string id, int hp)
    {
        // An always-on skill that raises max HP by hp.
        var go = Skill(id, typeof(MonitorAlways), typeof(PassiveSkillAction_UnitProperty));
        var act = go.GetComponent<PassiveSkillAction_UnitProperty>();
        act.HpMaxInc = true;
        act.HpMaxIncValue = hp;
        return go;
    }

    [Fact]
    public void TesterGivesTheFirstUnitItsSkillsAndTheLoaderRegistersPrefabs()
    {
        // The unit registry is reset so the unit added below is registered under id 0.
        UnitSpawn.UnitMgr.shared.Reset();
        var prefab = Prefab(HpSkill("5", 7));
        var tester = new GameObject("Tester");
        tester.SetActive(false);
        // The prefab is listed on both the tester and the loader; the object is activated only
        // after both lists are filled.
        tester.AddComponent<PassiveSkillTester>().PassiveSkillPrefabs.Add(prefab);
        tester.AddComponent<PassiveSkillLoader>().PassiveSkillPrefabs.Add(prefab);
        tester.SetActive(true);
        Engine.Step(3);

        var uc = Player();
        // Registering the unit under id 0, then two more frames, is what gives it skill 5 and its
        // +7 max HP.
        UnitSpawn.UnitMgr.shared.AddUnitToDict(0, uc.gameObject);
        Engine.Step(2);
        Assert.True(uc.ThePassiveSkillMgr.Contains("5"));
        Assert.Equal(uc.HPMAXOrg + 7, uc.HPMAX);

        // The collection clones a registered prefab by id, and returns null for an id, such as 6,
        // that no loader registered.
        var clone = PassiveSkillCollection.shared.NewPassiveSkill("5");
        Assert.Equal("5", clone.GetComponent<IPassiveSkill>().ID);
        Assert.NotSame(prefab, clone);
        Assert.Null(PassiveSkillCollection.shared.NewPassiveSkill("6"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void PickingUpARelicGivesTheSkillAndRemovesThePickup()
    {
        var uc = Player();
        var pickup = Pickup(Prefab(HpSkill("12", 10)));
        pickup.gameObject.SetActive(true);
        bool notified = false;
        pickup.NotifyPickUp += () => notified = true;

        // Picking up raises NotifyPickUp and, after a frame, destroys the pickup. The unit then
        // owns skill 12 with the pickup's icon and +10 max HP.
        pickup.OnPickUp(uc);
        Engine.Step();

        Assert.True(notified);
        Assert.True(pickup == null);
        var skill = uc.ThePassiveSkillMgr.AllSkills().Single();
        Assert.Equal("12", skill.ID);
        Assert.NotNull(skill.Icon);
        Assert.Equal(uc.HPMAXOrg + 10, uc.HPMAX);

        // an option of the relic selector applies the registered pickup prefab
        var skill13 = HpSkill("13", 5);
        skill13.GetComponent<PassiveSkillBase>().PrerequisiteIds = new[] { 999 }; // never offered by the relic shop
        // The option finds its pickup prefab by the id padded to four digits: 13 becomes
        // Passive_pickup_0013.
        Resources.Register("PassiveSkill/Passive_pickup_0013", Prefab(Pickup(Prefab(skill13)).gameObject));
        var option = new PassiveOption(13) { Owner = uc };
        PassiveOption applied = null;
        option.OnSkillApplied += o => applied = o;
        // Applying the option reports itself through OnSkillApplied and gives skill 13, even
        // though the shop would never offer it.
        option.Apply();
        Assert.Same(option, applied);
        Assert.True(uc.ThePassiveSkillMgr.Contains("13"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void RelicShopOffersUnownedRelicsWhosePrerequisitesAreMetAndClearsOnPurchase()
    {
        UnitSpawn.UnitMgr.shared.Reset();
        var uc = Player();
        UnitSpawn.UnitMgr.shared.AddUnitToDict(0, uc.gameObject);
        // Skill 101 is owned before the shop spawns.
        uc.ThePassiveSkillMgr.Add(HpSkill("101", 1).GetComponent<PassiveSkillBase>());
        var offered = new[] { "101", "102", "103", "104", "105" }.Select(id =>
        {
            var skill = HpSkill(id, 1);
            Set(skill.GetComponent<PassiveSkillBase>(), "m_category", (int)PassiveSkillCategory.通用);
            // 104 needs the unowned 999, 105 needs the owned 101, and the others need nothing.
            skill.GetComponent<PassiveSkillBase>().PrerequisiteIds = id == "104" ? new[] { 999 } : id == "105" ? new[] { 101 } : new int[0];
            var pickup = Pickup(Prefab(skill));
            Resources.Register("PassiveSkill/Passive_pickup_0" + id, Prefab(pickup.gameObject));
            return pickup;
        }).ToList();

        var shop = new GameObject("RelicShop");
        shop.SetActive(false);
        // Three spawn points two units apart along x.
        var points = Enumerable.Range(0, 3).Select(i => Child(shop, "point" + i).transform).ToArray();
        for (int i = 0; i < 3; i++) points[i].localPosition = new Vector3(i * 2, 0, 0);
        Set(shop.AddComponent<PassiveSkillShop>(), "spawnPoints", points);
        shop.SetActive(true);
        // Of the five candidates, 101 is excluded as owned and 104 for its unmet prerequisite,
        // leaving exactly three for the three points.
        shop.SendMessage("Spawn");

        var spawned = shop.GetComponentsInChildren<PassiveSkill_ItemPickUp>();
        Assert.Equal(new[] { "102", "103", "105" }, spawned.Select(p => p.PassiveSkillPrefab.GetComponent<IPassiveSkill>().ID).OrderBy(id => id));
        Assert.Equal(points.Select(p => p.position).OrderBy(p => p.x), spawned.Select(p => p.transform.position).OrderBy(p => p.x));

        // Buying one pickup clears every pickup from the shop, and the unit then owns 101 plus the
        // bought one.
        spawned[0].OnPickUp(uc);
        Engine.Step();
        Assert.Empty(shop.GetComponentsInChildren<PassiveSkill_ItemPickUp>());
        Assert.Equal(2, uc.ThePassiveSkillMgr.AllSkills().Count);
        Assert.Empty(Errors);
    }

    static UnitController Enemy(string layer = "EnemyUnit", int hp = 50)
    {
        var go = new GameObject("Enemy");
        go.layer = LayerMask.NameToLayer(layer);
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        go.SetActive(true);
        return uc;
    }

    static T Give<T>(UnitController uc, GameObject skill) where T : Component
    {
        // Returns the requested component of the skill so the caller can tune it after handing the
        // skill over.
        uc.ThePassiveSkillMgr.Add(skill.GetComponent<IPassiveSkill>());
        return skill.GetComponent<T>();
    }

    [Fact]
    public void MonitorsFireTheirActionsOnKillsAndAtMostOncePerPeriod()
    {
        var uc = Player();
        var roll = uc.gameObject.AddComponent<PlayerRollController>();
        roll.RollMax = 10;
        // The kill skill keeps its default restore amount, which the test expects to give one roll
        // back.
        var kill = Skill("31", typeof(EventPlayerKillEnemy), typeof(PassiveSkillAction_RestoreStam));
        kill.GetComponent<EventPlayerKillEnemy>().EnemyLayers = LayerMask.GetMask("EnemyUnit");
        var timed = Skill("32", typeof(PassiveSkillTimeMsgMonitor), typeof(PassiveSkillAction_RestoreStam));
        // The timed skill listens for EndRoll with a one-second period and restores 2 rolls.
        timed.GetComponent<PassiveSkillTimeMsgMonitor>().Msg = "EndRoll";
        Set(timed.GetComponent<PassiveSkillTimeMsgMonitor>(), "duration", 1f);
        timed.GetComponent<PassiveSkillAction_RestoreStam>().StaminaRecoverValue = 2f;
        Give<PassiveSkillBase>(uc, kill);
        Give<PassiveSkillBase>(uc, timed);
        roll.CurRollCount = 0;

        var enemy = Enemy();
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = uc }, enemy);
        Assert.Equal(1f, roll.CurRollCount);
        // Neither a kill made by the enemy nor the killing of a PlayerUnit-layer victim restores
        // anything.
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = enemy }, enemy);
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = uc }, Enemy("PlayerUnit"));
        Assert.Equal(1f, roll.CurRollCount);

        MessageCenter.shared.SendMessage("EndRoll");
        // Within one period only the first EndRoll counts: 1 + 2 = 3.
        MessageCenter.shared.SendMessage("EndRoll");
        Assert.Equal(3f, roll.CurRollCount);

        roll.enabled = false; // its own recovery is not under test
        // After 1.1 s the period has passed, so the next EndRoll restores again: 3 + 2 = 5.
        Engine.Run(1.1f);
        MessageCenter.shared.SendMessage("EndRoll");
        Assert.Equal(5f, roll.CurRollCount);

        uc.ThePassiveSkillMgr.RemoveAll();
        // After RemoveAll, kills no longer restore rolls.
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = uc }, enemy);
        Assert.Equal(5f, roll.CurRollCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WeaponHitsAddTheDamageModifiersOfOwnedRelics()
    {
        var uc = Player();
        var sword = new GameObject("Sword").AddComponent<WeaponSingleHandSword>();
        sword.DamageMin = sword.DamageMax = 10;
        uc.Weapons.AddWeapon(sword);
        uc.ThePassiveSkillMgr.MaxPassiveSkillCount = 3;
        var enemy = Enemy(hp: 1000);
        // The collider and position put the enemy where the enemy-count relic can find it.
        enemy.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
        enemy.transform.position = new Vector3(2, 0, 0);
        Engine.Step();

        sword.OnHitTarget(enemy, uc.gameObject);
        // With no relics a hit deals the sword's flat 10.
        Assert.Equal(990, enemy.CurrentHP);

        var reinforce = Give<PassiveSkillAction_ReinforceWeapon>(uc, Skill("41", typeof(MonitorAlways), typeof(PassiveSkillAction_ReinforceWeapon)));
        reinforce.MinOrgDamage = reinforce.MaxOrgDamage = 5;
        var crowd = Give<PassiveSkillAction_IncreaseDamageByEnemyCount>(uc, Skill("42", typeof(MonitorAlways), typeof(PassiveSkillAction_IncreaseDamageByEnemyCount)));
        crowd.enemyMask = LayerMask.GetMask("EnemyUnit");
        crowd.condition = CompareCondition.GREATER;
        crowd.enemyCountThreshold = 0;
        crowd.damageIncreaseFactor = 1f;
        // The giant-killer relic is added with its defaults.
        Give<PassiveSkillAction_GiantKiller>(uc, Skill("43", typeof(MonitorAlways), typeof(PassiveSkillAction_GiantKiller)));

        // (10 + 5) * (1 + 1) + 20 against a unit of more than 400 HP
        sword.OnHitTarget(enemy, uc.gameObject);
        Assert.Equal(940, enemy.CurrentHP);

        // Moved 20 units away, the enemy no longer counts for the crowd bonus: (10 + 5) + 20 = 35,
        // so 940 becomes 905.
        enemy.transform.position = new Vector3(20, 0, 0);
        Engine.Step();
        sword.OnHitTarget(enemy, uc.gameObject);
        Assert.Equal(905, enemy.CurrentHP);

        // the cooldown relic's bonus comes and goes with an item's cooldown, and leaves a strength relic gained meanwhile alone
        uc.ThePassiveSkillMgr.RemoveAll();
        // An effect prefab registered under BuffVisualEffect/AttUp.
        Resources.Register("BuffVisualEffect/AttUp", Prefab(new GameObject("AttUp", typeof(ParticleSystem))));
        Give<PassiveSkillBase>(uc, Skill("44", typeof(MonitorAlways), typeof(PassiveSkillAction_IncDamageByCD)));
        var strength = Skill("45", typeof(MonitorAlways), typeof(PassiveSkillAction_UnitProperty));
        strength.GetComponent<PassiveSkillAction_UnitProperty>().DamageInc = true;
        strength.GetComponent<PassiveSkillAction_UnitProperty>().DamageIncValue = 0.5f;
        Give<PassiveSkillBase>(uc, strength);
        MessageCenter.shared.SendMessage("ITEM_COOL_DOWN_START");
        // The cooldown start adds 1 to IncreaseBaseDamage on top of the strength relic's 0.5. The
        // finish takes back only that 1, leaving 0.5.
        Assert.Equal(1.5f, uc.GetUnitProperty("IncreaseBaseDamage"), 3);
        MessageCenter.shared.SendMessage("ITEM_COOL_DOWN_FINISH");
        Assert.Equal(0.5f, uc.GetUnitProperty("IncreaseBaseDamage"), 3);
        Assert.Empty(Errors);
    }

    [Fact]
    public void RelicsReactToHitsWithHealsAndExtraDamage()
    {
        // An effect prefab registered under effect_critical_att.
        Resources.Register("effect_critical_att", Prefab(new GameObject("effect_critical_att")));
        var uc = Player();
        var sword = new GameObject("Sword").AddComponent<WeaponSingleHandSword>();
        sword.DamageMin = sword.DamageMax = 10;
        uc.Weapons.AddWeapon(sword);
        uc.CurrentHP = 50;
        var enemy = Enemy(hp: 100);
        // The enemy's hit receiver sits on a child with a collider and UnitHit.
        var hit = Child(enemy.gameObject, "hit");
        hit.AddComponent<CircleCollider2D>();
        hit.AddComponent<UnitHit>();
        var heal = Give<PassiveSkillAction_AddHPByDamage>(uc, Skill("51", typeof(MonitorAlways), typeof(PassiveSkillAction_AddHPByDamage)));
        // With MultiplyTrigger at 1, each heal restores 5 HP, as the expected values show.
        heal.MultiplyTrigger = 1f;
        Give<PassiveSkillAction_ExtraDamge>(uc, Skill("52", typeof(MonitorAlways), typeof(PassiveSkillAction_ExtraDamge)));

        sword.OnHitTarget(enemy, uc.gameObject);
        sword.OnHitTarget(enemy, uc.gameObject);
        Assert.Equal(55, uc.CurrentHP);          // once per attack
        // A PLAYER_ATTACK message starts a new attack, so the next hit heals again: 55 to 60.
        MessageCenter.shared.SendMessage("PLAYER_ATTACK");
        sword.OnHitTarget(enemy, uc.gameObject);
        Assert.Equal(60, uc.CurrentHP);
        // Three hits of 10 take the enemy from 100 to 70, so the extra-damage relic adds nothing
        // to plain hits.
        Assert.Equal(70, enemy.CurrentHP);

        // a full-strength blow reported by the player's damage notifier deals twice its value again
        var param = new PlayerDamageParam { Value = 10, FullStrength = true, Target = enemy, Player = uc };
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", uc.UnitInstanceID, param);
        Assert.Equal(50, enemy.CurrentHP);
        param.FullStrength = false;
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", uc.UnitInstanceID, param);
        // Without FullStrength the same report deals no extra damage.
        Assert.Equal(50, enemy.CurrentHP);
        Assert.Empty(Errors);
    }

    [Fact]
    public void StatRelicsChangePricesCoinsAndShieldTheOwner()
    {
        Resources.Register("effect_critical_att", Prefab(new GameObject("effect_critical_att")));
        var uc = Player();
        Resources.Register("BuffVisualEffect/Shield", Prefab(new GameObject("Shield")));
        // The shield relic needs a Shield effect registered, and its damage path goes through the
        // UnitHit child added here.
        var wallet = uc.gameObject.AddComponent<PlayerWallet>();
        var hit = Child(uc.gameObject, "hit");
        hit.AddComponent<UnitHit>();
        var shop = Skill("61", typeof(MonitorAlways), typeof(PassiveSkillAction_Discount));
        // The discount relic's sfx field is filled with a Spine animation child of the skill.
        Set(shop.GetComponent<PassiveSkillAction_Discount>(), "sfx", Child(shop, "sfx", typeof(Spine.Unity.SkeletonAnimation)).GetComponent<Spine.Unity.SkeletonAnimation>());
        Give<PassiveSkillBase>(uc, shop);
        var shield = Skill("62", typeof(MonitorAlways), typeof(PassiveSkillAction_Shield)).GetComponent<PassiveSkillAction_Shield>();
        shield.ShieldID = "relic";
        shield.DefencePoint = 5;
        Give<PassiveSkillBase>(uc, shield.gameObject);

        wallet.Gain(100);
        // With the discount relic, gaining 100 yields 125 coins, and paying a price of 100 takes
        // 80, leaving 45.
        Assert.Equal(125, wallet.Coins);
        Assert.True(wallet.Pay(100));
        Assert.Equal(45, wallet.Coins);

        hit.GetComponent<UnitHit>().DealDamage(8, Enemy());
        Assert.Equal(100, uc.CurrentHP);   // the shield takes the blow that breaks it
        hit.GetComponent<UnitHit>().DealDamage(8, Enemy());
        // With the shield gone, the next 8 damage lands in full: 100 − 8 = 92.
        Assert.Equal(92, uc.CurrentHP);

        // After the relics are removed, 45 + 100 − 100 leaves 45 coins again, so neither bonus
        // remains.
        uc.ThePassiveSkillMgr.RemoveAll();
        wallet.Gain(100);
        Assert.True(wallet.Pay(100));
        Assert.Equal(45, wallet.Coins);
        Assert.Empty(Errors);
    }

    [Fact]
    public void StaminaRelicsRefillRollsWhenHurtOrLowOnHealth()
    {
        var uc = Player();
        var roll = uc.gameObject.AddComponent<PlayerRollController>();
        roll.RollMax = 3;
        Give<PassiveSkillBase>(uc, Skill("71", typeof(MonitorAlways), typeof(PassiveSkillAction_RestoreStamUnderAttack)));
        Give<PassiveSkillBase>(uc, Skill("72", typeof(MonitorAlways), typeof(PassiveSkillAction_RecoverStamLowHP)));
        var enemy = Enemy();
        var claw = new GameObject("Claw").AddComponent<WeaponSingleHandSword>();
        // Each claw hit deals 40.
        claw.DamageMin = claw.DamageMax = 40;
        enemy.Weapons.AddWeapon(claw);
        roll.CurRollCount = 0;

        claw.OnHitTarget(uc, enemy.gameObject);
        // The first hit takes HP to 60 and gives one roll back.
        Assert.Equal(60, uc.CurrentHP);
        Assert.Equal(1f, roll.CurRollCount);

        roll.enabled = false; // a roll ends
        // Ending a roll at 60 HP adds nothing.
        Assert.Equal(1f, roll.CurRollCount);
        claw.OnHitTarget(uc, enemy.gameObject);
        // A second hit adds one roll and takes HP to 20.
        Assert.Equal(2f, roll.CurRollCount);
        roll.enabled = true;
        // At 20 HP, ending a roll refills one roll: 3.
        roll.enabled = false;
        Assert.Equal(3f, roll.CurRollCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void UnlockRelicsSwitchAbilitiesOnWhileOwnedAndOffWhenLost()
    {
        // The static flag starts cleared so the test can see the relic switch it on.
        PlayerDuelSystem.FightbackEnabled = false;
        var uc = Player();
        // A limit of 2 means each later add evicts the oldest skill.
        uc.ThePassiveSkillMgr.MaxPassiveSkillCount = 2;
        var arrows = Skill("81", typeof(MonitorAlways), typeof(PassiveSkill_MultiArrow));
        arrows.GetComponent<PassiveSkill_MultiArrow>().arrowCount = 5;
        Give<PassiveSkillBase>(uc, arrows);
        Give<PassiveSkillBase>(uc, Skill("82", typeof(MonitorAlways), typeof(PassiveSkillAction_FightBack)));
        Assert.Equal(5, PlayerBowActionGroup.ArrowCount);
        Assert.True(PlayerDuelSystem.FightbackEnabled);

        // Adding 83 evicts 81, which puts the arrow count back to 1 while fight-back stays on.
        Give<PassiveSkillBase>(uc, Skill("83", typeof(MonitorAlways)));
        Assert.Equal(1, PlayerBowActionGroup.ArrowCount);
        Assert.True(PlayerDuelSystem.FightbackEnabled);
        // Adding 84 evicts 82, which switches fight-back off.
        Give<PassiveSkillBase>(uc, Skill("84", typeof(MonitorAlways)));
        Assert.False(PlayerDuelSystem.FightbackEnabled);

        // the eagle eye, once lost, leaves the mini-map's marks as it found them: shown
        var eye = Skill("85", typeof(MonitorAlways), typeof(PassiveSkillAction_PlayerAbility));
        eye.GetComponent<PassiveSkillAction_PlayerAbility>().EagleEye = true;
        Give<PassiveSkillBase>(uc, eye);
        uc.ThePassiveSkillMgr.RemoveAll();
        Assert.True(MiniMap.EagleEye);
        Assert.Empty(Errors);
    }

    [Fact]
    public void BehaviorTreeSkillsWaitForTheirMessageThenHealAndRefillRolls()
    {
        var uc = Player();
        uc.CurrentHP = 50;
        var roll = uc.gameObject.AddComponent<PlayerRollController>();
        roll.RollMax = 3;
        roll.enabled = false; // its own recovery is not under test
        roll.CurRollCount = 0;
        var skill = Skill("91", typeof(MonitorAlways));
        var bt = skill.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        // The sequence waits for FireBlessing, then heals 5 and refills one roll;
        // RestartWhenComplete makes it wait for the message again.
        bt.RestartWhenComplete = true;
        bt.GetBehaviorSource().RootTask = new BehaviorDesigner.Runtime.Tasks.Sequence
        {
            Children =
            {
                new PassiveSkill.OnPassiveSkillMessage { Message = "FireBlessing" },
                new PassiveSkill.AddHp { Amount = 5f, EnableFx = false },
                new PassiveSkill.AddRollCount { Count = 1f, EnableFx = false },
            }
        };
        Give<PassiveSkillBase>(uc, skill);
        // Without the message, frames pass and HP stays at 50.
        Engine.Step(3);
        Assert.Equal(50, uc.CurrentHP);

        MessageCenter.shared.SendMessage("FireBlessing");
        Engine.Step(3);
        Assert.Equal(55, uc.CurrentHP);
        Assert.Equal(1f, roll.CurRollCount);

        // A second message runs the restarted sequence again: 60 HP and 2 rolls.
        MessageCenter.shared.SendMessage("FireBlessing");
        Engine.Step(3);
        Assert.Equal(60, uc.CurrentHP);
        Assert.Equal(2f, roll.CurRollCount);
        Assert.Empty(Errors);
    }
}
