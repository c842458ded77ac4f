/*
 * Drives the game's run shops, meta item shop, HUD, environment props and minimap corridor through
 * scripted scenes, and checks what each one shows and changes. The static helpers build each UI or
 * prop the way its prefab would hold it. Objects are created inactive and their fields are filled.
 * They are then either registered as resources for the game code to instantiate, or activated in
 * place once complete. The Mark and NoteIndex classes collect into static lists that are cleared
 * before use, and every test ends by requiring the shared Errors list to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using DorlavanL;
using LordeTo;
using Mivador;
using NorviLor;
using ProceduralDungeon;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Builds on TestWorld, whose Child, Set, Engine, Errors and input helpers the tests here lean on.
/// </summary>
public class UiMoreTests : TestWorld
{

    /// <summary>
    /// Sets up the services the scenes need before any UI opens: a DbUtil component, later reached
    /// through DbUtil.active, the prefs, and an EventSystem so UI navigation and submit events have
    /// somewhere to go.
    /// </summary>
    static void Boot()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        PrefsUtil.Initialize();
        new GameObject("EventSystem", typeof(EventSystem));
    }

    /// <summary>
    /// Makes a named RectTransform child carrying a Text and returns the Text, for wiring a panel's
    /// label field.
    /// </summary>
    static Text Label(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
    }

    /// <summary>
    /// Same as Label but with an Image, for icon, mark and background fields.
    /// </summary>
    static Image Img(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
    }

    /// <summary>
    /// A 1×1 sprite used wherever a prefab only needs some icon; each call makes a distinct object,
    /// which lets the HUD test compare icons by reference.
    /// </summary>
    static Sprite Blank() { return Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero); }

    /// The local player as the run holds it: registered with UnitMgr under the client index, with a wallet.
    static UnitController Player(System.Action<GameObject> parts = null)
    {
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        // Kept inactive while its components are added, so by Unity's rules none of their Awake or
        // OnEnable calls run until every part is in place, including those the callback adds.
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<PlayerWallet>();
        go.AddComponent<CameraFollower>();
        go.AddComponent<PlayerAbility>();
        // The optional callback adds extra components before activation, as the HUD test does with
        // the action manager and roll controller.
        parts?.Invoke(go);
        go.SetActive(true);
        // Registration comes after activation, so the unit's components have already woken when
        // UnitMgr receives it.
        Singleton<UnitMgr>.shared.AddUnitToDict(Singleton<GameNetWorkMgr>.shared.ClientIndex, go);
        return uc;
    }

    /// <summary>
    /// Builds a one-handed sword with an icon child and a 10 to 20 damage range; the enhancer scene
    /// later expects the attack text to end with these two values.
    /// </summary>
    static WeaponBase Weapon(string name, bool asset = false)
    {
        var w = new GameObject(name);
        // As an asset the object is deactivated first, like the other templates here, so the
        // stored template's components stay dormant.
        if (asset) w.SetActive(false);
        Child(w, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Blank();
        var wb = w.AddComponent<WeaponSingleHandSword>();
        wb.DamageMin = 10;
        wb.DamageMax = 20;
        if (asset) Resources.MakeAsset(w);
        return wb;
    }

    /// A Fungus command that notes the block it runs in.
    class Mark : Fungus.Command
    {
        /// <summary>
        /// Shared by every Mark across flowcharts; Flow clears it, so it holds only the blocks run
        /// since the last Flow call, in the order they ran.
        /// </summary>
        public static readonly List<string> Ran = new List<string>();
        public string Name;
        /// <summary>
        /// Records its name, then calls Continue so the block moves on instead of stalling on this
        /// command.
        /// </summary>
        public override void OnEnter() { Ran.Add(Name); Continue(); }
    }

    /// <summary>
    /// Creates a flowchart with one block per name, each holding a single Mark named after it, so
    /// Mark.Ran later tells which blocks the game code started and in what order.
    /// </summary>
    static Fungus.Flowchart Flow(params string[] blocks)
    {
        // Clearing here means building a new flowchart also forgets what the previous one ran.
        Mark.Ran.Clear();
        var flow = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
        foreach (var b in blocks)
        {
            var block = flow.AddBlock(b);
            // The mark is a component on the flowchart's object and is also put in the block's
            // command list; the list is what makes the block execute it.
            var mark = flow.gameObject.AddComponent<Mark>();
            mark.Name = b;
            block.CommandList.Add(mark);
        }
        return flow;
    }

    /// <summary>
    /// Builds one side of the enhancer's comparison, an icon and four text fields named as the
    /// panel's fields, so the scene can reach "Now/attack" and "Next/attack" by path.
    /// </summary>
    static UIWeaponEnhanceInfoPanel InfoPanel(GameObject parent, string name)
    {
        var go = Child(parent, name, typeof(RectTransform));
        var p = go.AddComponent<UIWeaponEnhanceInfoPanel>();
        Set(p, "icon", Img(go, "Icon"));
        foreach (var f in new[] { "title", "category", "attack", "story" }) Set(p, f, Label(go, f));
        return p;
    }

    /// <summary>
    /// Builds one weapon row of the enhancer: a toggle, an icon, a price label and a Levels child
    /// holding a single mark toggle.
    /// </summary>
    static UIWeaponEnhanceToggle EnhanceToggle(GameObject parent, string name)
    {
        var go = Child(parent, name, typeof(RectTransform), typeof(Toggle));
        // Joining the parent's ToggleGroup keeps at most one weapon row on at a time.
        go.GetComponent<Toggle>().group = parent.GetComponent<ToggleGroup>();
        var t = go.AddComponent<UIWeaponEnhanceToggle>();
        Set(t, "icon", Img(go, "Icon"));
        Set(t, "price", Label(go, "Price"));
        var levels = Child(go, "Levels", typeof(RectTransform));
        // Only one level mark exists; the scene checks it turns on after a single enhancement.
        Set(t, "levelMark", Child(levels, "Mark", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>());
        return t;
    }

    // 11.4 run shops: the weapon shop, the weapon enhancer and the drug dealer, each opened by the camp route's flowchart
    [Fact]
    public void WeaponShopSellsAWeaponTheEnhancerUpgradesOneAndTheDrugDealerTeachesASkill()
    {
        Boot();
        var uc = Player();
        var wallet = uc.GetComponent<PlayerWallet>();
        // One engine step runs the player's start-up before the wallet is filled.
        Engine.Step();
        wallet.Coins = 150;
        // One exit block per shop; each shop is handed one name, and the checks on Mark.Ran show
        // which block ran when it closed.
        var flow = Flow("End", "Enhanced", "Dealt");
        var provider = Singleton<WeaponDataProviderMgr>.shared;
        // White weapons get a base price of 100; the row price is later checked to lie between 80
        // and 100.
        provider.InitPrices(new Dictionary<WeaponGradeEnum, int> { { WeaponGradeEnum.WHITE, 100 } });
        var item = new WeaponDataProvider.DataProviderItem { priority = 1 };
        item.ListPrefabs.Add(Weapon("Weapon_Axe", true).gameObject);
        // A single group keyed as Chest formats it, holding one item whose only prefab is the axe
        // asset.
        provider.ListGroup.Add(new WeaponDataProvider.DataProviderGroup { key = Chest.FormatKey(true), Items = { item } });

        // the weapon shop canvas: a scroll list of rows (icon, price, sold-out mark)
        var canvas = new GameObject("WeaponShopCanvas", typeof(RectTransform), typeof(Canvas));
        // The canvas stays inactive as a template; the shop is expected to instantiate it from
        // UI/WeaponShopCanvas.
        canvas.SetActive(false);
        var view = Child(canvas, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.viewport = Child(view.gameObject, "Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
        view.content = Child(view.viewport.gameObject, "Content", typeof(RectTransform), typeof(ToggleGroup), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        view.vertical = true;
        view.verticalScrollbar = Child(view.gameObject, "Scrollbar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        // The row template lives inactive on the canvas and is given to the selector as
        // ItemIconPrefab; its Toggle joins the content's group so one row is chosen at a time.
        var row = Child(canvas, "MiniShopWeapon", typeof(RectTransform), typeof(Toggle));
        row.GetComponent<Toggle>().group = view.content.GetComponent<ToggleGroup>();
        row.SetActive(false);
        var mini = row.AddComponent<MiniShopWeapon>();
        Set(mini, "icon", Img(row, "Icon"));
        Set(mini, "priceLabel", Label(row, "Price"));
        Set(mini, "soldout", Child(row, "Soldout", typeof(RectTransform)));
        var shop = canvas.AddComponent<UIWeaponShopSelector>();
        shop.ItemIconPrefab = row;
        shop.itemListRect = view.content;
        Resources.Register("UI/WeaponShopCanvas", Resources.MakeAsset(canvas));

        // The route is built inactive and its component disabled, so its own update logic does not
        // run; only its Show methods are called directly.
        var routeGo = new GameObject("Route");
        routeGo.SetActive(false);
        var route = routeGo.AddComponent<Route>();
        route.enabled = false;
        var spot = Child(routeGo, "Spot").transform;
        spot.position = new Vector3(3, 0, 0);
        // One spawn spot at (3, 0, 0); a bought weapon is expected to land exactly there.
        Set(route, "weaponSpawnPositions", new[] { spot });
        routeGo.SetActive(true);

        // Opens the shop with the flowchart and the block to run when it closes.
        route.ShowWeaponShop(flow, "End");
        Engine.Step(5);
        // FindObjectOfType skips inactive objects, so this finds the opened instance rather than
        // the inactive template registered above.
        var open = Object.FindObjectOfType<UIWeaponShopSelector>();
        // Three to five rows are accepted, so the exact stock size is not pinned down.
        Assert.InRange(open.ItemPanels.Count, 3, 5);
        // While a shop is open the game's own input must be off.
        Assert.False(GameInputOn);
        var price = open.ItemPanels[0].transform.Find("Price").GetComponent<Text>().text;
        Assert.Matches("^<color=white>(8[0-9]|9[0-9]|100)</color>$", price);
        // Strips the 13-character "<color=white>" prefix and the 8-character "</color>" suffix:
        // for "<color=white>95</color>", of length 23, Substring(13, 23 - 21) gives "95".
        int cost = int.Parse(price.Substring(13, price.Length - 21));
        Submit(open.gameObject);
        Engine.Step(2);
        // The purchase takes the parsed price off the 150 coins, and the row shows its sold-out
        // mark.
        Assert.Equal(150 - cost, wallet.Coins);
        Assert.True(open.ItemPanels[0].transform.Find("Soldout").gameObject.activeSelf);
        // Searches under the spawn spot, inactive objects included, for the bought weapon.
        var bought = spot.GetComponentInChildren<WeaponBase>(true);
        Assert.NotNull(bought);
        // After a second of play the weapon must sit on the spot and be active in the hierarchy.
        Engine.Run(1f);
        Assert.Equal(spot.position, bought.transform.position);   // thrown out onto the spawn spot, in sight
        Assert.True(bought.gameObject.activeInHierarchy);
        // Moving down selects the second row; after paying 80 to 100, at most 70 coins remain, and
        // the scene relies on that row's price being higher, so the coins stay unchanged.
        Move(open.gameObject, MoveDirection.Down);
        Engine.Step();
        Submit(open.gameObject);                                   // the second one costs more than is left
        Engine.Step(2);
        Assert.Equal(150 - cost, wallet.Coins);
        // Cancel closes the shop; this instance is deactivated rather than destroyed, and game
        // input comes back.
        Cancel(open.gameObject);
        Engine.Step(2);
        Assert.False(open.gameObject.activeSelf);
        Assert.True(GameInputOn);
        // Only the End block has run, exactly once, so the shop fired its own close block and no
        // other.
        Assert.Equal(new[] { "End" }, Mark.Ran);

        // the weapon enhancer: one toggle per held weapon, the weapon now and enhanced side by side
        var sword = Weapon("Sword");
        // The sword is the only held weapon, so row W0 shows it and row W1 shows "--" for its
        // price.
        uc.Weapons.AddWeapon(sword);
        wallet.Coins = 100;
        var enh = new GameObject("WeaponEnhanceCanvas", typeof(RectTransform), typeof(Canvas));
        enh.SetActive(false);
        var group = Child(enh, "Weapons", typeof(RectTransform), typeof(ToggleGroup));
        var panel = enh.AddComponent<UIWeaponEnhance>();
        // Two weapon rows and two info panels, Now and Next, are set as the panel's lists on the
        // inactive template.
        Set(panel, "weapons", new List<UIWeaponEnhanceToggle> { EnhanceToggle(group, "W0"), EnhanceToggle(group, "W1") });
        Set(panel, "infoPanels", new List<UIWeaponEnhanceInfoPanel> { InfoPanel(enh, "Now"), InfoPanel(enh, "Next") });
        Set(panel, "arrow", Child(enh, "Arrow", typeof(RectTransform)));
        Set(panel, "coins", Label(enh, "Coins"));
        Resources.Register("UI/WeaponEnhanceCanvas", Resources.MakeAsset(enh));
        route.ShowEquippedWeapons(flow, "Enhanced");
        Engine.Step(2);
        var ep = Object.FindObjectOfType<UIWeaponEnhance>();
        Text T(string path) => ep.transform.Find(path).GetComponent<Text>();
        // With 100 coins, the first enhancement's price of 80 is affordable and shown in white.
        Assert.Equal("<color=white>80</color>", T("Weapons/W0/Price").text);
        Assert.Equal("--", T("Weapons/W1/Price").text);
        Assert.Equal("100", T("Coins").text);
        // Now shows the sword's current 10 to 20 range; Next must differ, since it shows the
        // enhanced stats.
        Assert.EndsWith("10 ~ 20</color>", T("Now/attack").text);
        Assert.NotEqual(T("Now/attack").text, T("Next/attack").text);
        Submit(ep.gameObject);
        // 100 - 80 = 20 coins remain, and the sword has one enhancement.
        Assert.Equal(20, wallet.Coins);
        Assert.Equal(1, sword.EnhancedCount);
        // The next level costs 120, more than the 20 left, so it is red: white and red mark
        // affordable and unaffordable prices.
        Assert.Equal("<color=red>120</color>", T("Weapons/W0/Price").text);
        // The first level mark turns on after one enhancement.
        Assert.True(ep.transform.Find("Weapons/W0/Levels").GetChild(0).GetComponent<Toggle>().isOn);
        Submit(ep.gameObject);                                     // can't afford the next level
        Assert.Equal(1, sword.EnhancedCount);
        Cancel(ep.gameObject);
        Engine.Step();
        Assert.False(ep.gameObject.activeSelf);
        // Last rather than the whole list, as Mark.Ran still holds End from the weapon shop.
        Assert.Equal("Enhanced", Mark.Ran.Last());

        // the drug dealer: skills of category 5 with their level costs, paid in deluxe coins
        DbUtil.active.Execute("delete from passive_skill where category = 5");
        DbUtil.active.Execute("insert into passive_skill (id, category, name_en, desc_en) values (51, 5, 'Tonic', 'heal {0}'), (52, 5, 'Elixir', 'more')");
        // Level costs per skill: Tonic costs 3 and then 5, and Elixir costs 9 for its first level.
        DbUtil.active.Execute("insert into skill_level_cost (id, level, cost) values (51, 1, 3), (51, 2, 5), (52, 1, 9)");
        // With 4 deluxe coins, only Tonic's first level, at 3, is affordable.
        wallet.Deluxe = 4;
        var dealer = new GameObject("DrugDealerCanvas", typeof(RectTransform), typeof(Canvas));
        dealer.SetActive(false);
        var dd = dealer.AddComponent<UIDrugDealerPanel>();
        foreach (var f in new[] { "rupee", "labelName", "labelLevel", "descArea", "storyArea" }) Set(dd, f, Label(dealer, f));
        Set(dd, "labelParam", Label(Child(dealer, "ParamRow", typeof(RectTransform)), "labelParam"));
        Set(dd, "icon", Img(dealer, "Icon"));
        var pots = Child(dealer, "Pots", typeof(RectTransform), typeof(ToggleGroup));
        // Three pot toggles for two skills, each with a Price label; the spare third pot is
        // expected to be hidden.
        Set(dd, "pots", Enumerable.Range(0, 3).Select(i =>
        {
            var t = Child(pots, "Pot" + i, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
            t.group = pots.GetComponent<ToggleGroup>();
            Label(t.gameObject, "Price");
            return t;
        }).ToList());
        Resources.Register("UI/DrugDealerCanvas", Resources.MakeAsset(dealer));
        route.ShowRelicsOptions(flow, "Dealt");
        Engine.Step(2);
        var drug = Object.FindObjectOfType<UIDrugDealerPanel>();
        Text D(string path) => drug.transform.Find(path).GetComponent<Text>();
        // The rupee label shows the deluxe coins, not the ordinary ones.
        Assert.Equal("4", D("rupee").text);
        Assert.Equal("<color=white>3</color>", D("Pots/Pot0/Price").text);
        // Elixir's 9 exceeds the 4 held, hence red; Tonic's 3 does not, hence white.
        Assert.Equal("<color=red>9</color>", D("Pots/Pot1/Price").text);
        Assert.False(drug.transform.Find("Pots/Pot2").gameObject.activeSelf);
        Assert.Equal("Tonic", D("labelName").text);
        Assert.False(GameInputOn);
        Submit(drug.gameObject);
        // 4 - 3 = 1 deluxe coin left, and Tonic, id 51, is acquired at level 1.
        Assert.Equal(1, wallet.Deluxe);
        Assert.Equal(1, PlayerAbility.AquiredSkills[51].Level);
        Assert.Equal("<color=red>5</color>", D("Pots/Pot0/Price").text);   // the next level's price
        // After one purchase the level label reads 2 while the acquired level is 1, matching the
        // next level's price on the pot.
        Assert.Equal("2", D("labelLevel").text);
        Move(drug.gameObject, MoveDirection.Down);
        Assert.Equal("Elixir", D("labelName").text);
        Submit(drug.gameObject);
        // Elixir's 9 is beyond the single coin left, so submitting leaves the wallet at 1.
        Assert.Equal(1, wallet.Deluxe);
        Cancel(drug.gameObject);
        Engine.Step();
        // Unlike the weapon shop, this panel is destroyed on close; Unity's overloaded == makes a
        // destroyed object compare equal to null.
        Assert.True(drug == null);
        Assert.True(GameInputOn);
        Assert.Equal("Dealt", Mark.Ran.Last());
        // Any entries in Errors fail the test, joined one per line into the failure message.
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// <summary>
    /// Hands a built object to Resources.MakeAsset and returns the result, for prefab fields that
    /// take the template object.
    /// </summary>
    static GameObject Asset(GameObject go) { return Resources.MakeAsset(go); }

    /// An item prefab under Resources/Item with its row in the item table and the costs of its upgradable fields.
    static void ShopItem(int id, string name, params (string field, int level, double value, int cost)[] levels)
    {
        // Kept inactive like a stored prefab, and registered under Item/ with the same name
        // written to the row's prefab column, so the row and the resource agree.
        var go = new GameObject("Item_" + name);
        go.SetActive(false);
        Child(go, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Blank();
        go.AddComponent<PickUpCastSkill>().ID = name;
        Resources.Register("Item/" + go.name, Asset(go));
        // name_en, desc_en and story_en all derive from the item name; the bomb's story is later
        // expected to read "once Bomb".
        DbUtil.active.Execute($"insert into item (id, name_en, desc_en, story_en, prefab) values ({id}, '{name}', 'about {name}', 'once {name}', '{go.name}')");
        // Each tuple becomes one cost row: the field, the level, the field's value at that level
        // and its relic cost. An item given no tuples, like the Shield, has no cost rows.
        foreach (var l in levels)
            DbUtil.active.Execute($"insert into item_level_cost (id, field, level, value, cost) values ({id}, '{l.field}', {l.level}, {l.value}, {l.cost})");
    }

    // 11.5 meta shops: the item shop upgrades an owned item's field, turns a newly unlocked blueprint into upgrades, shows locked ones
    [Fact]
    public void ItemShopUpgradesAnOwnedItemAndRevealsANewlyUnlockedOne()
    {
        Boot();
        var uc = Player();
        Engine.Step();
        var wallet = uc.GetComponent<PlayerWallet>();
        // Five relics cover the bomb's next damage level at 2 but not the one after it at 8.
        wallet.Relics = 5;
        DbUtil.active.Execute("delete from item");       // the shop holds these items only
        // Bomb damage is 10 at level 1, 15 at level 2 for 2 relics, and 20 at level 3 for 8.
        ShopItem(301, "Bomb", ("damage", 1, 10, 2), ("damage", 2, 15, 2), ("damage", 3, 20, 8));
        ShopItem(302, "Potion", ("count", 1, 1, 3), ("count", 2, 2, 5));
        ShopItem(303, "Shield");
        // The bomb and the potion are owned at level 1 of one field each; the shield is not owned.
        PlayerAbility.AquireItem(301, "damage", 1);
        PlayerAbility.AquireItem(302, "count", 1);
        PlayerAbility.NewlyUnlockedItems.Add(302);       // a blueprint picked up in the last run

        // the rows: an upgrade option (name, price, level marks), its item's container, a locked item
        var up = new GameObject("UpgradeOption", typeof(RectTransform), typeof(Toggle));
        // The upgrade option template: name, price, a rupee icon and three level marks, one per
        // level in the bomb's table.
        up.SetActive(false);
        var upOp = up.AddComponent<UIItemUpgradeOption>();
        Set(upOp, "nameLabel", Label(up, "Name"));
        Set(upOp, "priceLabel", Label(up, "Price"));
        Set(upOp, "rupeeIcon", Img(up, "Rupee"));
        var marks = Child(up, "Levels", typeof(RectTransform));
        Set(upOp, "levels", Enumerable.Range(0, 3).Select(i => Child(marks, "L" + i, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>()).ToArray());
        var box = new GameObject("UpgradeContainer", typeof(RectTransform));
        box.SetActive(false);
        box.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 60);
        var container = box.AddComponent<UIItemUpgradeContainer>();
        Set(container, "icon", Img(box, "Icon"));
        Set(container, "container", Child(box, "Options", typeof(RectTransform)).GetComponent<RectTransform>());
        // The container holds its own option template, which becomes an asset before the container
        // does.
        Set(container, "upgradeOption", Asset(up).GetComponent<UIItemUpgradeOption>());
        var mark = Img(box, "New");
        // The New mark starts hidden; only the newly unlocked item's container is expected to show
        // it.
        mark.gameObject.SetActive(false);
        Set(container, "newIcon", mark);
        var locked = new GameObject("UnlockOption", typeof(RectTransform), typeof(Toggle));
        locked.SetActive(false);
        locked.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 60);
        var lockOp = locked.AddComponent<UIItemUnlockOption>();
        Set(lockOp, "icon", Img(locked, "Icon"));
        Set(lockOp, "background", Img(locked, "Bg"));
        var fx = new GameObject("UnlockFx", typeof(ParticleSystem));
        fx.SetActive(false);

        var canvas = new GameObject("ItemShop", typeof(RectTransform), typeof(Canvas));
        canvas.SetActive(false);
        var shop = canvas.AddComponent<UIItemShop>();
        var area = Child(canvas, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        area.viewport = Child(area.gameObject, "Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
        area.content = Child(area.viewport.gameObject, "Content", typeof(RectTransform), typeof(ToggleGroup)).GetComponent<RectTransform>();
        area.vertical = true;
        area.verticalScrollbar = Child(area.gameObject, "Bar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        Set(shop, "itemArea", area);
        foreach (var f in new[] { "rupee", "itemName", "itemDesc", "itemStory", "itemParam", "confirmLabel" }) Set(shop, f, Label(canvas, f));
        Set(shop, "itemValue", Label(Child(canvas, "ValueRow", typeof(RectTransform)), "itemValue"));
        Set(shop, "icon", Img(canvas, "Icon"));
        Set(shop, "fxPrefab", Asset(fx).GetComponent<ParticleSystem>());
        Set(shop, "unlockOption", Asset(locked).GetComponent<UIItemUnlockOption>());
        Set(shop, "upgradeContainer", Asset(box).GetComponent<UIItemUpgradeContainer>());
        // The shop canvas is the prefab the player's ability opens directly; it is not registered
        // under a resource path.
        uc.GetComponent<PlayerAbility>().ItemShopPrefab = Asset(canvas).GetComponent<UIItemShop>();

        // ShowItemsUnlockPanel returns the opened shop, whose OnFinished event is hooked to know
        // when it closes.
        var open = uc.GetComponent<PlayerAbility>().ShowItemsUnlockPanel();
        bool finished = false;
        open.OnFinished += () => finished = true;
        Engine.Run(2.5f);                                // the new blueprint's reveal plays first
        Text T(string path) => open.transform.Find(path).GetComponent<Text>();
        // Rows are read in order from the scroll content's direct children.
        var rows = open.GetComponentInChildren<ScrollRect>().content.Cast<Transform>().ToList();
        // Order: a container for the bomb, one for the potion, then the shield, which has no cost
        // rows and appears as a locked option.
        Assert.Equal(new[] { "UpgradeContainer(Clone)", "UpgradeContainer(Clone)", "Item_Shield" }, rows.Select(r => r.name));
        Assert.False(rows[0].Find("New").gameObject.activeSelf);
        Assert.True(rows[1].Find("New").gameObject.activeSelf);
        // After the reveal the selection rests on the newly unlocked potion, whose count goes from
        // 1 at level 1 to 2 at level 2.
        Assert.Equal("Potion", T("itemName").text);
        Assert.Equal("1 → <color=#00FF00>2</color>", T("ValueRow/itemValue").text);
        // The reveal empties the newly unlocked list.
        Assert.Empty(PlayerAbility.NewlyUnlockedItems);

        // up to the bomb's damage: level 1 of 3, the next costs 2 relics
        Move(open.gameObject, MoveDirection.Up);
        // Moving up selects the bomb's damage option, which shows its value now and at the next
        // level.
        Assert.Equal("Bomb", T("itemName").text);
        Assert.Equal("once Bomb", T("itemStory").text);
        Assert.Equal("10 → <color=#00FF00>15</color>", T("ValueRow/itemValue").text);
        var bombDamage = rows[0].GetComponentInChildren<UIItemUpgradeOption>();
        // The next level's 2 relics fit within the 5 held, hence white.
        Assert.Equal("<color=white>2</color>", bombDamage.transform.Find("Price").GetComponent<Text>().text);
        Submit(open.gameObject);
        // 5 - 2 = 3 relics remain, and the rupee label follows the wallet.
        Assert.Equal(3, wallet.Relics);
        Assert.Equal("3", T("rupee").text);
        Assert.Equal(2, PlayerAbility.AquiredItemList.Single(i => i.Id == 301).Level);
        // With the bomb at level 2 the comparison moves a step to 15 and 20, at a cost of 8, above
        // the 3 left and therefore red.
        Assert.Equal("15 → <color=#00FF00>20</color>", T("ValueRow/itemValue").text);
        Assert.Equal("<color=red>8</color>", bombDamage.transform.Find("Price").GetComponent<Text>().text);
        // Two of the three level marks are on, one for each level reached.
        Assert.Equal(new[] { true, true, false }, bombDamage.transform.Find("Levels").Cast<Transform>().Select(t => t.GetComponent<Toggle>().isOn));
        Submit(open.gameObject);                          // too dear
        Assert.Equal(3, wallet.Relics);

        // down past the potion to the locked shield: no values to show
        Move(open.gameObject, MoveDirection.Down);
        // Two downward moves pass the potion's option and land on the shield.
        Move(open.gameObject, MoveDirection.Down);
        Assert.Equal("Shield", T("itemName").text);
        // A locked item has no level values, so the value row is hidden.
        Assert.False(open.transform.Find("ValueRow").gameObject.activeSelf);
        Cancel(open.gameObject);
        Engine.Step();
        // Cancel closes the shop, raises OnFinished and destroys the instance.
        Assert.True(finished);
        Assert.True(open == null);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// <summary>
    /// Builds a bar of type T whose prefab is an inactive segment asset with back and front images.
    /// The bar itself is left inactive so the caller can set more fields before it starts.
    /// </summary>
    static T Bar<T>(GameObject hud, string name) where T : SCBUI.UIBar
    {
        var seg = new GameObject("Segment", typeof(RectTransform));
        seg.SetActive(false);
        var item = seg.AddComponent<UIBarItem>();
        Set(item, "back", Img(seg, "Back"));
        Set(item, "front", Img(seg, "Front"));
        var bar = Child(hud, name, typeof(RectTransform));
        bar.SetActive(false);
        var b = bar.AddComponent<T>();
        Set(b, "prefab", Asset(seg).GetComponent<UIBarItem>());
        return b;
    }

    /// <summary>
    /// Reads the fill of each segment's front image in hierarchy order, which is the order the HP
    /// and roll checks list them in.
    /// </summary>
    static float[] Fronts(Component bar)
    {
        return bar.GetComponentsInChildren<UIBarItem>().Select(i => i.Front.fillAmount).ToArray();
    }

    // 11.7 HUD: the item and food cover-flows, the HP and roll bars, a relic's icon, the FPS counter
    [Fact]
    public void HudShowsItemsFoodBarsRelicCooldownAndFps()
    {
        Boot();
        // The callback adds an action manager with a skeleton and a default action group, plus a
        // roll controller, while the player is still inactive.
        var uc = Player(go =>
        {
            var actions = go.AddComponent<UnitActionMgr>();
            actions.SpineAnim = Child(go, "Skeleton", typeof(Spine.Unity.SkeletonAnimation)).GetComponent<Spine.Unity.SkeletonAnimation>();
            actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default" });
            go.AddComponent<PlayerRollController>();
        });
        // the player's bag: a bomb and a potion, already held when the HUD comes up
        Sprite bombIcon = null;
        // Both items are in the bag before the HUD exists, so the HUD has to show items already
        // held once it receives the init message sent below.
        foreach (var id in new[] { "bomb", "potion" })
        {
            var go = new GameObject("Item_" + id);
            var it = go.AddComponent<PickUpCastSkill>();
            it.ID = id;
            it.ItemIcon = Blank();
            // The bomb stack holds 2, the count its slot must show.
            it.Count = id == "bomb" ? 2 : 1;
            // ??= keeps only the first icon, the bomb's, for the reference check on slot 0.
            bombIcon ??= it.ItemIcon;
            uc.Items.AddItem(it, false);
        }
        var hud = new GameObject("HUD", typeof(RectTransform), typeof(Canvas));

        // the item cover-flow: one grid of slots built from UI/ItemIconCoverFlow
        var slot = new GameObject("ItemIconCoverFlow", typeof(RectTransform), typeof(Toggle));
        // The slot template is registered as UI/ItemIconCoverFlow, from which the panel is
        // expected to build its grid.
        slot.SetActive(false);
        var cover = slot.AddComponent<SCBUI.ItemCoverFlow>();
        foreach (var f in new[] { "icon", "largeIcon", "mask", "background_image" }) Set(cover, f, Img(slot, f));
        Set(cover, "count", Label(slot, "count"));
        Set(cover, "key", Label(slot, "key"));
        Set(cover, "background", slot.transform.Find("background_image"));
        Set(cover, "tooltip", Child(slot, "tooltip", typeof(RectTransform)));
        Set(cover, "decoration", Child(slot, "decoration", typeof(RectTransform)));
        Set(cover, "toggle", slot.GetComponent<Toggle>());
        Resources.Register("UI/ItemIconCoverFlow", Asset(slot));
        var itemsGo = Child(hud, "Items", typeof(RectTransform));
        itemsGo.SetActive(false);
        var items = itemsGo.AddComponent<UIPanelItemIconCoverFlow>();
        items.TheGrid = Child(itemsGo, "Grid", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ToggleGroup)).GetComponent<GridLayoutGroup>();
        // Alpha by distance from the selection: 1 for the selected slot and 0.5 for its neighbour,
        // as checked on slot 1 and then on slot 0.
        items.ListAlphaIndex = new List<float> { 1f, 0.5f };
        itemsGo.SetActive(true);

        var foodGo = Child(hud, "Food", typeof(RectTransform));
        foodGo.SetActive(false);
        var food = foodGo.AddComponent<UIPanelFoodCoverFlow>();
        food.TheGrid = Child(foodGo, "Grid", typeof(RectTransform), typeof(GridLayoutGroup)).GetComponent<GridLayoutGroup>();
        // The cooldown mask template for food icons is held directly by the food panel.
        var cd = new GameObject("CDMask", typeof(RectTransform), typeof(Image));
        cd.SetActive(false);
        food.PrefabCDMask = Asset(cd);
        foodGo.SetActive(true);

        // The HP bar also gets a LowHp child, expected to show once HP falls low.
        var hp = Bar<SCBUI.UIBarHp>(hud, "HP");
        Set(hp, "lowHpFx", Child(hp.gameObject, "LowHp"));
        hp.gameObject.SetActive(true);
        var roll = Bar<SCBUI.UIBarRoll>(hud, "Roll");
        roll.gameObject.SetActive(true);

        var relicIcon = Child(hud, "Relic", typeof(RectTransform), typeof(Animator));
        relicIcon.SetActive(false);
        var ui = relicIcon.AddComponent<UIRelic>();
        foreach (var f in new[] { "relics", "background", "countdown" }) Set(ui, f, Img(relicIcon, f));
        Set(ui, "percentage", Label(relicIcon, "percentage"));
        Set(ui, "triggerParam", "trigger");
        relicIcon.SetActive(true);

        var fps = Child(hud, "Fps", typeof(RectTransform)).AddComponent<UIFpsTest>();
        fps.FPSText = Label(fps.gameObject, "Text");

        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_INIT_ITEM", uc.Items);   // as the room does on entering
        // Eight steps of 1/30 s each; the FPS counter then reads 30.00, so it measures simulated
        // time.
        Engine.Step(8, 1f / 30f);
        var slots = items.TheGrid.transform.Cast<Transform>().ToList();
        // Four slots for two items: the held items fill the first two, and the rest stay empty.
        Assert.Equal(4, slots.Count);
        Assert.Same(bombIcon, slots[0].Find("icon").GetComponent<Image>().sprite);
        Assert.Equal("2", slots[0].Find("count").GetComponent<Text>().text);
        // Key labels count from one: slot index 2 shows key 3.
        Assert.Equal("3", slots[2].Find("key").GetComponent<Text>().text);
        Assert.True(slots[2].Find("decoration").gameObject.activeSelf);   // an empty slot
        Assert.True(slots[0].GetComponent<Toggle>().isOn);
        Assert.Equal(0.5f, slots[1].Find("icon").GetComponent<Image>().color.a);
        // NextItem moves the selection to the potion, and the faded alpha passes to the bomb.
        uc.Items.NextItem();
        Assert.True(slots[1].GetComponent<Toggle>().isOn);
        Assert.Equal(0.5f, slots[0].Find("icon").GetComponent<Image>().color.a);

        // 100 HP = five bars, two rolls; a hit drains the front at once
        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, Fronts(hp));
        // Two roll segments exist before any food raises the count.
        Assert.Equal(new[] { 1f, 1f }, Fronts(roll));
        Assert.Equal("30.00", fps.FPSText.text);
        // Dropping to 10 of 100 HP: the expected fronts imply 20 HP per segment, so the first is
        // 10/20 = 0.5 full and the other four are empty.
        uc.CurrentHP = 10;
        Engine.Step();
        Assert.Equal(new[] { 0.5f, 0f, 0f, 0f, 0f }, Fronts(hp));
        Assert.True(hp.transform.Find("LowHp").gameObject.activeSelf);

        // eating a roll-boosting food: a third roll bar and a food icon that drains away with the boost
        var meal = new GameObject("Meal");
        var supply = meal.AddComponent<SupplyPickUp>();
        supply.ItemIcon = Blank();
        // A roll boost of 1 lasting one second: the roll bar grows to three segments and one food
        // icon appears.
        supply.RollCountMax = 1;
        supply.Duration = 1f;
        supply.TriggerUnitController = uc;
        supply.OnPickUp();
        Engine.Step(2);
        Assert.Equal(3, Fronts(roll).Length);
        Assert.Equal(1, food.TheGrid.transform.childCount);
        // After 1.2 s the one-second boost has ended and its icon is gone.
        Engine.Run(1.2f);
        Assert.Equal(0, food.TheGrid.transform.childCount);
        // a fire-proof food without a duration makes him immune for good
        var flask = new GameObject("Flask").AddComponent<SupplyPickUp>();
        // No Duration is set, yet fire immunity must follow from the pick-up alone.
        flask.FireProof = true;
        flask.TriggerUnitController = uc;
        flask.OnPickUp();
        Assert.Contains(BuffMgr.BuffEnum.FIRE, uc.TheBuffMgr.Immune);

        // a relic with a cooldown: its countdown fills and empties, its text shows, disabled greys it
        var relic = new GameObject("Passive_7").AddComponent<PassiveSkillBase>();
        relic.Observer = ui;
        // A one-second cooldown: the fill starts at 1, is near half after 0.5 s, and reaches 0
        // after 1.1 s in all.
        relic.StartCD(1f);
        Assert.Equal(1f, relicIcon.transform.Find("countdown").GetComponent<Image>().fillAmount);
        Engine.Run(0.5f);
        Assert.InRange(relicIcon.transform.Find("countdown").GetComponent<Image>().fillAmount, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.Equal(0f, relicIcon.transform.Find("countdown").GetComponent<Image>().fillAmount);
        relic.SetPercent(0.25f);
        // 0.25 is shown as 25 percent; the regex accepts the sign with or without a space.
        Assert.Matches("^25 ?%$", relicIcon.transform.Find("percentage").GetComponent<Text>().text);
        relic.SetDisabled();
        // Disabling greys the relic image.
        Assert.Equal(Color.gray, relicIcon.transform.Find("relics").GetComponent<Image>().color);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// A leaf that notes the tree's "index" each time the tree (re)starts.
    class NoteIndex : BehaviorDesigner.Runtime.Tasks.Action
    {
        /// <summary>
        /// Shared across every tree; the props scene clears it before building its trees.
        /// </summary>
        public static readonly List<int> Seen = new List<int>();
        /// <summary>
        /// Reads the owning tree's index variable at each start and stores it as an int.
        /// </summary>
        public override void OnStart() { Seen.Add((int)Owner.GetVariable("index").GetValue()); }
    }

    /// A grass-like prop as its prefab holds it: a trigger, a skeleton, the behaviour tree with "index" and "idle anim".
    static BehaviorDesigner.Runtime.BehaviorTree Prop(string name, Vector3 pos)
    {
        // Built inactive so the caller can add its behaviour component and fields before anything
        // starts; each caller activates the prop itself.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<MeshRenderer>();
        go.AddComponent<Spine.Unity.SkeletonAnimation>();
        var bt = go.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        // A single NoteIndex as root task, plus the two variables the prop behaviours write: index
        // for the state and idle anim for the animation name.
        bt.GetBehaviorSource().RootTask = new NoteIndex();
        bt.GetBehaviorSource().Variables.Add(new BehaviorDesigner.Runtime.SharedInt { Name = "index" });
        bt.GetBehaviorSource().Variables.Add(new BehaviorDesigner.Runtime.SharedString { Name = "idle anim" });
        return bt;
    }

    /// <summary>
    /// A trigger box on a named layer at a position, with any extra components; the layer decides
    /// which props react to it.
    /// </summary>
    static GameObject Toucher(string name, string layer, Vector3 pos, params System.Type[] parts)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        go.transform.position = pos;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        // The kinematic Rigidbody2D lets this trigger meet the props' trigger colliders, since
        // Unity needs a Rigidbody2D on one side for trigger events.
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        foreach (var t in parts) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Reads the prop tree's current index as an int; each prop state checked below is one such
    /// number.
    /// </summary>
    static int Index(BehaviorDesigner.Runtime.BehaviorTree bt) { return (int)bt.GetVariable("index").GetValue(); }

    // 11.11 environment props: Y→Z sort, flower, bomb-grass (tread, burn, freeze), gem pickup, stone fragments
    [Fact]
    public void PropsSortByDepthReactToTouchBurnFreezeDropGemsAndScatterFragments()
    {
        // Y→Z: the scene's default-layer renderers get z from y, lowest in front; an offset shifts one
        var env = new GameObject("Environment");
        // Local helper that makes a lone sprite at height y; inside this method it hides Unity's
        // Sprite type name.
        SpriteRenderer Sprite(float y) { var r = new GameObject("Deco" + y, typeof(SpriteRenderer)); r.transform.position = new Vector3(0, y, 0); return r.GetComponent<SpriteRenderer>(); }
        var low = Sprite(0); var mid = Sprite(5); var top = Sprite(10); var shifted = Sprite(8);
        // The offset of -3 makes the sprite at y 8 sort as if at y 5, so it gets the same z as the
        // one at 5.
        shifted.gameObject.AddComponent<TranslateZOffset>().OffsetY = -3;
        env.AddComponent<TranslateZ>();
        var sim = Child(env, "Sim3D", typeof(Space3DSim));
        sim.transform.position = new Vector3(0, 2, 0);
        var simSprite = Child(sim, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        Engine.Step();
        // For y from 0 to 10 the expected z runs from -0.5 to 0: y 0 gives -0.5, y 5 gives -0.25
        // and y 10 gives 0, so lower sprites stand in front.
        Assert.Equal(-0.5f, low.transform.position.z, 3);
        Assert.Equal(-0.25f, mid.transform.position.z, 3);
        Assert.Equal(0f, top.transform.position.z, 3);
        Assert.Equal(-0.25f, shifted.transform.position.z, 3);
        // A sprite under a Space3DSim gets a sorting order instead; one at height 2 is expected at
        // -200.
        Assert.Equal(-200, simSprite.sortingOrder);
        // Everything from the depth check is destroyed, and a step lets Unity finish the deferred
        // destroys before the props go in.
        Object.Destroy(env);
        foreach (var r in new[] { low, mid, top, shifted }) Object.Destroy(r.gameObject);
        Engine.Step();

        NoteIndex.Seen.Clear();
        var fire = new GameObject("grass_fire_grade1", typeof(ParticleSystem));
        fire.SetActive(false);
        // The grass fire effect is registered under VisualEffect/; its clone is later found by
        // name.
        Resources.Register("VisualEffect/grass_fire_grade1", Asset(fire));
        var flowerBt = Prop("Flower", new Vector3(20, 0, 0));
        flowerBt.gameObject.AddComponent<FlowerBehaviour>();
        flowerBt.gameObject.SetActive(true);
        var bombBt = Prop("BombGrass", new Vector3(40, 0, 0));
        var bomb = bombBt.gameObject.AddComponent<BombGrassBehaviourOptimized>();
        // Both ends of the burn range are one second, so the burn-out time is fixed.
        bomb.BurnDuration = new Vector2(1, 1);
        bomb.IgniteOthers = Child(bombBt.gameObject, "IgniteOthers", typeof(CircleCollider2D), typeof(FireRaiser));
        bomb.IgniteOthers.SetActive(false);
        bomb.FreezeObstacle = Child(bombBt.gameObject, "Ice");
        bomb.FreezeObstacle.SetActive(false);
        bombBt.gameObject.SetActive(true);
        var grassBt = Prop("Grass", new Vector3(100, 0, 0));
        var grass = grassBt.gameObject.AddComponent<GrassBehaviourOptimized>();
        grassBt.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;   // its fire's reach is part of its body
        grass.IgniteOthers = Child(grassBt.gameObject, "IgniteOthers", typeof(CircleCollider2D), typeof(FireRaiser));
        // The fire's reach is a trigger, so enemies pass through it rather than being blocked.
        grass.IgniteOthers.GetComponent<CircleCollider2D>().isTrigger = true;
        grass.IgniteOthers.SetActive(false);
        grassBt.gameObject.SetActive(true);
        // A second bomb-grass with no spread or ice children, used only for the freeze case.
        var frozenBt = Prop("FrozenGrass", new Vector3(60, 0, 0));
        var frozen = frozenBt.gameObject.AddComponent<BombGrassBehaviourOptimized>();
        frozen.BurnDuration = new Vector2(1, 1);
        frozenBt.gameObject.SetActive(true);
        Engine.Step(2);

        // the player's swing cuts the flower
        var swing = Toucher("Swing", "PlayerUnitOffence", new Vector3(20, 0, 0));
        // A PlayerUnitOffence trigger over the flower stands for a swing; the flower goes to index
        // 3 and loses its behaviour.
        Engine.Step(3);
        Assert.Equal(3, Index(flowerBt));
        Assert.Null(flowerBt.GetComponent<FlowerBehaviour>());
        Object.Destroy(swing);

        // a foot treads the bomb-grass down and lets it stand up again
        var foot = Toucher("Foot", "UnitTread", new Vector3(40, 0, 0));
        // A UnitTread trigger treads the grass to index 1; moving it away gives index 2 and the
        // standing idle animation.
        Engine.Step(3);
        Assert.Equal(1, Index(bombBt));
        foot.transform.position = new Vector3(0, 50, 0);
        Engine.Step(3);
        Assert.Equal(2, Index(bombBt));
        Assert.Equal("grass_stand_01", bombBt.GetVariable("idle anim").GetValue());

        // set alight: fire on top, spreads after 2 s, burns out after its duration
        bomb.Ignite();
        // The plain grass is lit too, so its fire reach is live for the enemies below.
        grass.Ignite();
        Engine.Step();
        Assert.True(bomb.IsIgnited);
        // Lit grass is at index 0, and the fire effect's clone is in the scene.
        Assert.Equal(0, Index(bombBt));
        Assert.NotNull(GameObject.Find("grass_fire_grade1(Clone)"));
        Engine.Run(2.1f);
        // After 2.1 s the fire's spreading trigger has been switched on.
        Assert.True(bomb.IgniteOthers.activeSelf);
        // two enemies whose feet step into the burning grass's reach are both slowed by half, and freed when they leave it
        var treaders = new[] { Enemy(new Vector3(100, 0, 0), 10), Enemy(new Vector3(100, 0.1f, 0), 10) };
        foreach (var e in treaders)
        {
            Child(e.gameObject, "Marsh", typeof(CircleCollider2D)).GetComponent<CircleCollider2D>().isTrigger = true;
            e.gameObject.SetActive(true);
        }
        Engine.Step(3);
        // Both get a move speed change of -0.5 while inside; moving them 50 up takes them out and
        // back to 0.
        Assert.All(treaders, e => Assert.Equal(-0.5f, e.GetUnitProperty("IncreaseMoveSpeed"), 3));
        foreach (var e in treaders) e.transform.position += new Vector3(0, 50, 0);
        Engine.Step(3);
        Assert.All(treaders, e => Assert.Equal(0f, e.GetUnitProperty("IncreaseMoveSpeed"), 3));
        Engine.Run(1f);
        // One more second and the bomb-grass has burnt out, reaching index 4.
        Assert.Equal(4, Index(bombBt));

        // ice on a burning grass puts the fire out and freezes it for good
        frozen.Ignite();
        Engine.Step();
        // A Default-layer trigger carrying FreezingImpl, placed on the lit grass, puts the fire
        // out and sets index 5.
        var ice = Toucher("Ice", "Default", new Vector3(60, 0, 0), typeof(FreezingImpl));
        Engine.Step(3);
        Assert.False(frozen.IsIgnited);
        Assert.Equal(5, Index(frozenBt));
        Engine.Run(2f);
        // Two seconds later it is still 5, so the freeze outlasts the one-second burn duration.
        Assert.Equal(5, Index(frozenBt));
        Object.Destroy(ice);

        // a gem dropped in the grass is collected by the player walking onto it
        var gemParent = new GameObject("GemDrop");
        // The gem sits inside a parent object; the PlayerUnit walker 0.2 to its right overlaps its
        // collider.
        gemParent.transform.position = new Vector3(80, 0, 0);
        var gemGo = Child(gemParent, "Gem", typeof(Animator), typeof(CircleCollider2D), typeof(Gem));
        gemGo.GetComponent<CircleCollider2D>().isTrigger = true;
        var walker = Toucher("Walker", "PlayerUnit", new Vector3(80.2f, 0, 0));
        Engine.Step(3);
        // Collection disables the Gem component at once; about three seconds later the whole
        // parent is gone.
        Assert.False(gemGo.GetComponent<Gem>().enabled);
        Engine.Run(3.1f);
        Assert.True(gemParent == null);
        Object.Destroy(walker);

        // a broken rock throws two fragments that fall, settle on the ground and become pickable
        new GameObject("Ground", typeof(BoxCollider)).transform.localScale = new Vector3(100, 1, 100);
        GameObject.Find("Ground").transform.position = new Vector3(0, -0.5f, 0);
        var frag = new GameObject("Fragment");
        frag.SetActive(false);
        var sf = frag.AddComponent<StoneFragment>();
        // Each fragment has a 3D physics child that falls under gravity, a display sprite, a
        // shadow, and a pickup collider that starts disabled.
        sf.Phy = Child(frag, "Phy", typeof(Rigidbody), typeof(BoxCollider));
        sf.Phy.transform.localScale = Vector3.one * 0.2f;
        sf.DisplaySprite = Child(frag, "Sprite", typeof(SpriteRenderer));
        sf.Shadow = Child(frag, "Shadow", typeof(SpriteRenderer));
        var pick = frag.AddComponent<CircleCollider2D>();
        pick.enabled = false;
        sf.PickUpCollider = pick;
        var spawn = new GameObject("Rock").AddComponent<StoneFragmentSpawn>();
        spawn.transform.position = new Vector3(100, 0, 0);
        spawn.Prefab = Asset(frag);
        // The count range is (2, 3), and exactly two pieces are expected.
        spawn.Count = new Vector2Int(2, 3);
        Engine.Step();
        var pieces = Object.FindObjectsOfType<StoneFragment>();
        Assert.Equal(2, pieces.Length);
        var first = pieces[0].gameObject;
        Engine.Step(10);
        // Ten steps in, the display sprite stands above its parent, lifted by the throw.
        Assert.True(first.transform.Find("Sprite").localPosition.y > 0);   // thrown up into the air
        Engine.Run(6f);
        // After six seconds the StoneFragment components are gone; the settled piece has its
        // pickup collider on, sits on the Item layer, draws on the Ground sorting layer and has
        // lost its physics child.
        Assert.Empty(Object.FindObjectsOfType<StoneFragment>());
        Assert.True(first.GetComponent<CircleCollider2D>().enabled);
        Assert.Equal(LayerMask.NameToLayer("Item"), first.layer);
        Assert.Equal("Ground", first.transform.Find("Sprite").GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.Null(first.transform.Find("Phy"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    // 11.9 minimap: a corridor between two doors, drawn by default as a spline found around the rooms on the map grid
    [Fact]
    public void MiniMapCorridorSplineRunsFromDoorToDoorAroundAWall()
    {
        // Corridors are expected to be drawn as splines by default.
        Assert.True(MiniMap.SplinePath);
        var cam = new GameObject("MiniMapCamera", typeof(Camera)).GetComponent<Camera>();
        cam.orthographic = true;
        // Orthographic size 10 with aspect 1 gives a 20×20 view centred on the origin, from -10 to
        // 10 on both axes.
        cam.orthographicSize = 10;
        cam.aspect = 1;
        cam.transform.position = new Vector3(0, 0, -10);
        var root = new GameObject("MINI-MAP").transform;
        var d0 = new GameObject("DoorA").transform;
        d0.position = new Vector3(-6, -6, 0);
        var d1 = new GameObject("DoorB").transform;
        d1.position = new Vector3(6, -6, 0);
        // Door A faces right and door B faces left, so the corridor leaves each door toward the
        // other.
        var corridor = new CorridorGUI(root, new Material(Shader.Find("Unlit/Color")), d0, Vector2.right, d1, Vector2.left);
        // the map grid (20×20 over the camera's view): a wall in the middle from the bottom up to row 15
        var map = new Dictionary<Vector2Int, int>();
        // Column 10, rows 0 to 15, are marked 1 as the wall between the doors.
        for (int y = 0; y < 16; y++) map[new Vector2Int(10, y)] = 1;
        // 20 cells over the 20-unit view. If cells count one unit each from the view's lower-left
        // corner, door A falls in column 4 and door B in column 16, with the wall between them.
        // The wall's top row 15 then spans y 5 to 6, so a path around it rises above 5.
        corridor.UpdatePositions(map, cam, 20);
        corridor.Render(new UnityEngine.Rendering.CommandBuffer(), new Material(Shader.Find("Unlit/Color")), cam);

        var spline = root.GetComponentInChildren<Dreamteck.Splines.SplineComputer>(true);
        // The spline's points are read by reflection from its private m_Points array, keeping each
        // point's position.
        var points = ((Dreamteck.Splines.SplinePoint[])typeof(Dreamteck.Splines.SplineComputer)
            .GetField("m_Points", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(spline))
            .Select(p => p.position).ToList();
        // The ends are the door positions snapped with the 1.28 step used here: first at A, last
        // at B.
        Assert.Equal((Vector3)SnapToGrid.Snap(d0.position, 1.28f), points.First());
        Assert.Equal((Vector3)SnapToGrid.Snap(d1.position, 1.28f), points.Last());
        Assert.Contains(points, p => p.y > 5);        // over the top of the wall
        Assert.False(spline.gameObject.activeSelf);   // drawn into the map texture, not in the scene
        Assert.Empty(Errors);
    }
}
