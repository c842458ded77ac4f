using System;
using System.Linq;
using NorviLor;
using SeldaVan;
using UnityEngine;
using Xunit;

/// Issue 22: the assets the game loads by name are the host's; each job runs on them through the start.
public class AssetTests : TestWorld
{
    const string ToGoblin = ToBattleRoom + "Right\nRight\nRight\nRight\n";

    /// Places designer content in a room of the run, once, as the room's scene comes up.
    static void PlaceIn(string room, Action<Transform> place)
    {
        bool placed = false;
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
            goblin.HPMAXOrg = goblin.HP = goblin.CurrentHP = 40;
        });
    }

    static GameObject Put(GameObject prefab, Transform room, Vector3 at)
    {
        var go = UnityEngine.Object.Instantiate(prefab, room);
        go.transform.localPosition = at;
        return go;
    }

    [Fact]
    public void WalkingUpToARelicAndInteractingTakesIt()
    {
        PlaceIn("safe", room => Put(Resources.Load<GameObject>("PassiveSkill/Passive_pickup_0003"), room, new Vector3(0f, -0.1f, 0f)));
        string[] skills = null;
        bool tooltip = false;
        Engine.FrameEnded += () => tooltip |= GameObject.Find("PassiveSkillPanel(Clone)");
        RunHost(ToSafeRoom + "Interact\n\n", () => skills = InitTest.Player.GetComponent<UnitController>().ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray());

        Assert.Equal(new[] { "3" }, skills);
        Assert.True(tooltip);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AnEnchantedSwordsHitBurnsAndStunsTheGoblinUnderItsStatusIcons()
    {
        PlaceIn("safe", room =>
        {
            UnityEngine.Object.Destroy(room.Find("Weapon_GreatSword").gameObject);   // an enchanted sword lies there instead
            var sword = new GameObject("Weapon_FireSword", typeof(BoxCollider2D));
            sword.SetActive(false);
            sword.transform.SetParent(room, false);
            sword.transform.localPosition = new Vector3(0.3f, 0.3f, 0f);
            sword.GetComponent<BoxCollider2D>().isTrigger = true;
            new GameObject("icon", typeof(SpriteRenderer)).transform.SetParent(sword.transform, false);
            var w = sword.AddComponent<WeaponSingleHandSword>();
            w.WeaponCategoryName = "SingleHandSword";
            w.DamageMin = w.DamageMax = 2;
            sword.AddComponent<BuffPeriodicDamageFire>();
            sword.AddComponent<BuffHammerBreaker>();
            sword.SetActive(true);
        });
        Func<string, Func<bool>> shown = icon => Seen(() => GameObject.Find("Goblin") is GameObject g && g.transform.Find(icon + "(Clone)"));
        var fire = shown("Fire");
        var stun = shown("Stun");
        int hp = 0;
        RunHost(ToSafeRoom + "Interact\n\nNextWeapon\n\n" + ToGoblin + "Atk\n\n", () => hp = GameObject.Find("Goblin").GetComponent<UnitController>().CurrentHP);

        Assert.True(fire());
        Assert.True(stun());
        Assert.Equal(10 - 2 - 4, hp);   // the blow, then a second of fire
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TheShockwaveRelicsExtraDamageShowsTheDefaultHitEffect()
    {
        PlaceIn("safe", room => Put(Resources.Load<GameObject>("PassiveSkill/Passive_pickup_0001"), room, new Vector3(0f, -0.1f, 0f)));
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
            before = player.GetComponent<PlayerWallet>().Coins;
            Enemy(player.transform.position + new Vector3(0.6f, 0f, 0f), 40).HPMAXOrg = 40;   // an enemy that carries coins
        });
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
            new GameObject("Ball", typeof(ParticleSystem)).transform.SetParent(pillar.transform, false);
            bonus = pillar.AddComponent<LordeTo.PathBonus>();
            pillar.SetActive(true);
        });
        var offered = Seen(() => UnityEngine.Object.FindObjectOfType<SCBUI.UIRelicSelector>() is SCBUI.UIRelicSelector w && w.GetComponentsInChildren<UIPanelItemTooltips>().Length == 3);
        string[] skills = null;
        Engine.FrameEnded += () => { if (Time.frameCount == 60 + 22 * 30) bonus.FlashWhite(); };
        RunHost(ToSafeRoom + "\n\n\n\n\nUISubmit\n\n\n\n\n\n\n\n", () => skills = InitTest.Player.GetComponent<UnitController>().ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray());

        Assert.True(offered());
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
            var field = typeof(ProceduralDungeon.Route).GetField("SupplyOptions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var supplies = Array.CreateInstance(field.FieldType.GetElementType(), 1);
            supplies.SetValue(Activator.CreateInstance(supplies.GetType().GetElementType()), 0);
            supplies.GetType().GetElementType().GetField("Prefab").SetValue(supplies.GetValue(0), Resources.MakeAsset(food));
            var bomb = new GameObject("Item_Bomb");
            bomb.SetActive(false);
            bomb.AddComponent<PickUpCastSkill>().ID = "bomb";
            var provider = camp.AddComponent<WeaponDataProvider>();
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
        const int arrived = 60 + 21 * 30;   // each shop: opened, seen a line later, cancelled on the third line, gone by the fifth
        Engine.FrameEnded += () =>
        {
            int k = (Time.frameCount - arrived) / 120, at = (Time.frameCount - arrived) % 120;
            if (Time.frameCount < arrived || k > shops.Length) return;
            var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            if (at == 0 && k > 0 && !UnityEngine.Object.FindObjectOfType(shops[k - 1].panel)) closed.Add(shops[k - 1].panel.Name);
            if (at == 0 && k < shops.Length) shops[k].open();
            if (at == 55 && k < shops.Length && selected && selected.GetComponent(shops[k].panel) && selected.activeInHierarchy) opened.Add(shops[k].panel.Name);
        };
        RunHost(ToSafeRoom + string.Concat(Enumerable.Repeat("\n\nUICancel\n\n", shops.Length)) + "\n");

        Assert.Equal(shops.Select(s => s.panel.Name), opened);
        Assert.Equal(shops.Select(s => s.panel.Name), closed);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
