// The hub's panels, as code: the NPCs the player talks to with "Interact", each a DialogTrigger whose block on the hub's
// flowchart calls Home (the relic, karate and bow skill shops, the items-unlock panel, boss mode) and then lets the
// player's body move again; the shops that the player prefab's PlayerAbility opens (UIRelicShop, UIItemShop); and the
// assets they load by name.
using System.Linq;
using Fungus;
using LordeTo;
using SeldaVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The NPCs around the spawn point: the relic shop above it, the items-unlock panel below, the karate master to
    /// the left, the archer to the upper left and boss mode (on, or off again) to the lower left.</summary>
    static void HubNpcs(Home home)
    {
        var chat = new GameObject("HubDialog").AddComponent<Flowchart>();
        Npc(chat, "RelicShop", new Vector2(0f, 1.5f), Send(chat, home.gameObject, "ShowRelicsPanel"));
        Npc(chat, "KarateMaster", new Vector2(-1.5f, 0f), Send(chat, home.gameObject, "ShowKaratePanel"));
        Npc(chat, "Archer", new Vector2(-1.5f, 1.5f), Send(chat, home.gameObject, "ShowBowPanel"));
        Npc(chat, "ItemsUnlock", new Vector2(0f, -1.5f), Send(chat, home.gameObject, "ShowItemsUnlockPanel"));
        Npc(chat, "BossMode", new Vector2(-1.5f, -1.5f), Call(chat, () => home.ToggleBossMode(!AppConfig.IsBoss)));
    }

    /// <summary>An NPC: a trigger box that the player's pick-up trigger finds, whose talk runs the NPC's command.</summary>
    static void Npc(Flowchart chat, string name, Vector2 at, Command command)
    {
        var npc = new GameObject(name, typeof(BoxCollider2D));
        npc.transform.SetParent(chat.transform, false);
        npc.transform.localPosition = at;
        npc.GetComponent<BoxCollider2D>().isTrigger = true;
        Talk(chat, npc, command);
    }

    /// <summary>What Interact on the object runs: its DialogTrigger starts the flowchart's block of the object's name, the command,
    /// then the player's body (the flowchart's "body", held still by the DialogTrigger) moves again.</summary>
    static void Talk(Flowchart chat, GameObject npc, Command command)
    {
        npc.AddComponent<DialogTrigger>().Name = npc.name;
        var free = chat.gameObject.AddComponent<SetRigidbody2DSimulated>();
        free.body = chat.GetVariable<Rigidbody2DVariable>("body");
        if (free.body == null)
        {
            free.body = chat.gameObject.AddComponent<Rigidbody2DVariable>();
            free.body.Key = "body";
        }
        free.simulated.Value = true;
        chat.AddBlock(npc.name).CommandList.AddRange(new[] { command, free });
    }

    /// <summary>A command that sends the message to the target's scripts.</summary>
    static Command Send(Flowchart chat, GameObject target, string message)
    {
        var send = chat.gameObject.AddComponent<Fungus.SendMessage>();
        Set(send, "Target", new GameObjectData { gameObjectVal = target });
        Set(send, "Message", new StringData { stringVal = message });
        return send;
    }

    static Command Call(Flowchart chat, UnityAction call)
    {
        var invoke = chat.gameObject.AddComponent<InvokeEvent>();
        var e = new UnityEvent();
        e.AddListener(call);
        Set(invoke, "staticEvent", e);
        return invoke;
    }

    /// <summary>The skill shop (the relic, karate and bow panels): a tab for each category that has skills, named in either
    /// language (the others hide), the scroll view of the tab's skills, the chosen skill's details and the relic count.</summary>
    static UIRelicShop RelicShop()
    {
        var go = Inactive("RelicShop", typeof(RectTransform), typeof(Canvas));
        var shop = go.AddComponent<UIRelicShop>();
        var type = typeof(UIRelicShop).GetNestedType("CategoryToggle", System.Reflection.BindingFlags.NonPublic);
        var tabs = Toggles(go, "General", "通用", "Karate", "空手道", "Bow", "弓");
        var configs = System.Array.CreateInstance(type, tabs.Length);
        for (int i = 0; i < tabs.Length; i++)
        {
            var config = System.Activator.CreateInstance(type);
            Set(config, "Category", tabs[i].name);
            Set(config, "Toggle", tabs[i]);
            configs.SetValue(config, i);
        }
        Set(shop, "categoryToggleConfigs", configs);
        Set(shop, "categoryTips", new[] { UI("CategoryTip", go) });
        var area = UI("Options", go, typeof(ScrollRect)).GetComponent<ScrollRect>();
        area.vertical = true;
        area.verticalScrollbar = UI("Scrollbar", area.gameObject, typeof(Scrollbar)).GetComponent<Scrollbar>();
        Set(shop, "optionArea", area);
        Set(shop, "optionGroup", UI("Group", UI("Mask", area.gameObject, typeof(RectMask2D)), typeof(ToggleGroup)).GetComponent<ToggleGroup>());
        Set(shop, "optionToggle", RelicOption("Option"));
        Set(shop, "lockedToggle", RelicOption("Locked"));
        foreach (var f in new[] { "optionName", "optionLevel", "optionDesc", "optionStory", "relicCount", "confirmTip" }) Set(shop, f, UI(f, go, typeof(Text)).GetComponent<Text>());
        Set(shop, "optionParam", UI("optionParam", UI("ParamRow", go), typeof(Text)).GetComponent<Text>());
        Set(shop, "optionIcon", UI("Icon", go, typeof(Image)).GetComponent<Image>());
        return Resources.MakeAsset(go).GetComponent<UIRelicShop>();
    }

    /// <summary>A skill's row in the shop: icon, background, relic mark, name, price, level marks.</summary>
    static Toggle RelicOption(string name)
    {
        var go = Inactive(name, typeof(RectTransform), typeof(Toggle));
        var option = go.AddComponent<UIRelicOption>();
        foreach (var f in new[] { "icon", "background", "rupee" }) Set(option, f, UI(f, go, typeof(Image)).GetComponent<Image>());
        foreach (var f in new[] { "nameLabel", "price" }) Set(option, f, UI(f, go, typeof(Text)).GetComponent<Text>());
        Set(option, "levels", LevelMarks(go));
        return Resources.MakeAsset(go).GetComponent<Toggle>();
    }

    static Toggle[] LevelMarks(GameObject row)
    {
        var marks = UI("Levels", row);
        return new[] { "1", "2", "3" }.Select(n => UI(n, marks, typeof(Toggle)).GetComponent<Toggle>()).ToArray();
    }

    /// <summary>The items-unlock panel: the scroll view of the items (a locked item's row; an unlocked item's container of
    /// upgrades, a row for each field with its level marks), the chosen item's details, the relic count and the unlock effect.</summary>
    static UIItemShop ItemShop()
    {
        var canvas = ShopCanvas("ItemsUnlock", out _);
        var shop = canvas.AddComponent<UIItemShop>();
        Set(shop, "itemArea", canvas.GetComponentInChildren<ScrollRect>());
        foreach (var f in new[] { "rupee", "itemName", "itemDesc", "itemStory", "itemParam", "confirmLabel" }) Set(shop, f, UI(f, canvas, typeof(Text)).GetComponent<Text>());
        Set(shop, "itemValue", UI("itemValue", UI("ValueRow", canvas), typeof(Text)).GetComponent<Text>());
        Set(shop, "icon", UI("Icon", canvas, typeof(Image)).GetComponent<Image>());
        Set(shop, "fxPrefab", Prefab("UnlockFx", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        var locked = Inactive("UnlockOption", typeof(RectTransform), typeof(Toggle)).AddComponent<UIItemUnlockOption>();
        foreach (var f in new[] { "icon", "background" }) Set(locked, f, UI(f, locked.gameObject, typeof(Image)).GetComponent<Image>());
        Set(locked, "priceLabel", UI("Price", locked.gameObject, typeof(Text)).GetComponent<Text>());
        Set(shop, "unlockOption", Resources.MakeAsset(locked.gameObject).GetComponent<UIItemUnlockOption>());
        var upgrade = Inactive("UpgradeOption", typeof(RectTransform), typeof(Toggle)).AddComponent<UIItemUpgradeOption>();
        foreach (var f in new[] { "nameLabel", "priceLabel" }) Set(upgrade, f, UI(f, upgrade.gameObject, typeof(Text)).GetComponent<Text>());
        Set(upgrade, "rupeeIcon", UI("Rupee", upgrade.gameObject, typeof(Image)).GetComponent<Image>());
        Set(upgrade, "levels", LevelMarks(upgrade.gameObject));
        var box = Inactive("UpgradeContainer", typeof(RectTransform)).AddComponent<UIItemUpgradeContainer>();
        Set(box, "icon", UI("Icon", box.gameObject, typeof(Image)).GetComponent<Image>());
        Set(box, "container", UI("Options", box.gameObject).GetComponent<RectTransform>());
        Set(box, "upgradeOption", Resources.MakeAsset(upgrade.gameObject).GetComponent<UIItemUpgradeOption>());
        var mark = UI("New", box.gameObject, typeof(Image));
        mark.SetActive(false);
        Set(box, "newIcon", mark.GetComponent<Image>());
        Set(shop, "upgradeContainer", Resources.MakeAsset(box.gameObject).GetComponent<UIItemUpgradeContainer>());
        return Resources.MakeAsset(canvas).GetComponent<UIItemShop>();
    }

    /// <summary>What the hub's shops load by name: each skill's pick-up at its top level (PassiveSkill/Passive_pickup_(id)_(level),
    /// whose icon the skill shops and the camp's dealer show; only an icon, so no relic room offers it) for the skills of passive_skill,
    /// and the item that the items-unlock panel offers (Item/(prefab) of the item table), which the player picks up from the chest.</summary>
    static void HubAssets()
    {
        for (int id = 1; id <= 8; id++)
        {
            var pickup = Inactive(string.Format("Passive_pickup_{0:D4}_1", id));
            UI("icon", pickup, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            pickup.AddComponent<PassiveSkill_ItemPickUp>();
            Resources.Register("PassiveSkill/" + pickup.name, pickup);
        }
        var bomb = Inactive("Item_Bomb", typeof(BoxCollider2D));
        bomb.GetComponent<BoxCollider2D>().isTrigger = true;
        UI("icon", bomb, typeof(SpriteRenderer));
        var cast = bomb.AddComponent<NorviLor.PickUpCastSkill>();
        cast.ID = "bomb";
        cast.Prefab = Prefab("Fx_Bomb");
        Resources.Register("Item/Item_Bomb", bomb);
        // the levels of a run in boss mode (NextSceneTrigger.LoadWholeLevel): the chapter's, each entered at its boss room if it has one
        var bossOnly = ScriptableObject.CreateInstance<ProceduralDungeon.LevelConfig>();
        bossOnly.name = "LevelConfig_BossOnly";
        bossOnly.R1 = bossOnly.R2 = Resources.Load<ProceduralDungeon.LevelConfig>("Layout/LevelConfig").R1;
        Resources.Register("Layout/LevelConfig_BossOnly", bossOnly);
    }
}
