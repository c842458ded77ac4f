/*
 * Drives the hub scene through scripted input. Each test appends newline-separated action names,
 * with blank lines between them, to ToHub and runs the script through RunHost. State that the
 * optional callback records is asserted after the run ends. Conditions that must hold during the
 * run are registered beforehand with Seen and checked afterwards. The save's relic count is seeded
 * through a FrameEnded hook, and each test ends by requiring that no errors were logged.
 */
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using SeldaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The hub (home2) played from the host's standard input.</summary>
public class HubTests : TestWorld
{
    [Fact]
    public void PauseInTheHubOpensItsMenuWhoseSettingsOpenAndUICancelGivesThePlayerBack()
    {
        // Requires both that the SystemPage exists and that the PauseUI canvas group's alpha is
        // exactly 1, not just that the page is present.
        var open = Seen(() => GameObject.Find("PauseUI/SystemPage") && GameObject.Find("PauseUI").GetComponent<CanvasGroup>().alpha == 1f);
        var settings = Seen(() => GameObject.Find("PauseUI/SystemPage/Settings"));
        string scene = null;
        // Pause opens the menu and UISubmit enters Settings. The two UICancels back out of
        // Settings and then out of the menu, and the four Rights walk him to the exit. The
        // callback records the scene name that the assertion reads.
        RunHost(ToHub + "Pause\n\n\nUISubmit\n\nUICancel\n\nUICancel\n\n\nRight\nRight\nRight\nRight\n\n\n\n\n", () => scene = SceneManager.GetActiveScene().name);

        Assert.True(open());
        Assert.True(settings());
        Assert.StartsWith("Chapter1 @ ", scene);   // he walked into the hub's exit
        Assert.Empty(Errors);
    }

    /// The relics that a run brought home, in the save, once the player is in the hub.
    static void RelicsInTheSave(int relics)
    {
        bool given = false;
        Engine.FrameEnded += () =>
        {
            // The given flag seeds the count only once, on the first frame in the home scene.
            // Without it, every later frame would reset the count to the seeded value and undo the
            // purchase that the shop test checks.
            if (given || SceneManager.GetActiveScene().name != LordeTo.Home.SceneName) return;
            given = true;
            // Rupee holds the relic count in the save.
            PrefsUtil.CurSaveData.Rupee = relics;
        };
    }

    /// The skill shop's chosen skill, while it is open.
    static string ShopShows() => Object.FindObjectOfType<UIRelicShop>() is UIRelicShop shop ? shop.transform.Find("optionName").GetComponent<Text>().text : null;

    [Fact]
    public void TheRelicNpcsShopTeachesASkillForRelicsAndClosingItGivesThePlayerBack()
    {
        // Five relics are seeded. The purchase below spends two, which leaves the three that are
        // asserted.
        RelicsInTheSave(5);
        var open = Seen(() => ShopShows() == "Shockwave");
        float y = 0f;
        // Up and Interact reach the relic NPC, UISubmit buys, and UICancel closes the shop. Down
        // must then move him, which only happens once control is back.
        RunHost(ToHub + "Up\n\nInteract\n\nUISubmit\n\n\nUICancel\n\nDown\n", () => y = Object.FindObjectOfType<PlayerAbility>().transform.position.y);

        Assert.True(open());
        // AquiredSkills[1] is the bought skill, at level 1 after one purchase; 5 - 2 = 3 relics
        // remain.
        Assert.Equal(1, PlayerAbility.AquiredSkills[1].Level);   // the cheapest relic, for 2 relics
        Assert.Equal(3, PrefsUtil.CurSaveData.Rupee);
        Assert.True(y < 1f, "he walks away from the NPC: " + y);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheKarateAndBowNpcsOpenTheShopOnTheirOwnSkills()
    {
        var karate = Seen(() => ShopShows() == "Iron Palm");
        var bow = Seen(() => ShopShows() == "Piercing Arrow");
        // Left then Interact reaches the karate NPC, and Up then Interact reaches the bow NPC.
        // Each shop is closed with UICancel before he moves on.
        RunHost(ToHub + "Left\n\nInteract\n\nUICancel\n\nUp\n\nInteract\n\nUICancel\n\n");

        Assert.True(karate());
        Assert.True(bow());
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheItemsUnlockNpcOpensThePanelOfTheItemsAndUICancelClosesIt()
    {
        // The panel counts as open only when a UIItemShop exists and its itemName label reads
        // Bomb.
        var open = Seen(() => Object.FindObjectOfType<UIItemShop>() is UIItemShop shop && shop.transform.Find("itemName").GetComponent<Text>().text == "Bomb");
        bool closed = false;
        // closed becomes true only when no UIItemShop remains in the scene.
        RunHost(ToHub + "Down\n\nInteract\n\nUICancel\n\n", () => closed = !Object.FindObjectOfType<UIItemShop>());

        Assert.True(open());
        Assert.True(closed);
        Assert.Empty(Errors);
    }

    [Fact]
    public void UISubmitOnTheBombUnlocksItAndThePanelShowsItsUpgrades()
    {
        bool unlocked = false, upgrades = false, taken = false;
        // The same condition serves both the Seen check and the final callback, so it detects the
        // first opening and the reopening after the chest.
        System.Func<bool> showsUpgrades = () => Object.FindObjectOfType<UIItemShop>() is UIItemShop shop && shop.GetComponentInChildren<UIItemUpgradeContainer>();
        var shown = Seen(showsUpgrades);
        var inChest = Seen(() => GameObject.Find("Chest/ItemPivot/Item_Bomb(Clone)"));
        // the panel closed, the bomb lies in the chest beside the NPC: Interact takes it, and Interact again opens the panel again
        RunHost(ToHub + "Down\n\nInteract\n\nUISubmit\n\nUICancel\n\n\nInteract\n\n\nInteract\n\n", () =>
        {
            // Item Id 1 is the bomb that UISubmit unlocks.
            unlocked = PlayerAbility.AquiredItemList.Exists(m => m.Id == 1);
            upgrades = showsUpgrades();   // opened again
            // Taking the bomb from the chest adds a PickUpCastSkill to the player's items.
            taken = Object.FindObjectOfType<PlayerAbility>().GetComponent<UnitController>().Items.AllItems.Any(m => m is NorviLor.PickUpCastSkill);
        });

        Assert.True(unlocked);
        Assert.True(shown());
        Assert.True(inChest());
        Assert.True(taken);
        Assert.True(upgrades);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheBossModeNpcTurnsBossModeOnAndOffAndARunInBossModeStarts()
    {
        var modes = new List<bool> { false };
        // The list grows only when IsBoss changes, so it records transitions rather than frames:
        // three Interacts give false, true, false, true.
        Engine.FrameEnded += () => { if (modes[^1] != AppConfig.IsBoss) modes.Add(AppConfig.IsBoss); };
        string scene = null;
        // Left and Down reach the boss-mode NPC, and the three Interacts turn it on, off and on
        // again. Up and the Rights then walk to the exit, so the run starts with boss mode on.
        RunHost(ToHub + "Left\nDown\n\nInteract\n\n\nInteract\n\n\nInteract\n\nUp\nRight\nRight\nRight\nRight\n\n\n\n\n", () => scene = SceneManager.GetActiveScene().name);

        Assert.Equal(new[] { false, true, false, true }, modes);
        Assert.StartsWith("Chapter1 @ ", scene);
        Assert.Empty(Errors);
    }
}
