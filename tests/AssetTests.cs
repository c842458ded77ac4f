/*
 * Runs the game's own scenes and loaded assets end to end through the host. Each test prepares
 * content with PlaceIn or OnceInTheRoom and watches frames through Engine.FrameEnded handlers or
 * Seen checks. It then drives the game with RunHost's line-by-line input script, optionally
 * passing a callback whose captured values the asserts read. PlaceIn and the direct handlers act
 * at the end of every frame, so setup waits for the named room and probes sample state frame by
 * frame. Input and Engine are static, so the bow test restores the mouse position in a finally
 * block. Every test ends by requiring Errors to be empty, with the errors joined into the failure
 * message.
 */
using System;
using System.Linq;
using NorviLor;
using SeldaVan;
using UnityEngine;
using Xunit;

/// The assets the game loads by name are the host's; each job runs on them through the start.
public class AssetTests : TestWorld
{
    /// <summary>
    /// Four Right lines appended to the route to the battle room; the tests that strike the battle
    /// room's goblin add their Atk lines after this.
    /// </summary>
    const string ToGoblin = ToBattleRoom + "Right\nRight\nRight\nRight\n";

    /// Places designer content in a room of the run, once, as the room's scene comes up.
    static void PlaceIn(string room, Action<Transform> place)
    {
        bool placed = false;
        // placed flips on the first end of frame at which a root named room is found, so place
        // runs exactly once although the handler stays subscribed; until the room exists each call
        // returns at once.
        Engine.FrameEnded += () =>
        {
            var root = GameObject.Find(room);
            if (placed || !root) return;
            placed = true;
            place(root.transform);
        };
    }

    /// The battle room's goblin made tougher (40 HP: it takes four blows and carries coins).
    static void ToughGoblin()
    {
        PlaceIn("battle", room =>
        {
            var goblin = room.Find("Goblin").GetComponent<UnitController>();
            // The chained assignment gives HPMAXOrg, HP and CurrentHP the same 40, so the goblin
            // starts full.
            goblin.HPMAXOrg = goblin.HP = goblin.CurrentHP = 40;
        });
    }

