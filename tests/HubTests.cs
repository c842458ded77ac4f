using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The hub (home2) played from the host's standard input.</summary>
public class HubTests : TestWorld
{
    [Fact]
    public void PauseInTheHubOpensItsMenuWhoseSettingsOpenAndUICancelGivesThePlayerBack()
    {
        var open = Seen(() => GameObject.Find("PauseUI/SystemPage") && GameObject.Find("PauseUI").GetComponent<CanvasGroup>().alpha == 1f);
        var settings = Seen(() => GameObject.Find("PauseUI/SystemPage/Settings"));
        string scene = null;
        RunHost(ToHub + "Pause\n\n\nUISubmit\n\nUICancel\n\nUICancel\n\n\nRight\nRight\nRight\nRight\n\n\n\n\n", () => scene = SceneManager.GetActiveScene().name);

        Assert.True(open());
        Assert.True(settings());
        Assert.StartsWith("Chapter1 @ ", scene);   // he walked into the hub's exit
        Assert.Empty(Errors);
    }
}
