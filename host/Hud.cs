// The dungeon's HUD: PlayerHPTest, which once the player is dead fades its foreground to black and ends the run, the player's
// hearts (UIPlayerHP), the weapon and item cover-flows, the boss bar and the row of relics the player holds, one UIRelic a
// slot (the oldest relic first), each slot hidden until a relic is learnt. And the item cover-flow's slot prefab, which it
// loads from Resources.
using SCBUI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static GameObject Hud()
    {
        var hud = new GameObject("HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        var foreground = UI("Foreground", hud, typeof(Image)).GetComponent<Image>();
        foreground.color = Color.clear;
        Set(hud.AddComponent<PlayerHPTest>(), "Foreground", foreground);
        var row = UI("Relics", hud, typeof(HorizontalLayoutGroup));
        for (int i = 0; i < 3; i++)
        {
            var slot = UI("Relic" + i, row, typeof(Animator));
            slot.SetActive(false);
            var relic = slot.AddComponent<UIRelic>();
            foreach (var part in new[] { "relics", "background", "countdown" }) Set(relic, part, UI(part, slot, typeof(Image)).GetComponent<Image>());
            Set(relic, "percentage", UI("percentage", slot, typeof(Text)).GetComponent<Text>());
            Set(relic, "triggerParam", "trigger");
            slot.SetActive(true);   // awake, it hears of the relics learnt; till then hidden
            slot.SetActive(false);
        }
        PlayerHP(hud);
        WeaponCoverFlow(hud);
        ItemCoverFlow(hud);
        BossBar(hud);
        return hud;
    }

    /// <summary>The hearts: one from the heart prefab (the weak part behind, the HP in front) each 20 HP, and the low-HP effect.</summary>
    static void PlayerHP(GameObject hud)
    {
        var go = UI("PlayerHP", hud);
        go.SetActive(false);
        var heart = Inactive("Heart", typeof(RectTransform));
        foreach (var part in new[] { "Weak", "HP" }) UI(part, heart, typeof(Image));
        var hp = go.AddComponent<UIPlayerHP>();
        hp.PrefabHP = Resources.MakeAsset(heart);
        hp.LowHpFx = UI("LowHpFx", go);
        go.SetActive(true);
    }

    /// <summary>The two weapon slots (icon, the icon flipping in, back and border with its ammo count); the Flip clip
    /// redraws them as it turns over.</summary>
    static void WeaponCoverFlow(GameObject hud)
    {
        var go = UI("Weapons", hud, typeof(Animator));
        go.SetActive(false);
        go.GetComponent<Animator>().AddState("Flip", Clip("UpdateWeaponImage"), "Flip");
        var flow = go.AddComponent<UIPanelWeaponIconCoverFlow>();
        foreach (var i in new[] { "1", "2" })
        {
            Set(flow, "BK" + i, UI("BK" + i, go, typeof(Image)).GetComponent<Image>());
            var border = UI("BD" + i, go, typeof(Image), typeof(Canvas));
            UI("Ammo", border, typeof(Text));
            Set(flow, "BD" + i, border.GetComponent<Image>());
            Set(flow, "WeaponImage" + i, UI("WeaponImage" + i, go, typeof(Image)).GetComponent<Image>());
            Set(flow, "WeaponImage" + i + "_2", UI("WeaponImage" + i + "_2", go, typeof(Image)).GetComponent<Image>());
        }
        go.SetActive(true);
    }

    /// <summary>The item slots: a grid the cover-flow fills with four slots from "UI/ItemIconCoverFlow", the current one whole, the others faded.</summary>
    static void ItemCoverFlow(GameObject hud)
    {
        var go = UI("Items", hud);
        go.SetActive(false);
        var items = go.AddComponent<UIPanelItemIconCoverFlow>();
        items.TheGrid = UI("Grid", go, typeof(GridLayoutGroup), typeof(ToggleGroup)).GetComponent<GridLayoutGroup>();
        items.TheGrid.constraintCount = 1;
        items.ListAlphaIndex.AddRange(new[] { 1f, 0.5f });
        go.SetActive(true);
    }

    /// <summary>The item cover-flow's slot ("UI/ItemIconCoverFlow"): its icon, the large icon that flashes, the cooldown mask, the
    /// rotating background, the count, the key, the tooltip, the decoration of an empty slot and its toggle.</summary>
    static GameObject ItemIconCoverFlow()
    {
        var slot = Inactive("ItemIconCoverFlow", typeof(RectTransform), typeof(Toggle));
        var cover = slot.AddComponent<ItemCoverFlow>();
        foreach (var part in new[] { "icon", "largeIcon", "mask", "background_image" }) Set(cover, part, UI(part, slot, typeof(Image)).GetComponent<Image>());
        Set(cover, "background", slot.transform.Find("background_image"));
        foreach (var part in new[] { "count", "key" }) Set(cover, part, UI(part, slot, typeof(Text)).GetComponent<Text>());
        foreach (var part in new[] { "tooltip", "decoration" }) Set(cover, part, UI(part, slot));
        Set(cover, "toggle", slot.GetComponent<Toggle>());
        return slot;
    }

    /// <summary>The boss bar (hidden until a boss is set): its bar under a canvas group (background, fill), the skull template of
    /// its phases, the next bar's skeleton and the arrow that points to the boss off screen.</summary>
    static void BossBar(GameObject hud)
    {
        var go = UI("BossHP", hud);
        go.SetActive(false);
        var boss = go.AddComponent<BossHP>();
        boss.HP = UI("HP", go, typeof(CanvasGroup));
        UI("Background", boss.HP, typeof(Image));
        boss.HPPercent = UI("Fill", boss.HP, typeof(Image)).GetComponent<Image>();
        var skulls = UI("Skulls", boss.HP, typeof(HorizontalLayoutGroup));
        var skull = UI("Skull", skulls, typeof(Toggle));
        skull.SetActive(false);
        Set(boss, "skull", skull.GetComponent<Toggle>());
        Set(boss, "nextHpBarAnim", UI("NextBar", boss.HP, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        var indicator = UI("Indicator", go);
        UI("Arrow", indicator, typeof(Image));
        Set(boss, "indicator", indicator.GetComponent<RectTransform>());
        go.SetActive(true);
    }
}