    /// A weapon lying in the first room in the great sword's place, as a designer would put it there (with its enchantments).
    static void Lay<T>(Transform room, string category, int damage, params Type[] enchantments) where T : WeaponBase
    {
        UnityEngine.Object.Destroy(room.Find("Weapon_GreatSword").gameObject);
        var go = new GameObject("Weapon_" + category, typeof(BoxCollider2D));
        // The object stays inactive while the trigger collider, icon child, weapon and
        // enchantments go on; activating it last lets their Awake and OnEnable see the finished
        // object, as Unity defers them on an inactive object.
        go.SetActive(false);
        go.transform.SetParent(room, false);
        go.transform.localPosition = new Vector3(0.3f, 0.3f, 0f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        new GameObject("icon", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
        var weapon = go.AddComponent<T>();
        weapon.WeaponCategoryName = category;
        // Equal minimum and maximum make every hit deal exactly damage, which is what lets these
        // tests assert exact HP.
        weapon.DamageMin = weapon.DamageMax = damage;
        foreach (var enchantment in enchantments) go.AddComponent(enchantment);
        go.SetActive(true);
    }

    static GameObject Put(GameObject prefab, Transform room, Vector3 at)
    {
        var go = UnityEngine.Object.Instantiate(prefab, room);
        go.transform.localPosition = at;
        return go;
    }

    [Fact]
    public void ThePlayerAppearsInTheFirstRoomAsItsSpawnEffectEnds()
    {
        // The spawn effect must be seen while the player is still hidden; the callback passed to
        // RunHost then asks for the reverse at the end.
        var effect = Seen(() => GameObject.Find("PlayerSpawnSfx(Clone)") && !InitTest.Player.activeSelf);
        bool appeared = false;
        RunHost(ToSafeRoom, () => appeared = InitTest.Player.activeSelf && !GameObject.Find("PlayerSpawnSfx(Clone)"));

        Assert.True(effect());
        Assert.True(appeared);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void WalkingUpToARelicAndInteractingTakesIt()
    {
        PlaceIn("safe", room => Put(Resources.Load<GameObject>("PassiveSkill/Passive_pickup_0003"), room, new Vector3(0f, -0.1f, 0f)));
        string[] skills = null;
        bool tooltip = false;
        // Ors in each frame's result, so a tooltip panel shown on any frame counts even if it has
        // closed by the end.
        Engine.FrameEnded += () => tooltip |= GameObject.Find("PassiveSkillPanel(Clone)");
        RunHost(ToSafeRoom + "Interact\n\n", () => skills = Hero.ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray());

        // Only relic 3 is held afterwards, so the pickup gave exactly one skill.
        Assert.Equal(new[] { "3" }, skills);
        Assert.True(tooltip);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AnEnchantedSwordsHitBurnsAndStunsTheGoblinUnderItsStatusIcons()
    {
        PlaceIn("safe", room => Lay<WeaponSingleHandSword>(room, "SingleHandSword", 2, typeof(BuffPeriodicDamageFire), typeof(BuffHammerBreaker)));
        // Each call builds its own Seen check for a child named icon plus (Clone) under the
        // goblin, so fire and stun are tracked separately.
        Func<string, Func<bool>> shown = icon => Seen(() => GameObject.Find("Goblin") is GameObject g && g.transform.Find(icon + "(Clone)"));
        var fire = shown("Fire");
        var stun = shown("Stun");
        int hp = 0;
        // Interact takes the laid sword and NextWeapon brings it up before the walk to the goblin;
        // the callback reads the goblin's CurrentHP at the end.
        RunHost(ToSafeRoom + "Interact\n\nNextWeapon\n\n" + ToGoblin + "Atk\n\n", () => hp = GameObject.Find("Goblin").GetComponent<UnitController>().CurrentHP);

        Assert.True(fire());
        Assert.True(stun());
        // Worked through: the goblin starts at 10, the fixed 2-damage blow leaves 8, the fire
        // takes 4 more to leave 4.
        Assert.Equal(10 - 2 - 4, hp);   // the blow, then a second of fire
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Theory]
    [InlineData("Atk\n\n\n", 5)]                        // a tap: the least drawn shot, a quarter of the bow's damage
    [InlineData("+Atk\n+Atk\n+Atk\n\n\n", 20)]         // Atk held a second and a half, then let go: the fully drawn shot
    public void ABowPickedUpShootsAnArrowAtTheEnemyThePlayerPointsTheMouseAt(string shoot, int damage)
    {
        PlaceIn("safe", room => Lay<WeaponBow>(room, "Bow", 20));
        UnitController enemy = null;
        // The enemy appears 2 units right of the player with 40 HP, so the tap case expects 35 and
        // the full draw 20.
        OnceInTheRoom(player => enemy = Enemy(player.transform.position + new Vector3(2f, 0f, 0f), 40));
        // Re-aimed every frame, so the mouse keeps to the enemy's screen position whatever the
        // camera does.
        Engine.FrameEnded += () => { if (enemy) Input.mousePosition = Camera.main.WorldToScreenPoint(enemy.transform.position); };
        var shot = Seen(() => GameObject.Find("Range_Arrow(Clone)"));
        // Input is static, so the mouse is reset even if the run throws, and later tests start
        // from Vector3.zero.
        try { RunHost(ToSafeRoom + "Interact\n\nNextWeapon\n\n" + shoot); }
        finally { Input.mousePosition = Vector3.zero; }

        Assert.True(shot());
        Assert.Equal(40 - damage, enemy.CurrentHP);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ABoomerangPickedUpIsThrownHitsTheEnemyAndComesBackToThePlayer()
    {
        PlaceIn("safe", room => Lay<WeaponBase>(room, "Boomerang", 10));
        UnitController enemy = null;
        // The enemy goes 0.8 units along the direction the player faces, taken from
        // Oritation2Direction of its Orientation, so a throw straight ahead meets it.
        OnceInTheRoom(player => enemy = Enemy(player.transform.position + (Vector3)SCBUtility.UnitUtility.Oritation2Direction(player.Orientation) * 0.8f, 40));
        var thrown = Seen(() => GameObject.Find("Boomerang(Clone)"));
        bool back = false;
        RunHost(ToSafeRoom + "Interact\n\nNextWeapon\n\nAtk\n\n\n\n", () => back = !GameObject.Find("Boomerang(Clone)") && GameObject.Find("Pickup_Boomerang(Clone)"));

        Assert.True(thrown());
        // 40 - 10 = 30: the test requires a single hit, so the return flight must not strike
        // again.
        Assert.Equal(40 - 10, enemy.CurrentHP);
        Assert.True(back);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ARabbitHoleLeadsToTheIsolatedRoomWhoseHoleLeadsBack()
    {
        PlaceIn("ToChapter1", exit =>
        {
            // the designer's chapter: the first one, with a hideout that no door reaches
            var chapter = UnityEngine.Object.Instantiate(exit.GetComponent<NextSceneTrigger>().NextLayout);
            // The hideout's builder makes an inactive root with a 12.8 by 10.24 trigger floor, a
            // Room with its marks and a Spawn child, then activates it.
            UnityEngine.SceneManagement.SceneManager.Register("hideout", () =>
            {
                var root = new GameObject("hideout", typeof(BoxCollider2D));   // its floor, its spawn point
                root.SetActive(false);
                root.GetComponent<BoxCollider2D>().isTrigger = true;
                root.GetComponent<BoxCollider2D>().size = new Vector2(12.8f, 10.24f);
                var room = root.AddComponent<LordeTo.Room>();
                // 80 by 64 marks, 5120 in all, each Tile.Unit; 12.8 / 80 and 10.24 / 64 both give
                // 0.16, so each mark covers a 0.16-unit square of the floor.
                Set(room, "UnitMarks", new LordeTo.RoomMark { Width = 80, Height = 64, Marks = Enumerable.Repeat(LordeTo.Tile.Unit, 80 * 64).ToArray() });
                room.PlayerSpawnPivot = Child(root, "Spawn").transform;
                root.SetActive(true);
            });
            // The instantiated chapter gets hideout as its only isolated room config and becomes
            // the exit's next layout, so the chapter entered from ToChapter1 carries it.
            Set(chapter, "IsolatedConfigs", new[] { Scenes.RoomConfig("hideout", ProceduralDungeon.RoomCategory.Safe, 0) });
            exit.GetComponent<NextSceneTrigger>().NextLayout = chapter;
        });
        PlaceIn("safe", room =>
        {
            var hole = Put(Resources.Load<GameObject>("Environment/RabbitHole"), room, new Vector3(-1.5f, 0f, 0f));   // a hole to the hideout
            Set(hole.GetComponent<RabbitHoleTrigger>(), "specialRoomName", "hideout");
        });
        var hidden = Seen(() => LordeTo.Area.Current && LordeTo.Area.Current.name == "hideout" && InitTest.Player.activeSelf && GameObject.Find("RabbitBack(Clone)"));
        string back = null;
        // Left and Interact enter the hole, twelve blank lines let the hideout come up, then
        // Interact and twelve more lines take the player back to safe.
        RunHost(ToSafeRoom + "Left\nInteract\n" + new string('\n', 12) + "Interact\n" + new string('\n', 12), () => back = LordeTo.Area.Current.name);

        Assert.True(hidden());
        Assert.Equal("safe", back);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TheShockwaveRelicsExtraDamageShowsTheDefaultHitEffect()
    {
        PlaceIn("safe", room => Put(Resources.Load<GameObject>("PassiveSkill/Passive_pickup_0001"), room, new Vector3(0f, -0.1f, 0f)));
        // The goblin gets 40 HP, so blow and shockwave both land without killing it: 40 - 10 - 5 =
        // 25.
        ToughGoblin();
        var effect = Seen(() => GameObject.Find("effect_critical_att(Clone)"));
        int hp = 0;
        RunHost(ToSafeRoom + "Interact\n\n" + ToGoblin + "Atk\n\n", () => hp = GameObject.Find("Goblin").GetComponent<UnitController>().CurrentHP);

        Assert.Equal(40 - 10 - 5, hp);   // the blow, then the shockwave
        Assert.True(effect());
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AKilledEnemyDropsItsCoins()
    {
        int before = 0, wallet = 0;
        OnceInTheRoom(player =>
        {
            // Coins are read on arrival in the room, so only the gain from this kill is compared.
            before = player.GetComponent<PlayerWallet>().Coins;
            Enemy(player.transform.position + new Vector3(0.6f, 0f, 0f), 40).HPMAXOrg = 40;   // an enemy that carries coins
        });
        // Four strikes, each followed by three blank lines; the wallet must end 20 coins above
        // before.
        RunHost(ToSafeRoom + "Atk\n\n\n\nAtk\n\n\n\nAtk\n\n\n\nAtk\n\n\n\n", () => wallet = InitTest.Player.GetComponent<PlayerWallet>().Coins);

        Assert.Equal(20, wallet - before);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TheRelicThreeInOneOffersTheRelicsAndThePlayerTakesThePickedOne()
    {
        LordeTo.PathBonus bonus = null;
        PlaceIn("safe", room =>
        {
            var pillar = new GameObject("RelicPillar");   // the camp's relic pillar, its relic ball first
            pillar.SetActive(false);
            pillar.transform.SetParent(room, false);
            pillar.transform.localPosition = new Vector3(1f, 1f, 0f);
            // The Ball child with its ParticleSystem exists before PathBonus is added, and the
            // pillar is activated only once both are there.
            new GameObject("Ball", typeof(ParticleSystem)).transform.SetParent(pillar.transform, false);
            bonus = pillar.AddComponent<LordeTo.PathBonus>();
            pillar.SetActive(true);
        });
        // An offer counts once a UIRelicSelector holds three UIPanelItemTooltips.
        var offered = Seen(() => UnityEngine.Object.FindObjectOfType<SCBUI.UIRelicSelector>() is SCBUI.UIRelicSelector w && w.GetComponentsInChildren<UIPanelItemTooltips>().Length == 3);
        string[] skills = null;
        // Thirty frames after arrival the pillar flashes; the script's UISubmit then takes the
        // relic selected.
        Engine.FrameEnded += () => { if (Time.frameCount == InSafeRoom + 30) bonus.FlashWhite(); };
        RunHost(ToSafeRoom + "\n\n\n\n\nUISubmit\n\n\n\n\n\n\n\n", () => skills = Hero.ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray());

        Assert.True(offered());
        // Exactly one skill afterwards: the picked relic, not all three.
        Assert.Single(skills);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TheCampsShopsOpenAndCancelClosesThem()
    {
        ProceduralDungeon.Route route = null;
        Fungus.Flowchart flow = null;
        CombatSkillNpc npc = null;
        PlaceIn("safe", room =>
        {
            // the camp: its route with the food, items and weapons on offer, the flowchart, the skill NPC
            var camp = new GameObject("Camp");
            camp.SetActive(false);
            camp.transform.SetParent(room, false);
            flow = camp.AddComponent<Fungus.Flowchart>();
            flow.AddBlock("End");
            var food = new GameObject("Food_Apple");
            food.SetActive(false);
            food.AddComponent<SupplyPickUp>().HP = 20;
            // SupplyOptions is a private array whose element type is reached only through this
            // field, so the one-entry array, its element and its Prefab are all built by
            // reflection.
            var field = typeof(ProceduralDungeon.Route).GetField("SupplyOptions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var supplies = Array.CreateInstance(field.FieldType.GetElementType(), 1);
            supplies.SetValue(Activator.CreateInstance(supplies.GetType().GetElementType()), 0);
            supplies.GetType().GetElementType().GetField("Prefab").SetValue(supplies.GetValue(0), Resources.MakeAsset(food));
            var bomb = new GameObject("Item_Bomb");
            bomb.SetActive(false);
            bomb.AddComponent<PickUpCastSkill>().ID = "bomb";
            var provider = camp.AddComponent<WeaponDataProvider>();
            // One weapon group keyed by Chest.FormatKey(true), holding SingleSword01 at priority
            // 1.
            provider.ListGroup.Add(new WeaponDataProvider.DataProviderGroup { key = LordeTo.Chest.FormatKey(true), Items = { new WeaponDataProvider.DataProviderItem { priority = 1, ListPrefabs = { Resources.Load<GameObject>("Weapon/SingleSword01") } } } });
            route = camp.AddComponent<ProceduralDungeon.Route>();
            field.SetValue(route, supplies);
            Set(route, "predefinedItems", new ItemBase[] { Resources.MakeAsset(bomb).GetComponent<ItemBase>() });
            Set(route, "weaponSpawnPositions", new[] { camp.transform });
            npc = camp.AddComponent<CombatSkillNpc>();
            Set(npc, "route", route);
            Set(npc, "skills", new[] { Resources.Load<PassiveSkill_ItemPickUp>("PassiveSkill/Passive_pickup_0001") });
            camp.SetActive(true);
        });
        // Each entry pairs an opener with the panel type it must bring up; the ability options and
        // the skill NPC both expect UIPanelItemSelector.
        var shops = new (Action open, Type panel)[]
        {
            (() => route.ShowRelicsOptions(flow, "End"), typeof(UIDrugDealerPanel)),
            (() => route.ShowResourceOptions(flow, "End"), typeof(UIFoodShopSelector)),
            (() => route.ShowWeaponShop(flow, "End"), typeof(UIWeaponShopSelector)),
            (() => route.ShowEquippedWeapons(flow, "End"), typeof(UIWeaponEnhance)),
            (() => route.ShowItemShopOptions(flow, "End"), typeof(UIItemShopSelector)),
            (() => route.ShowAbilityOptions(flow, "End"), typeof(UIPanelItemSelector)),
            (() => npc.ShowSkillOptions(flow, "End"), typeof(UIPanelItemSelector)),
        };
        var opened = new System.Collections.Generic.List<string>();
        var closed = new System.Collections.Generic.List<string>();
        const int arrived = InSafeRoom;   // each shop: opened, seen a line later, cancelled on the third line, gone by the fifth
        Engine.FrameEnded += () =>
        {
            // Frames since arrival fall into 120-frame slots: k is the shop, at the frame within
            // its slot; frame arrived + 245 gives k = 2, at = 5.
            int k = (Time.frameCount - arrived) / 120, at = (Time.frameCount - arrived) % 120;
            // Nothing runs before arrival; the slot k == shops.Length is kept only to check that
            // the last shop closed.
            if (Time.frameCount < arrived || k > shops.Length) return;
            var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // At a slot's first frame, the previous shop counts as closed only if no object of its
            // panel type remains.
            if (at == 0 && k > 0 && !UnityEngine.Object.FindObjectOfType(shops[k - 1].panel)) closed.Add(shops[k - 1].panel.Name);
            if (at == 0 && k < shops.Length) shops[k].open();
            // At frame 55 of the slot the shop counts as opened only if the UI selection is an
            // active object carrying the expected panel.
            if (at == 55 && k < shops.Length && selected && selected.GetComponent(shops[k].panel) && selected.activeInHierarchy) opened.Add(shops[k].panel.Name);
        };
        // Four script lines per shop with UICancel third, plus one more line for the final slot.
        RunHost(ToSafeRoom + string.Concat(Enumerable.Repeat("\n\nUICancel\n\n", shops.Length)) + "\n");

        // Both lists must match the shops in order, so a shop missing or out of order fails.
        Assert.Equal(shops.Select(s => s.panel.Name), opened);
        Assert.Equal(shops.Select(s => s.panel.Name), closed);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TheCampsDrugDealerOffersThePotionsAndSellsOneForItsPrice()
    {
        ProceduralDungeon.Route route = null;
        Fungus.Flowchart flow = null;
        PlaceIn("safe", room =>
        {
            var camp = new GameObject("Camp");
            camp.transform.SetParent(room, false);
            flow = camp.AddComponent<Fungus.Flowchart>();
            flow.AddBlock("End");
            route = camp.AddComponent<ProceduralDungeon.Route>();
        });
        int hpMax = 0;
        OnceInTheRoom(player =>
        {
            // Ten Deluxe in hand, so the final 5 means the bought potion cost 5.
            player.GetComponent<PlayerWallet>().Deluxe = 10;
            hpMax = player.HPMAX;
            route.ShowRelicsOptions(flow, "End");
        });
        // The dealer's labels are checked: the name shown, the price text under Group/Pot2 and an
        // active Icon.
        var offered = Seen(() => UnityEngine.Object.FindObjectOfType<UIDrugDealerPanel>() is UIDrugDealerPanel dealer
            && dealer.transform.Find("labelName").GetComponent<UnityEngine.UI.Text>().text == "Vitality Potion"
            && dealer.transform.Find("Group/Pot2/Price").GetComponent<UnityEngine.UI.Text>().text == "<color=white>8</color>"
            && dealer.transform.Find("Icon").gameObject.activeSelf);   // the potion's icon
        int deluxe = 0, hpMaxAfter = 0;
        string[] skills = null;
        RunHost(ToSafeRoom + "\nUISubmit\n\n", () =>
        {
            deluxe = InitTest.Player.GetComponent<PlayerWallet>().Deluxe;
            hpMaxAfter = Hero.HPMAX;
            skills = Hero.ThePassiveSkillMgr.AllSkills().Select(m => m.ID).ToArray();
        });

        Assert.True(offered());
        Assert.Equal(5, deluxe);
        // Skill 6 must appear both in PlayerAbility.AquiredSkills and among the passive skills.
        Assert.True(SeldaVan.PlayerAbility.AquiredSkills.ContainsKey(6));
        Assert.Equal(hpMax + 20, hpMaxAfter);   // the vitality potion acts on him at once
        Assert.Contains("6", skills);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AShieldBrokenByABlowTellsTheRelicsThatActOnIt()
    {
        var broken = new System.Collections.Generic.List<object>();
        OnceInTheRoom(player =>
        {
            // Each SHIELD_BREAK message adds its first argument, so Assert.Single demands exactly
            // one break.
            Mivador.MessageCenter.shared.Register("SHIELD_BREAK", (w, l) => broken.Add(w));   // as OnShieldBroken listens
            PassiveSkill.AddShield.Create(player, "relic", 5);   // a shield relic's shield
            Enemy(player.transform.position + new Vector3(0.3f, 0f, 0f), 100, 10);
        });
        var burst = Seen(() => GameObject.Find("ShieldEnd(Clone)"));
        RunHost(ToSafeRoom + "\n\n");

        Assert.Single(broken);
        Assert.True(burst());
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
