/*
 * Runs the whole game from the title screen through RunHost, feeding it newline-separated input
 * scripts of named actions such as Right, Atk or UISubmit and blank lines. Scripts build on
 * TestWorld's ToHub, ToSafeRoom and ToBattleRoom prefixes. Observations come from the callback
 * passed to RunHost, from Seen conditions read back after the run, and from handlers on
 * Engine.FrameEnded or on static game events. The tests cover the title and settings menus, the
 * hub, dungeon generation, combat, pausing, saving and resuming a run, quitting, and the duel
 * slowdown. Each test ends by requiring an empty Errors log.
 */
using System;
using Object = UnityEngine.Object;
using System.Linq;
using SeldaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : TestWorld
{
    /// <summary>
    /// The UI object the EventSystem has selected, or null when there is no current EventSystem.
    /// </summary>
    static GameObject Selected => UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;

    /// <summary>
    /// After the ToHub script the hub scene is active, the player's behavior-tree message center is
    /// enabled, and the save records the tutorial as finished.
    /// </summary>
    [Fact]
    public void StartGoesFromTheTitleScreenToTheHubWhereTheNewPlayerWakesUp()
    {
        bool awake = false;
        RunHost(ToHub, () =>
        {
            Assert.Equal(LordeTo.Home.SceneName, SceneManager.GetActiveScene().name);
            awake = Object.FindObjectOfType<UnitController>().GetComponent<UnitBehaviorTreeMsgCenter>().enabled;
        });

        Assert.True(awake);
        Assert.Equal(LordeTo.Tutorial.Stage.Finished, PrefsUtil.CurSaveData.TutorialStage);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Four Right inputs from the hub reach the exit and load a Chapter1 scene. Its generated graph
    /// holds rooms named safe, battle, relic and teleport in that order, and the player is active
    /// in the first one.
    /// </summary>
    [Fact]
    public void WalkingIntoTheHubsExitStartsARunInTheFirstRoomOfAGeneratedDungeon()
    {
        bool spawned = false;
        RunHost(ToHub + "Right\nRight\nRight\nRight\n\n\n\n\n", () =>
        {
            Assert.StartsWith("Chapter1 @ ", SceneManager.GetActiveScene().name);
            spawned = InitTest.Player.activeInHierarchy;
        });

        Assert.Equal(new[] { "safe", "battle", "relic", "teleport" }, ProceduralDungeon.LayoutMgr.Graph.Vertices.Select(v => v.Config.name));
        Assert.True(spawned);
        Assert.Equal("safe", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WalkingOnIntoTheBattleRoomTheSwordKillsTheEnemyAndTheDoorsUnlock()
    {
        var dead = new System.Collections.Generic.List<string>();
        bool lockedWhileItLived = false;
        LordeTo.Room room = null;
        // Each death records the unit's name and HP, and whether every door of its room was still
        // locked at that moment.
        Action<GameObject> onDead = go =>
        {
            dead.Add(go.name + " " + go.GetComponent<UnitController>().CurrentHP);
            room = go.GetComponentInParent<LordeTo.Room>();
            lockedWhileItLived = room.Doors.All(d => d.Locked);
        };
        // The static event is unsubscribed in finally, so this handler does not outlive the test
        // even when RunHost throws.
        UnitController.OnUnitDead += onDead;
        bool unlocked = false;
        try
        {
            RunHost(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\n\n", () => unlocked = room.Doors.Count == 2 && room.Doors.All(d => !d.Locked));
        }
        finally
        {
            UnitController.OnUnitDead -= onDead;
        }

        Assert.Equal("battle", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        // Exactly one unit died, a goblin at 0 HP, and at the end both of that room's doors are
        // unlocked.
        Assert.StartsWith("Goblin", Assert.Single(dead));
        Assert.EndsWith(" 0", dead[0]);
        Assert.True(lockedWhileItLived);
        Assert.True(unlocked);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SettingsOpenFromTheTitleAndCancelReturnsToTheMenu()
    {
        // Down and UISubmit on the title select an element of the settings screen. UICancel puts
        // selection back on the menu and removes the settings screen.
        var opened = Seen(() => Selected && Selected.GetComponent<SCBUI.UISettings>());
        bool back = false;
        RunHost("\nDown\nUISubmit\n\nUICancel\n\n", () => back = Selected.GetComponent<SCBUI.Menu>() && GameObject.Find("MenuOptions") && !Object.FindObjectOfType<SCBUI.UISettings>());

        Assert.True(opened());
        Assert.True(back);
        Assert.Empty(Errors);
    }

    [Fact]
    public void InTheFirstRoomThePlayerRollsPicksUpSwitchesAndConsumes()
    {
        // Seen must record a condition that held at some point: CurRollCount has to drop to 1 or
        // below during the rolls, yet it is back to 2 at the end.
        var tired = Seen(() => InitTest.Player && InitTest.Player.GetComponent<PlayerRollController>().CurRollCount <= 1f);
        float stamina = 0f;
        string weapons = null, group = null, item = null;
        RunHost(ToSafeRoom + "Roll\n\n\n\n\n\n\n\nInteract\n\nInteract\n\nConsume\n\nNextWeapon\n\nNextItem\n\n", () =>
        {
            var player = Hero;
            stamina = player.GetComponent<PlayerRollController>().CurRollCount;
            // The first weapon's name ends in (Clone) while the picked-up GreatSword's does not,
            // and the GreatSword is the current weapon at the end.
            weapons = string.Join(" ", player.Weapons.AllWeapons().Select(w => ((Component)w).name)) + " > " + ((Component)player.Weapons.CurWeapon()).name;
            group = player.ActionMgr.ActiveActionCategory.GetType().Name;
            // The summary reads name, count and current index, then cast if an Fx_Cast clone
            // exists. The expected text is Item_Cast x1 > 1 cast.
            item = ((Component)player.Items.ItemList[0]).name + " x" + player.Items.ItemList[0].Count + " > " + player.Items.CurItemIndex + (GameObject.Find("Fx_Cast(Clone)") ? " cast" : "");
        });

        Assert.True(tired());
        Assert.Equal(2f, stamina);
        Assert.Equal("Weapon_Sword(Clone) Weapon_GreatSword > Weapon_GreatSword", weapons);
        Assert.Equal("PlayerTwoHandActionGroup", group);
        Assert.Equal("Item_Cast x1 > 1 cast", item);
        Assert.Empty(Errors);
    }

    [Fact]
    public void InTheDungeonPauseOpensAndClosesTheMenuAndTheMiniMapButtonShowsTheMap()
    {
        // Paused means the PauseMenu root exists, game input is off and time is stopped. The
        // second Pause must restore input and time scale 1, and MiniMap then shows the Large map.
        var paused = Seen(() => GameObject.Find("PauseMenu/Root") && !GameInputOn && Time.timeScale == 0f);
        var map = Seen(() => SCBInput.InputMgr.shared.MiniMap && GameObject.Find("Large"));
        bool resumed = false;
        RunHost(ToSafeRoom + "Pause\n\n\nPause\n\n\nMiniMap\n\n", () => resumed = !GameObject.Find("PauseMenu/Root") && GameInputOn && Time.timeScale == 1f);

        Assert.True(paused());
        Assert.True(resumed);
        Assert.True(map());
        Assert.Empty(Errors);
    }

    [Fact]
    public void InTheBattleRoomTheGoblinWalksToThePlayerAndTheComboShowsDamageNumbers()
    {
        // start is fixed on the first frame the goblin exists, so walked requires the living
        // goblin to move more than one unit from that point.
        Vector3? start = null;
        var walked = Seen(() =>
        {
            var goblin = GameObject.Find("Goblin");
            if (goblin) start = start ?? goblin.transform.position;
            return goblin && goblin.GetComponent<UnitController>().Alive && Vector3.Distance(start.Value, goblin.transform.position) > 1f;
        });
        // third holds once the hero's attack index property reaches 3. The damage texts on the
        // world canvas must include a white 10.
        var third = Seen(() => Hero && Hero.GetUnitProperty("PLAYER_ATTACK_INDEX") == 3f);
        string[] numbers = null;
        RunHost(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\nAtk\n\nAtk\n\n\n", () => numbers = WorldSpaceCanvas.current.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToArray());

        Assert.True(walked());
        Assert.True(third());
        Assert.Contains("<color=#FFFFFF>10</color>", numbers);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ContinueOnTheTitleOfASecondRunResumesTheRunInTheRoomItWasSavedIn()
    {
        // The first run walks through the battle room into the relic room.
        RunHost(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\n\n\n\nRight\nRight\nRight\nRight\nRight\nRight\n\n\n\n\n");
        Assert.Equal("relic", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);

        // a new run of the game (TestWorld's fresh statics), on the same saves
        Engine.Reset();
        // With statics reset but the saves kept, Continue (two Downs, then UISubmit) resumes in
        // the relic room. home stays false because the hub scene never becomes active.
        ResetGameStatics();
        var home = Seen(() => SceneManager.GetActiveScene().name == LordeTo.Home.SceneName);
        bool resumed = false;
        RunHost("\nDown\nDown\nUISubmit\n\n\n\n\n", () => resumed = ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name == "relic" && InitTest.Player.activeInHierarchy);

        Assert.True(resumed);
        Assert.False(home());
        Assert.Empty(Errors);
    }

    // ---- the game as users run it, a built player ----

    [Fact]
    public void PausingInTheHubStopsThePlayer()
    {
        float before = 0f, after = 0f;
        // before is the player's x at frame 60 + 14 * 30 and after is its x at the end. The Right
        // inputs after Pause must leave both equal to two decimals.
        Engine.FrameEnded += () => { if (Time.frameCount == 60 + 14 * 30) before = Object.FindObjectOfType<UnitController>().transform.position.x; };
        RunHost(ToHub + "Pause\nRight\nRight\n", () => after = Object.FindObjectOfType<UnitController>().transform.position.x);

        Assert.Equal(before, after, 2);
        Assert.Empty(Errors);
    }

    [Fact]
    public void HomeInTheHubsPauseMenuAsksItsQuestionAndYesGoesHomeAnew()
    {
        // asked checks the dialog text. Finding two distinct Home instances across frames shows
        // that the hub was loaded again after the answer.
        var asked = Seen(() => GameObject.Find("PauseUI/SystemPage/Dialog/Message") is GameObject m && m.GetComponent<UnityEngine.UI.Text>().text == "Go back home?");
        var homes = new System.Collections.Generic.HashSet<LordeTo.Home>();
        Engine.FrameEnded += () => { var home = Object.FindObjectOfType<LordeTo.Home>(); if (home) homes.Add(home); };
        RunHost(ToHub + "Pause\n\n\nDown\nUISubmit\n\nLeft\nUISubmit\n\n\n\n");

        Assert.True(asked());
        Assert.Equal(2, homes.Count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void QuitOnTheTitleEndsTheRun()
    {
        // Four Downs and UISubmit must set Application.isQuitting with the frame count between 210
        // and 240, that is 60 + 5 * 30 and 60 + 6 * 30.
        RunHost("\nDown\nDown\nDown\nDown\nUISubmit\n" + new string('\n', 20));

        Assert.True(Application.isQuitting);
        Assert.InRange(Time.frameCount, 60 + 5 * 30, 60 + 6 * 30);
        Assert.Empty(Errors);
    }

    [Fact]
    public void QuittingStoresTheLoggedInPlayTimeRecord()
    {
        bool loggedIn = false;
        // Logs in once, on the first frame an AntiIndulgenceSystem exists.
        Engine.FrameEnded += () =>
        {
            var anti = Object.FindObjectOfType<AntiIndulgenceSystem>();
            if (loggedIn || !anti) return;
            loggedIn = true;
            anti.UserName = "小明";
            anti.Login();   // as the login screen's button does
        };
        RunHost("\n\n\n\n");

        Assert.True(Application.isQuitting);
        long last = 0;
        // A fresh DbUtil reads the stored record back. Column 1 is taken as UTC DateTime ticks and
        // must fall within the minute before now.
        new GameObject("next run").AddComponent<DbUtil>();
        DbUtil.active.Read("select * from anti_indulgence", r => last = r.GetInt64(1));
        Assert.InRange(DateTime.UtcNow - new DateTime(last, DateTimeKind.Utc), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ADuelSlowsTheGameUntilItsAnimationEnds()
    {
        float slowest = 1f;
        Engine.FrameEnded += () =>
        {
            // At frame 60 + 14 * 30 a bare enemy is passed to TriggerDuel. The handler keeps the
            // lowest time scale seen, which must dip below 1; by the end the time scale is back to
            // 1 and the main camera's orthographic size is 3.
            if (Time.frameCount == 60 + 14 * 30)
            {
                var enemy = new GameObject("Enemy").AddComponent<UnitController>();   // an enemy whose attack meets the player's
                Object.FindObjectOfType<PlayerDuelSystem>().TriggerDuel(null, enemy, null);
            }
            slowest = Mathf.Min(slowest, Time.timeScale);
        };
        bool ended = false;
        RunHost(ToHub + new string('\n', 16), () => ended = Time.timeScale == 1f && Camera.main.orthographicSize == 3f);

        Assert.True(slowest < 1f);
        Assert.True(ended);
        Assert.Empty(Errors);
    }
}
