/*
 * Checks the dungeon HUD against game state reached by scripted input from ToSafeRoom. It covers
 * the heart fills after a hit, the weapon cover flow after pickups, a swap and NextWeapon, the
 * item slots after a pickup, and the boss bar after a behavior tree names a boss. Setup that must
 * happen inside the room runs through OnceInTheRoom or through one-shot FrameEnded hooks. The
 * RunHost callback captures HUD values that are asserted after the run, and each test also
 * requires an empty error list.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The dungeon's HUD in play, driven by what the game tells it: the hearts, the weapon and item rows, the boss bar.</summary>
public class HudTests : TestWorld
{
    /// <summary>
    /// Returns the first instance Unity finds, or null, so callers that read a member straight away
    /// assume the HUD is loaded; the cover-flow check guards with ?. instead.
    /// </summary>
    static T Hud<T>() where T : Component => Object.FindObjectOfType<T>();

    /// <summary>
    /// Reads every child named HP under the hearts panel, in hierarchy order, as fill amounts from
    /// 0 to 1.
    /// </summary>
    static float[] Hearts() => Hud<UIPlayerHP>().GetComponentsInChildren<Transform>().Where(t => t.name == "HP").Select(t => t.GetComponent<Image>().fillAmount).ToArray();

    [Fact]
    public void TheHeartsDropWhenThePlayerIsHitAndTheRelicRowStaysHiddenWithoutRelics()
    {
        float[] full = null;
        OnceInTheRoom(player =>
        {
            // Captured before the enemy is spawned, so it holds the undamaged state.
            full = Hearts();
            // The enemy is placed 0.3 units to the player's right, close enough to hit him.
            Enemy(player.transform.position + new Vector3(0.3f, 0f, 0f), 100, 30);
        });
        float[] hit = null;
        bool relics = true;
        RunHost(ToSafeRoom + "\n\n", () =>
        {
            hit = Hearts();
            // Any UIRelic under HUD/Relics would mean the row shows a relic, and none is held in
            // this run.
            relics = GameObject.Find("HUD/Relics").GetComponentsInChildren<UIRelic>().Any();
        });

        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, full);
        // One and a half of the five hearts are lost, emptied from the end: the last heart is 0
        // and the fourth is half full.
        Assert.Equal(new[] { 1f, 1f, 1f, 0.5f, 0f }, hit);
        Assert.False(relics);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheWeaponRowTakesThePickedUpGreatSwordAndFollowsNextWeapon()
    {
        // This state is seen only while BD1 has sorting order -1 and the second weapon image is
        // fully opaque, which is the row after the great sword is picked up.
        var flow = Seen(() => Hud<UIPanelWeaponIconCoverFlow>()?.BD1.GetComponent<Canvas>().sortingOrder == -1 && Hud<UIPanelWeaponIconCoverFlow>().WeaponImage2.color.a == 1f);
        int[] current = null;
        // Interact picks up the great sword and NextWeapon switches weapons. Afterwards the two
        // backdrops' sorting orders are read in BD1, BD2 order.
        RunHost(ToSafeRoom + "Interact\n\nNextWeapon\n\n\n", () => current = new[] { Hud<UIPanelWeaponIconCoverFlow>().BD1, Hud<UIPanelWeaponIconCoverFlow>().BD2 }.Select(b => b.GetComponent<Canvas>().sortingOrder).ToArray());

        Assert.True(flow());
        // BD1 has moved from -1 to -2 and BD2 now holds -1.
        Assert.Equal(new[] { -2, -1 }, current);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AThirdWeaponTakesTheSlotChosenTheOldOneIsDroppedAndTheWeaponRowShowsIt()
    {
        // A single sprite instance, compared by reference later to prove that the HUD shows the
        // rapier's icon.
        var icon = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        bool placed = false;
        Engine.FrameEnded += () =>
        {
            // Waits until the hero holds two weapons, so the rapier arrives as a third and raises
            // the replace choice instead of filling a free slot.
            if (placed || !Hero || Hero.Weapons.CurrentWeaponCount() < 2) return;
            placed = true;   // a third weapon lies by him once he holds two
            var weapon = new GameObject("Weapon_Rapier", typeof(BoxCollider2D));
            // Built inactive and activated last, so the components' Awake runs with the collider,
            // icon and category already set.
            weapon.SetActive(false);
            weapon.transform.position = InitTest.Player.transform.position;
            weapon.GetComponent<BoxCollider2D>().isTrigger = true;
            Child(weapon, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = icon;
            weapon.AddComponent<NorviLor.WeaponSingleHandSword>().WeaponCategoryName = "SingleHandSword";
            weapon.SetActive(true);
        };
        var fades = new List<float>();   // the choice's alpha each time it is clear or whole: clear, then shown as it is called, clear again after Confirm
        Engine.FrameEnded += () =>
        {
            // Records the alpha only when it is exactly 0 or 1 and differs from the last entry, so
            // the frames in between are ignored.
            if (GameObject.Find("WeaponDetailToolTip") is GameObject choice && choice.GetComponent<CanvasGroup>().alpha is var a and (0f or 1f) && (fades.Count == 0 || fades[^1] != a)) fades.Add(a);
        };
        string weapons = null;
        bool dropped = false, shown = false;
        // The first Interact takes the great sword and the second raises the choice for the
        // rapier. NextWeapon moves the choice to the great sword's slot, and Confirm swaps the
        // rapier into it.
        RunHost(ToSafeRoom + "Interact\n\nInteract\n\nNextWeapon\n\nConfirm\n\n\n", () =>
        {
            var player = Hero;
            // Lists every weapon by name, then the current one after the > sign.
            weapons = string.Join(" ", player.Weapons.AllWeapons().Select(w => ((Component)w).name)) + " > " + ((Component)player.Weapons.CurWeapon()).name;
            // Dropped means the great sword still exists but is no longer under the player's
            // transform.
            dropped = GameObject.Find("Weapon_GreatSword") is GameObject great && !great.transform.IsChildOf(player.transform);
            shown = Hud<UIPanelWeaponIconCoverFlow>().WeaponImage2.sprite == icon;
        });

        Assert.Equal("Weapon_Sword(Clone) Weapon_Rapier > Weapon_Rapier", weapons);
        Assert.True(dropped);
        Assert.True(shown);
        Assert.Equal(new[] { 0f, 1f, 0f }, fades);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheItemRowShowsTheItemPickedUp()
    {
        string[] slots = null;
        // Each slot becomes its count text, plus " empty" when its decoration is shown and " on"
        // when its toggle is on.
        RunHost(ToSafeRoom + "Interact\n\nInteract\n\n", () => slots = Hud<UIPanelItemIconCoverFlow>().TheGrid.GetComponentsInChildren<SCBUI.ItemCoverFlow>()
            .Select(s => s.transform.Find("count").GetComponent<Text>().text + (s.transform.Find("decoration").gameObject.activeSelf ? " empty" : "") + (s.GetComponent<Toggle>().isOn ? " on" : "")).ToArray());

        // The first, selected slot shows count 2. The other three have empty count text, hence the
        // leading space before " empty".
        Assert.Equal(new[] { "2 on", " empty", " empty", " empty" }, slots);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheBossBarShowsOnceARoomsTreeSetsTheBoss()
    {
        bool hidden = false;
        OnceInTheRoom(player =>
        {
            // Read before any boss exists, when the bar must still be hidden.
            hidden = !Hud<BossHP>().HP.activeSelf;
            var boss = Enemy(player.transform.position + new Vector3(3f, 0f, 0f), 200);
            // BDSetBoss is the tree's root task, so the boss is set by the tree running rather
            // than directly by this code.
            boss.gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>().GetBehaviorSource().RootTask = new BDSetBoss { Boss = boss.gameObject };
        });
        float shown = 0f;
        // The value is the fill times the alpha, or 0 when the bar is inactive, so 1 means the bar
        // is active, full and fully opaque.
        RunHost(ToSafeRoom + "\n\n\n", () => shown = Hud<BossHP>().HP.activeSelf ? Hud<BossHP>().HPPercent.fillAmount * Hud<BossHP>().HP.GetComponent<CanvasGroup>().alpha : 0f);

        Assert.True(hidden);
        Assert.Equal(1f, shown);
        Assert.Empty(Errors);
    }
}
