using System;
using System.Globalization;
using SeldaVan;
using UnityEngine;
using Xunit;

/// <summary>The game as users run it, a built player, from the host's input.</summary>
public class PlayerRunTests : TestWorld
{
    const string ToHub = "UISubmit\n\n\n\n\n\n\n\n\n\n\n\n\n";

    [Fact]
    public void PausingInTheHubStopsThePlayer()
    {
        float before = 0f, after = 0f;
        Engine.FrameEnded += () => { if (Time.frameCount == 60 + 14 * 30) before = UnityEngine.Object.FindObjectOfType<UnitController>().transform.position.x; };
        RunHost(ToHub + "Pause\nRight\nRight\n", () => after = UnityEngine.Object.FindObjectOfType<UnitController>().transform.position.x);

        Assert.Equal(before, after, 2);
        Assert.Empty(Errors);
    }

    [Fact]
    public void QuittingStoresTheLoggedInPlayTimeRecord()
    {
        bool loggedIn = false;
        Engine.FrameEnded += () =>
        {
            var anti = UnityEngine.Object.FindObjectOfType<AntiIndulgenceSystem>();
            if (loggedIn || !anti) return;
            loggedIn = true;
            anti.UserName = "小明";
            anti.Login();   // as the login screen's button does
        };
        RunHost("\n\n\n\n");

        Assert.True(Application.isQuitting);
        long last = 0;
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
            if (Time.frameCount == 60 + 14 * 30)
            {
                var enemy = new GameObject("Enemy").AddComponent<UnitController>();   // an enemy whose attack meets the player's
                UnityEngine.Object.FindObjectOfType<PlayerDuelSystem>().TriggerDuel(null, enemy, null);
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
