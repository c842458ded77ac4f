using System.IO;
using System.Linq;
using SeldaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : TestWorld
{
    const string ToHub = "UISubmit\n\n\n\n\n\n\n\n\n\n\n\n\n";

    /// <summary>Runs the start on the input; atEnd sees the world as the input ends, before the run quits.</summary>
    static void Run(string input, System.Action atEnd = null)
    {
        System.Action onQuit = () => atEnd?.Invoke();
        Application.quitting += onQuit;
        try { Program.Run(new StringReader(input)); }
        finally { Application.quitting -= onQuit; }
    }

    [Fact]
    public void StartGoesFromTheTitleScreenToTheHubWhereTheNewPlayerWakesUp()
    {
        bool awake = false;
        Run(ToHub, () =>
        {
            Assert.Equal(LordeTo.Home.SceneName, SceneManager.GetActiveScene().name);
            awake = Object.FindObjectOfType<UnitController>().GetComponent<UnitBehaviorTreeMsgCenter>().enabled;
        });

        Assert.True(awake);
        Assert.Equal(LordeTo.Tutorial.Stage.Finished, PrefsUtil.CurSaveData.TutorialStage);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WalkingIntoTheHubsExitStartsARunInTheFirstRoomOfAGeneratedDungeon()
    {
        bool spawned = false;
        Run(ToHub + "Right\nRight\nRight\nRight\n\n\n\n\n", () =>
        {
            Assert.StartsWith("Chapter1 @ ", SceneManager.GetActiveScene().name);
            spawned = InitTest.Player.activeInHierarchy;
        });

        Assert.Equal(new[] { "safe", "battle", "teleport" }, ProceduralDungeon.LayoutMgr.Graph.Vertices.Select(v => v.Config.name));
        Assert.True(spawned);
        Assert.Equal("safe", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WalkingOnIntoTheBattleRoomTheSwordKillsTheEnemyAndTheDoorsUnlock()
    {
        const string ToSafeRoom = ToHub + "Right\nRight\nRight\nRight\n\n\n\n\n";
        const string ToBattleRoom = "Right\nRight\nRight\nRight\nRight\n\n\n\n\n";
        var dead = new System.Collections.Generic.List<string>();
        bool lockedWhileItLived = false;
        LordeTo.Room room = null;
        System.Action<GameObject> onDead = go =>
        {
            dead.Add(go.name + " " + go.GetComponent<UnitController>().CurrentHP);
            room = go.GetComponentInParent<LordeTo.Room>();
            lockedWhileItLived = room.Doors.All(d => d.Locked);
        };
        UnitController.OnUnitDead += onDead;
        bool unlocked = false;
        try
        {
            Run(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\n\n", () => unlocked = room.Doors.Count == 2 && room.Doors.All(d => !d.Locked));
        }
        finally
        {
            UnitController.OnUnitDead -= onDead;
        }

        Assert.Equal("battle", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        Assert.StartsWith("Goblin", Assert.Single(dead));
        Assert.EndsWith(" 0", dead[0]);
        Assert.True(lockedWhileItLived);
        Assert.True(unlocked);
        Assert.Empty(Errors);
    }
}
