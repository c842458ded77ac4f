using Mivador;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class TimelineCameraTests : TestWorld
{
    static Camera MainCamera()
    {
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        cam.transform.position = new Vector3(0f, 0f, -5f);
        return cam;
    }

    // The player as the game holds it: UC, a body with a circle collider, the camera follower.
    static CameraFollower Player(Vector3 at)
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.transform.position = at;
        go.AddComponent<UnitController>();
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        var follower = go.AddComponent<CameraFollower>();
        go.SetActive(true);
        return follower;
    }

    [Fact]
    public void FollowerKeepsADeadZoneChasesThePlayerAndHearsDuelAndShakeMessages()
    {
        DrawEdgeDecoration.GetInstance().decorations.Clear();
        var cam = MainCamera();
        var follower = Player(Vector3.zero);
        follower.EnableCameraFollower();
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(0f, 0f, -5f), cam.transform.position);

        follower.transform.position = new Vector3(0.2f, 0f, 0f);
        Engine.Run(0.5f);
        Assert.InRange(cam.transform.position.x, -0.01f, 0.01f);

        follower.transform.position = new Vector3(4f, 0f, 0f);
        Engine.Run(3f);
        Assert.InRange(cam.transform.position.x, 4f, 5.2f);
        Assert.Equal(-5f, cam.transform.position.z);

        MessageCenter.shared.SendMessage("WM.PLAYER.DUEL.FOCUSCAMERA.START", new Vector3(10f, 10f, 0f));
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(10f, 10f, -5f), cam.transform.position);
        MessageCenter.shared.SendMessage("WM.PLAYER.DUEL.FOCUSCAMERA.END");
        MessageCenter.shared.SendMessage("WM.SCREENSHAKE.START");
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(10f, 10f, -5f), cam.transform.position);
        MessageCenter.shared.SendMessage("WM.SCREENSHAKE.END");
        Engine.Run(3f);
        Assert.InRange(cam.transform.position.x, 4f, 5.2f);
        Assert.InRange(cam.transform.position.y, -1f, 1f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void RestrictionsHoldTheCameraInsideTheirAreaWhileThePlayerIsInIt()
    {
        DrawEdgeDecoration.GetInstance().decorations.Clear();
        var cam = MainCamera();
        var blend = cam.gameObject.AddComponent<ScreenBlendWithPenetrate>();
        var follower = Player(Vector3.zero);
        follower.EnableCameraFollower();

        var area = new GameObject("Restriction");
        area.SetActive(false);
        area.transform.position = new Vector3(10f, 0f, 0f);
        var restriction = area.AddComponent<CameraAreaRestriction>();
        restriction.CameraBoundSize = new Vector2(24f, 12f);
        Set(restriction, "disableScreenBlend", true);
        var zone = new GameObject("Zone");
        zone.SetActive(false);
        zone.transform.position = new Vector3(10f, 0f, 0f);
        var box = zone.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(6f, 6f);
        var trigger = zone.AddComponent<CameraRestrictionTrigger>();
        trigger.Collider = box;
        Set(trigger, "AreaRestrictionObject", area);
        zone.SetActive(true);
        Engine.Run(0.2f);

        follower.transform.position = new Vector3(10f, 2.5f, 0f);
        Engine.Run(3f);
        Assert.True(area.activeSelf);
        Assert.False(blend.enabled);
        Assert.InRange(cam.transform.position.y, 0.95f, 1.01f);
        Assert.InRange(cam.transform.position.x, 6.8f, 13.2f);

        follower.transform.position = Vector3.zero;
        Engine.Run(3f);
        Assert.False(area.activeSelf);
        Assert.True(blend.enabled);
        Assert.InRange(cam.transform.position.x, -1.2f, 1.2f);

        var path = new GameObject("Path");
        path.SetActive(false);
        path.transform.position = new Vector3(-3f, 0f, 0f);
        var corridor = path.AddComponent<CameraPathRestriction>();
        corridor.Area = new Bounds(Vector3.zero, new Vector3(0f, 20f, 0f));
        path.SetActive(true);
        follower.transform.position = new Vector3(0f, 4f, 0f);
        Engine.Run(2f);
        Assert.False(follower.enabled);
        Assert.False(blend.enabled);
        Assert.InRange(cam.transform.position.x, -3.01f, -2.99f);
        Assert.InRange(cam.transform.position.y, 3.9f, 4.01f);

        path.SetActive(false);
        Assert.True(follower.enabled);
        Assert.True(blend.enabled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ZoomAreasSetTheRoomCameraSizeAndTheTopMostCameraCopiesTheMainOne()
    {
        var cam = MainCamera();
        cam.depth = 2f;
        var top = new GameObject("TopMost").AddComponent<Camera>();
        top.cullingMask = 1 << 5;
        cam.gameObject.SetActive(false);
        Set(cam.gameObject.AddComponent<LordeTo.TopMostCamera>(), "topMost", top);
        cam.gameObject.SetActive(true);
        var room = new GameObject("Room").AddComponent<LordeTo.Room>();
        room.CameraSize = 4f;
        var zoomGo = Child(room.gameObject, "Zoom");
        zoomGo.SetActive(false);
        var zoom = zoomGo.AddComponent<CameraAreaZoom>();
        zoom.ZoomSize = 6f;
        zoom.ZoomDelay = 0.5f;

        zoomGo.SetActive(true);
        Engine.Run(0.3f);
        Assert.Equal(4f, room.CameraSize);
        Engine.Run(0.3f);
        Assert.Equal(6f, room.CameraSize);
        zoomGo.SetActive(false);
        Assert.Equal(4f, room.CameraSize);

        new GameObject("Zoomer").AddComponent<ZoomCamera>().OrthographicSize = 7f;
        Engine.Step(2);
        Assert.Equal(7f, cam.orthographicSize);
        Assert.Equal(7f, top.orthographicSize);
        Assert.Equal(3f, top.depth);
        Assert.Equal(1 << 5, top.cullingMask);
        Assert.Equal(CameraClearFlags.Depth, top.clearFlags);
        Assert.Empty(Errors);
    }
}
