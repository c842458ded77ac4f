using System.IO;
using SeldaVan;
using UnityEngine;
using Xunit;

public class HostTests : TestWorld
{
    [Fact]
    public void StartGoesFromTheTitleScreenToTheHubWhereTheNewPlayerWakesUp()
    {
        Program.Run(new StringReader("UISubmit\n\n\n\n\n\n\n\n\n"));

        Assert.Equal(LordeTo.Home.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        var player = Object.FindObjectOfType<UnitController>();
        Assert.NotNull(player);
        Assert.Equal(LordeTo.Tutorial.Stage.Finished, PrefsUtil.CurSaveData.TutorialStage);
        Assert.True(player.GetComponent<UnitBehaviorTreeMsgCenter>().enabled);
        Assert.Empty(Errors);
    }
}
