/*
 * Checks grab attachments, QTE stun mashing, spike traps, AND/OR passive conditions and damage
 * relics in the simulated world of TestWorld. Each test builds units with Unit and registers the
 * prefabs the code loads under their Resources paths. It then drives behaviour by sending
 * MessageCenter.shared messages, setting pad buttons or calling components directly, and advances
 * time with Engine.Step or Engine.Run. Every test ends by asserting that Errors stayed empty.
 */
using Mivador;
using NorviLor;
using Rewired;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;
using System.Linq;

public class PassiveMoreTests : TestWorld
{
    /// <summary>A unit as its prefab holds it: UnitController, action manager, Spine body with the hit box under it.</summary>
    static UnitController Unit(string name, string layer, int hp = 100)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        var body = Child(go, "body", typeof(MeshRenderer), typeof(SkeletonAnimation));
        go.AddComponent<UnitActionMgr>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        var hit = Child(body, "hit", typeof(BoxCollider2D), typeof(UnitHit));
        // The hit box shares the unit's layer, so masks and layer checks treat it like the unit
        // itself.
        hit.layer = go.layer;
        go.SetActive(true);
        return uc;
    }

    // 10. Grab / QTE / spikes
    [Fact]
    public void EnemiesLatchOnAndSlowThePlayerMashingShortensAStunAndSpikesKill()
    {
        var player = Unit("Player", "PlayerUnit");
        player.gameObject.AddComponent<CameraFollower>();

        // grab: each latched enemy slows the player and stops colliding with him until it is thrown off
        var attachment = Child(player.gameObject, "attachment", typeof(Rigidbody2D), typeof(UnitAttachment)).GetComponent<UnitAttachment>();
        var grabber = Unit("Grabber", "EnemyUnit");
        // One step lets both new units run their first frame before the grab reads their
        // colliders.
        Engine.Step();
        var playerBox = player.GetComponentInChildren<Collider2D>();
        var grabberBox = grabber.GetComponentInChildren<Collider2D>();
        attachment.Attach(grabber.gameObject);
        // One latched grabber gives -0.05 IncreaseMoveSpeed, compared to four decimal places.
        Assert.Equal(-0.05f, player.GetUnitProperty("IncreaseMoveSpeed", 0f), 4);
        Assert.Same(grabber.GetComponent<Rigidbody2D>(), attachment.GetComponent<DistanceJoint2D>().connectedBody);
        Assert.True(Physics2D.GetIgnoreCollision(grabberBox, playerBox));
        Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), grabberBox.gameObject.layer);
        // Detaching restores the speed at once, but layer, collision and joint come back only
        // after time passes.
        attachment.Detach();
        Assert.Equal(0f, player.GetUnitProperty("IncreaseMoveSpeed", 0f), 4);
        // 1.2 s of engine time is enough for the grabber's layer, its collision with the player
        // and the joint to be restored.
        Engine.Run(1.2f);
        Assert.Equal(LayerMask.NameToLayer("EnemyUnit"), grabber.gameObject.layer);
        Assert.Equal(LayerMask.NameToLayer("EnemyUnit"), grabberBox.gameObject.layer);
        Assert.False(Physics2D.GetIgnoreCollision(grabberBox, playerBox));
        // Unity's overloaded == treats a destroyed component as null; Assert.Null would only check
        // the reference.
        Assert.True(attachment.GetComponent<DistanceJoint2D>() == null);

        // QTE: the stun icon carries PlayerQTE; every button press takes 0.45 s off the stun
        var icon = new GameObject("Stun");
        // The icon stays inactive so that it is used as a template asset under the path the stun
        // buff loads.
        icon.SetActive(false);
        icon.AddComponent<SkeletonAnimation>();
        icon.AddComponent<PlayerQTE>();
        Resources.Register("VisualEffect/Buff/Stun", Resources.MakeAsset(icon));
        // The stun deals no damage, so only its 3 s duration is under test.
        var stun = new BuffPeriodicDamage_Handler { BuffType = BuffMgr.BuffEnum.STUN, Damage = 0, DamageInterval = 1, Duration = 3 };
        player.TheBuffMgr.AddBuff(stun);
        Engine.Step();
        var pad = ReInput.players.GetPlayer(0);
        // Each press and release fall on separate steps, so each of the four loops counts as one
        // new press.
        for (int i = 0; i < 4; i++)
        {
            pad.SetButton("Atk", true);
            Engine.Step();
            pad.SetButton("Atk", false);
            Engine.Step();
        }
        // Four presses leave 3 − 4 × 0.45 = 1.2 s of stun, checked to three decimals.
        Assert.Equal(3f - 4 * 0.45f, stun.Duration, 3);
        // Running 1.5 s outlasts the remaining 1.2 s, so the stun buff is gone.
        Engine.Run(1.5f);
        Assert.Equal(0, player.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN));

        // spikes: a trap whose offence box treads on the player takes all his HP
        foreach (var fx in new[] { "Blood", "BloodFirstTime", "tong_qi_b", "cici" })
        {
            // Each effect name gets a bare particle-system prefab, so the hit and death effects
            // have an asset to spawn.
            var prefab = new GameObject(fx, typeof(ParticleSystem));
            Resources.Register("VisualEffect/" + fx, Resources.MakeAsset(prefab));
        }
        var trap = Unit("Spikes", "EnemyUnit", 1);
        var spike = Child(trap.gameObject, "spike");
        // The spike is set up inactive with its box disabled; PlayerTread is handed that box
        // through the private field "collider".
        spike.SetActive(false);
        spike.layer = LayerMask.NameToLayer("EnemyUnitOffence");
        var box = spike.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.enabled = false;
        Set(spike.AddComponent<PlayerTread>(), "collider", box);
        spike.SetActive(true);
        // A tenth of a second is enough for the tread to take the player from 100 HP to 0.
        Engine.Run(0.1f);
        Assert.Equal(0, player.CurrentHP);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Adds nothing to Condition_KillEnemyTimeElapsed; the test adds it as a component under this
    /// type.
    /// </summary>
    sealed class KilledRecently : Condition_KillEnemyTimeElapsed { }

    // 11. AND/OR conditions
    [Fact]
    public void AndOrConditionsHoldOnlyWhileTheirPartsHold()
    {
        var player = Unit("Player", "PlayerUnit");
        var other = Unit("Other", "PlayerUnit");
        var go = new GameObject("conditions");
        var all = go.AddComponent<PassiveConditionAnd>();
        var any = go.AddComponent<PassiveConditionOr>();
        var kill = go.AddComponent<KilledRecently>();
        // A kill counts for one second after it happens.
        kill.Duration = 1f;
        kill.Init(player);
        all.Conditions.Add(kill);
        all.Conditions.Add(any);
        Assert.True(any.CanTrigger(player));   // an empty OR holds
        all.Active(player);

        Assert.False(all.CanTrigger(player));
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = other }, null);
        Assert.False(all.CanTrigger(player));   // someone else's kill
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = player }, null);
        Assert.True(all.CanTrigger(player));
        // The nested OR is made with new rather than AddComponent and wraps the same kill
        // condition, so the result stays true.
        any.Conditions.Add(new PassiveConditionOr { Conditions = { kill } });
        Assert.True(all.CanTrigger(player));
        // 1.2 s is longer than the kill's 1 s Duration.
        Engine.Run(1.2f);
        Assert.False(all.CanTrigger(player));   // the kill is too long ago

        // After deactivation a new kill by the player no longer makes the condition hold.
        all.Deactive(player);
        MessageCenter.shared.SendMessage("UnitAKillUnitB", new UnitDamageParam { Source = player }, null);
        Assert.False(all.CanTrigger(player));
        Assert.Empty(Errors);
    }

    // PLAYER_DAMAGE_OTHERS carries (unit instance id, PlayerDamageParam)
    [Fact]
    public void FightBackRangeSplashesAPursuitBlowOnTheEnemiesAroundTheTarget()
    {
        Resources.Register("effect_critical_att", Resources.MakeAsset(new GameObject("effect_critical_att")));
        var player = Unit("Player", "PlayerUnit");
        var target = Unit("Target", "EnemyUnit");
        var near = Unit("Near", "EnemyUnit");
        // Target stays at the origin, near is 1 unit from it and far is 5.
        near.transform.position = new Vector3(1, 0, 0);
        var far = Unit("Far", "EnemyUnit");
        far.transform.position = new Vector3(5, 0, 0);
        var skill = new GameObject("Passive_fightback", typeof(PassiveSkillBase), typeof(MonitorAlways));
        skill.GetComponent<PassiveSkillBase>().IDPassive = "fb";
        skill.AddComponent<PassiveSkillAction_FightBackRange>().AoeMask = LayerMask.GetMask("EnemyUnit");
        player.ThePassiveSkillMgr.Add(skill.GetComponent<PassiveSkillBase>());
        // Two steps let the added skill and its MonitorAlways activate before the first blow.
        Engine.Step(2);

        var blow = new PlayerDamageParam { Value = 20, Target = target, Player = player, FullStrength = true };
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", player.UnitInstanceID, blow);
        Assert.Equal(100, near.CurrentHP);      // not while pursuing nobody
        // Any positive PLAYER_DUEL_PURSUE turns the splash on for the next blow.
        player.AddUnitProperty("PLAYER_DUEL_PURSUE", 1f);
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", player.UnitInstanceID, blow);
        // The 20-point blow splashes 15 onto near (100 → 85); far, 5 units off, and the target
        // itself keep 100.
        Assert.Equal(85, near.CurrentHP);
        Assert.Equal(100, far.CurrentHP);
        Assert.Equal(100, target.CurrentHP);
        Assert.Empty(Errors);
    }

    // ExtraDamge and WeaponMaster credit the player (the payload's Player) with the blow, so a kill bleeds
    [Fact]
    public void ExtraDamageRelicsKillInThePlayersNameSoTheKillBleeds()
    {
        Resources.Register("effect_critical_att", Resources.MakeAsset(new GameObject("effect_critical_att")));
        // DeadBlood is the effect counted by name below to see that a kill was credited to the
        // player.
        Resources.Register("VisualEffect/DeadBlood", Resources.MakeAsset(new GameObject("DeadBlood")));
        var player = Unit("Player", "PlayerUnit");
        var sword = new GameObject("Sword").AddComponent<WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        player.Weapons.AddWeapon(sword);
        var extra = new GameObject("Passive_extra", typeof(PassiveSkillBase), typeof(MonitorAlways), typeof(PassiveSkillAction_ExtraDamge));
        extra.GetComponent<PassiveSkillBase>().IDPassive = "ex";
        player.ThePassiveSkillMgr.Add(extra.GetComponent<PassiveSkillBase>());
        var master = new GameObject("Passive_master", typeof(PassiveSkillBase), typeof(MonitorAlways));
        master.GetComponent<PassiveSkillBase>().IDPassive = "wm";
        master.AddComponent<PassiveSkillAction_WeaponMaster>().PlayerFx = Resources.MakeAsset(new GameObject("fx", typeof(ParticleSystem))).GetComponent<ParticleSystem>();
        Engine.Step();

        var first = Unit("First", "EnemyUnit", 15);
        // A full-strength 10-point blow makes ExtraDamge deal 20 more, which kills the 15-HP unit.
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", player.UnitInstanceID,
            new PlayerDamageParam { Value = 10, FullStrength = true, Target = first, Player = player });
        Engine.Step();
        Assert.False(first.Alive);
        // Exactly one DeadBlood shows the kill bled.
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("DeadBlood"));

        player.ThePassiveSkillMgr.Add(master.GetComponent<PassiveSkillBase>());
        var second = Unit("Second", "EnemyUnit", 15);
        // Not full strength, so ExtraDamge adds nothing here; AttackIndex 3 is what WeaponMaster
        // reacts to: 15 − 2 × 4 = 7.
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", player.UnitInstanceID,
            new PlayerDamageParam { Id = 1, Value = 4, AttackIndex = 3, Target = second, Player = player });
        Engine.Step();
        Assert.Equal(7, second.CurrentHP);        // the third blow of the combo: twice its value again
        // The same blow again deals 8 more (7 → dead), and the second kill adds a second
        // DeadBlood.
        MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", player.UnitInstanceID,
            new PlayerDamageParam { Id = 1, Value = 4, AttackIndex = 3, Target = second, Player = player });
        Engine.Step();
        Assert.False(second.Alive);
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("DeadBlood")));
        Assert.Empty(Errors);
    }
}
