using BehaviorDesigner.Runtime;
using Mivador;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class TimelineTests : TestWorld
{
    /// <summary>
    /// Tagged "MainCamera" so lookups of the main camera find it. The orthographic size of 5 is the
    /// start value that the zoom clip moves away from.
    /// </summary>
    static Camera MainCamera()
    {
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        return cam;
    }

    static UnitSpineAnimScriptObject Anim(string key, UnitOrientation o, string spine)
    {
        var a = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        a.Key = key;
        a.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = o, SpineAnimName = spine });
        return a;
    }

    // A unit as its prefab holds it: UC, action manager on a Spine child, AI trees, a body and a hurtbox.
    static UnitController Unit(string name, params UnitSpineAnimScriptObject[] anims) { return Unit(name, anims, true); }

    /// <summary>
    /// Built inactive so Awake sees every part. With inScene false the object is made an asset
    /// instead of being activated, to serve as a prefab.
    /// </summary>
    static UnitController Unit(string name, UnitSpineAnimScriptObject[] anims, bool inScene)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var uc = go.AddComponent<UnitController>();
        Child(go, "Spine", typeof(SkeletonAnimation));
        var mgr = go.AddComponent<UnitActionMgr>();
        var item = new UnitActionMgrItem { ActionGroupClassName = "UnitDefaultActionGroup" };
        item.ListAnims.AddRange(anims);
        mgr.AllActionCategories.Add(item);
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<BehaviorTree>().BehaviorName = "Move";
        // The hurtbox has its own Rigidbody2D on a child, so it must be switched off apart from
        // the body.
        Child(go, "Hit", typeof(Rigidbody2D), typeof(CircleCollider2D)).AddComponent<UnitHit>();
        if (inScene) go.SetActive(true); else Resources.MakeAsset(go);
        return uc;
    }

    static UnitController Player()
    {
        // The keys "idle" and "walk" map to Spine names per orientation. The tests read the key
        // back through LastAction and the Spine name through AnimationName.
        var uc = Unit("Player", Anim("idle", UnitOrientation.DOWN, "idle_down"), Anim("walk", UnitOrientation.LEFT, "walk_left"));
        uc.tag = "Player";
        uc.gameObject.AddComponent<CameraFollower>();
        return uc;
    }

    /// <summary>
    /// Each clip gets its own track, so clips that share a time span run side by side instead of
    /// meeting on one track.
    /// </summary>
    static TimelineClip Clip<T>(TimelineAsset tl, double start, double duration) where T : PlayableAsset
    {
        var clip = tl.CreateTrack<PlayableTrack>().CreateClip<T>();
        clip.start = start;
        clip.duration = duration;
        return clip;
    }

    /// <summary>
    /// Bindings are set before Play, where the graph is built and clips resolve their exposed
    /// names. Each name must match a clip's exposedName.
    /// </summary>
    static PlayableDirector Director(TimelineAsset tl, params (string, Object)[] refs)
    {
        var dir = new GameObject("Director").AddComponent<PlayableDirector>();
        foreach (var (id, obj) in refs) dir.SetReferenceValue(id, obj);
        dir.Play(tl);
        return dir;
    }

    [Fact]
    public void IntroLocksThePlayerUntilJustBeforeItsEnd()
    {
        MainCamera();
        var player = Player();
        var follower = player.GetComponent<CameraFollower>();
        var ai = player.GetComponentInChildren<BehaviorTree>();
        var body = player.GetComponent<Rigidbody2D>();
        var hurtbox = player.GetComponentInChildren<UnitHit>().GetComponent<Rigidbody2D>();
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        Clip<IntroAsset>(tl, 0, 2);
        // The intro and invincibility clips both span 0–2 s. The camera-follow clip spans 2.5–3 s
        // and switches following off.
        Clip<IntroPlayerInvincible>(tl, 0, 2);
        ((CameraFollowAsset)Clip<CameraFollowAsset>(tl, 2.5, 0.5).asset).enableFollow = false;
        // One frame runs before the director starts, so the units have passed their first frame
        // when the clips take hold.
        Engine.Step();
        Director(tl);

        // At 1 s both intro clips are active: AI, physics, hurtbox, input and camera follow are
        // all off, and the player idles.
        Engine.Run(1f);
        Assert.False(ai.enabled);
        Assert.Equal("idle", player.ActionMgr.ActiveActionCategory.LastAction);
        Assert.False(body.simulated);
        Assert.False(hurtbox.simulated);
        Assert.False(SCBInput.InputMgr.shared.bEnable);
        Assert.False(follower.enabled);

        // At 2.2 s both intro clips have ended, and everything they switched off is back on.
        Engine.Run(1.2f);
        Assert.True(ai.enabled);
        Assert.True(body.simulated);
        Assert.True(hurtbox.simulated);
        Assert.True(SCBInput.InputMgr.shared.bEnable);
        Assert.True(follower.enabled);

        // At 3.2 s the follow clip, 2.5–3 s, has run and left following disabled.
        Engine.Run(1f);
        Assert.False(follower.enabled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PlayerClipsWalkThePlayerAndMoveItToTheBoundSpot()
    {
        MainCamera();
        var player = Player();
        Engine.Step();
        var spot = new GameObject("Spot").transform;
        spot.position = new Vector3(-4f, 6f, 0f);
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        // Walk clip at 0–1 s, then a move to the bound spot at 1–2 s.
        var walk = (PlayerAsset)Clip<PlayerAsset>(tl, 0, 1).asset;
        walk.anim = "walk";
        walk.loop = true;
        walk.orientation = UnitOrientation.LEFT;
        walk.moveDistance = 1f;
        walk.moveSpeed = 2f;
        ((PlayerMoveTo)Clip<PlayerMoveTo>(tl, 1, 1).asset).Destination = new ExposedReference<Transform> { exposedName = "spot" };
        Director(tl, ("spot", spot));

        // Half way through the walk the player is near x = -2. Walking LEFT changes x only, so y
        // stays 0.
        Engine.Run(0.5f);
        Assert.Equal("walk_left", player.ActionMgr.SpineAnim.AnimationName);
        Assert.InRange(player.transform.position.x, -2.1f, -1.9f);
        Assert.Equal(0f, player.transform.position.y);

        // At 2.1 s the move clip has finished and the player sits exactly on the spot.
        Engine.Run(1.6f);
        Assert.Equal(spot.position, player.transform.position);
        Assert.Empty(Errors);
    }

    [Fact]
    public void BossClipsAnimateTheBoundUnitsSwapInTheRealBossAndStartItsAI()
    {
        MainCamera();
        var player = Player();
        var npc = Unit("Npc", Anim("run", UnitOrientation.RIGHT, "run_right"));
        var fake = new GameObject("FakeBoss");
        fake.transform.position = new Vector3(3f, 2f, 0f);
        fake.transform.localScale = new Vector3(2f, 2f, 1f);
        var fakeSpine = Child(fake, "Spine", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        // Gives the fake boss's roar a length of 0.5 s, inside its 0–1 s clip.
        fakeSpine.SkeletonDataAsset.GetSkeletonData(true).FindAnimation("roar").Duration = 0.5f;
        // Built as an asset, not placed in the scene; the swap clip instantiates it, which is why
        // it is found as "PigBoss(Clone)".
        var realBoss = Unit("PigBoss", new[] { Anim("idle", UnitOrientation.LEFT, "idle_left") }, false);
        var chief = Unit("PigChief");
        var chiefAi = chief.GetComponentInChildren<BehaviorTree>();
        var guardAi = new GameObject("Guard").AddComponent<BehaviorTree>();
        var post2 = new GameObject("GuardPost").transform;
        // The AIs are switched off only after this frame, so the post and send clips are what turn
        // them back on.
        Engine.Step();
        guardAi.enabled = false;
        // The player stands to the right, so the chasing NPC runs right. At speed 2 for 0.5 s it
        // covers about 1 unit.
        player.transform.position = new Vector3(5f, 0f, 0f);
        chiefAi.enabled = false;

        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        var run = (UnitAsset)Clip<UnitAsset>(tl, 0, 1).asset;
        run.Unit = new ExposedReference<UnitActionMgr> { exposedName = "npc" };
        run.anim = "run";
        run.loop = true;
        run.chasePlayer = true;
        run.moveSpeed = 2f;
        var roar = (LordeTo.SpineAnimAsset)Clip<LordeTo.SpineAnimAsset>(tl, 0, 1).asset;
        roar.Spine = new ExposedReference<SkeletonAnimation> { exposedName = "fake" };
        roar.AnimName = "roar";
        var swap = (ReplacePigBossAsset)Clip<ReplacePigBossAsset>(tl, 1, 0.5).asset;
        swap.FakeBoss = new ExposedReference<GameObject> { exposedName = "fakeBoss" };
        swap.RealBossPrefab = realBoss.gameObject;
        var post = (PostPigChiefAsset)Clip<PostPigChiefAsset>(tl, 1, 0.5).asset;
        post.ai = new ExposedReference<BehaviorTree> { exposedName = "chief" };
        post.orientation = UnitOrientation.DOWN;
        var send = (SendBehaviorEvent)Clip<SendBehaviorEvent>(tl, 1, 0.5).asset;
        send.tree = new ExposedReference<BehaviorTree> { exposedName = "guard" };
        send.position = new ExposedReference<Transform> { exposedName = "post" };
        Director(tl, ("npc", npc.ActionMgr), ("fake", fakeSpine), ("fakeBoss", fake), ("chief", chiefAi), ("guard", guardAi), ("post", post2));

        Engine.Run(0.5f);
        Assert.Equal("run_right", npc.ActionMgr.SpineAnim.AnimationName);
        Assert.InRange(npc.transform.position.x, 0.9f, 1.1f);
        Assert.Equal("roar", fakeSpine.AnimationName);

        // At 1.2 s the three clips spanning 1–1.5 s are active. The real boss takes the fake's
        // place and its position and scale, and the fake is hidden.
        Engine.Run(0.7f);
        Assert.False(fake.activeSelf);
        var boss = GameObject.Find("PigBoss(Clone)").GetComponent<UnitController>();
        Assert.NotNull(boss);
        Assert.Equal(fake.transform.position, boss.transform.position);
        Assert.Equal(fake.transform.localScale, boss.transform.localScale);
        Assert.Equal(UnitOrientation.LEFT, boss.Orientation);
        Assert.Equal(UnitOrientation.DOWN, chief.Orientation);
        Assert.True(chiefAi.enabled);
        Assert.True(guardAi.enabled);
        Assert.Empty(Errors);
    }

    [Fact]
    public void CameraClipsFocusShakeAndZoomTheMainCamera()
    {
        var cam = MainCamera();
        // The focus clip must keep this z of -10 and move only x and y.
        cam.transform.position = new Vector3(0f, 0f, -10f);
#pragma warning disable 618
        var area = new GameObject("Tunnel").AddComponent<LordeTo.RoomTunnel>();
#pragma warning restore 618
        var target = new GameObject("Target").transform;
        target.position = new Vector3(4f, 3f, 0f);
        var noise = new Texture2D(4, 4);
        // Every pixel is white, so the map is uniform; the shake's x and y offsets are asserted
        // equal below.
        for (int i = 0; i < 16; i++) noise.SetPixel(i % 4, i / 4, Color.white);
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        ((LordeTo.CameraFocusAsset)Clip<LordeTo.CameraFocusAsset>(tl, 0, 1).asset).target = new ExposedReference<Transform> { exposedName = "target" };
        var shake = (LordeTo.CameraShakeAsset)Clip<LordeTo.CameraShakeAsset>(tl, 1.1, 0.5).asset;
        shake.NoiseMap = noise;
        ((LordeTo.CameraZoomAsset)Clip<LordeTo.CameraZoomAsset>(tl, 1.7, 0.5).asset).CameraSize = 8f;
        var dir = new GameObject("Director").AddComponent<PlayableDirector>();
        // Parented under the tunnel, the director takes over the area's camera control while
        // playing and hands it back after the timeline ends at 2.2 s.
        dir.transform.SetParent(area.transform, false);
        dir.SetReferenceValue("target", target);
        dir.Play(tl);
        Assert.True(area.CustomCameraControl);

        Engine.Run(1.05f);
        Assert.Equal(new Vector3(4f, 3f, -10f), cam.transform.position);

        // At 1.35 s the time is inside the shake, 1.1–1.6 s, so the camera is off its focus point.
        Engine.Run(0.3f);
        var offset = cam.transform.position - new Vector3(4f, 3f, -10f);
        Assert.NotEqual(0f, offset.x);
        Assert.Equal(offset.x, offset.y);

        // At 1.85 s the time is inside the zoom, 1.7–2.2 s, so the size lies strictly between 5
        // and 8. At 2.35 s the zoom is complete.
        Engine.Run(0.5f);
        Assert.InRange(cam.orthographicSize, 5.01f, 7.99f);
        Engine.Run(0.5f);
        Assert.Equal(8f, cam.orthographicSize);
        Assert.False(area.CustomCameraControl);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LoopAudioClipsFadeTheThemeInAndOut()
    {
        var music = new GameObject("Music").AddComponent<PartialLoopAudio>();
        var source = music.GetComponent<AudioSource>();
        var theme = Resources.Load<AudioClip>("Audio/Theme");
        var tl = ScriptableObject.CreateInstance<TimelineAsset>();
        var play = (LoopAudioAsset)Clip<LoopAudioAsset>(tl, 0, 1.5).asset;
        play.audio = new ExposedReference<PartialLoopAudio> { exposedName = "music" };
        play.clip = theme;
        play.loopTime = 0.25f;
        // Sets no clip of its own. Over 1.5–4.5 s it fades the music out on the same bound
        // PartialLoopAudio.
        var stop = (LoopAudioAsset)Clip<LoopAudioAsset>(tl, 1.5, 3).asset;
        stop.audio = play.audio;
        Director(tl, ("music", music));

        // The volume is asserted at 0.3 s (fading in, 0.2–0.4), at 1.4 s (full, 0.6), at 2.4 s
        // (fading out, 0.2–0.4) and at 3.9 s (silent).
        Engine.Run(0.3f);
        Assert.True(source.isPlaying);
        Assert.Same(theme, source.clip);
        Assert.InRange(source.volume, 0.2f, 0.4f);

        Engine.Run(1.1f);
        Assert.True(source.isPlaying);
        Assert.Equal(0.6f, source.volume);
        Assert.Equal(0.25f, music.LoopTime);

        Engine.Run(1f);
        Assert.InRange(source.volume, 0.2f, 0.4f);
        Engine.Run(1.5f);
        Assert.Equal(0f, source.volume);
        Assert.Empty(Errors);
    }
}
