/*
 * Drives whole game systems through the simulated engine. Tests cover play-time limits, object
 * pooling, bullet hells loaded from JSON, save files, Rewired input and joystick glyphs, the
 * boot-time floor and wind, scene exits, the game-over screen, round and level planning, and
 * Fungus dialogs. Assets come from Resources.Register and scenes from SceneManager.Register.
 * Private state such as bInit, _Init and registerd is reset by reflection so that code which runs
 * once per process runs again in each test. Most tests end by asserting that Errors is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mivador;
using BehaviorDesigner.Runtime;
using Rewired;
using Spine.Unity;
using SCBInput;
using SCBUtility;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameFlowTests : TestWorld
{
    static void Boot()
    {
        // Resets GameInit's static bInit so boot runs again. Only two frames are stepped, which is
        // enough for the anti-indulgence system to exist.
        typeof(GameInit).GetField("bInit", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        Scenes.Register();
        SceneManager.LoadScene("Boot");
        Engine.Step(2);
    }

    /// <summary>Boots, stores a play-time record, logs in and collects every tip the player is shown.</summary>
    static (AntiIndulgenceSystem, List<string>) LogInWithRecord(double hours, DateTime lastTime)
    {
        Boot();
        // The invariant culture keeps the decimal point in the hours value, so 4.99 stays valid
        // SQL on any locale; last_time is stored as UTC ticks.
        DbUtil.active.Execute(string.Format(CultureInfo.InvariantCulture, "update anti_indulgence set duration = {0}, last_time = {1}", hours, lastTime.Ticks));
        var anti = UnityEngine.Object.FindObjectOfType<AntiIndulgenceSystem>();
        var text = anti.GetComponentInChildren<Text>(true);
        var shown = new List<string>();
        // A tip is recorded after a frame only while it is visible and differs from the last
        // recorded entry. A tip that stays up for many frames is therefore listed once.
        Engine.FrameEnded += () => { if (text.gameObject.activeInHierarchy && (shown.Count == 0 || shown[^1] != text.text)) shown.Add(text.text); };
        anti.UserName = "小明";
        anti.Login();
        Engine.Run(3f);
        return (anti, shown);
    }

    [Fact]
    public void PlayTimeFromTheRecordRaisesTheFatigueWarningsAndIsWrittenBack()
    {
        // 4.99 hours is 36 seconds short of five hours. The 3 s login run plus the 40 s run below
        // crosses that mark, so both warning texts are expected.
        var (anti, shown) = LogInWithRecord(4.99, DateTime.UtcNow);
        Assert.Equal("小明，您好！网络游戏防沉迷系统已开启。", shown[0]);
        Engine.Run(40f, 0.25f);
        Assert.Contains(shown, t => t.Contains("疲劳游戏时间"));
        Assert.Contains(shown, t => t.Contains("不健康游戏时间"));

        UnityEngine.Object.Destroy(anti.gameObject);
        Engine.Step();
        double duration = 0; long last = 0;
        DbUtil.active.Read("select * from anti_indulgence", r => { duration = r.GetDouble(0); last = r.GetInt64(1); });
        // Destroying the system writes the record back. 4.99 h plus about 43 s of play, about
        // 0.012 h, gives roughly 5.002 h, which lies inside the accepted range.
        Assert.InRange(duration, 4.98, 5.1);
        // last_time must have been rewritten as UTC ticks within a minute of now.
        Assert.InRange(DateTime.UtcNow - new DateTime(last, DateTimeKind.Utc), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Empty(Errors);
    }

    [Fact]
    public void FiveHoursOfflineStartTheCountAgain()
    {
        // The last session ended six hours ago, which is more than five hours offline. The stored
        // 4.99 hours no longer count, and 20 s of play shows only the greeting.
        var (_, shown) = LogInWithRecord(4.99, DateTime.UtcNow.AddHours(-6));
        Engine.Run(20f, 0.25f);
        Assert.Equal(new[] { "小明，您好！网络游戏防沉迷系统已开启。" }, shown);
    }

    static GameObject BulletPrefab(string name)
    {
        var bullet = new GameObject(name, typeof(SpriteRenderer));
        bullet.SetActive(false);
        // The prefab is registered under the pool's bullet path using its own name. This is how a
        // bulletName in the JSON, such as ringorb, finds it.
        Resources.Register("GameObjectPool/Bullet/" + name, bullet);
        return bullet;
    }

    [Fact]
    public void APooledObjectIsReusedAfterItIsRecycled()
    {
        var prefab = new GameObject("spark", typeof(SpriteRenderer));
        prefab.SetActive(false);
        var list = MivadorObjectPool.shared.GetGameObjectArray(prefab);
        // The same prefab always maps to the same pooled list.
        Assert.Same(list, MivadorObjectPool.shared.GetGameObjectArray(prefab));

        var first = list.PopObject();
        Assert.True(first.activeSelf);
        var second = list.PopObject();
        Assert.NotSame(first, second);

        MivadorObjectPool.shared.Recycle(first);
        // Recycling the same object twice must not queue it twice. After first is popped once, the
        // next pop returns a different object.
        MivadorObjectPool.shared.Recycle(first);
        Assert.False(first.activeSelf);
        Assert.Same(first, list.PopObject());
        Assert.True(first.activeSelf);
        Assert.NotSame(first, list.PopObject());

        var stray = new GameObject("stray");
        // An object that never came from the pool is destroyed instead of pooled. `stray == null`
        // relies on Unity's overloaded null check for destroyed objects.
        MivadorObjectPool.shared.Recycle(stray);
        Engine.Step();
        Assert.True(stray == null);
    }

    /// <summary>
    /// One fire set with one serial action: fireAngle 360, radius 100 and a single bullet action at
    /// speed 200. The test expects four bullets; radius 100 appears as 1 world unit in the asserted
    /// positions.
    /// </summary>
    const string RingJson = @"{""bhA"":[{""display"":""Ring"",""fsA"":[{""x"":0,""y"":0,""apA"":[{
        ""mirror"":false,""mirrorDistance"":0,""repeat"":1,""start"":0,
        ""serialAction"":{""waitTime"":0,""fireCount"":1,""fireCountMax"":1,""interval"":0.1,""direction"":0,""directionMAX"":0,
            ""targetPlayer"":false,""targetPlayerOffset"":0,""directionDelta"":0,""fireAngle"":360,""way"":""2*n+2"",""FBC"":1,""FWW"":0,
            ""radius"":100,""radiusDelta"":0,""bulletAngle"":0,""bulletAngleDelta"":0,""bulletSpeedDelta"":0,""bulletName"":""ringorb"",""sound"":"""",
            ""selfExplosion"":0,""SE_Time"":0,""SE_BulletHell"":"""",""SE_DirectionMode"":0,""SE_DirectionOffset"":0,
            ""bulletActionArray"":[{""duration"":0,""speed"":200,""acce"":0,""angularV"":0,""angularA"":0,""rotation"":0}]}}]}]}]}";

    [Fact]
    public void ABulletHellLoadedFromItsJsonPlacesPooledBulletsInARing()
    {
        BulletPrefab("ringorb");
        var loader = new GameObject("BulletHells");
        loader.SetActive(false);
        // The second asset is not JSON. Loading must still finish, the preloader must remove
        // itself, and the run must end without errors.
        Set(loader.AddComponent<MivadorBulletHellPreLoader>(), "TheBulletHellTextArray", new[] { new TextAsset(RingJson), new TextAsset("not json") });
        loader.SetActive(true);
        Engine.Step();
        Assert.True(loader.GetComponent<MivadorBulletHellPreLoader>() == null);

        var boss = new GameObject("Boss");
        boss.transform.position = new Vector3(5f, 2f, 0f);
        var fire = boss.AddComponent<MivadorFireBulletHell>();
        MivadorFireBulletHell.BulletHellInfo info;
        info.bulletLayerID = 9;
        info.fireCount = 1;
        info.bulletHellSpeedRatio = MivadorFireBulletHell.USE_DEFAULT_BULLETHELL_SPEEDRATIO;
        // The hell is found under RING even though its display name in the JSON is Ring. An
        // unknown name returns null.
        var hell = fire.AddBulletHell("RING", info);
        Assert.NotNull(hell);
        Assert.Null(fire.AddBulletHell("missing", info));

        Engine.Step();
        var bullets = UnityEngine.Object.FindObjectsOfType<MivadorBulletActionComponent>();
        Assert.Equal(4, bullets.Length);
        var spots = bullets.Select(b => b.transform.position).ToList();
        // The boss is at (5,2), so a 1-unit ring gives bullets at (6,2), (5,3), (4,2) and (5,1).
        foreach (var p in new[] { new Vector3(6f, 2f, 0f), new Vector3(5f, 3f, 0f), new Vector3(4f, 2f, 0f), new Vector3(5f, 1f, 0f) })
            Assert.Contains(spots, s => Vector3.Distance(s, p) < 0.05f);
        Assert.All(bullets, b => Assert.Equal(9, b.gameObject.layer));
        // fireCount is 1, so the hell is finished after its first step.
        Assert.True(hell.bIsFinished);

        var east = bullets.OrderByDescending(b => b.transform.position.x).First();
        Engine.Step(30);
        // Over 30 steps the eastern bullet moves from x 6 to about x 7, so speed 200 covers one
        // world unit in that time.
        Assert.InRange(east.transform.position.x, 6.9f, 7.1f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SaveSlotsAndSettingsAreWrittenAndReadBackWithoutSteam()
    {
        // Steam components are present but Steam is not, so saving must fall back to the local
        // save.dat file.
        new GameObject("Steam", typeof(SteamCloud), typeof(SteamOverlay));
        Engine.Step();
        PrefsUtil.Initialize();

        PrefsUtil.SaveData.Index = 2;
        PrefsUtil.CurSaveData.Rupee = 321;
        PrefsUtil.CurSaveData.SetValue("deaths", 7);
        PrefsUtil.SaveData.Settings.Language = 1;
        PrefsUtil.Save();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "save.dat")));

        // These values are cleared before Initialize, so the asserts below prove the values come
        // from the file.
        PrefsUtil.SaveData.Index = 0;
        PrefsUtil.CurSaveData.Rupee = 0;
        PrefsUtil.Initialize();
        Assert.Equal(2, PrefsUtil.SaveData.Index);
        Assert.Equal(321, PrefsUtil.CurSaveData.Rupee);
        Assert.Equal(7, PrefsUtil.CurSaveData.GetValue("deaths", 0));
        Assert.Equal(1, PrefsUtil.SaveData.Settings.Language);
        // The records list is always filled to RecordCount. Only slot 2 was written, so slot 0
        // keeps zero rupees.
        Assert.Equal(SaveData.RecordCount, PrefsUtil.SaveData.Records.Count);
        Assert.Equal(0, PrefsUtil.SaveData.Records[0].Rupee);

        // A corrupt file must log exactly one error and leave an empty current slot with zero
        // rupees.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "save.dat"), new byte[] { 0xff, 0xff, 0xff });
        PrefsUtil.Initialize();
        Assert.Single(Errors);
        Assert.Equal(0, PrefsUtil.CurSaveData.Rupee);
        Assert.True(PrefsUtil.CurSaveData.Empty);
    }

    [Fact]
    public void RewiredInputReachesTheInputFlagsAndTheTimedButtonCache()
    {
        Scenes.Register();
        new GameObject("Input").AddComponent<InputMgrHelper>();
        var input = InputMgr.shared;
        input.bEnable = true;
        var player = ReInput.players.GetPlayer(0);

        player.SetAxis("Horizontal", 0.8f);
        player.SetAxis("Vertical", 0.2f);
        player.SetButton("Atk", true);
        Engine.Step();
        Assert.Equal(0.8f, input.Horizontal);
        // Horizontal 0.8 passes through, but Vertical 0.2 reads as 0.
        Assert.Equal(0f, input.Vertical);
        Assert.True(input.Atk);
        Assert.True(input.GetButtonDown("Atk"));

        Engine.Step();
        // Atk holds only for the press frame, even though the button is still held. The timed
        // GetButtonDown with a 0.2 s window still reports it one frame later.
        Assert.False(input.Atk);
        Assert.False(input.GetButtonDown("Atk"));
        Assert.True(input.GetButtonDown("Atk", 0.2f));
        Assert.True(input.GetButton("Atk"));
        Engine.Run(0.5f);
        player.SetButton("Atk", false);
        Engine.Step();
        Assert.True(input.GetButtonUp("Atk"));
        Assert.False(input.GetButtonDown("Atk", 0.2f));
        // The button was held for two steps plus 0.5 s, so the hold duration must fall between
        // 0.45 and 0.6 seconds.
        Assert.InRange(input.GetButtonHoldDuration("Atk", 0.1f), 0.45f, 0.6f);

        // Disabling input zeroes the axes at once and ignores new presses such as Roll.
        input.bEnable = false;
        Assert.Equal(0f, input.Horizontal);
        player.SetButton("Roll", true);
        Engine.Step();
        Assert.False(input.Roll);
        input.bEnable = true;
        Assert.Empty(Errors);
    }

    [Fact]
    public void AJoystickSwitchesTheCursorOffAndShowsItsGlyphs()
    {
        Scenes.Register();
        var pad = ReInput.controllers.ConnectJoystick();
        var glyphs = ScriptableObject.CreateInstance<JoystickGlyphConfig>();
        glyphs.Guid = pad.hardwareTypeGuid.ToString();
        var cross = new Texture2D(8, 8);
        glyphs.Glyphs = new[] { new JoystickGlyphConfig.GlyphConfig { Name = "A", Id = 3, Glyph = cross } };
        Resources.Register("Joysticks/Opaque/Pad", glyphs);
        new GameObject("Input").AddComponent<InputMgrHelper>();
        // registerd is cleared so RegisterEvents hooks the controller events again after the pad
        // connects.
        typeof(InputMgr).GetField("registerd", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(InputMgr.shared, false);
        InputMgr.shared.RegisterEvents(null);
        var disconnected = 0;
        System.Action<object, object> onDisconnect = (w, l) => disconnected++;
        MessageCenter.shared.Register("Joystick_Disconnect", onDisconnect);

        ReInput.players.GetPlayer(0).SetButton("Atk", true, ControllerType.Joystick);
        Engine.Step();
        Assert.True(InputMgr.shared.JoystickInUse);
        Assert.False(Cursor.visible);
        // The glyph config is matched to the pad by its hardware GUID, and a glyph is looked up by
        // element id. Id 4 has no entry and returns null.
        Assert.Same(cross, InputMgr.shared.GetJoystickGlyph(pad.hardwareTypeGuid, 3));
        Assert.Null(InputMgr.shared.GetJoystickGlyph(pad.hardwareTypeGuid, 4));

        ReInput.controllers.DisconnectJoystick(pad);
        MessageCenter.shared.UnRegister("Joystick_Disconnect", onDisconnect);
        // Disconnecting the pad sends Joystick_Disconnect exactly once.
        Assert.Equal(1, disconnected);
        // A press without the Joystick controller type switches back to the cursor.
        ReInput.players.GetPlayer(0).SetButton("Roll", true);
        Engine.Step();
        Assert.False(InputMgr.shared.JoystickInUse);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void BootLaysTheDebrisFloorAndTheWindThatSwaysTheGrass()
    {
        var cube = new GameObject("Platform-Cube", typeof(BoxCollider));
        cube.transform.position = new Vector3(3f, 3f, 3f);
        Resources.Register("Environment/Platform-Cube", cube);
        // FragmentMgr's static _Init is cleared so boot lays the floor again.
        typeof(FragmentMgr).GetField("_Init", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        Boot();
        // After boot there is exactly one BoxCollider. It sits at the origin, not at the
        // registered cube's (3,3,3), and it is hidden in the hierarchy.
        var floor = UnityEngine.Object.FindObjectsOfType<BoxCollider>().Single();
        Assert.Equal(Vector3.zero, floor.transform.position);
        Assert.NotEqual(HideFlags.None, floor.gameObject.hideFlags & HideFlags.HideInHierarchy);
        Assert.NotNull(LordeTo.LORVIRAWindZoneMgr.current);
        var grass = new GameObject("Grass", typeof(SkeletonAnimation));
        grass.AddComponent<BehaviorTree>().SetVariable("index", new SharedInt());
        grass.AddComponent<SCBWind>();
        Engine.Run(0.5f);
        // With the default index the wind speeds the grass animation above 1. Setting index to 2
        // below leaves timeScale at 1.
        Assert.InRange(grass.GetComponent<SkeletonAnimation>().timeScale, 1.01f, 6f);

        grass.GetComponent<BehaviorTree>().SetVariableValue("index", 2);
        grass.GetComponent<SkeletonAnimation>().timeScale = 1f;
        Engine.Run(0.5f);
        Assert.Equal(1f, grass.GetComponent<SkeletonAnimation>().timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ThePlayerSteppingIntoTheExitLoadsTheNextScene()
    {
        Scenes.Register();
        SceneManager.Register("MapR1L02", () => new GameObject("Level 2"));
        var exit = new GameObject("Exit", typeof(Rigidbody2D), typeof(BoxCollider2D));
        exit.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        exit.GetComponent<BoxCollider2D>().isTrigger = true;
        var trigger = exit.AddComponent<NextSceneTrigger>();
        trigger.NextSceneName = "MapR1L02";
        trigger.AutoFadeOut = true;
        var left = 0;
        trigger.OnNextScene.AddListener(() => left++);

        var bystander = new GameObject("Crate", typeof(BoxCollider2D));
        // Unit box colliders at x -0.6 and 0 overlap by 0.4. The crate is not on the PlayerUnit
        // layer, though, so it must not fire the exit.
        bystander.transform.position = new Vector3(-0.6f, 0f, 0f);
        Engine.Run(0.2f);
        Assert.Equal(0, left);

        var player = new GameObject("Player", typeof(Rigidbody2D), typeof(BoxCollider2D));
        player.layer = LayerMask.NameToLayer("PlayerUnit");
        player.GetComponent<Rigidbody2D>().gravityScale = 0f;
        player.transform.position = new Vector3(0.6f, 0f, 0f);
        Engine.Run(0.2f);
        Assert.Equal(1, left);
        // Once triggered, the exit's body stops simulating, so the exit cannot fire again. left is
        // still 1 after the scene load.
        Assert.False(exit.GetComponent<Rigidbody2D>().simulated);
        Engine.Run(1.5f);
        Assert.Equal("MapR1L02", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Level 2"));
        Assert.Equal(1, left);
    }

    [Fact]
    public void TheGameOverScreenWaitsForAnyButtonThenReturnsToTheMainScene()
    {
        Scenes.Register();
        SceneManager.Register("GameOver", () =>
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("GameOver").AddComponent<GameOver>().MainScene = "Menu";
        });
        SceneManager.LoadScene("GameOver");
        // The screen is still up after 1 s. A single Atk press then loads MainScene, which is
        // Menu, within 1.5 s.
        Engine.Run(1f);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);

        ReInput.players.GetPlayer(0).SetButton("Atk", true);
        Engine.Run(1.5f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RoundsMoveLevelsToTheirSecondRoundLayouts()
    {
        var config = ScriptableObject.CreateInstance<ProceduralDungeon.LevelConfig>();
        ProceduralDungeon.LayoutConfig Layout(string name) { var l = ScriptableObject.CreateInstance<ProceduralDungeon.LayoutConfig>(); l.name = name; return l; }
        config.R1 = new[] { Layout("L1"), Layout("L2"), Layout("L3") };
        // The null second-round entry for level 2 is dropped from the plan instead of falling back
        // to L2.
        config.R2 = new[] { Layout("L1b"), null, Layout("L3b") };
        Resources.Register("Layout/LevelConfig", config);
        PrefsUtil.Initialize();
        LordeTo.RoundMgr.Reset();

        Assert.Equal(new[] { "L1", "L2", "L3" }, NextSceneTrigger.PlanLevels().Select(l => l.name));
        Assert.Equal("MapR1L01", LordeTo.RoundMgr.FormatSceneName(0));

        LordeTo.RoundMgr.IncreaseRound(1);
        LordeTo.RoundMgr.IncreaseRound(1);
        // Names follow MapR{round+1}L{index+1}. Level index 1 is now in round 1, giving MapR2L02,
        // while level index 2 stays at round 0. An index past the three levels gives an empty
        // string.
        Assert.Equal("MapR2L02", LordeTo.RoundMgr.FormatSceneName(1));
        Assert.Equal(0, LordeTo.RoundMgr.RoundOfLevel(2));
        // Levels 0 and 1 are in round 1 and level 2 is in round 0. The plan reads L1b, nothing for
        // the null slot, then L3.
        Assert.Equal(new[] { "L1b", "L3" }, NextSceneTrigger.PlanLevels().Select(l => l.name));
        Assert.Equal(string.Empty, LordeTo.RoundMgr.FormatSceneName(3));

        LordeTo.RoundMgr.SetNextLevel(1);
        Assert.False(LordeTo.RoundMgr.IncreaseLevel());
        Assert.True(LordeTo.RoundMgr.IncreaseLevel());
        // After SetNextLevel(1), the first IncreaseLevel returns false. The second returns true
        // and wraps CurrentLevel back to 0.
        Assert.Equal(0, LordeTo.RoundMgr.CurrentLevel);

        PrefsUtil.Save();
        PrefsUtil.Initialize();
        // The per-level rounds survive a save and reload as {1, 1, 0}.
        Assert.Equal(new[] { 1, 1, 0 }, PrefsUtil.CurSaveData.RoundStatus.RoundOfLevels);
    }

    [Fact]
    public void TalkingToAnNpcRunsItsFlowchartBlockInDialogMode()
    {
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var player = new GameObject("Player", typeof(Rigidbody2D));
        player.AddComponent<CameraFollower>();
        var npc = new GameObject("Npc");
        var chat = npc.AddComponent<Fungus.Flowchart>();
        var body = npc.AddComponent<Fungus.Rigidbody2DVariable>();
        body.Key = "body";
        var toggle = npc.AddComponent<ToggleInputDialogMode>();
        // dialogMode is set through Set, so the command turns dialog mode on when the block runs.
        Set(toggle, "dialogMode", new Fungus.BooleanData { booleanVal = true });
        chat.AddBlock("Greeting").CommandList.Add(toggle);
        var talk = Child(npc, "Talk").AddComponent<LordeTo.DialogTrigger>();
        talk.Name = "Greeting";
        InputMgr.shared.DialogMode = false;
        Engine.Step();

        talk.Interact();
        // Interact runs the block named by talk.Name. Dialog mode turns on, the flowchart's body
        // variable receives the player's Rigidbody2D, and that body stops simulating.
        Assert.True(InputMgr.shared.DialogMode);
        Assert.Same(player.GetComponent<Rigidbody2D>(), body.Value);
        Assert.False(player.GetComponent<Rigidbody2D>().simulated);

        InputMgr.shared.DialogMode = false;
        talk.Name = "Farewell";
        // A name with no matching block leaves dialog mode off and logs no error.
        talk.Interact();
        Assert.False(InputMgr.shared.DialogMode);
        Assert.Empty(Errors);
    }
}
