/*
 * Builds game parts by hand, such as a player, weapons, relics, gear, a save panel and a pot, and
 * drives them through the game's own calls, messages, input and frame steps. It then asserts on
 * unit properties, HUD state, saved records and posted sound events. Player() is shared by most
 * tests: it assembles the player as its prefab holds it and registers it with the unit manager
 * under the local client index. Most parts are built inactive and activated once their fields are
 * set, so that their Awake sees the configuration. One test instead runs the whole game twice from
 * scripted input, over the same saves.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using SCBUI;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// Parts not joined and slips on the jobs' paths, each through the game's own path.
public class JoinTests : TestWorld
{
    /// The player as its prefab holds it: a Spine body under the default action group, a roll controller, an item-pick trigger.
    static UnitController Player()
    {
        // Tag and layer are set in the initializer, before any component is added.
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        // Unity defers Awake on an inactive object, so UnitActionMgr and UnitController wake with
        // the Spine child and the action group already present.
        go.SetActive(false);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        var actions = go.AddComponent<UnitActionMgr>();
        actions.SpineAnim = Child(go, "Skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        // The default action group is the only category, matched to the weapon category Default.
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default" });
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<PlayerRollController>();
        // The player's pick-up trigger: a CircleCollider2D marked as a trigger, carrying ItemPick.
        Child(go, "ItemPick", typeof(CircleCollider2D), typeof(ItemPick)).GetComponent<CircleCollider2D>().isTrigger = true;
        go.SetActive(true);
        UnitSpawn.UnitMgr.shared.AddUnitToDict(GameNetWorkMgr.shared.ClientIndex, go);   // as the dungeon's spawner registers it
        return uc;
    }

    /// <summary>
    /// A 1x1 sprite with no texture. Each call gives a distinct instance, which the HUD assertions
    /// compare by reference.
    /// </summary>
    static Sprite Blank() { return Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero); }

    // 1
    [Fact]
    public void ADrugGivesItsSpeedBoostWhileItsEffectLasts()
    {
        Resources.Register("Tutorials", Prefab("Tutorials", typeof(PlayerIntroduction)));
        var uc = Player();
        var fx = new GameObject("Drug_Speed");
        fx.SetActive(false);
        var speed = fx.AddComponent<BuffIncreaseMoveSpeed>();
        // Setting Min equal to Max fixes the random boost at 0.3, the value asserted below.
        speed.RandomSpeedIncMin = speed.RandomSpeedIncMax = 0.3f;
        fx.AddComponent<ItemBuffMgr>().WeaponBuffs.Add(speed);
        var drug = new GameObject("Item_Drug").AddComponent<PickupDrug>();
        // MakeAsset turns the inactive effect into the prefab that the drug spawns; its copy is
        // found below as Drug_Speed(Clone).
        drug.PrefabGameObject = Resources.MakeAsset(fx);
        drug.TriggerUnitController = uc;
        drug.OnPickUp();
        Engine.Step();

        // Consuming the item spawns the effect, and two steps later its boost shows in
        // IncreaseMoveSpeed.
        uc.Items.CurItemConsumeBtnDown();
        Engine.Step(2);
        Assert.Equal(0.3f, uc.GetUnitProperty("IncreaseMoveSpeed"), 3);
        // Destroying the copy removes the boost one step later, so the property lasts only as long
        // as the effect object.
        Object.Destroy(GameObject.Find("Drug_Speed(Clone)"));
        Engine.Step();
        Assert.Equal(0f, uc.GetUnitProperty("IncreaseMoveSpeed"), 3);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // 2
    [Fact]
    public void TheHammerRaidStunsTheFirstEnemyHitAfterARoll()
    {
        var uc = Player();
        var w = new GameObject("Weapon_Hammer");
        w.SetActive(false);
        w.AddComponent<BuffHammerRaid>().DamagePerSecond = 5f;
        var hammer = w.AddComponent<WeaponHammer>();
        hammer.WeaponCategoryName = "Hammer";
        hammer.DamageMin = hammer.DamageMax = 10;
        // Set writes a field by name and returns its target, which lets calls chain.
        Set(hammer, "hitSounds", new[] { "Play_Hammer_Hit" });
        w.SetActive(true);
        uc.Weapons.AddWeapon(hammer);
        var enemy = new GameObject("Goblin") { layer = LayerMask.NameToLayer("EnemyUnit") }.AddComponent<UnitController>();
        // The stun's visual effect is registered so that applying STUN can load it.
        Resources.Register("VisualEffect/Buff/Stun", Prefab("Stun", typeof(SkeletonAnimation)));
        Engine.Step();

        // With the roll controller off, the next hit counts as the first after a roll.
        uc.GetComponent<PlayerRollController>().enabled = false;   // the roll ends
        hammer.OnHitTarget(enemy, null);
        // HasBuffType returns a count here, and exactly one STUN must be present.
        Assert.Equal(1, enemy.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN));
    }

    [Fact]
    public void SwappingTheWeaponInHandUnderTheWeaponHudMakesTheNewOneCurrent()
    {
        Scenes.Register();
        var uc = Player();
        // Each call builds an inactive single-hand sword with a blank icon and the given category,
        // then activates it.
        NorviLor.WeaponBase Weapon(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Child(go, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Blank();
            var w = go.AddComponent<NorviLor.WeaponSingleHandSword>();
            w.WeaponCategoryName = name;
            go.SetActive(true);
            return w;
        }
        uc.Weapons.AddWeapon(Weapon("Sword"));
        uc.Weapons.AddWeapon(Weapon("Axe"));
        // the dungeon HUD's weapon cover flow, told of the player's weapons as the room tells it
        var cover = Scenes.Hud().GetComponentInChildren<UIPanelWeaponIconCoverFlow>();
        // Sent after the cover flow exists, so it takes the player's two weapons as its starting
        // set.
        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_INIT_WEAPON", uc.Weapons);

        var spear = Weapon("Spear");
        spear.TriggerUnitController = uc;
        spear.Pickup(0);   // the weapon tooltip's Confirm: the new one replaces the sword in hand
        Assert.Same(spear, uc.Weapons.CurWeapon());
        // The cover flow's first image must follow the new current weapon.
        Assert.Same(spear.Icon, cover.WeaponImage1.sprite);

        var altar = new GameObject("SwapWeapon").AddComponent<LordeTo.SwapWeapon>();
        Set(altar, "anchor", altar.gameObject.AddComponent<Animation>());
        // The inner Set returns the altar, so both fx and holylight land on it.
        Set(Set(altar, "fx", Prefab("Fx")), "holylight", Prefab("HolyLight"));
        altar.SetWeapon(Weapon("Hammer"));
        altar.ChangePlayerWeapon();
        // The altar hands over a copy of the hammer, hence the (Clone) suffix.
        Assert.Equal("Hammer(Clone)", ((Component)uc.Weapons.CurWeapon()).name);
        Assert.Same(uc.Weapons.CurWeapon().Icon, cover.WeaponImage1.sprite);
    }

    // 3
    [Fact]
    public void ARelicsTimedSpeedBoostEndsWithItsDamageBoost()
    {
        Resources.Register("BuffVisualEffect/AttUp", Prefab("AttUp", typeof(ParticleSystem)));
        var uc = Player();
        // MonitorAlways lets the relic act with no trigger, so the boost is active one step after
        // Add.
        var relic = new GameObject("Passive_77", typeof(PassiveSkillBase), typeof(MonitorAlways));
        var boost = relic.AddComponent<PassiveSkillAction_UnitPropertyDuration>();
        boost.BuffID = "Frenzy";
        // 1.5 seconds of boost; the 1.7-second run below passes its end by 0.2 seconds.
        boost.BuffDuration = 1.5f;
        boost.DamageInc = boost.MoveSpeedInc = true;
        boost.DamageIncValue = 0.2f;
        boost.MoveSpeedValue = 0.3f;
        uc.ThePassiveSkillMgr.Add(relic.GetComponent<PassiveSkillBase>());
        Engine.Step();
        Assert.Equal(0.3f, uc.GetUnitProperty("IncreaseMoveSpeed"), 3);

        Engine.Run(1.7f);
        // Both properties are back to 0 together, so the speed boost ends when the damage boost
        // does.
        Assert.Equal(0f, uc.GetUnitProperty("IncreaseBaseDamage"), 3);
        Assert.Equal(0f, uc.GetUnitProperty("IncreaseMoveSpeed"), 3);
    }

    // 4
    [Fact]
    public void AComboAnnouncesEachAttackOnce()
    {
        var uc = Player();
        Engine.Step();
        var sent = new List<object>();
        // Collects the first argument of each message.
        MessageCenter.shared.Register("PLAYER_ATTACK_INDEX", (w, l) => sent.Add(w));
        foreach (var attack in new[] { "attack1", "attack2", "attack3" })
            uc.ActionMgr.ActiveActionCategory.DoAction(attack, UnitOrientation.RIGHT, false);
        // Three attacks must give 1, 2 and 3 with one message each; a repeated or skipped index
        // fails the comparison.
        Assert.Equal(new object[] { 1, 2, 3 }, sent);
    }

    // 5
    [Fact]
    public void InteractingWithGearWearsItAndTheNextPieceReplacesIt()
    {
        Scenes.Register();
        new GameObject("InputMgrHelper").AddComponent<SCBInput.InputMgrHelper>();
        var uc = Player();
        // The base maximum, against which the gear bonuses are compared.
        var hpMax = uc.HPMAX;
        NorviLor.Gear Dress(string name, float min)
        {
            // Created at the origin, where the player also stands, so the player's pick-up trigger
            // overlaps it.
            var go = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.SetActive(false);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var g = go.AddComponent<NorviLor.Gear>();
            g.Type = GearType.Dress;
            g.Min = min;
            g.Max = min + 1;
            go.SetActive(true);
            return g;
        }
        // Steps before, during and after a held Interact press, so the press registers and its
        // result has frames to land in.
        void Interact()
        {
            Engine.Step(3);
            Pad.SetButton("Interact", true);
            Engine.Step(2);
            Pad.SetButton("Interact", false);
            Engine.Step(12);
        }

        var robe = Dress("Robe", 2f);
        Interact();
        // The worn robe is hidden from the world.
        Assert.False(robe.gameObject.activeSelf);
        // The robe with Min 2 adds 40.
        Assert.Equal(hpMax + 40, uc.HPMAX);

        var cloak = Dress("Cloak", 1f);
        Interact();
        // The cloak with Min 1 adds 20 and replaces the robe's bonus rather than stacking with it
        // (which would give +60). The robe is then shown again.
        Assert.Equal(hpMax + 20, uc.HPMAX);
        Assert.True(robe.gameObject.activeSelf);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // 6
    [Fact]
    public void EverySecondRelicRoomOffersOneGeneralRelicAndTheRestFromOtherCategories()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        var uc = Player();
        foreach (PassiveSkillCategory category in System.Enum.GetValues(typeof(PassiveSkillCategory)))
            for (int i = 1; i <= 3; i++)
            {
                // The ID is the category times ten plus 1 to 3, so category 2 gives 21, 22 and 23.
                // Room() divides by ten, and 23 / 10 recovers 2.
                var id = (int)category * 10 + i;
                var skill = new GameObject("Passive_" + id, typeof(PassiveSkillBase), typeof(MonitorAlways));
                skill.GetComponent<PassiveSkillBase>().IDPassive = id.ToString();
                Set(skill.GetComponent<PassiveSkillBase>(), "m_category", (int)category);
                var pickup = new GameObject("Passive_pickup_" + id);
                pickup.SetActive(false);
                pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
                Resources.Register("PassiveSkill/Passive_pickup_" + id, Resources.MakeAsset(pickup));
            }
        PassiveSkillCategory[] Room()
        {
            // Each call builds a new shop and spawns its offers, so the two rooms differ only in
            // being the first and the second.
            var shop = new GameObject("RelicShop").AddComponent<PassiveSkillShop>();
            shop.SendMessage("Spawn");
            return shop.GetComponentsInChildren<PassiveSkill_ItemPickUp>()
                .Select(p => (PassiveSkillCategory)(int.Parse(p.PassiveSkillPrefab.GetComponent<PassiveSkillBase>().ID) / 10)).ToArray();
        }

        // Every offer in the first room is 通用.
        Assert.All(Room(), c => Assert.Equal(PassiveSkillCategory.通用, c));
        var second = Room();
        Assert.Equal(3, second.Length);
        // The second room offers three relics, exactly one of them 通用.
        Assert.Single(second, c => c == PassiveSkillCategory.通用);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // 7
    [Fact]
    public void TheHudsRelicRowShowsEachRelicItsTriggerAndCooldown()
    {
        Resources.Register("BuffVisualEffect/AttUp", Prefab("AttUp", typeof(ParticleSystem)));
        var uc = Player();
        var row = Scenes.Hud().transform.Find("Relics");   // the dungeon scene's HUD
        // The first three children of the row are the relic slots, filled from the left.
        var slots = Enumerable.Range(0, 3).Select(i => row.GetChild(i).gameObject).ToArray();
        Image Part(string name) => slots[0].transform.Find(name).GetComponent<Image>();

        // a relic that boosts damage for a second when a roll ends
        var skill = new GameObject("Passive_78", typeof(PassiveSkillBase));
        // The boost is set to fire when the EndRoll message arrives.
        skill.AddComponent<PassiveSkillMsgMonitorBase>().Msg = "EndRoll";
        var fury = skill.AddComponent<PassiveSkillAction_UnitPropertyDuration>();
        fury.BuffID = "Fury";
        fury.DamageInc = true;
        var pickup = new GameObject("Passive_pickup_78");
        pickup.SetActive(false);
        // icon keeps the sprite, because an assignment expression yields the value assigned.
        var icon = Child(pickup, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Blank();
        pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
        pickup.SetActive(true);
        pickup.GetComponent<PassiveSkill_ItemPickUp>().OnPickUp(uc);
        Engine.Step();
        Assert.Same(icon, Part("relics").sprite);
        // With one relic held, only the first slot is active.
        Assert.Equal(new[] { true, false, false }, slots.Select(s => s.activeSelf));

        uc.GetComponent<PlayerRollController>().enabled = false;   // the roll ends
        Assert.True(slots[0].GetComponent<Animator>().GetBool("trigger"));
        // The countdown is full right after the trigger and empty once 1.2 seconds have run.
        Assert.Equal(1f, Part("countdown").fillAmount);
        Engine.Run(1.2f);
        Assert.Equal(0f, Part("countdown").fillAmount);
    }

    [Fact]
    public void AnEnemyLearningARelicLeavesThePlayersRelicRowAlone()
    {
        var uc = Player();
        var row = Scenes.Hud().transform.Find("Relics");   // the dungeon scene's HUD
        NorviLor.PassiveSkillBase Relic(string id)
        {
            var skill = new GameObject("Passive_" + id).AddComponent<NorviLor.PassiveSkillBase>();
            skill.IDPassive = id;
            return skill;
        }
        uc.ThePassiveSkillMgr.Add(Relic("1"));
        uc.ThePassiveSkillMgr.Add(Relic("2"));

        var enemy = new GameObject("Goblin").AddComponent<UnitController>();
        var relic = Relic("3");
        enemy.ThePassiveSkillMgr.Add(relic);
        // Still only two slots are active, so the enemy's relic did not fill a third.
        Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => row.GetChild(i).gameObject.activeSelf));
        // The enemy's relic is left with no observer.
        Assert.Null(relic.Observer);
    }

    // 8
    [Fact]
    public void CopyingASaveSlotIntoAnotherKeepsTheCurrentOne()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        PrefsUtil.Initialize();
        // An EventSystem must exist for Move and Submit to send UI events.
        new GameObject("EventSystem", typeof(EventSystem));
        // Slot 1 gets a finished tutorial and a chapter, and Save persists them so that the panel
        // and a later Initialize read them back.
        PrefsUtil.SaveData.Records[0].TutorialStage = LordeTo.Tutorial.Stage.Finished;
        PrefsUtil.SaveData.Records[0].Chapter = "Chapter 2";
        PrefsUtil.Save();
        var panel = new GameObject("SaveData", typeof(RectTransform), typeof(ScrollRect));
        // Built inactive so that SaveDataUI wakes with its prefab and tips already set.
        panel.SetActive(false);
        var content = Child(panel, "Content", typeof(RectTransform), typeof(ToggleGroup), typeof(VerticalLayoutGroup));
        var row = Child(content, "Record", typeof(RectTransform), typeof(Toggle), typeof(SaveRecord));
        row.GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();
        var view = panel.GetComponent<ScrollRect>();
        view.content = content.GetComponent<RectTransform>();
        view.verticalScrollbar = Child(panel, "Scrollbar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        // Set returns the SaveRecord, so toggle and border land on it, and id, chapter and
        // lastTime are added to it next.
        var record = Set(Set(row.GetComponent<SaveRecord>(), "toggle", row.GetComponent<Toggle>()), "border", Child(row, "Border", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        foreach (var f in new[] { "id", "chapter", "lastTime" }) Set(record, f, Child(row, f, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        var ui = Set(panel.AddComponent<SaveDataUI>(), "prefab", record);
        foreach (var tip in new[] { "emptyTip", "normalTip", "deleteTip", "duplicateTip" }) Set(ui, tip, Child(panel, tip, typeof(RectTransform)));
        panel.SetActive(true);
        Engine.Step(2);

        // C copies slot 1; down to slot 2 and submit pastes it there
        Input.SetKey(KeyCode.C, true);
        Engine.Step();
        Input.SetKey(KeyCode.C, false);
        Move(panel, MoveDirection.Down);
        Submit(panel);
        var rows = view.content.GetComponentsInChildren<SaveRecord>();
        Assert.Equal("Chapter 2", rows[1].transform.Find("chapter").GetComponent<Text>().text);
        // The check mark stays on slot 1, which is still the current slot.
        Assert.Equal("1 √", rows[0].transform.Find("id").GetComponent<Text>().text);
        // Reloading from storage shows that the copy was saved and that the index is still 0.
        PrefsUtil.Initialize();
        Assert.Equal(0, PrefsUtil.SaveData.Index);
        Assert.Equal("Chapter 2", PrefsUtil.SaveData.Records[1].Chapter);
    }

    [Fact]
    public void ContinueRestoresThePlayersHealthAsTheLastRoomWasEntered()
    {
        var hurt = false;
        Engine.FrameEnded += () =>
        {
            // The hurt happens once, on the first frame the player exists in the room whose config
            // is named safe.
            if (hurt || !InitTest.Player || ProceduralDungeon.LayoutMgr.ActiveRoom?.Config.name != "safe") return;
            hurt = true;
            Hero.CurrentHP = 40;   // a blow taken in the first room
        };
        // UISubmit starts the game, and the Rights walk from the first room into the next;
        // entering that room sets the point whose health Continue restores.
        RunHost("UISubmit\n\n\n\n\n\n\n\n\n\n\n\n\nRight\nRight\nRight\nRight\n\n\n\n\nRight\nRight\nRight\nRight\nRight\n\n\n\n\n");

        // a new run of the game on the same saves, continued in the battle room
        Engine.Reset();
        // Game statics are cleared as well, so only the saves carry over into the second run.
        ResetGameStatics();
        int hp = 0;
        // Down, Down and UISubmit choose Continue on the title menu.
        RunHost("\nDown\nDown\nUISubmit\n\n\n\n\n", () => hp = Hero.CurrentHP);
        // 40 is the health set in the first room, carried through the entry into the next room.
        Assert.Equal(40, hp);
    }

    // 9
    [Fact]
    public void AStringMessageEncodesItsText()
    {
        var bytes = new NetMsgString { msgID = MsgID.String, str = "hello" }.Encode();
        // The text appears as plain UTF-8 inside the encoded bytes.
        Assert.Contains("hello", System.Text.Encoding.UTF8.GetString(bytes));
    }

    // 10
    [Fact]
    public void TheGamesSoundNamesPostTheirWwiseEvents()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        Resources.Register("effect_critical_att", Prefab("Crack"));
        var pot = new GameObject("Pot") { layer = LayerMask.NameToLayer("Destructible") };
        pot.SetActive(false);
        // HP 1, so the 5 damage dealt below exceeds it.
        pot.AddComponent<UnitController>().HP = 1;
        var hit = Child(pot, "hit", typeof(BoxCollider2D), typeof(PotHit)).GetComponent<PotHit>();
        pot.SetActive(true);
        hit.DealDamage(5, null);
        var names = new[] { "action_kick_barrel", "bow_ready", "ui_menu", "ui_esc", "rabbit_repair", "ui_cursor", "ui_ok" };
        foreach (var name in names) SCBUtility.SoundUtil.Play(name, pot);
        Engine.Step();
        // The pot's crush event is posted on the hit child, not on the pot itself.
        Assert.Contains(("Play_IN_crush_Pot", hit.gameObject), AkSoundEngine.Posted);
        // Only events posted on the pot itself are counted, so the crush event on its hit child is
        // excluded and the count must equal the seven names.
        Assert.Equal(names.Length, AkSoundEngine.Posted.Count(p => p.eventName.StartsWith("Play_") && p.gameObject == pot));
    }
}
