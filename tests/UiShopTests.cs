/*
 * Drives in-game menus end to end on top of TestWorld: a pause menu with backpack, relic book and
 * system pages, an item shop opened from a route, the save-slot list and the relic picker. Each
 * fact builds its UI out of bare GameObjects in the shape a prefab would hold, and wires private
 * fields by name with Set. Where the code under test loads a prefab through Resources, the fact
 * registers one at that path first. It then feeds input through Pad, Move, Submit or EventSystem
 * handlers and steps the engine frame by frame. Boot comes first in each fact, because the menus
 * read the database and the save data. Every fact ends by asserting that nothing was logged to
 * Errors.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using ProceduralDungeon;
using SCBUI;
using SCBUtility;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each helper builds fresh objects per call; state that outlives a call sits in singletons such as
/// DbUtil.active, PrefsUtil and MessageCenter.shared.
/// </summary>
public class UiShopTests : TestWorld
{

    /// The game's database and saves, as GameInit loads them.
    static void Boot()
    {
        // The facts later run SQL through DbUtil.active.Execute, so the DbUtil component has to
        // exist before any insert.
        new GameObject("DbUtil").AddComponent<DbUtil>();
        // Save data is loaded once the database exists; the save-slot fact calls Initialize again
        // later to reread what was written.
        PrefsUtil.Initialize();
    }

    static void Press(string button)
    {
        // The button is held for exactly one Engine.Step and released for another, so the code
        // under test sees one press and its release within two frames.
        Pad.SetButton(button, true);
        Engine.Step();
        Pad.SetButton(button, false);
        Engine.Step();
    }

    static List<object[]> Listen(string msg)
    {
        var got = new List<object[]>();
        // Every message with this name appends its two arguments as a pair in arrival order, which
        // is why the facts can read moved.Single() and paused.Last()[0].
        MessageCenter.shared.Register(msg, (w, l) => got.Add(new[] { w, l }));
        return got;
    }

    /// The local player as the run holds it: registered with UnitMgr under the client index.
    static UnitController Player()
    {
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        // Built inactive, so UnitController's Awake and OnEnable only run at SetActive(true),
        // after HP is 100 and the PlayerWallet is attached.
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        go.AddComponent<PlayerWallet>();
        go.SetActive(true);
        // Registering under GameNetWorkMgr's ClientIndex makes this the local player's entry in
        // UnitMgr; the shop fact reads the wallet back from the returned unit.
        Singleton<UnitMgr>.shared.AddUnitToDict(Singleton<GameNetWorkMgr>.shared.ClientIndex, go);
        return uc;
    }

    static T Weapon<T>(UnitController uc, string name) where T : WeaponBase
    {
        var w = new GameObject(name);
        // The 'icon' child with a 1x1 sprite is created before the weapon component, so it is
        // already in the hierarchy when the WeaponBase is added and registered.
        Child(w, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        var wb = w.AddComponent<T>();
        // Weapons are added in call order; the pause fact expects the first one added to stay
        // CurWeapon and the second one to sit at index 1.
        uc.Weapons.AddWeapon(wb);
        return wb;
    }

    static T Item<T>(UnitController uc, string id) where T : ItemBase
    {
        var go = new GameObject("Item_" + id);
        var item = go.AddComponent<T>();
        // ID, icon and a count of 1 are set before AddItem; the pause fact expects the first item
        // added to land in ItemList[0].
        item.ID = id;
        item.ItemIcon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        item.Count = 1;
        uc.Items.AddItem(item, false);
        return item;
    }

    /// A slot toggle as the backpack's prefab holds it: the toggle, its frame, the icon child last.
    static Toggle Slot(GameObject parent, string name)
    {
        var slot = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(Toggle));
        // The Icon is the slot's only child, so GetChild(0) on a slot returns it; the pause fact
        // reads that Image's enabled flag to tell a filled slot from an empty one.
        Child(slot, "Icon", typeof(RectTransform), typeof(Image));
        return slot.GetComponent<Toggle>();
    }

    [Fact]
    public void PauseMenuShowsTheBackpackAndMovesAnItemToAnotherSlot()
    {
        Boot();
        new GameObject("EventSystem", typeof(EventSystem));
        var uc = Player();
        var sword = Weapon<WeaponSingleHandSword>(uc, "Weapon_Sword");
        Weapon<WeaponTwoHandSword>(uc, "Weapon_Great");
        var potion = Item<PickUpCastSkill>(uc, "potion");
        // Relic 31 needs its passive_skill row, with category 2, before the relic book opens; the
        // book's detail text later shows the name_en value.
        DbUtil.active.Execute("insert into passive_skill (id, category, name_cn, name_en) values (31, 2, '铁皮', 'Iron Skin')");
        // IDPassive is given the same id as the row inserted above.
        var relic = new GameObject("Passive_31", typeof(PassiveSkillBase), typeof(MonitorAlways)).GetComponent<PassiveSkillBase>();
        relic.IDPassive = "31";
        uc.ThePassiveSkillMgr.Add(relic);
        // Listeners are registered before the menu exists, so neither the first PAUSE_GAME nor the
        // move message can be sent before the lists exist.
        var moved = Listen("SYSTEM_PLAYER_MOVE_ITEM");
        var paused = Listen("PAUSE_GAME");

        // The menu stays inactive while its children and fields are wired, so FightUI_PauseMenu
        // and the pages start with every serialized field set when it is activated.
        var menuGo = new GameObject("PauseMenu", typeof(RectTransform), typeof(Animator), typeof(BgmUtil));
        menuGo.SetActive(false);
        var root = Child(menuGo, "Root", typeof(RectTransform));
        // Root starts hidden; opening the menu has to show it, which is asserted after the fade-in
        // stages.
        root.SetActive(false);
        var tabs = Child(root, "Tabs", typeof(RectTransform), typeof(ToggleGroup));
        // allowSwitchOff lets every tab be off at once, so no page is forced on before the menu
        // picks one.
        tabs.GetComponent<ToggleGroup>().allowSwitchOff = true;
        var tabToggles = new[] { "Backpack", "Relics", "System" }.Select(n =>
        {
            var t = Child(tabs, n, typeof(RectTransform), typeof(Animator), typeof(Toggle)).GetComponent<Toggle>();
            t.group = tabs.GetComponent<ToggleGroup>();
            return t;
        }).ToArray();

        // backpack page: weapon, item and status rows, the slot templates inside them, the move arrow
        var pack = Child(root, "Backpack", typeof(RectTransform));
        var weaponRow = Child(pack, "Weapons", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ToggleGroup));
        var itemRow = Child(pack, "Items", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ToggleGroup));
        var statusRow = Child(pack, "Status", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        var arrow = Child(pack, "Arrow", typeof(RectTransform));
        Child(arrow, "Icon", typeof(RectTransform), typeof(Image));
        var title = Child(pack, "Title", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var desc = Child(pack, "Desc", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var backpack = pack.AddComponent<UIBackpack>();
        Set(backpack, "weaponToggle", Slot(weaponRow, "WeaponSlot"));
        Set(backpack, "itemToggle", Slot(itemRow, "ItemSlot"));
        Set(backpack, "m_weaponGroup", weaponRow.GetComponent<HorizontalLayoutGroup>());
        Set(backpack, "m_itemGroup", itemRow.GetComponent<HorizontalLayoutGroup>());
        Set(backpack, "m_statusGroup", statusRow.GetComponent<HorizontalLayoutGroup>());
        Set(backpack, "slotArrow", arrow.GetComponent<RectTransform>());
        Set(backpack, "itemTitle", title);
        Set(backpack, "itemDesc", desc);

        // relic book page
        var book = Child(root, "RelicBook", typeof(RectTransform));
        // Only the backpack page starts active; the relic book and system pages are turned on by
        // their tab toggles.
        book.SetActive(false);
        var view = Child(book, "View", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.content = Child(view.gameObject, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
        // The group prefab is built as a scene object and turned into an asset with
        // Resources.MakeAsset; the fact later finds one UIRelicGroup under the book's
        // view.content.
        var groupPrefab = new GameObject("RelicGroup", typeof(RectTransform));
        var groupView = Child(groupPrefab, "View", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        groupView.content = Child(groupView.gameObject, "Content", typeof(RectTransform), typeof(ToggleGroup), typeof(GridLayoutGroup)).GetComponent<RectTransform>();
        var relicGroup = groupPrefab.AddComponent<UIRelicGroup>();
        Set(relicGroup, "icon", Child(groupPrefab, "Category", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(relicGroup, "relic", Child(groupPrefab, "Relic", typeof(RectTransform), typeof(Image), typeof(Toggle)).GetComponent<Toggle>());
        Set(relicGroup, "root", groupView);
        var relicBook = book.AddComponent<UIRelicBook>();
        Set(relicBook, "prefab", Resources.MakeAsset(groupPrefab).GetComponent<UIRelicGroup>());
        // Two category sprites are supplied; the owned relic's row has category 2.
        Set(relicBook, "categories", new[] { Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero) });
        foreach (var f in new[] { "icon", "max" }) Set(relicBook, f, Child(book, f, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        foreach (var f in new[] { "relicName", "relicDesc" }) Set(relicBook, f, Child(book, f, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        Set(relicBook, "cursor", Child(book, "Cursor", typeof(RectTransform)).transform);
        Set(relicBook, "relicView", view);
        // relicLevels, like the buttons and playerStats fields, gets an empty array rather than
        // staying null.
        Set(relicBook, "relicLevels", new Toggle[0]);

        // system page
        var sys = Child(root, "System", typeof(RectTransform));
        sys.SetActive(false);
        var sysGroup = Child(sys, "Options", typeof(RectTransform), typeof(ToggleGroup));
        Child(sysGroup, "Settings", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>().group = sysGroup.GetComponent<ToggleGroup>();
        Child(sysGroup, "Home", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>().group = sysGroup.GetComponent<ToggleGroup>();
        var system = sys.AddComponent<UISystem>();
        Set(system, "group", sysGroup.GetComponent<ToggleGroup>());
        Set(system, "buttons", new Button[0]);
        Set(system, "settings", Child(sys, "Settings", typeof(RectTransform)).AddComponent<UISettings>());

        // FightUI_PauseMenu is added after every page component exists, so Set can hand it the
        // finished pages.
        var menu = menuGo.AddComponent<FightUI_PauseMenu>();
        Set(menu, "bgmUtil", menuGo.GetComponent<BgmUtil>());
        Set(menu, "root", root);
        Set(menu, "tabGroup", tabs.GetComponent<ToggleGroup>());
        Set(menu, "playerStats", new UIPlayerStatus[0]);
        Set(menu, "backpack", backpack);
        Set(menu, "relicBook", relicBook);
        Set(menu, "system", system);
        for (int i = 0; i < tabToggles.Length; i++)
        {
            // idx copies i, because a C# for loop shares one i across iterations; without the copy
            // every listener would see the loop's final value, 3.
            int idx = i;
            // Pages are listed in the same order as the tab names, so tab i shows page i and
            // reports index i to SelectPanel.
            var page = new[] { pack, book, sys }[i];
            tabToggles[i].onValueChanged.AddListener(on => { page.SetActive(on); if (on) menu.SelectPanel(idx); });
        }
        menuGo.SetActive(true);
        // Two frames let the newly active menu's components finish starting before Pause is
        // pressed.
        Engine.Step(2);

        Press("Pause");
        // The fade stages are raised by calling OnStage directly, FadeInStart then FadeInEnd, with
        // frames between so the menu reacts to each before the next.
        menu.OnStage("FadeInStart");
        Engine.Step(3);
        menu.OnStage("FadeInEnd");
        Engine.Step(12);
        Assert.True(root.activeSelf);
        // An open menu freezes gameplay time: timeScale is 0, and PAUSE_GAME carries true as its
        // first argument.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(true, paused.Last()[0]);
        // Focus sits on the menu's own GameObject, so the Move calls below go to the menu's move
        // handler.
        Assert.Same(menuGo, EventSystem.current.currentSelectedGameObject);
        // two weapon slots with the current weapon focused, four item slots with the potion in the first
        var weaponSlots = weaponRow.GetComponentsInChildren<Toggle>();
        Assert.Equal(2, weaponSlots.Length);
        Assert.True(weaponSlots[0].isOn);
        Assert.Same(sword, uc.Weapons.CurWeapon());
        var itemSlots = itemRow.GetComponentsInChildren<Toggle>();
        Assert.Equal(4, itemSlots.Length);
        // Item slot 0 shows the potion's icon, and slot 1 has its icon disabled because it is
        // empty.
        Assert.True(itemSlots[0].transform.GetChild(0).GetComponent<Image>().enabled);
        Assert.False(itemSlots[1].transform.GetChild(0).GetComponent<Image>().enabled);

        // right on the weapon row picks the second weapon; down goes to the items
        Move(menuGo, MoveDirection.Right);
        // The current weapon follows the focus, so moving right equips the second weapon rather
        // than only highlighting it.
        Assert.Equal(1, uc.Weapons.CurWeaponIndex);
        Move(menuGo, MoveDirection.Down);
        Assert.True(itemSlots[0].isOn);

        // interact takes the potion, the arrow goes to the first free slot, right once more, confirm puts it there
        Press("Interact");
        Assert.True(arrow.activeSelf);
        // Worked case: the arrow starts on slot 1, the first free slot after the potion's slot 0;
        // one Right puts it on slot 2, which is where Confirm drops the potion.
        Move(menuGo, MoveDirection.Right);
        Press("Confirm");
        Assert.False(arrow.activeSelf);
        Assert.Null(uc.Items.ItemList[0]);
        Assert.Same(potion, uc.Items.ItemList[2]);
        // The move message is sent once, with the source slot 0 and the target slot 2.
        Assert.Equal(new object[] { 0, 2 }, moved.Single());
        Assert.True(itemSlots[2].isOn);

        // page down to the relic book: the owned relic under its category, named in the details
        Engine.Step(70); // the menu takes input again a second (unscaled) after opening
        // PageDown switches to the next tab, the relic book, which is shown three frames later.
        Press("PageDown");
        Engine.Step(3);
        Assert.True(book.activeSelf);
        var shown = view.content.GetComponentsInChildren<UIRelicGroup>();
        // Only relic 31 is owned, so one group is shown and it holds a single toggle.
        Assert.Single(shown);
        Assert.Single(shown[0].Root.GetComponentsInChildren<Toggle>());
        // The detail text shows the name_en value inserted for relic 31.
        Assert.Equal("Iron Skin", book.transform.Find("relicName").GetComponent<Text>().text);

        // Cancel starts the close; FadeOutEnd is raised by hand as FadeInEnd was, and after it the
        // root is hidden, false is broadcast and timeScale is back to 1.
        Press("Cancel");
        menu.OnStage("FadeOutEnd");
        Engine.Step(2);
        Assert.False(root.activeSelf);
        Assert.Equal(false, paused.Last()[0]);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    /// Whether the player's "Default" (gameplay) input maps are on; dialogs switch to their own.

    /// An item prefab under Resources/Item with its row in the item table.
    static ItemBase ShopItem(int dbId, string id, int price, int quantity)
    {
        var go = new GameObject("Item_" + id);
        // Inactive, so its components do not start while the object is only the source of a prefab
        // asset.
        go.SetActive(false);
        var item = go.AddComponent<PickUpCastSkill>();
        item.ID = id;
        item.ItemDescriptionTitle = id;
        item.ItemIcon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        item.ItemCountOrg = 3;
        // dbId is private, so Set writes it; it must equal the id of the row inserted next.
        Set(item, "dbId", dbId);
        // The prefab column holds the GameObject's name, for example Item_bomb for id bomb, and
        // price and quantity come from the arguments.
        DbUtil.active.Execute($"insert into item (id, name_en, prefab, price, quantity) values ({dbId}, '{id}', '{go.name}', {price}, {quantity})");
        return Resources.MakeAsset(go).GetComponent<ItemBase>();
    }

    /// The shop's row template inside its canvas (hidden), in the list's toggle group: icon, price, stock, sold-out mark.
    static GameObject ShopRow(ScrollRect view)
    {
        // The template sits beside the viewport, not inside Content, and starts hidden. Its toggle
        // already belongs to Content's group, and copies keep that outside reference, so all rows
        // share one selection.
        var row = Child(view.gameObject, "MiniShopItem", typeof(RectTransform), typeof(Toggle));
        row.GetComponent<Toggle>().group = view.content.GetComponent<ToggleGroup>();
        row.SetActive(false);
        var mini = row.AddComponent<MiniShopItem>();
        Set(mini, "icon", Child(row, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        Set(mini, "priceLabel", Child(row, "Price", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        Set(mini, "countLabel", Child(row, "Count", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        Set(mini, "soldout", Child(row, "Soldout", typeof(RectTransform)));
        return row;
    }

    /// A shop canvas: the selector on the root, a scroll view whose content is the toggle group of rows.
    static GameObject ShopCanvas<T>(string name, out ScrollRect view) where T : Component
    {
        var canvas = new GameObject(name, typeof(RectTransform), typeof(Canvas));
        // The canvas is inactive until instantiated, and T is added last so it is attached to the
        // finished scroll view.
        canvas.SetActive(false);
        view = Child(canvas, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.viewport = Child(view.gameObject, "Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
        // Content sits under the viewport and carries the ToggleGroup the rows join and a
        // VerticalLayoutGroup that stacks them.
        view.content = Child(view.viewport.gameObject, "Content", typeof(RectTransform), typeof(ToggleGroup), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        view.vertical = true;
        view.verticalScrollbar = Child(view.gameObject, "Scrollbar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        canvas.AddComponent<T>();
        return canvas;
    }

    static Route NewRoute(params (string field, object value)[] fields)
    {
        var go = new GameObject("Route");
        go.SetActive(false);
        var route = go.AddComponent<Route>();
        // The object is inactive and Route disabled while fields are written; reactivating the
        // object leaves the component disabled, so Route's Update never runs while the fact calls
        // its methods directly.
        route.enabled = false;
        foreach (var (f, v) in fields) Set(route, f, v);
        go.SetActive(true);
        return route;
    }

    [Fact]
    public void ItemShopSellsAPredefinedItemToThePlayerUntilItsStockRunsOut()
    {
        Boot();
        ShopUtil.Reset();
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("HUD", typeof(RectTransform), typeof(CanvasGroup), typeof(PlayerHPTest));
        var tutorial = new GameObject("Tutorials", typeof(BoxCollider2D), typeof(PlayerIntroduction));
        tutorial.SetActive(false);
        Resources.Register("Tutorials", Resources.MakeAsset(tutorial));
        var uc = Player();
        Engine.Step();
        var wallet = uc.GetComponent<PlayerWallet>();
        // Worked case: 100 coins covers the 30-coin bomb, leaving 70, but not the 150-coin potion.
        wallet.Coins = 100;

        // The bomb's stock is 1, so a single purchase sells it out.
        var bomb = ShopItem(101, "bomb", 30, 1);
        var potion = ShopItem(102, "potion", 150, 0);
        var canvas = ShopCanvas<UIItemShopSelector>("ItemShopCanvas", out var view);
        var shop = canvas.GetComponent<UIItemShopSelector>();
        shop.ItemIconPrefab = ShopRow(view);
        shop.itemListRect = view.content;
        // The canvas is registered at UI/ItemShopCanvas; after the route runs, the fact finds the
        // live selector by type rather than through this reference.
        Resources.Register("UI/ItemShopCanvas", Resources.MakeAsset(canvas));
        var flow = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
        // The flowchart gets a block named End, the same block name passed to ShowItemShopOptions.
        flow.AddBlock("End");
        // The route offers exactly these two predefined items, in this order.
        var route = NewRoute(("predefinedItems", new[] { bomb, potion }));

        route.ShowItemShopOptions(flow, "End");
        Engine.Step(4);
        var open = Object.FindObjectOfType<UIItemShopSelector>();
        Assert.Same(open.gameObject, EventSystem.current.currentSelectedGameObject);
        // GameInputOn is false while the shop is open, so gameplay input is off.
        Assert.False(GameInputOn);
        var rows = open.ItemPanels;
        Assert.Equal(2, rows.Count);
        // Rows are keyed by their price text because their order in the list is not asserted;
        // white marks a price the player can pay, red one above the 100 coins held.
        var labels = rows.ToDictionary(r => r.transform.Find("Price").GetComponent<Text>().text, r => r);
        Assert.Contains("<color=white>30</color>", labels.Keys);
        Assert.Contains("<color=red>150</color>", labels.Keys); // more than the player has

        // move to the bomb and buy it: paid, in the player's bag, out of stock
        var bombRow = labels["<color=white>30</color>"];
        // Down is sent only if the bomb row is not already selected, so the fact works whichever
        // row the shop focuses first.
        if (!bombRow.isOn) Move(open.gameObject, MoveDirection.Down);
        Assert.True(bombRow.isOn);
        Submit(open.gameObject);
        Engine.Step(2);
        // Paid: 100 - 30 = 70.
        Assert.Equal(70, wallet.Coins);
        Assert.Equal("bomb", uc.Items.CurItem().ItemID);
        Assert.True(bombRow.transform.Find("Soldout").gameObject.activeSelf);
        // A second Submit on the sold-out row costs nothing, so the coins stay at 70.
        Submit(open.gameObject);
        Engine.Step(2);
        Assert.Equal(70, wallet.Coins);

        // Cancel goes straight to the shop's cancel handler; two frames later the shop object is
        // inactive and gameplay input is back on.
        ExecuteEvents.Execute(open.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
        Engine.Step(2);
        Assert.False(open.gameObject.activeSelf);
        Assert.True(GameInputOn);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SaveSlotsDeleteTheSelectedRecordAndMakeAnotherCurrent()
    {
        Boot();
        new GameObject("EventSystem", typeof(EventSystem));
        // Record 0 becomes a finished-tutorial save in Chapter 2 with 40 rupees, is made current
        // and is written, so the panel has one used slot to show.
        var first = PrefsUtil.SaveData.Records[0];
        first.TutorialStage = LordeTo.Tutorial.Stage.Finished;
        first.Chapter = "Chapter 2";
        first.Rupee = 40;
        PrefsUtil.SaveData.Index = 0;
        PrefsUtil.Save();

        var panel = new GameObject("SaveData", typeof(RectTransform), typeof(ScrollRect));
        // The panel is inactive while the record template and tips are wired, so SaveDataUI starts
        // with every field set.
        panel.SetActive(false);
        var view = panel.GetComponent<ScrollRect>();
        view.verticalScrollbar = Child(panel, "Scrollbar", typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
        view.content = Child(panel, "Content", typeof(RectTransform), typeof(ToggleGroup), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        // The template row lives inside Content, and its toggle joins Content's group.
        var template = Child(view.content.gameObject, "Record", typeof(RectTransform), typeof(Toggle), typeof(SaveRecord));
        template.GetComponent<Toggle>().group = view.content.GetComponent<ToggleGroup>();
        var record = template.GetComponent<SaveRecord>();
        foreach (var f in new[] { "id", "chapter", "lastTime" }) Set(record, f, Child(template, f, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        Set(record, "toggle", template.GetComponent<Toggle>());
        Set(record, "border", Child(template, "Border", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        var ui = panel.AddComponent<SaveDataUI>();
        // The four tips are children of the panel, keyed by their field name; only deleteTip gets
        // a Text child, which holds the confirmation question.
        var tips = new[] { "emptyTip", "normalTip", "deleteTip", "duplicateTip" }.ToDictionary(n => n, n => Child(panel, n, typeof(RectTransform)));
        Child(tips["deleteTip"], "Text", typeof(RectTransform), typeof(Text));
        foreach (var t in tips) Set(ui, t.Key, t.Value);
        Set(ui, "prefab", record);
        bool closed = false;
        ((UnityEngine.Events.UnityEvent)typeof(SaveDataUI).GetField("onCancel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ui)).AddListener(() => closed = true);
        panel.SetActive(true);
        Engine.Step(2);

        var rows = view.content.GetComponentsInChildren<SaveRecord>();
        Text Field(int row, string name) => rows[row].transform.Find(name).GetComponent<Text>();
        // There are eight rows, one per save slot, and the mark after the number flags the current
        // record.
        Assert.Equal(8, rows.Length);
        Assert.Equal("1 √", Field(0, "id").text);
        Assert.Equal("Chapter 2", Field(0, "chapter").text);
        Assert.Equal("[ Empty ]", Field(1, "chapter").text);
        // normalTip is on while a used slot is selected.
        Assert.True(tips["normalTip"].activeSelf);

        // Delete asks first; submit deletes the record and saves
        Input.SetKey(KeyCode.Delete, true);
        Engine.Step();
        Input.SetKey(KeyCode.Delete, false);
        Assert.True(tips["deleteTip"].activeSelf);
        // The question names the slot by its 1-based number.
        Assert.Equal("Delete: File 1 ?", tips["deleteTip"].GetComponentInChildren<Text>().text);
        Submit(panel);
        Assert.Equal("[ Empty ]", Field(0, "chapter").text);
        // With the selected slot now empty, emptyTip is shown.
        Assert.True(tips["emptyTip"].activeSelf);

        // down to slot 2, submit makes it the current record
        Move(panel, MoveDirection.Down);
        Submit(panel);
        Assert.Equal("2 √", Field(1, "id").text);
        Assert.Equal("1 ", Field(0, "id").text);
        // Reloading from storage shows that both changes were saved: Index 1 is current, and
        // record 0 has 0 rupees instead of 40.
        PrefsUtil.Initialize();
        Assert.Equal(1, PrefsUtil.SaveData.Index);
        Assert.Equal(0, PrefsUtil.SaveData.Records[0].Rupee);

        // Cancel closes the panel and raises onCancel.
        ExecuteEvents.Execute(panel, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
        Assert.True(closed);
        Assert.False(panel.activeSelf);
        Assert.Empty(Errors);
    }

    /// A relic's pickup prefab under Resources/PassiveSkill with its skill and its row in passive_skill.
    static void RelicPickup(long id, string name)
    {
        // Each relic row gets category 1 and the description 'about ' plus its name; the selector
        // fact reads both back as title and description.
        DbUtil.active.Execute($"insert into passive_skill (id, category, name_en, desc_en) values ({id}, 1, '{name}', 'about {name}')");
        var skill = new GameObject("Passive_" + id, typeof(PassiveSkillBase), typeof(MonitorAlways));
        // IDPassive holds the id as text, matching the row.
        skill.GetComponent<PassiveSkillBase>().IDPassive = id.ToString();
        var pickup = new GameObject("pickup_" + id);
        pickup.SetActive(false);
        pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
        Child(pickup, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        // The path pads the id to four digits, so 41 is registered as
        // PassiveSkill/Passive_pickup_0041.
        Resources.Register($"PassiveSkill/Passive_pickup_{id:D4}", Resources.MakeAsset(pickup));
    }

    [Fact]
    public void RelicSelectorListsTheOfferedRelicsAndReportsThePickedOne()
    {
        Boot();
        new GameObject("EventSystem", typeof(EventSystem));
        Player();
        RelicPickup(41, "Thorns");
        RelicPickup(42, "Swift Feet");

        // the Relics3in1 prefab: the effects first, the fading canvas groups (the second holds the sliding panel), the list
        var canvas = new GameObject("Relics3in1", typeof(RectTransform));
        canvas.SetActive(false);
        // Sfx is the canvas's first child and starts hidden; after the selector opens, the fact
        // checks that child 0 is active.
        var sfx = Child(canvas, "Sfx", typeof(RectTransform));
        sfx.SetActive(false);
        Child(canvas, "Desc", typeof(RectTransform), typeof(CanvasGroup));
        var panel = Child(canvas, "Panel", typeof(RectTransform), typeof(CanvasGroup));
        // List sits under Panel/Frame and holds the ToggleGroup that each offered tooltip joins.
        var list = Child(Child(panel, "Frame", typeof(RectTransform), typeof(Image)), "List", typeof(RectTransform), typeof(ToggleGroup));
        var tip = Child(list, "RelicTooltip", typeof(RectTransform), typeof(Image), typeof(Toggle));
        tip.GetComponent<Toggle>().group = list.GetComponent<ToggleGroup>();
        // The tooltip template starts hidden, with its toggle already in the list's group.
        tip.SetActive(false);
        var tooltip = tip.AddComponent<UIPanelItemTooltips>();
        tooltip.Icon = Child(tip, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        tooltip.Title = Child(tip, "Title", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        tooltip.Description = Child(tip, "Desc", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var selector = canvas.AddComponent<UIRelicSelector>();
        Set(selector, "prefab", tooltip);
        Set(selector, "toggleGroup", list.GetComponent<ToggleGroup>());
        Resources.Register("UI/Relics3in1", Resources.MakeAsset(canvas));

        var ball = new GameObject("RelicBall");
        ball.SetActive(false); // no ball flying to the player: the pick is reported at once
        // The fact instantiates its own copy of the registered asset and keeps it, so it can
        // subscribe to it and later check that it was destroyed.
        var widget = Object.Instantiate(Resources.Load<UIRelicSelector>("UI/Relics3in1"));
        int picked = -1;
        widget.OnItemSelected += i => picked = i;
        widget.Initialize(new[] { new PassiveOption(41), new PassiveOption(42) }, ball.transform);
        // One second of engine time lets the opening run before focus and contents are checked.
        Engine.Run(1f);
        Assert.Same(widget.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.True(widget.transform.GetChild(0).gameObject.activeSelf);
        var offered = widget.GetComponentsInChildren<UIPanelItemTooltips>();
        // Titles come in the order the options were passed, taken from the name_en column.
        Assert.Equal(new[] { "Thorns", "Swift Feet" }, offered.Select(o => o.Title.text));
        Assert.Equal("about Thorns", offered[0].Description.text);
        Assert.False(GameInputOn);

        // One Down moves from Thorns to Swift Feet, and Submit picks it, so picked is 1, its index
        // among the options, not its id 42.
        Move(widget.gameObject, MoveDirection.Down);
        Submit(widget.gameObject);
        Engine.Step(2);
        Assert.Equal(1, picked);
        // Unity's overloaded == reports a destroyed object as null, so this shows the widget
        // removed itself after the pick.
        Assert.True(widget == null);
        Assert.Empty(Errors);
    }
}
