// The UI panels the game's scenes and prefabs hold, as code: the settings page, the yes/no dialog,
// the world-space canvas with its cached prefabs, the pickup tooltips and the dungeon's pause menu.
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

    /// <summary>The yes/no dialog (inactive): its two options, the spine that reacts to them, the message.</summary>
    static UIDialog Dialog(GameObject parent)
    {
        var go = UI("Dialog", parent);
        go.SetActive(false);
        var options = Toggles(go, "No", "Yes");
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
        var weapon = Inactive("WeaponPanel", typeof(RectTransform)).AddComponent<UIPanelPropertiesToolTips>();
        weapon.WeaponIcon = UI("Icon", weapon.gameObject, typeof(Image)).GetComponent<Image>();
        weapon.WeaponTitle = UI("Title", weapon.gameObject, typeof(Text)).GetComponent<Text>();
        weapon.WeaponDamage = UI("Damage", weapon.gameObject, typeof(Text)).GetComponent<Text>();
        weapon.WeaponDescription = UI("Description", weapon.gameObject, typeof(Text)).GetComponent<Text>();
        Resources.Register("UI/WeaponPanel/WeaponPanel", weapon.gameObject);
        var item = Inactive("CommonItemDescription", typeof(RectTransform)).AddComponent<UIPanelItemTooltips>();
        item.Icon = UI("Icon", item.gameObject, typeof(Image)).GetComponent<Image>();
        item.Title = UI("Title", item.gameObject, typeof(Text)).GetComponent<Text>();
        item.Description = UI("Description", item.gameObject, typeof(Text)).GetComponent<Text>();
        Resources.Register("UI/CommonItemDescription", item.gameObject);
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

    /// <summary>A pause menu's system page: its rows (settings, home, exit), each a button, the settings page and the yes/no dialog.</summary>
    static UISystem SystemPage(GameObject page)
    {
        var system = page.AddComponent<UISystem>();
        var rows = Toggles(page, "Settings", "Home", "Exit");
        Set(system, "group", rows[0].group);
        Set(system, "settings", Settings(page));
        Set(system, "dialog", Dialog(page));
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
