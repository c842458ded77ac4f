using LordeTo;
using Mivador;
using UnityEngine;
using Xunit;

public class TimelineLightTests : TestWorld
{
    [Fact]
    public void LightsFollowDayNightTriggersRoomAmbientAndRoomLightState()
    {
        var mgr = new GameObject("LightMgr").AddComponent<LightMgr>();
        mgr.DayLight = new GameObject("Day").AddComponent<Light>();
        mgr.DayLight.intensity = 0.5f;
        mgr.NightLight = new GameObject("Night").AddComponent<Light>();
        mgr.NightLight.intensity = 0f;
        var cave = new GameObject("CaveEntrance");
        cave.AddComponent<BoxCollider2D>().isTrigger = true;
        cave.AddComponent<LightTrigger>().Day = false;
        cave.transform.position = new Vector3(20f, 0f, 0f);
        var player = new GameObject("Player");
        player.layer = LayerMask.NameToLayer("PlayerUnit");
        player.AddComponent<Rigidbody2D>().gravityScale = 0f;
        player.AddComponent<CircleCollider2D>();
        var torch = Child(player, "Torch", typeof(Light)).GetComponent<Light>();
        torch.intensity = 2f;
        player.SetActive(false);
        player.AddComponent<PlayerLightController>().TheLight = torch;
        player.SetActive(true);
        var uiLight = new GameObject("UILight");
        uiLight.AddComponent<LightStateController>();
        Singleton<MivadorLightMgr>.shared.Clear();
        Engine.Step();

        player.transform.position = cave.transform.position;
        Engine.Run(1.5f);
        Assert.InRange(mgr.DayLight.intensity, 0.2f, 0.3f);
        Assert.InRange(mgr.NightLight.intensity, 0.4f, 0.6f);
        Engine.Run(2f);
        Assert.InRange(mgr.DayLight.intensity, 0f, 0.01f);
        Assert.InRange(mgr.NightLight.intensity, 0.99f, 1f);

        var hall = new GameObject("Hall").AddComponent<Room>();
        hall.AmbientColor = new Color(0.6f, 0.2f, 0.2f, 1f);
        var den = new GameObject("Den").AddComponent<Room>();
        den.AmbientColor = new Color(0.6f, 0.2f, 0.1f, 1f);
        hall.LightTune(1f);
        den.LightTune(0.5f);
        var ambient = RenderSettings.ambientLight;
        Assert.Equal(new[] { 0.9f, 0.3f, 0.25f, 1f }, new[] { ambient.r, ambient.g, ambient.b, ambient.a }, (a, b) => Mathf.Abs(a - b) < 1e-4f);
        Engine.Step();
        Assert.Equal(2f * 0.1f, torch.intensity, 3);
        den.LightTune(0f);
        hall.AmbientColor = Color.white;
        hall.LightTune(1f);
        Assert.Equal(Color.white, RenderSettings.ambientLight);
        Engine.Step();
        Assert.False(torch.gameObject.activeSelf);

        Room.handlerSetUILightState(false);
        Assert.False(uiLight.activeSelf);
        Room.handlerSetUILightState(true);
        Assert.True(uiLight.activeSelf);
        Assert.Empty(Errors);
    }
}
