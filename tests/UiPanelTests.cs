/*
 * Builds the game's shop, option-picker, relic-shop, HUD and weapon-swap panels from bare
 * GameObjects and drives them the way a player would, through navigation and submit events, pad
 * buttons and engine frames. Static helpers set up the shared world and build panel pieces. Some
 * pieces are registered as Resources assets under paths the game code loads, so the panel under
 * test is a fresh instance and not the template. Each test checks what its panel changes in the
 * wallet, the weapon set or the callbacks, and that game input is switched off while the panel is
 * open and back on after it closes. Each test then asserts that no errors were logged.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using ProceduralDungeon;
using SCBUI;
using SeldaVan;
using Spine.Unity;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Child, Set, Move and Submit are called unqualified with no static imports, so they come from the
/// TestWorld base, along with the frame stepping and error capture the tests rely on.
/// </summary>
public class UiPanelTests : TestWorld
{

    static void Boot()
    {
        // Food writes item rows through DbUtil.active, so this component has to exist before any
        // prefab is built; the HUD test skips Boot because it never touches the item table.
        new GameObject("DbUtil").AddComponent<DbUtil>();
        PrefsUtil.Initialize();
        // The relic test raises its cancel event through EventSystem.current, which is null
        // without this object.
        new GameObject("EventSystem", typeof(EventSystem));
    }

    /// The local player as the run holds it: registered with UnitMgr under the client index, with a wallet.
    static UnitController Player()
    {
        // The layer matters: the shopkeeper's trigger mask is built from "PlayerUnit" alone, so a
        // player on another layer would never be greeted.
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        // Components added to an inactive object wait until activation to wake, so UnitController
        // starts only after the wallet and camera follower are already beside it.
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<PlayerWallet>();
        go.AddComponent<CameraFollower>();
        go.SetActive(true);
        // The player is stored under the client index, so code that looks up the local player by
        // that index finds this unit.
        Singleton<UnitMgr>.shared.AddUnitToDict(Singleton<GameNetWorkMgr>.shared.ClientIndex, go);
        return uc;
    }

    static Text Label(GameObject parent, string name)
    {
        // Tests read these labels back with transform.Find, so the name given here is also the
        // lookup path, for example "Price" under a shop row.
        return Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
    }

    /// A shop row as the shop canvases hold it: toggle, icon, price, stock, sold-out mark.
    static GameObject Row(GameObject list, string name)
    {
        var row = Child(list, name, typeof(RectTransform), typeof(Toggle));
        // Sharing the list's ToggleGroup keeps at most one row on, so moving the selection
        // switches rows instead of stacking them.
        row.GetComponent<Toggle>().group = list.GetComponent<ToggleGroup>();
        var mini = row.AddComponent<MiniShopItem>();
        Set(mini, "icon", Child(row, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(mini, "priceLabel", Label(row, "Price"));
        Set(mini, "countLabel", Label(row, "Count"));
        Set(mini, "soldout", Child(row, "Soldout", typeof(RectTransform)));
        return row;
    }

    /// A food prefab: the root the route drops, the SupplyPickUp below it, its name and text in the item table.
    static GameObject Food(int dbId, string name)
    {
        // The root stays inactive, so the pickup does not start inside the test scene; only copies
        // made from the asset run.
        var root = new GameObject("Food_" + name);
        root.SetActive(false);
        // SupplyPickUp sits one level below the root, which is why the drop is later found with
        // GetComponentInChildren rather than on the root itself.
        var supply = Child(root, "pickup").AddComponent<SupplyPickUp>();
        supply.ItemIcon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        Set(supply, "dbId", dbId);
        // The row's name_en and desc_en are what the shop shows for the highlighted row. For
        // example, Food(201, "apple") makes the title "apple" and the description "tasty apple",
        // and its prefab column is "Food_apple", the root's name.
        DbUtil.active.Execute($"insert into item (id, name_en, desc_en, prefab) values ({dbId}, '{name}', 'tasty {name}', '{root.name}')");
        return Resources.MakeAsset(root);
    }

    static object SupplyOptions(params (GameObject prefab, int price)[] options)
    {
        // SupplyItem is a non-public nested type of Route, so it can only be reached by
        // reflection.
        var type = typeof(Route).GetNestedType("SupplyItem", System.Reflection.BindingFlags.NonPublic);
        // Array.CreateInstance gives an array typed as SupplyItem[] and not object[], which is
        // what lets Set store it into the route's field.
        var arr = System.Array.CreateInstance(type, options.Length);
        for (int i = 0; i < options.Length; i++)
        {
            var o = System.Activator.CreateInstance(type);
            type.GetField("Prefab").SetValue(o, options[i].prefab);
            type.GetField("Price").SetValue(o, options[i].price);
            arr.SetValue(o, i);
        }
        return arr;
    }

    // 11.4 run shops: the food shop and the option picker (opened by the camp route's flowchart), the shopkeeper NPC
    [Fact]
    public void RunShopsSellFoodReportTheChosenOptionAndTheShopkeeperGreetsThePlayer()
    {
        Boot();
        var uc = Player();
        var wallet = uc.GetComponent<PlayerWallet>();
        var flow = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
        flow.AddBlock("Buy");
        flow.AddBlock("End");
        var executed = new List<string>();
        var routeGo = new GameObject("Route");
        routeGo.SetActive(false);
        var route = routeGo.AddComponent<Route>();
        // Both options are set while the route is inactive, so it starts with them. They cost 30
        // and 60 coins.
        Set(route, "SupplyOptions", SupplyOptions((Food(201, "apple"), 30), (Food(202, "roast"), 60)));
        routeGo.SetActive(true);
        // BuySelectedResource drops the bought food under this transform.
        var pivot = Child(routeGo, "pivot").transform;

        // the food canvas: title, description, a list of three rows
        var canvas = new GameObject("FoodShopCanvas", typeof(RectTransform), typeof(Canvas));
        // Three rows are built for two options, so the shop has to hide the spare one; Row2 is
        // checked for that below.
        canvas.SetActive(false);
        var food = canvas.AddComponent<UIFoodShopSelector>();
        food.ItemTitle = Label(canvas, "Title");
        food.Description = Label(canvas, "Description");
        var list = Child(canvas, "List", typeof(RectTransform), typeof(ToggleGroup));
        for (int i = 0; i < 3; i++) Row(list, "Row" + i);
        Resources.Register("UI/FoodShopCanvas", Resources.MakeAsset(canvas));
        Engine.Step(2);
        // With 40 coins the 30-coin apple is affordable and the 60-coin roast is not, which is why
        // one price is tinted white and the other red.
        wallet.Coins = 40;

        // The return value is the number of options offered, two here.
        Assert.Equal(2, route.ShowResourceOptions(flow, "Buy"));
        Engine.Step(2);
        var open = Object.FindObjectOfType<UIFoodShopSelector>();
        Assert.False(GameInputOn);
        Assert.Equal(2, open.ItemPanels.Count);
        Assert.False(open.transform.Find("List/Row2").gameObject.activeSelf);
        var prices = open.ItemPanels.Select(t => t.transform.Find("Price").GetComponent<Text>().text).ToList();
        Assert.Contains("<color=white>30</color>", prices);
        Assert.Contains("<color=red>60</color>", prices);
        // The row order is not assumed. If the apple sits in the second row, one move down selects
        // it before its title and description are checked.
        int apple = prices.IndexOf("<color=white>30</color>");
        if (apple == 1) Move(open.gameObject, MoveDirection.Down);
        Assert.Equal("apple", open.ItemTitle.text);
        Assert.Equal("tasty apple", open.Description.text);

        Submit(open.gameObject);
        Engine.Step(2);
        // The purchase takes the apple's price: 40 − 30 = 10.
        Assert.Equal(10, wallet.Coins);
        // Unity's overloaded equality reports a destroyed component as null, so this shows the
        // shop closed itself after the sale.
        Assert.True(open == null);
        Assert.True(GameInputOn);
        Assert.Equal(1, route.BuySelectedResource(pivot));   // the flowchart's "Buy" block drops the food
        Assert.NotNull(pivot.GetComponentInChildren<SupplyPickUp>());

        // the option picker: lists the options, moves down, reports the second
        var picker = new GameObject("ItemSelector", typeof(RectTransform), typeof(Canvas));
        picker.SetActive(false);
        picker.AddComponent<UIPanelItemSelector>();
        // The picker's fields are filled while it is inactive, before it becomes the template
        // under "UI/ItemSelector".
        Set(picker.GetComponent<UIPanelItemSelector>(), "rupeeLabel", Label(picker, "Rupee"));
        var tip = Child(picker, "CancelTip", typeof(RectTransform));
        // The tip starts hidden, so its being active after opening proves that the picker showed
        // it.
        tip.SetActive(false);
        Set(picker.GetComponent<UIPanelItemSelector>(), "cancelTip", tip);
        Child(picker, "Options", typeof(RectTransform), typeof(ToggleGroup));
        Resources.Register("UI/ItemSelector", Resources.MakeAsset(picker));
        // chosen starts at −1, so the check below fails unless the picker actually reports an
        // index.
        int chosen = -1;
        var panel = Route.ShowOptions(flow, "Buy", options =>
        {
            // The fill callback supplies three toggles, and the picker parents them into its
            // hierarchy; that is why three Toggles are found under the panel afterwards.
            for (int i = 0; i < 3; i++) options.Add(new GameObject("Option" + i, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>());
        }, idx => chosen = idx);
        Engine.Step(3);
        Assert.True(panel.transform.Find("CancelTip").gameObject.activeSelf);
        Assert.Equal(3, panel.GetComponentsInChildren<Toggle>().Length);
        // The first option starts selected, so one move down gives index 1, the value the report
        // callback must deliver.
        Assert.True(panel.toggles[0].isOn);
        Move(panel.gameObject, MoveDirection.Down);
        Assert.True(panel.toggles[1].isOn);
        Submit(panel.gameObject);
        Engine.Step(45);                          // realtime: the picker pauses the battle
        Assert.Equal(1, chosen);
        Assert.True(panel == null);

        // the shopkeeper greets the player walking up, fidgets while he stays and bows out when he leaves
        var keeper = new GameObject("ShopKeeper");
        keeper.SetActive(false);
        // The keeper and, below, the player stand at the same point, so their circle colliders
        // overlap as soon as both exist.
        keeper.transform.position = new Vector3(50, 0, 0);
        var spine = Child(keeper, "spine", typeof(MeshRenderer), typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        keeper.AddComponent<CircleCollider2D>().isTrigger = true;
        var npc = keeper.AddComponent<LordeTo.ShopKeeper>();
        Set(npc, "spine", spine);
        // Each animation name is distinct, so the clip playing on track 1 identifies which phase
        // the keeper is in.
        Set(npc, "startAnim", "hello");
        Set(npc, "loopAnim", "fidget");
        Set(npc, "stopAnim", "bye");
        Set(npc, "idleAnim", "idle");
        Set(npc, "Mask", (LayerMask)LayerMask.GetMask("PlayerUnit"));
        keeper.SetActive(true);
        // A 2D trigger contact needs a Rigidbody2D on one of the two colliders; making it
        // kinematic keeps gravity from moving the player away.
        uc.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        uc.gameObject.AddComponent<CircleCollider2D>();
        uc.transform.position = new Vector3(50, 0, 0);
        Engine.Run(0.1f);
        Assert.Equal("hello", spine.AnimationState.GetCurrent(1).Animation.Name);
        // After six more seconds of contact the greeting has given way to the fidget loop.
        Engine.Run(6f);
        Assert.Equal("fidget", spine.AnimationState.GetCurrent(1).Animation.Name);
        // Moving the player 50 units away ends the overlap, which switches the keeper to its
        // goodbye clip.
        uc.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.Equal("bye", spine.AnimationState.GetCurrent(1).Animation.Name);
        Assert.Empty(Errors);
    }

    /// A relic row as the shop's option prefab holds it: toggle, icon, background, name, price.
    static Toggle RelicRow(string name)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Toggle));
        // The row stays inactive and is returned from its asset copy, so the shop instantiates
        // rows from a template that never runs itself.
        go.SetActive(false);
        var op = go.AddComponent<UIRelicOption>();
        Set(op, "icon", Child(go, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(op, "background", Child(go, "Bg", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(op, "nameLabel", Label(go, "Name"));
        Set(op, "price", Label(go, "Price"));
        return Resources.MakeAsset(go).GetComponent<Toggle>();
    }

    // 11.5 meta shops: learning relic skills with relic currency
    [Fact]
    public void RelicShopTeachesAnAffordableSkillAndRefusesOneWhosePrerequisiteIsMissing()
    {
        Boot();
        var uc = Player();
        Engine.Step();
        var wallet = uc.GetComponent<PlayerWallet>();
        wallet.Relics = 5;
        // Pickup prefabs are registered for ids 1 and 2, the same ids as the two options built
        // below.
        foreach (var id in new[] { 1, 2 })
        {
            var pick = new GameObject($"Passive_pickup_000{id}_1");
            pick.SetActive(false);
            Child(pick, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            pick.AddComponent<PassiveSkill_ItemPickUp>();
            Resources.Register($"PassiveSkill/Passive_pickup_000{id}_1", Resources.MakeAsset(pick));
        }

        var go = new GameObject("RelicShop", typeof(RectTransform), typeof(Canvas));
        go.SetActive(false);
        var shop = go.AddComponent<UIRelicShop>();
        var tab = Child(go, "Tab", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
        // CategoryToggle is a non-public nested type; one entry maps the "attack" category, which
        // both options share, to the single tab.
        var cfgType = typeof(UIRelicShop).GetNestedType("CategoryToggle", System.Reflection.BindingFlags.NonPublic);
        var cfg = System.Array.CreateInstance(cfgType, 1);
        var c = System.Activator.CreateInstance(cfgType);
        cfgType.GetField("Category").SetValue(c, "attack");
        cfgType.GetField("Toggle").SetValue(c, tab);
        cfg.SetValue(c, 0);
        Set(shop, "categoryToggleConfigs", cfg);
        var area = Child(go, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        // The option rows live under a masked, vertically scrolling area, so the shop can scroll
        // its list to the selected row.
        Child(area.gameObject, "Mask", typeof(RectTransform), typeof(RectMask2D));
        area.vertical = true;
        area.verticalScrollbar = Child(area.gameObject, "Bar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        Set(shop, "optionArea", area);
        Set(shop, "optionGroup", Child(area.gameObject, "Options", typeof(RectTransform), typeof(ToggleGroup)).GetComponent<ToggleGroup>());
        // Two row templates are given, one for options that can be bought and one for locked
        // options.
        Set(shop, "optionToggle", RelicRow("Option"));
        Set(shop, "lockedToggle", RelicRow("Locked"));
        // Each label is named after the field it fills, so the tests can read it back with
        // transform.Find by that same name.
        foreach (var f in new[] { "optionName", "optionLevel", "optionDesc", "optionStory", "relicCount", "confirmTip" }) Set(shop, f, Label(go, f));
        Set(shop, "optionParam", Label(Child(go, "ParamRow", typeof(RectTransform)), "optionParam"));
        Set(shop, "optionIcon", Child(go, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        go.SetActive(true);

        var blade = new AquirableOption(1, "Blade", "sharp", "attack", "old") { Cost = 2, Level = 1, MaxLevel = 1 };
        var storm = new AquirableOption(2, "Storm", "loud", "attack", "older") { Cost = 3, Level = 1, MaxLevel = 1 };
        // Storm gets a required-skill entry (9, 1). AquiredSkills below starts empty, so the
        // requirement is unmet.
        storm.AddRequiredSkills(new[] { System.Tuple.Create(9L, 1L) });
        var learned = new List<AquirableOption>();
        shop.AquiredSkills = new Dictionary<long, AquirableOption>();
        shop.OnLearn += learned.Add;
        bool cancelled = false;
        shop.OnCancel += () => cancelled = true;
        // Grouping by category yields a single "attack" group, so both options land under the one
        // tab and are paid for in relics.
        shop.Setup(wallet, PlayerWallet.Currency.Relic, new[] { blade, storm }.GroupBy(o => o.Category));
        Engine.Step(2);
        Assert.False(GameInputOn);
        Assert.Equal("5", shop.transform.Find("relicCount").GetComponent<Text>().text);
        var rows = area.transform.Find("Options").GetComponentsInChildren<UIRelicOption>();
        Assert.Equal(new[] { "Blade", "Storm" }, rows.Select(r => r.Option.Name));
        // Blade's price is tinted white because its cost of 2 is within the 5 relics held.
        Assert.Equal("<color=white>2</color>", rows[0].transform.Find("Price").GetComponent<Text>().text);
        Assert.Equal("Blade", shop.transform.Find("optionName").GetComponent<Text>().text);

        Submit(go);
        Engine.Step();
        // Learning Blade costs 2 relics: 5 − 2 = 3. The count label refreshes to match.
        Assert.Equal(3, wallet.Relics);
        Assert.Equal(new[] { blade }, learned);
        Assert.Equal("3", shop.transform.Find("relicCount").GetComponent<Text>().text);

        // the locked one: its prerequisite shows and submitting buys nothing
        Move(go, MoveDirection.Down);
        Engine.Step();
        Assert.Equal("Storm", shop.transform.Find("optionName").GetComponent<Text>().text);
        // Storm's cost of 3 equals the 3 relics left, so only the missing prerequisite can explain
        // why it is refused. The wallet and the learned list stay unchanged.
        Submit(go);
        Assert.Equal(3, wallet.Relics);
        Assert.Single(learned);

        // Cancel goes straight to the shop's cancel handler, which raises OnCancel and destroys
        // the shop.
        ExecuteEvents.Execute(go, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
        Engine.Step();
        Assert.True(cancelled);
        Assert.True(shop == null);
        Assert.Empty(Errors);
    }

    // 11.7 HUD: the boss bar and the weapon cover-flow
    [Fact]
    public void HudShowsThePlayersWeaponsAndABossBarThatFollowsItsHpAndFadesWhenItDies()
    {
        var player = Player();
        var sprites = new List<Sprite>();
        foreach (var name in new[] { "Sword", "Bow" })
        {
            var w = new GameObject(name);
            var sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            Child(w, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = sprite;
            sprites.Add(sprite);
            // Sword is added first, so it is the current weapon and Bow is the second.
            player.Weapons.AddWeapon(w.AddComponent<WeaponSingleHandSword>());
        }
        var flow = new GameObject("WeaponCoverFlow", typeof(RectTransform));
        flow.SetActive(false);
        var cover = flow.AddComponent<UIPanelWeaponIconCoverFlow>();
        // Each helper call adds a named Image child to the cover flow, so every slot has its own
        // object.
        Image Img(string name) => Child(flow, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        cover.WeaponImage1 = Img("W1"); cover.WeaponImage2 = Img("W2");
        cover.WeaponImage1_2 = Img("W1_2"); cover.WeaponImage2_2 = Img("W2_2");
        cover.BK1 = Img("BK1"); cover.BK2 = Img("BK2");
        foreach (var bd in new[] { "BD1", "BD2" })
        {
            var go = Child(flow, bd, typeof(RectTransform), typeof(Image), typeof(Canvas));
            Label(go, "Ammo");
            // BD1 and BD2 are set by field name; each gets its own Canvas for sorting order and an
            // "Ammo" label child.
            typeof(UIPanelWeaponIconCoverFlow).GetField(bd).SetValue(cover, go.GetComponent<Image>());
        }
        flow.SetActive(true);
        // The assertions follow with no frame step, so the cover flow has to handle this message
        // right away.
        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_INIT_WEAPON", player.Weapons);
        Assert.Same(sprites[0], cover.WeaponImage1.sprite);
        Assert.Same(sprites[1], cover.WeaponImage2.sprite);
        Assert.Equal(1f, cover.WeaponImage2.color.a);
        // Only the primary pair of images is visible after setup: W2 is opaque and its alternate
        // W1_2 is transparent.
        Assert.Equal(0f, cover.WeaponImage1_2.color.a);
        Assert.Equal(-1, cover.BD1.GetComponent<Canvas>().sortingOrder);   // the current weapon on top
        Assert.Equal(-2, cover.BD2.GetComponent<Canvas>().sortingOrder);

        var hud = new GameObject("BossHP", typeof(RectTransform));
        hud.SetActive(false);
        var bar = hud.AddComponent<BossHP>();
        bar.HP = Child(hud, "HP", typeof(RectTransform), typeof(CanvasGroup));
        Child(bar.HP, "Bg", typeof(RectTransform), typeof(Image));
        bar.HPPercent = Child(bar.HP, "Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        var indicator = Child(hud, "Indicator", typeof(RectTransform));
        Child(indicator, "Arrow", typeof(RectTransform), typeof(Image));
        Set(bar, "indicator", indicator.GetComponent<RectTransform>());
        hud.SetActive(true);
        // Tagging the camera MainCamera makes it the one that Camera.main returns.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var boss = new GameObject("Boss");
        boss.SetActive(false);
        boss.AddComponent<Rigidbody2D>();
        var uc = boss.AddComponent<UnitController>();
        // A maximum of 200 makes the fill fraction easy to check below.
        uc.HP = 200;
        boss.SetActive(true);
        Engine.Step();
        // Before any boss is assigned, the bar stays hidden.
        Assert.False(bar.HP.activeSelf);

        MessageCenter.shared.SendMessage("SYS_SET_BOSS", boss);
        // After 1.2 seconds the bar is shown fully opaque.
        Engine.Run(1.2f);
        Assert.True(bar.HP.activeSelf);
        Assert.Equal(1f, bar.HP.GetComponent<CanvasGroup>().alpha);
        uc.CurrentHP = 50;
        Engine.Step();
        // Setting the boss's HP to 50 out of 200 gives 50 / 200 = 0.25, compared to three decimal
        // places.
        Assert.Equal(0.25f, bar.HPPercent.fillAmount, 3);

        uc.CurrentHP = 0;
        // At zero HP the bar fades out over about the same 1.2 seconds and then hides itself.
        Engine.Run(1.2f);
        Assert.False(bar.HP.activeSelf);
        Assert.Equal(0f, bar.HP.GetComponent<CanvasGroup>().alpha);
        Assert.Empty(Errors);
    }

    static UIPanelPropertiesToolTips WeaponTip(GameObject parent, string name)
    {
        // The Canvas lets the dialog raise one tooltip above the others, which the tests read
        // through sortingOrder.
        var go = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(Canvas));
        go.SetActive(false);
        var tip = go.AddComponent<UIPanelPropertiesToolTips>();
        tip.WeaponIcon = Child(go, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        tip.WeaponTitle = Label(go, "Title");
        tip.WeaponDescription = Label(go, "Desc");
        tip.WeaponDamage = Label(go, "Damage");
        return tip;
    }

    // 11.6 the weapon-swap dialog and its weapon tooltips
    [Fact]
    public void PickingAThirdWeaponOpensTheSwapDialogWhichSwapsItForTheChosenOne()
    {
        Boot();
        var uc = Player();
        uc.gameObject.AddComponent<Rigidbody2D>();
        // The player's pickup collider and ItemPick sit on a child, next to the Rigidbody2D added
        // just above.
        var pick = Child(uc.gameObject, "pick", typeof(CircleCollider2D), typeof(ItemPick)).GetComponent<ItemPick>();
        WeaponBase Weapon(string name)
        {
            var w = new GameObject(name);
            Child(w, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            return w.AddComponent<WeaponSingleHandSword>();
        }
        var tutorial = new GameObject("Tutorials", typeof(BoxCollider2D), typeof(PlayerIntroduction));
        tutorial.SetActive(false);
        // A Tutorials template is registered because the pickup flow can load it from Resources by
        // that path.
        Resources.Register("Tutorials", Resources.MakeAsset(tutorial));
        var sword = Weapon("Sword");
        var spear = Weapon("Spear");
        // The player now holds two weapons, so any further pickup has to offer a swap instead of
        // adding a third.
        uc.Weapons.AddWeapon(sword);
        uc.Weapons.AddWeapon(spear);

        var dialog = new GameObject("WeaponSwap", typeof(RectTransform), typeof(Animator));
        dialog.SetActive(false);
        var swap = dialog.AddComponent<UIWeaponDetailToolTip>();
        swap.CurWeaponPanel_1 = WeaponTip(dialog, "Cur1");
        swap.CurWeaponPanel_2 = WeaponTip(dialog, "Cur2");
        swap.NewWeaponPanel = WeaponTip(dialog, "New");
        dialog.SetActive(true);
        Engine.Step();

        var axe = Weapon("Axe");
        // OnPickUp uses TriggerUnitController to know whose weapon set receives the axe.
        axe.TriggerUnitController = uc;
        axe.OnPickUp();
        Engine.Step();
        Assert.Same(sword, swap.CurWeaponPanel_1.PresentingWeapon);
        Assert.Same(spear, swap.CurWeaponPanel_2.PresentingWeapon);
        Assert.Same(axe, swap.NewWeaponPanel.PresentingWeapon);
        Assert.Same(axe.Icon, swap.NewWeaponPanel.WeaponIcon.sprite);
        Assert.True(swap.NewWeaponPanel.gameObject.activeSelf);
        // The first held weapon starts as the swap choice, so its tooltip is drawn on top with a
        // sorting order of 12.
        Assert.Equal(12, swap.CurWeaponPanel_1.GetComponent<Canvas>().sortingOrder);   // the held weapon on top
        Assert.False(GameInputOn);

        // "next weapon" moves the choice to the spear, confirm swaps it for the axe
        Pad.SetButton("NextWeapon", true);
        Engine.Step();
        Pad.SetButton("NextWeapon", false);
        Engine.Step(40);                          // the game is paused behind the dialog
        // After the step, the raised sorting order has moved to the spear's tooltip, which marks
        // it as the weapon to give up.
        Assert.Equal(12, swap.CurWeaponPanel_2.GetComponent<Canvas>().sortingOrder);
        Pad.SetButton("Confirm", true);
        Engine.Step();
        Pad.SetButton("Confirm", false);
        Engine.Step();
        // Confirming replaces the spear with the axe in the same slot: [sword, spear] becomes
        // [sword, axe].
        Assert.Equal(new IWeapon[] { sword, axe }, uc.Weapons.AllWeapons());
        Assert.True(GameInputOn);
        Assert.Empty(Errors);
    }
}
