// The UI panels the game's scenes and prefabs hold, as code: the settings page, the yes/no dialog,
// the world-space canvas with its cached prefabs, the pickup tooltips, the dungeon's pause menu and its weapon choice.
using System.Linq;
using SCBUI;
using SCBUtility;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The settings page (inactive): its rows in a toggle group (music and sound with their sliders, resolution,
    /// full screen, language, save, cancel), the value labels, and the dialog that asks before changes are discarded, with its message's key.</summary>
    static UISettings Settings(GameObject parent)
    {
        var go = UI("Settings", parent);
        go.SetActive(false);
        var rows = Toggles(go, "Music", "Sound", "Resolution", "Fullscreen", "Language", "Save", "Cancel");
        var settings = go.AddComponent<UISettings>();
        Set(settings, "group", rows[0].group);
        Set(settings, "musicVol", UI("Slider", rows[0].gameObject, typeof(Slider)).GetComponent<Slider>());
        Set(settings, "soundVol", UI("Slider", rows[1].gameObject, typeof(Slider)).GetComponent<Slider>());
        var labels = new[] { "musicVolume", "soundVolume", "resolution", "fullscreen", "language" };
        for (int i = 0; i < labels.Length; i++) Set(settings, labels[i], UI("Value", rows[i].gameObject, typeof(Text)).GetComponent<Text>());
        Set(settings, "saveAnimator", rows[5].gameObject.AddComponent<Animator>());
        Set(settings, "dialog", Dialog(go));
        Set(settings, "msgDiscardChanges", "放弃修改？");
        return settings;
    }

    /// <summary>The yes/no dialog (inactive): its two options (yes first; the last is chosen when it opens), the spine that reacts to them, the message.</summary>
    static UIDialog Dialog(GameObject parent)
    {
        var go = UI("Dialog", parent);
        go.SetActive(false);
        var options = Toggles(go, "Yes", "No");
        foreach (var o in options) o.gameObject.AddComponent<Animator>();
        var dialog = go.AddComponent<UIDialog>();
        Set(dialog, "group", options[0].group);
        Set(dialog, "spine", UI("Spine", go, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        Set(dialog, "message", UI("Message", go, typeof(Text)).GetComponent<Text>());
        return dialog;
    }

    /// <summary>The UI prefabs the game loads from Resources: the world-space canvas (UIMgr puts it up at boot) that caches
    /// the input tip and the floating numbers, an enemy's HP bar, the item bar and the pickup tooltips.</summary>
    static void UIAssets()
    {
        var canvas = Inactive("WorldSpaceCanvas", typeof(RectTransform), typeof(Canvas));
        var tip = Inactive("InputTip", typeof(RectTransform), typeof(CanvasGroup));
        UI("Text", tip, typeof(Text));
        UI("Glyph", tip, typeof(RawImage)).SetActive(false);
        numbers = new[] { "DamageNumber", "HeavyDamageNumber", "AddHpNumber", "CoinNumber" }.Select(Number).ToArray();
        Set(canvas.AddComponent<WorldSpaceCanvas>(), "uiPrefabs", numbers.Prepend(tip).Select(Resources.MakeAsset).ToArray());
        Resources.Register("UI/WorldSpaceCanvas", canvas);
        var hp = Inactive("UnitHP", typeof(RectTransform));
        hp.AddComponent<UIUnitHP>().Percent = UI("Percent", hp, typeof(Image)).GetComponent<Image>();
        Resources.Register("UI/UnitHP", hp);
        Resources.Register("UI/Panel-ItemIconCoverFlow", Prefab("Panel-ItemIconCoverFlow", typeof(RectTransform), typeof(CanvasGroup)));
        Resources.Register("UI/WeaponPanel/WeaponPanel", WeaponTooltip(Inactive("WeaponPanel", typeof(RectTransform))).gameObject);
        // the tooltips: an item's, a relic's (lying or in the HUD), a skill's; the selectors' options (toggles), priced in the shops
        foreach (var name in new[] { "CommonItemDescription", "PassiveSkillPanel", "CommonItemDescNoTip" })
            Resources.Register("UI/" + name, Tooltip(name).gameObject);
        foreach (var name in new[] { "PassiveSkillTogglePanel", "CommonItemDescToggle" })
            Resources.Register("UI/" + name, Tooltip(name, typeof(Image), typeof(Toggle)).gameObject);
        var priced = Tooltip("PassiveSkillPriceToggle", typeof(Image), typeof(Toggle));
        priced.PricePanel = UI("PricePanel", priced.gameObject);
        priced.Price = UI("Price", priced.PricePanel, typeof(Text)).GetComponent<Text>();
        priced.DiscountPanel = UI("DiscountPanel", priced.gameObject);
        priced.DiscountPanel.SetActive(false);
        priced.originPrice = UI("OriginPrice", priced.DiscountPanel, typeof(Text));
        priced.discountPrice = UI("DiscountPrice", priced.DiscountPanel, typeof(Text)).GetComponent<Text>();
        priced.discount = UI("Discount", priced.DiscountPanel, typeof(Text)).GetComponent<Text>();
        Resources.Register("UI/PassiveSkillPriceToggle", priced.gameObject);
        var gear = Inactive("CommonGearDescription", typeof(RectTransform)).AddComponent<UIPanelGearTooltips>();
        gear.Icon = UI("Icon", gear.gameObject, typeof(Image)).GetComponent<Image>();
        gear.Title = UI("Title", gear.gameObject, typeof(Text)).GetComponent<Text>();
        gear.Description = UI("Description", gear.gameObject, typeof(Text)).GetComponent<Text>();
        Resources.Register("UI/CommonGearDescription", gear.gameObject);
        // an item's icon in the unlock panel, the count over a lying item,
        // the launcher's reload ring (a circle's two images), the level's name as a run starts
        var icon = Inactive("ItemIconPanel", typeof(RectTransform), typeof(Image)).AddComponent<UIItemIconPanelToolTip>();
        icon.itemIcon = UI("Icon", icon.gameObject, typeof(Image)).GetComponent<Image>();
        var amount = UI("Amount", icon.gameObject);
        icon.MaxCount = UI("Max", amount, typeof(Text)).GetComponent<Text>();
        icon.CurrentCount = UI("Current", amount, typeof(Text)).GetComponent<Text>();
        Set(icon, "amount", amount);
        Resources.Register("UI/ItemIconPanel", icon.gameObject);
        var count = Inactive("PickupItemCountSimple");
        UI("Count", count, typeof(MeshRenderer), typeof(TextMesh));
        Resources.Register("UI/PickupItemCountSimple", count);
        var reload = Inactive("ReloadUI", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<LauncherReloadUI>();
        var circle = UI("Circle", reload.gameObject, typeof(Image));
        UI("Fill", circle, typeof(Image));
        Set(reload, "circle", circle.GetComponent<Image>());
        Resources.Register("UI/ReloadUI", reload.gameObject);
        var level = Inactive("NameOfLevel", typeof(RectTransform), typeof(Canvas));
        UI("Name", level, typeof(Text));
        Resources.Register("MISC/NameOfLevel", level);
    }

    /// <summary>A weapon's tooltip: icon, title, damage, description.</summary>
    static UIPanelPropertiesToolTips WeaponTooltip(GameObject go)
    {
        var weapon = go.AddComponent<UIPanelPropertiesToolTips>();
        weapon.WeaponIcon = UI("Icon", go, typeof(Image)).GetComponent<Image>();
        weapon.WeaponTitle = UI("Title", go, typeof(Text)).GetComponent<Text>();
        weapon.WeaponDamage = UI("Damage", go, typeof(Text)).GetComponent<Text>();
        weapon.WeaponDescription = UI("Description", go, typeof(Text)).GetComponent<Text>();
        return weapon;
    }

    /// <summary>The dungeon's weapon choice, which a third weapon picked up calls: the two weapons held, each on its canvas (the one
    /// chosen in front; NextWeapon chooses the other), and the new one's details; Confirm swaps the chosen one for it, Cancel leaves it.
    /// It fades in as it is called and out as it closes, while the game is paused.</summary>
    static void WeaponChoice()
    {
        var go = new GameObject("WeaponDetailToolTip", typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
        Fades(go).updateMode = AnimatorUpdateMode.UnscaledTime;
        var choice = go.AddComponent<UIWeaponDetailToolTip>();
        choice.CurWeaponPanel_1 = WeaponTooltip(UI("Weapon1", go, typeof(Canvas)));
        choice.CurWeaponPanel_2 = WeaponTooltip(UI("Weapon2", go, typeof(Canvas)));
        choice.NewWeaponPanel = WeaponTooltip(UI("NewWeapon", go));
    }

    /// <summary>A tooltip (inactive until its content is set): icon, title, description, category.</summary>
    static UIPanelItemTooltips Tooltip(string name, params System.Type[] components)
    {
        var tip = Inactive(name, components.Prepend(typeof(RectTransform)).ToArray()).AddComponent<UIPanelItemTooltips>();
        tip.Icon = UI("Icon", tip.gameObject, typeof(Image)).GetComponent<Image>();
        tip.Title = UI("Title", tip.gameObject, typeof(Text)).GetComponent<Text>();
        tip.Description = UI("Description", tip.gameObject, typeof(Text)).GetComponent<Text>();
        tip.Category = UI("Category", tip.gameObject, typeof(Text)).GetComponent<Text>();
        return tip;
    }

    /// <summary>The UI prefabs of the camp's shops (Route) and of the relic choices: the option picker, the drug dealer, the food,
    /// weapon and item shops, the weapon enhancer, the relic 3-in-1 with its white flash, the camp's path selector.</summary>
    static void Shops()
    {
        var picker = Inactive("ItemSelector", typeof(RectTransform), typeof(Canvas)).AddComponent<UIPanelItemSelector>();
        Set(picker, "rupeeLabel", UI("Rupee", picker.gameObject, typeof(Text)).GetComponent<Text>());
        Set(picker, "cancelTip", UI("CancelTip", picker.gameObject));
        picker.transform.Find("CancelTip").gameObject.SetActive(false);
        UI("Options", picker.gameObject, typeof(ToggleGroup));
        Resources.Register("UI/ItemSelector", picker.gameObject);

        var dealer = Inactive("DrugDealerCanvas", typeof(RectTransform), typeof(Canvas)).AddComponent<UIDrugDealerPanel>();
        foreach (var f in new[] { "rupee", "labelName", "labelLevel", "descArea", "storyArea" }) Set(dealer, f, UI(f, dealer.gameObject, typeof(Text)).GetComponent<Text>());
        Set(dealer, "labelParam", UI("labelParam", UI("ParamRow", dealer.gameObject), typeof(Text)).GetComponent<Text>());
        Set(dealer, "icon", UI("Icon", dealer.gameObject, typeof(Image)).GetComponent<Image>());
        var pots = Toggles(dealer.gameObject, "Pot0", "Pot1", "Pot2");
        foreach (var pot in pots) pot.transform.Find("Text").name = "Price";
        Set(dealer, "pots", pots.ToList());
        Resources.Register("UI/DrugDealerCanvas", dealer.gameObject);

        var food = Inactive("FoodShopCanvas", typeof(RectTransform), typeof(Canvas)).AddComponent<UIFoodShopSelector>();
        food.ItemTitle = UI("Title", food.gameObject, typeof(Text)).GetComponent<Text>();
        food.Description = UI("Description", food.gameObject, typeof(Text)).GetComponent<Text>();
        var list = UI("List", food.gameObject, typeof(ToggleGroup));
        for (int i = 0; i < 3; i++) ShopRow<MiniShopItem>(list, "Row" + i);
        Resources.Register("UI/FoodShopCanvas", food.gameObject);

        var weapons = ShopCanvas("WeaponShopCanvas", out var content).AddComponent<UIWeaponShopSelector>();
        weapons.ItemIconPrefab = ShopRow<DorlavanL.MiniShopWeapon>(content.gameObject, "MiniShopWeapon");
        weapons.ItemIconPrefab.SetActive(false);
        weapons.itemListRect = content;
        Resources.Register("UI/WeaponShopCanvas", weapons.gameObject);

        var items = ShopCanvas("ItemShopCanvas", out content).AddComponent<UIItemShopSelector>();
        items.ItemIconPrefab = ShopRow<MiniShopItem>(content.gameObject, "MiniShopItem");
        items.ItemIconPrefab.SetActive(false);
        items.itemListRect = content;
        Resources.Register("UI/ItemShopCanvas", items.gameObject);

        var enhance = Inactive("WeaponEnhanceCanvas", typeof(RectTransform), typeof(Canvas)).AddComponent<UIWeaponEnhance>();
        Set(enhance, "weapons", Toggles(enhance.gameObject, "Weapon0", "Weapon1").Select(EnhanceToggle).ToList());
        Set(enhance, "infoPanels", new[] { "Now", "Next" }.Select(n => WeaponInfo(UI(n, enhance.gameObject))).ToList());
        Set(enhance, "arrow", UI("Arrow", enhance.gameObject));
        Set(enhance, "coins", UI("Coins", enhance.gameObject, typeof(Text)).GetComponent<Text>());
        Resources.Register("UI/WeaponEnhanceCanvas", enhance.gameObject);

        // the 3-in-1: its effects first, the fading canvas groups (the second holds the sliding panel), the list of relics
        var relics = Inactive("Relics3in1", typeof(RectTransform));
        UI("Sfx", relics).SetActive(false);
        UI("Desc", relics, typeof(CanvasGroup));
        var frame = UI("Frame", UI("Panel", relics, typeof(CanvasGroup)), typeof(Image));
        var selector = relics.AddComponent<SCBUI.UIRelicSelector>();
        var group = UI("List", frame, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        Set(selector, "toggleGroup", group);
        // the relics' template, held by the 3-in-1 (last, inactive): its toggle is in the list's group, and so are its clones
        var option = Tooltip("RelicTooltip", typeof(Image), typeof(Toggle));
        option.transform.SetParent(relics.transform, false);
        option.GetComponent<Toggle>().group = group;
        Set(selector, "prefab", option);
        Set(selector, "backgroundImage", frame.GetComponent<Image>());
        Set(selector, "flashWhitePrefab", FlashWhite("FlashWhite"));
        Resources.Register("UI/Relics3in1", relics);
        Resources.Register("PathBonus/relic_3in1_01_whiteLight/mask_whiteLight", FlashWhite("mask_whiteLight"));

        var path = Inactive("Panel-PathSelector", typeof(RectTransform), typeof(CanvasGroup));
        var routes = Toggles(UI("Page", path), "Weapon", "Resource", "Ability");
        foreach (var t in routes) t.graphic = UI("Check", t.gameObject, typeof(Image)).GetComponent<Image>();
        Set(path.AddComponent<ProceduralDungeon.UIPanelPathSelector>(), "selections", new[] { routes[0].group });
        Resources.Register("UI/Panel-PathSelector", path);
    }

    /// <summary>A shop canvas: a scroll view whose content is the toggle group of the rows.</summary>
    static GameObject ShopCanvas(string name, out RectTransform content)
    {
        var canvas = Inactive(name, typeof(RectTransform), typeof(Canvas));
        var view = UI("Scroll", canvas, typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.viewport = UI("Viewport", view.gameObject).GetComponent<RectTransform>();
        view.content = content = UI("Content", view.viewport.gameObject, typeof(ToggleGroup), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        view.vertical = true;
        view.verticalScrollbar = UI("Scrollbar", view.gameObject, typeof(Scrollbar)).GetComponent<Scrollbar>();
        return canvas;
    }

    /// <summary>A shop's row in its list's toggle group: icon, price, stock, sold-out mark.</summary>
    static GameObject ShopRow<T>(GameObject list, string name) where T : Component
    {
        var row = UI(name, list, typeof(Toggle));
        row.GetComponent<Toggle>().group = list.GetComponent<ToggleGroup>();
        var mini = row.AddComponent<T>();
        Set(mini, "icon", UI("Icon", row, typeof(Image)).GetComponent<Image>());
        Set(mini, "priceLabel", UI("Price", row, typeof(Text)).GetComponent<Text>());
        if (mini is MiniShopItem) Set(mini, "countLabel", UI("Count", row, typeof(Text)).GetComponent<Text>());
        Set(mini, "soldout", UI("Soldout", row));
        return row;
    }

    /// <summary>The enhancer's weapon slot: icon, price, its level marks.</summary>
    static UIWeaponEnhanceToggle EnhanceToggle(Toggle toggle)
    {
        var slot = toggle.gameObject.AddComponent<UIWeaponEnhanceToggle>();
        Set(slot, "icon", UI("Icon", toggle.gameObject, typeof(Image)).GetComponent<Image>());
        toggle.transform.Find("Text").name = "Price";
        Set(slot, "price", toggle.GetComponentInChildren<Text>());
        Set(slot, "levelMark", UI("Mark", UI("Levels", toggle.gameObject), typeof(Toggle)).GetComponent<Toggle>());
        return slot;
    }

    /// <summary>A weapon's details in the enhancer: icon, title, category, attack, story.</summary>
    static UIWeaponEnhanceInfoPanel WeaponInfo(GameObject go)
    {
        var info = go.AddComponent<UIWeaponEnhanceInfoPanel>();
        Set(info, "icon", UI("Icon", go, typeof(Image)).GetComponent<Image>());
        foreach (var f in new[] { "title", "category", "attack", "story" }) Set(info, f, UI(f, go, typeof(Text)).GetComponent<Text>());
        return info;
    }

    /// <summary>A white flash whose animation's last frame notifies its listeners (FlashWhiteEvent).</summary>
    static GameObject FlashWhite(string name)
    {
        var go = Inactive(name, typeof(Animator), typeof(SCBUtility.FlashWhiteEvent));
        go.GetComponent<Animator>().AddState("flash", Clip("Notify"));
        return Resources.MakeAsset(go);
    }

    /// <summary>The floating numbers the world-space canvas caches: damage, heavy damage, HP recovered, coins.</summary>
    static GameObject[] numbers;

    /// <summary>The dungeon's damage numbers: HpDamageUI shows them on the world-space canvas as units are hit or healed.</summary>
    static void DamageNumbers()
    {
        var damage = new GameObject("HpDamageUI").AddComponent<HpDamageUI>();
        var fields = new[] { "prefabNormalDamage", "prefabHeavyDamage", "prefabAddHp", "prefabCoin" };
        for (int i = 0; i < fields.Length; i++) Set(damage, fields[i], numbers[i]);
    }

    /// <summary>A floating number: its text over a backing image.</summary>
    static GameObject Number(string name)
    {
        var go = Inactive(name, typeof(RectTransform));
        UI("Text", go, typeof(Text));
        UI("Back", go, typeof(Image));
        return go;
    }

    /// <summary>The dungeon's pause menu ("Pause" opens it; its fade clips pause and resume the game): its tabs, each showing its page — the backpack (weapon and item
    /// slots, details), the relic book and the system page (settings, home, exit).</summary>
    static void PauseMenu()
    {
        var go = new GameObject("PauseMenu", typeof(RectTransform), typeof(Animator), typeof(BgmUtil));
        go.SetActive(false);
        var fade = go.GetComponent<Animator>();
        fade.updateMode = AnimatorUpdateMode.UnscaledTime;
        fade.AddState("FadeIn", Clip("OnStage", "FadeInStart", "FadeInEnd"), "FadeIn");
        fade.AddState("FadeOut", Clip("OnStage", "FadeOutStart", "FadeOutEnd"), "FadeOut");
        var root = UI("Root", go);
        root.SetActive(false);
        var tabs = Toggles(root, "Backpack", "Relics", "System");
        tabs[0].group.allowSwitchOff = true;
        var pages = new[] { UI("BackpackPage", root), UI("RelicPage", root), UI("SystemPage", root) };
        var pack = pages[0].AddComponent<UIBackpack>();
        var weapons = UI("Weapons", pages[0], typeof(HorizontalLayoutGroup));
        var items = UI("Items", pages[0], typeof(HorizontalLayoutGroup));
        Set(pack, "weaponToggle", Slot(weapons));
        Set(pack, "itemToggle", Slot(items));
        Set(pack, "m_weaponGroup", weapons.GetComponent<HorizontalLayoutGroup>());
        Set(pack, "m_itemGroup", items.GetComponent<HorizontalLayoutGroup>());
        Set(pack, "m_statusGroup", UI("Status", pages[0], typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>());
        var arrow = UI("Arrow", pages[0]);
        UI("Icon", arrow, typeof(Image));
        Set(pack, "slotArrow", arrow.GetComponent<RectTransform>());
        Set(pack, "itemTitle", UI("Title", pages[0], typeof(Text)).GetComponent<Text>());
        Set(pack, "itemDesc", UI("Desc", pages[0], typeof(Text)).GetComponent<Text>());
        var book = pages[1].AddComponent<UIRelicBook>();
        var view = UI("View", pages[1], typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.content = UI("Content", view.gameObject).GetComponent<RectTransform>();
        Set(book, "relicView", view);
        foreach (var f in new[] { "icon", "max" }) Set(book, f, UI(f, pages[1], typeof(Image)).GetComponent<Image>());
        foreach (var f in new[] { "relicName", "relicDesc" }) Set(book, f, UI(f, pages[1], typeof(Text)).GetComponent<Text>());
        Set(book, "cursor", UI("Cursor", pages[1]).transform);
        var system = SystemPage(pages[2]);
        var menu = go.AddComponent<FightUI_PauseMenu>();
        Set(menu, "bgmUtil", go.GetComponent<BgmUtil>());
        Set(menu, "root", root);
        Set(menu, "tabGroup", tabs[0].group);
        Set(menu, "backpack", pack);
        Set(menu, "relicBook", book);
        Set(menu, "system", system);
        for (int i = 0; i < tabs.Length; i++)
        {
            int index = i;
            tabs[i].gameObject.AddComponent<Animator>();
            tabs[i].onValueChanged.AddListener(on => { pages[index].SetActive(on); if (on) menu.SelectPanel(index); });
            pages[i].SetActive(false);
        }
        go.SetActive(true);
    }

    /// <summary>A pause menu's system page: its rows (settings, home, exit), each a button, the settings page and the yes/no dialog
    /// with the keys of its questions.</summary>
    static UISystem SystemPage(GameObject page)
    {
        var system = page.AddComponent<UISystem>();
        var rows = Toggles(page, "Settings", "Home", "Exit");
        Set(system, "group", rows[0].group);
        Set(system, "settings", Settings(page));
        Set(system, "dialog", Dialog(page));
        Set(system, "msgGoHome", "返回家园？");
        Set(system, "msgExitGame", "退出游戏？");
        var buttons = rows.Select(r => r.gameObject.AddComponent<Button>()).ToArray();
        buttons[0].onClick.AddListener(system.ShowSettings);
        buttons[1].onClick.AddListener(system.GoHome);
        buttons[2].onClick.AddListener(system.ExitGame);
        Set(system, "buttons", buttons);
        return system;
    }

    /// <summary>A backpack slot (the row's template): its frame and, last, its icon.</summary>
    static Toggle Slot(GameObject row)
    {
        var slot = UI("Slot", row, typeof(Image), typeof(Toggle));
        UI("Icon", slot, typeof(Image));
        return slot.GetComponent<Toggle>();
    }

    /// <summary>Toggles under a toggle group, each with its label.</summary>
    static Toggle[] Toggles(GameObject parent, params string[] names)
    {
        var group = UI("Group", parent, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        return names.Select(n =>
        {
            var toggle = UI(n, group.gameObject, typeof(Toggle)).GetComponent<Toggle>();
            UI("Text", toggle.gameObject, typeof(Text)).GetComponent<Text>().text = n;
            toggle.group = group;
            return toggle;
        }).ToArray();
    }
}
