using System.IO;
using System.Linq;
using SeldaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : TestWorld
{
    const string ToHub = "UISubmit\n\n\n\n\n\n\n\n\n\n\n\n\n";

    [Fact]
    public void StartGoesFromTheTitleScreenToTheHubWhereTheNewPlayerWakesUp()
    {
        Program.Run(new StringReader(ToHub));

        Assert.Equal(LordeTo.Home.SceneName, SceneManager.GetActiveScene().name);
        var player = Object.FindObjectOfType<UnitController>();
        Assert.NotNull(player);
        Assert.Equal(LordeTo.Tutorial.Stage.Finished, PrefsUtil.CurSaveData.TutorialStage);
        Assert.True(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WalkingIntoTheHubsExitStartsARunInTheFirstRoomOfAGeneratedDungeon()
    {
        Program.Run(new StringReader(ToHub + "Right\nRight\nRight\nRight\n\n\n\n\n"));

        Assert.StartsWith("Chapter1 @ ", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "safe", "battle", "teleport" }, ProceduralDungeon.LayoutMgr.Graph.Vertices.Select(v => v.Config.name));
        Assert.NotNull(InitTest.Player);
        Assert.True(InitTest.Player.activeInHierarchy);
        Assert.Equal("safe", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WalkingOnIntoTheBattleRoomTheSwordKillsTheEnemyAndTheDoorsUnlock()
    {
        const string ToSafeRoom = ToHub + "Right\nRight\nRight\nRight\n\n\n\n\n";
        const string ToBattleRoom = "Right\nRight\nRight\nRight\nRight\n\n\n\n\n";
        var dead = new System.Collections.Generic.List<UnitController>();
        bool lockedWhileItLived = false;
        System.Action<GameObject> onDead = go =>
        {
            dead.Add(go.GetComponent<UnitController>());
            lockedWhileItLived = go.GetComponentInParent<LordeTo.Room>().Doors.All(d => d.Locked);
        };
        UnitController.OnUnitDead += onDead;
        try
        {
            Program.Run(new StringReader(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\n\n"));
        }
        finally
        {
            UnitController.OnUnitDead -= onDead;
        }

        Assert.Equal("battle", ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);
        var goblin = Assert.Single(dead);
        Assert.StartsWith("Goblin", goblin.name);
        Assert.Equal(0, goblin.CurrentHP);
        Assert.True(lockedWhileItLived);
        var room = goblin.GetComponentInParent<LordeTo.Room>();
        Assert.Equal(2, room.Doors.Count);
        Assert.All(room.Doors, d => Assert.False(d.Locked));
        Assert.Empty(Errors);
    }
}
