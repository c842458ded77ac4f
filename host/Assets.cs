// The assets the game's code loads from Resources by name, as code: Unity would find these prefabs and
// assets in the project's Resources folders. Each holds the components and fields that its loader and the
// scripts using it read; the art is blank. The UI prefabs among them are in Panels.cs.
using System.IO;
using NorviLor;
using SeldaVan;
using Spine.Unity;
using UnityEngine;

public static partial class Scenes
{
    static void Assets()
    {
        // effects that only show: hits (a hit without an effect of its own, on a frozen unit), a kill's blood, bullets,
        // stones, the cleave, the roast, the frozen unit's fragments, the sprint's line, the stone bomber's blast
        foreach (var path in new[] { "effect_critical_att", "VisualEffect/att_byice", "VisualEffect/DeadBlood", "VisualEffect/BulletBounceEffect",
            "VisualEffect/BulletHitEffect", "VisualEffect/CleaveDamageSfx", "VisualEffect/SprintLine", "VisualEffect/barbecue_big",
            "VisualEffect/stone_sui_qi_02", "VisualEffect/stone_weapon_collision_particle", "Environment/Utility/Stone_Fragment1_FrozenUnit",
            "Environment/Utility/ice_sui", "Misc/BarrelExplode" })
            Resources.Register(path, Prefab(Path.GetFileName(path)));
        // particle effects: smoke, burning grass, the fire and poison on a unit, the buffs' effects (stopped as they end)
        foreach (var path in new[] { "VisualEffect/cici", "VisualEffect/grass_fire", "VisualEffect/grass_fire_grade1", "VisualEffect/grass_fire_grade2",
            "VisualEffect/Buff/Fire", "VisualEffect/Buff/Poison", "BuffVisualEffect/AttUp", "BuffVisualEffect/FastWalking",
            "BuffVisualEffect/StaminaIncreaseEffect", "BuffVisualEffect/HpIncreaseEffect" })
            Resources.Register(path, Prefab(Path.GetFileName(path), typeof(ParticleSystem)));
        // the shield's bubble: it comes up, loops, and bursts when the shield breaks (or fades)
        var shield = Inactive("Shield", typeof(ParticleSystem)).AddComponent<ShieldVisualEffect>();
        shield.StartFx = Prefab("ShieldStart", typeof(ParticleSystem));
        shield.LoopFx = Prefab("ShieldLoop", typeof(Animator));
        shield.EndFx = Prefab("ShieldEnd", typeof(ParticleSystem));
        Resources.Register("BuffVisualEffect/Shield", shield.gameObject);
        // Spine effects, each playing the animation its user names; the bleed's icon
        foreach (var path in new[] { "VisualEffect/Baseball", "VisualEffect/RecoverHp", "VisualEffect/RecoverStr",
            "VisualEffect/Stingy", "VisualEffect/Teleport", "VisualEffect/Buff/Bleed", "VisualEffect/PlayerSpawnSfx" })
            Resources.Register(path, Prefab(Path.GetFileName(path), typeof(SkeletonAnimation)));
        // the ice and stun icons: the player struggles out of them by mashing buttons (PlayerQTE)
        foreach (var status in new[] { "Ice", "Stun" })
            Resources.Register("VisualEffect/Buff/" + status, Prefab(status, typeof(SkeletonAnimation), typeof(PlayerQTE)));
        Resources.Register("VisualEffect/Sink", Prefab("Sink", typeof(SpriteRenderer)));
        Resources.Register("FakeShadow/Mask", Prefab("Mask", typeof(SpriteRenderer)));
        Resources.Register("FakeShadow/Mask2", Prefab("Mask2", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Environment/Platform-Cube", Prefab("Platform-Cube", typeof(BoxCollider)));
        var morph = Inactive("GoldChestMorph", typeof(SkeletonAnimation));
        var data = morph.GetComponent<SkeletonAnimation>().skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        data.GetSkeletonData(true).FindAnimation("change").Events.Add(new Spine.Event(0.5f, new Spine.EventData("replace")));
        Resources.Register("Misc/GoldChestMorph", morph);
        var level = ScriptableObject.CreateInstance<ProceduralDungeon.LayoutConfig>();
        level.name = "RoomTest";
        level.DoorH = level.DoorV = LockDoor();
        Resources.Register("Dungeon/RoomTest", level);
        Resources.Register("UI/FontSettings", ScriptableObject.CreateInstance<SCBUI.FontSettings>());
        Shops();
        Drops();
        Relics();
        // the shipped weapon table's sword (table weapon: blue, level 2): its name, category, grade and icon
        var sword = Inactive("SingleSword01");
        UI("icon", sword, typeof(SpriteRenderer));
        var single = sword.AddComponent<WeaponSingleHandSword>();
        single.WeaponDisplayNameID = sword.name;
        single.WeaponCategoryName = "SingleHandSword";
        single.WeaponGrade = WeaponGradeEnum.BLUE;
        single.WeaponLevel = 2;
        single.DamageMin = 8;
        single.DamageMax = 12;
        Resources.Register("Weapon/SingleSword01", sword);
        Resources.Register("Weapon/Range_Arrow", Arrow());
        Boomerangs();
        Resources.Register("Environment/RabbitHole", RabbitHole("RabbitHole"));
        Resources.Register("Environment/RabbitBack", RabbitHole("RabbitBack"));
    }

    /// <summary>A rabbit hole (LayoutMgr digs one at a block's exit and links it to an isolated room, and lays the way back at that
    /// room's spawn point): walking up to it and "Interact" runs its flowchart's "Enter" block, which sends it "Teleport" (until the
    /// player can repair holes, it runs "Sorry" instead, which gives him his body back); its effect carries him off. Its trigger is closed while the room's doors are locked.</summary>
    static GameObject RabbitHole(string name)
    {
        var go = Inactive(name, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SkeletonAnimation), typeof(Fungus.Flowchart), typeof(Fungus.Rigidbody2DVariable));
        go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        go.GetComponent<Fungus.Rigidbody2DVariable>().Key = "body";
        var teleport = go.AddComponent<Fungus.SendMessage>();
        Set(teleport, "Target", new Fungus.GameObjectData { gameObjectVal = go });
        Set(teleport, "Message", new Fungus.StringData { stringVal = "Teleport" });
        go.GetComponent<Fungus.Flowchart>().AddBlock("Enter").CommandList.Add(teleport);
        var free = go.AddComponent<Fungus.SetRigidbody2DSimulated>();
        free.body = go.GetComponent<Fungus.Rigidbody2DVariable>();
        free.simulated.Value = true;
        go.GetComponent<Fungus.Flowchart>().AddBlock("Sorry").CommandList.Add(free);
        go.AddComponent<LordeTo.DialogTrigger>().Name = "Enter";
        var hole = go.AddComponent<RabbitHoleTrigger>();
        Set(hole, "repairCollider", go.GetComponent<CircleCollider2D>());
        Set(hole, "teleportAnim", "teleport");
        Set(hole, "baseAnim", UI("Base", go, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        var leave = UI("Sfx", go, typeof(SkeletonAnimation), typeof(RabbitHoleEffect)).GetComponent<RabbitHoleEffect>();
        Set(leave, "animLeave", "leave");
        Set(hole, "sfx", leave);
        return go;
    }

    /// <summary>The bow's arrow (PlayerBowActionGroup): a unit standing for its archer, whose trigger on his offence layer enters the
    /// enemies' hurtboxes as it flies to the end of his aim; its bow deals the damage, and it breaks. Its skeleton plays the shot.</summary>
    static GameObject Arrow()
    {
        var go = Inactive("Range_Arrow", typeof(BoxCollider2D), typeof(UnitController), typeof(RangeWeaponArrow), typeof(PlayerDamageNotify));
        go.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.1f);
        var arrow = go.GetComponent<RangeWeaponArrow>();
        arrow.Speed = 10f;
        arrow.ArrowSpineAnim = UI("Skeleton", go, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        arrow.ArrowBody = UI("Body", go, typeof(SpriteRenderer));
        return go;
    }

    /// <summary>The boomerang (PlayerBoomerangActionGroup's throw, PickupBoomerang's): its flight slows, turns and comes back, the boomerang
    /// following it; its blade, a unit on the player's offence layer, strikes the enemies' hurtboxes; after half a second its catcher
    /// takes it back as the thrower touches it (a thrown weapon's comes back as a boomerang to pick up). And that pick-up (Weapon/Pickup_Boomerang,
    /// laid down by the relic that unlocks the boomerang): an item that throws the boomerang.</summary>
    static void Boomerangs()
    {
        var go = Inactive("Boomerang", typeof(AkGameObj), typeof(Boomerang));
        var flight = UI("Flight", go, typeof(Rigidbody2D), typeof(BoomerangMovement));
        flight.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var movement = flight.GetComponent<BoomerangMovement>();
        movement.TheParent = go.transform;
        movement.Speed = 8f;
        movement.Acceleration = -8f;
        var blade = UI("Blade", go, typeof(CircleCollider2D), typeof(UnitController), typeof(BoomerangDamage));
        blade.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        blade.GetComponent<CircleCollider2D>().isTrigger = true;
        blade.GetComponent<CircleCollider2D>().radius = 0.3f;
        blade.GetComponent<UnitController>().DefaultDamage = 10;
        movement.BackwardDetection = UI("Catch", go, typeof(CircleCollider2D), typeof(BoomerangBackward));
        movement.BackwardDetection.GetComponent<CircleCollider2D>().isTrigger = true;
        movement.BackwardDetection.SetActive(false);
        var pickup = Inactive("Pickup_Boomerang", typeof(BoxCollider2D));
        pickup.GetComponent<BoxCollider2D>().isTrigger = true;
        UI("icon", pickup, typeof(SpriteRenderer));
        var item = pickup.AddComponent<PickupBoomerang>();
        item.ID = "boomerang";
        item.PrefabGameObject = go;
        Set(movement.BackwardDetection.GetComponent<BoomerangBackward>(), "prefab", item);
        Resources.Register("Weapon/Boomerang", go);
        Resources.Register("Weapon/Pickup_Boomerang", pickup);
    }

    /// <summary>What a killed enemy drops (UnitController.DropCoins): coins by the amount, relic coins, hourglasses; each
    /// flies into the wallet as the player walks up to it. And the blueprint an item drop turns into while its dealer is locked.</summary>
    static void Drops()
    {
        foreach (var name in new[] { "GoldCoin_Wallet", "GoldCoin_Bag", "GoldCoin_Plenty", "Relics_Wallet", "Hourglass_Wallet" })
            Resources.Register("Supply/Pickup_Supply_" + name, Prefab("Pickup_Supply_" + name, typeof(SkeletonAnimation), typeof(SupplyPickUp), typeof(CoinPickupAnimator)));
        var blueprint = Inactive("Pickup_Blueprint", typeof(BoxCollider2D), typeof(BlueprintPickup));
        blueprint.GetComponent<BoxCollider2D>().isTrigger = true;
        UI("icon", blueprint, typeof(SpriteRenderer));
        Resources.Register("Item/Pickup_Blueprint", blueprint);
    }

    /// <summary>The relics (PassiveSkill/Passive_pickup_(id)): a pick-up under a trigger box with its icon, holding the skill it
    /// teaches. Shockwave: a sword's opening blow strikes every enemy within reach as well; swift feet: faster a while after
    /// each fight; fury: more damage for a while after each roll. Their names are in passive_skill, as are the skills bought.</summary>
    static void Relics()
    {
        var shockwave = Skill(1, typeof(PassiveSkillPlayerDamageOtherMonitor));
        shockwave.GetComponent<PassiveSkillPlayerDamageOtherMonitor>().AttackIndex = 1;
        var blast = shockwave.AddComponent<PassiveSkillAction_ExtraDamageByDodge>();
        Set(blast, "damage", 5);
        Set(blast, "mask", (LayerMask)LayerMask.GetMask("EnemyUnitDefence"));
        Relic(shockwave);
        Relic(Skill(2, typeof(MonitorAlways), typeof(PassiveSkillAction_IncreaseSpeedDelay)));
        var fury = Skill(3, typeof(PassiveSkillMsgMonitorBase));
        fury.GetComponent<PassiveSkillMsgMonitorBase>().Msg = "EndRoll";
        var boost = fury.AddComponent<PassiveSkillAction_UnitPropertyDuration>();
        boost.BuffID = "Fury";
        boost.BuffDuration = 3f;
        boost.DamageInc = true;
        boost.DamageIncValue = 0.2f;
        Relic(fury);
        // bought, not found (AquirableOption.Apply gives the pick-up to the buyer), each in its passive_skill category: the hub's Iron
        // Palm (karate's charged blow harder) and Piercing Arrow, and the camp dealer's potions (5): vitality, stamina, strength
        Set(Bought<PassiveSkillAction_KarateProperty>(4, PassiveSkillCategory.空手道), "chargeDamage", 5);
        Bought<PassiveSkillAction_Pierece>(5, PassiveSkillCategory.弓);
        var vitality = Bought<PassiveSkillAction_PermanentProperty>(6, (PassiveSkillCategory)5);
        vitality.HpMaxInc = true;
        vitality.HpMaxIncValue = 20;
        var stamina = Bought<PassiveSkillAction_UnitProperty>(7, (PassiveSkillCategory)5);
        stamina.RollCountIncSpeed = true;
        stamina.RollCountIncSpeedValue = 0.2f;
        var strength = Bought<PassiveSkillAction_UnitProperty>(8, (PassiveSkillCategory)5);
        strength.DamageInc = true;
        strength.DamageIncValue = 0.2f;
    }

    /// <summary>A skill that acts as soon as it is had, in its category, with its pick-up as a relic's.</summary>
    static T Bought<T>(int id, PassiveSkillCategory category) where T : PassiveSkillActionBase
    {
        var skill = Skill(id, typeof(MonitorAlways), typeof(T));
        Set(skill.GetComponent<PassiveSkillBase>(), "m_category", (int)category);
        Relic(skill);
        return skill.GetComponent<T>();
    }

    static GameObject Skill(int id, params System.Type[] parts)
    {
        var skill = Inactive("Passive_" + id, typeof(PassiveSkillBase));
        skill.GetComponent<PassiveSkillBase>().IDPassive = id.ToString();
        Set(skill.GetComponent<PassiveSkillBase>(), "m_category", (int)PassiveSkillCategory.通用);
        foreach (var p in parts) skill.AddComponent(p);
        return skill;
    }

    static void Relic(GameObject skill)
    {
        var name = string.Format("Passive_pickup_{0:D4}", int.Parse(skill.GetComponent<PassiveSkillBase>().ID));
        var pickup = Inactive(name, typeof(BoxCollider2D));
        pickup.GetComponent<BoxCollider2D>().isTrigger = true;
        UI("icon", pickup, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
        Resources.Register("PassiveSkill/" + name, pickup);
    }
}
