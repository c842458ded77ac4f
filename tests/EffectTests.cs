/*
 * Tests the game's visual and transition effects on hand-built objects: the rabbit-hole teleport,
 * loading screen and dream-end scene load; duel and bounced-bullet slow motion; property, trail,
 * see-through and shield effects on units; fog-of-war, screen capture, mask and ground-texture
 * screen effects; pooled particle recycling; fake shadows; and light meshes, fire masks and
 * per-attack-step hit effects. Shared helpers make an orthographic main camera, a player with its
 * AI tree and message centre, message listeners and enemies with hurtboxes. Each test steps or
 * runs the engine and asserts on the resulting objects, time scale, camera size and materials.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Mivador;
using Rewired;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EffectTests : TestWorld
{
    /// <summary>
    /// The default orthographic size of 3 is the size the zoom tests expect the camera to return
    /// to.
    /// </summary>
    static Camera MainCamera(float size = 3f)
    {
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = size;
        return cam;
    }

    // The player as the game holds it: UC with its AI tree and message centre, a body, the camera follower.
    static UnitController Player(Vector3 at)
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.transform.position = at;
        var uc = go.AddComponent<UnitController>();
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        // The behaviour tree named "AI" is the one the rabbit hole is expected to disable.
        go.AddComponent<BehaviorTree>().BehaviorName = "AI";
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        go.AddComponent<CameraFollower>();
        go.SetActive(true);
        return uc;
    }

    /// <summary>
    /// Listen returns a list collecting the first argument of each message sent under msg; the
    /// handler stays registered.
    /// </summary>
    static List<object> Listen(string msg)
    {
        var got = new List<object>();
        MessageCenter.shared.Register(msg, (w, l) => got.Add(w));
        return got;
    }

    // Whether the player's "Default" (gameplay) input maps are on.
    static bool GameInputOn => ReInput.players.GetPlayer(0).controllers.maps.GetAllMapsInCategory(0).All(m => m.enabled);

    // ---- 14. scene transitions ----

    [Fact]
    public void TheRabbitHoleSwallowsThePlayerTheLoadingScreenFadesAndTheDreamEndLoadsItsScene()
    {
        Scenes.Register();
        MainCamera();
        // The player stands at (2,1) so the teleport effect's move onto the player can be seen.
        var player = Player(new Vector3(2f, 1f, 0f));
        var sfx = new GameObject("RabbitHoleFx", typeof(SkeletonAnimation)).AddComponent<RabbitHoleEffect>();
        Set(sfx, "animLeave", "leave");
        var hole = new GameObject("RabbitHole", typeof(Rigidbody2D), typeof(SkeletonAnimation));
        // The hole stays inactive while its private fields are set through Set.
        hole.SetActive(false);
        var trigger = hole.AddComponent<RabbitHoleTrigger>();
        Set(trigger, "sfx", sfx);
        Set(trigger, "teleportAnim", "teleport");
        Set(trigger, "baseAnim", Child(hole, "Base", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        hole.SetActive(true);
        Engine.Step(2);

        // 0.35 s after Teleport the player is hidden, its AI tree is off, it faces DOWN, the leave
        // effect stands on it and the hole's body no longer takes part in physics.
        trigger.Teleport();
        Engine.Run(0.35f);
        Assert.False(player.gameObject.activeSelf);
        Assert.False(player.GetComponent<BehaviorTree>().enabled);
        Assert.Equal(UnitOrientation.DOWN, player.Orientation);
        Assert.Equal(player.transform.position, sfx.transform.position);
        Assert.Equal("leave", sfx.GetComponent<SkeletonAnimation>().AnimationName);
        Assert.False(hole.GetComponent<Rigidbody2D>().simulated);

        // the loading screen: input off while it is black, back on as it fades out and hides
        LoadingImageEffect.FadeIn();
        var fx = LoadingImageEffect.active;
        Assert.True(fx.IsFading);
        Assert.Equal(1f, fx.Alpha);
        Assert.False(GameInputOn);
        // A second FadeIn while already fading must not disturb the fade that follows.
        LoadingImageEffect.FadeIn();
        Engine.Step(3);
        LoadingImageEffect.FadeOut();
        // Input comes back as soon as FadeOut is called, before the screen has cleared.
        Assert.True(GameInputOn);
        Engine.Run(0.5f);
        // Half a second into the fade the alpha is near 0.5; by 1.1 s it is 0 and the effect
        // object is hidden.
        Assert.InRange(fx.Alpha, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.False(fx.IsFading);
        Assert.Equal(0f, fx.Alpha);
        Assert.False(fx.gameObject.activeSelf);

        // the dream's last animator state loads the scene it names
        SceneManager.Register("home2", () => new GameObject("HomeRoot"));
        var dream = new GameObject("Dream").AddComponent<Animator>();
        var end = ScriptableObject.CreateInstance<DreamEnd>();
        Set(end, "scene", "home2");
        dream.AddStateBehaviour("End", end);
        // The Wake state has no behaviour, so playing it loads nothing; only entering End loads
        // the named scene.
        dream.Play("Wake");
        Engine.Step();
        Assert.Null(GameObject.Find("HomeRoot"));
        dream.Play("End");
        Engine.Step();
        Assert.NotNull(GameObject.Find("HomeRoot"));
        Assert.Empty(Errors);
    }

    // ---- 12. slow-motion moments ----

    [Fact]
    public void ADuelAndABouncedBulletSlowTheGameAndZoomInUntilTheirAnimationEnds()
    {
        var cam = MainCamera();
        var player = Player(Vector3.zero);
        // The enemy stands at (2,0), two units right of the player at the origin.
        var enemy = new GameObject("Enemy").AddComponent<UnitController>();
        enemy.transform.position = new Vector3(2f, 0f, 0f);
        var duelGo = Child(player.gameObject, "Duel", typeof(CircleCollider2D));
        var effectGo = Child(player.gameObject, "DuelEffect", typeof(Animator));
        // The effect objects stay inactive until a duel or a bounced bullet switches them on.
        effectGo.SetActive(false);
        // each effect's clip calls OnAnimationFinish on its last frame
        var clip = new AnimationClip();
        // One clip with an event at its end serves both effects.
        clip.AddEvent(new AnimationEvent { functionName = "OnAnimationFinish", time = AnimationClip.PlaceholderLength });
        effectGo.GetComponent<Animator>().AddState("zoom", clip);
        var effect = effectGo.AddComponent<PlayerDuelEffect>();
        effect.CameraSize = 2f;
        effect.TimeScale = 0.25f;
        var duel = duelGo.AddComponent<PlayerDuelSystem>();
        duel.EffectObject = effectGo;
        var ballGo = Child(player.gameObject, "BounceBall", typeof(Animator));
        ballGo.SetActive(false);
        ballGo.GetComponent<Animator>().AddState("bounce", clip);
        var ball = ballGo.AddComponent<PlayerBounceBulletEffect>();
        ball.CameraSize = 2.5f;
        ball.TimeScale = 0.5f;
        var focus = Listen("WM.PLAYER.DUEL.FOCUSCAMERA.START");
        var unfocus = Listen("WM.PLAYER.DUEL.FOCUSCAMERA.END");
        Engine.Step();

        // The duel stops time at once (time scale 0) and sends the focus point midway between the
        // player at 0 and the enemy at 2, so x = 1; one frame later time runs at 0.25 and the
        // camera zooms to 2.
        duel.TriggerDuel(null, enemy, null);
        Assert.True(effectGo.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(new object[] { new Vector3(1f, 0f, 0f) }, focus);
        Assert.True(effectGo.GetComponent<Animator>().GetBool("zoom"));
        Engine.Step();
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal(2f, cam.orthographicSize);

        // the clip's last frame calls OnAnimationFinish: camera and time come back
        Engine.Run(AnimationClip.PlaceholderLength + 0.1f);
        Assert.False(effectGo.activeSelf);
        Assert.Single(unfocus);
        Assert.Equal(3f, cam.orthographicSize);
        Assert.Equal(1f, Time.timeScale);

        // a bounced bullet lights the player's ball the same way, without the duel's camera messages
        ballGo.SetActive(true);
        Engine.Step();
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(2.5f, cam.orthographicSize);
        Engine.Run(AnimationClip.PlaceholderLength + 0.1f);
        Assert.False(ballGo.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(3f, cam.orthographicSize);
        Assert.Single(unfocus);
        Assert.Empty(Errors);
    }

    // ---- 13. unit-attached effects ----

    static Color BlockColor(Renderer r)
    {
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        return block.GetColor("_Color");
    }

    [Fact]
    public void UnitsWearPropertyFxLeaveARollTrailSeeThroughWhatTheyWalkBehindAndBreakTheirShield()
    {
        var player = Player(Vector3.zero);
        // the unit prefab's property effects, wired to UC.OnPropertyChanged in the inspector
        var frozen = Prefab("FrozenFx", typeof(ParticleSystem));
        var fxHost = Child(player.gameObject, "PropertyFx");
        // The property-effect host stays inactive while its configurations are set.
        fxHost.SetActive(false);
        var propertyFx = fxHost.AddComponent<UnitPropertyFx>();
        // FX is a non-public nested type, so one entry mapping "Frozen" to the prefab is built
        // through reflection.
        var fxType = typeof(UnitPropertyFx).GetNestedType("FX", System.Reflection.BindingFlags.NonPublic);
        var config = System.Array.CreateInstance(fxType, 1);
        var entry = System.Activator.CreateInstance(fxType);
        fxType.GetField("Property").SetValue(entry, "Frozen");
        fxType.GetField("Prefab").SetValue(entry, frozen);
        config.SetValue(entry, 0);
        Set(propertyFx, "configurations", config);
        fxHost.SetActive(true);
        player.OnPropertyChanged.AddListener(propertyFx.OnPropertyChanged);

        // a weapon enchanted with the roll trail
        var trailPrefab = Prefab("Trail", typeof(LineRenderer), typeof(PolygonCollider2D));
        var trail = trailPrefab.AddComponent<NorviLor.TrailParticle>();
        // "paricle" is the field name as TrailParticle declares it.
        Set(trail, "paricle", Child(trailPrefab, "Sparks", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        var sword = new GameObject("Weapon_Sword");
        sword.SetActive(false);
        sword.AddComponent<BuffRollTrail>().Prefab = trail;
        var weapon = sword.AddComponent<NorviLor.WeaponSingleHandSword>();
        weapon.WeaponCategoryName = "SingleHandSword";
        sword.SetActive(true);
        player.Weapons.AddWeapon(weapon);

        // a pillar the player can walk behind
        var pillar = new GameObject("Pillar", typeof(SpriteRenderer), typeof(BoxCollider2D));
        // The pillar's trigger sits at x = 5, five units from the player's start.
        pillar.GetComponent<BoxCollider2D>().isTrigger = true;
        pillar.transform.position = new Vector3(5f, 0f, 0f);
        pillar.AddComponent<BehindHide>();
        Engine.Step();

        // A Frozen value of 1 spawns the effect under the host and starts it emitting; 0 stops
        // emission, and the clone is gone within 5.1 s.
        player.SetUnitProperty("Frozen", 1f);
        var shown = fxHost.transform.Find("FrozenFx(Clone)");
        Assert.NotNull(shown);
        Assert.True(shown.GetComponent<ParticleSystem>().isEmitting);
        player.SetUnitProperty("Frozen", 0f);
        Assert.False(shown.GetComponent<ParticleSystem>().isEmitting);
        Engine.Run(5.1f);
        Assert.True(shown == null);

        MessageCenter.shared.SendMessage("BeginRoll", null);
        // Rolling spawns a new TrailParticle; Single picks that instance and not the prefab's.
        var rolled = Object.FindObjectsOfType<NorviLor.TrailParticle>().Single(t => t != trail);
        player.transform.position = new Vector3(1f, 0f, 0f);
        Engine.Step();
        player.transform.position = new Vector3(2f, 0.5f, 0f);
        Engine.Step();
        // The start point plus two moves give three line points.
        Assert.Equal(3, rolled.GetComponent<LineRenderer>().positionCount);
        Assert.True(rolled.GetComponent<PolygonCollider2D>().pathCount > 0);
        Assert.True(rolled.GetComponentInChildren<ParticleSystem>().isEmitting);
        MessageCenter.shared.SendMessage("EndRoll", null);
        // The trail outlives EndRoll: it still exists 1.4 s later and is gone by 2.6 s.
        Engine.Run(1.4f);
        Assert.True(rolled != null);
        Engine.Run(1.2f);
        Assert.True(rolled == null);

        var pillarRenderer = pillar.GetComponent<SpriteRenderer>();
        // Standing on the pillar drops its alpha to 0.8; moving three units past it restores 1.
        player.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Step(3);
        Assert.Equal(0.8f, BlockColor(pillarRenderer).a);
        player.transform.position = new Vector3(8f, 0f, 0f);
        Engine.Step(3);
        Assert.Equal(1f, BlockColor(pillarRenderer).a);

        // a shield shows its start and loop effects; a blow that breaks it throws the end effect
        var shieldFx = Prefab("ShieldFx");
        var visual = shieldFx.AddComponent<ShieldVisualEffect>();
        visual.StartFx = Prefab("ShieldStart", typeof(SpriteRenderer));
        visual.LoopFx = Prefab("ShieldLoop", typeof(Animator));
        visual.EndFx = Prefab("ShieldEnd", typeof(SpriteRenderer));
        visual.Offset = new Vector3(0f, 0.5f, 0f);
        // The shield's visual effect is registered under BuffVisualEffect/Shield and looked up by
        // the name "Shield".
        Resources.Register("BuffVisualEffect/Shield", shieldFx);
        var broken = Listen("SHIELD_BREAK");
        var shield = new NorviLor.ShieldBase { ID = "relic", DP = 5, Permanent = true };
        shield.Init();
        player.TheShieldMgr.AddShield(shield);
        Engine.Step();
        var worn = player.TheBuffMgr.GetBuffVisualEffect("Shield");
        Assert.NotNull(worn.transform.Find("ShieldStart(Clone)"));
        Assert.NotNull(worn.transform.Find("ShieldLoop(Clone)"));
        int hp = player.CurrentHP;
        // A hit of 8 against a shield of 5 DP leaves HP unchanged, sends one SHIELD_BREAK and
        // drops the end effect at the player plus the (0,0.5,0) offset, which is gone within 3.1
        // s.
        player.UnderAttack(8);
        Assert.Equal(hp, player.CurrentHP);
        Assert.Single(broken);
        Assert.Equal(player.transform.position + visual.Offset, GameObject.Find("ShieldEnd(Clone)").transform.position);
        Engine.Run(3.1f);
        Assert.Null(GameObject.Find("ShieldEnd(Clone)"));
        Assert.Empty(Errors);
    }

    // ---- 11. screen effects ----

    static LordeTo.RoomTunnel Tunnel(string name, Vector3 at)
    {
        var go = new GameObject(name, typeof(BoxCollider2D));
        go.transform.position = at;
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        return go.AddComponent<LordeTo.RoomTunnel>();
    }

    [Fact]
    public void ScreenEffectsFogUnvisitedAreasFeedTheDuelTheScreenAndMaskOnlyWhileThePlayerMoves()
    {
        var cam = MainCamera();
        var fog = cam.gameObject.AddComponent<WarFogEffect>();
        var doubled = cam.gameObject.AddComponent<DoubleImageEffect>();
        // m_distance of 0.02 must reach the effect material as _Distance.
        Set(doubled, "m_distance", 0.02f);
        cam.gameObject.AddComponent<ScreenTexCapture>();
        var duel = new GameObject("DuelEffect", typeof(MeshRenderer));
        duel.SetActive(false);
        duel.AddComponent<DuelEffectController>();
        var mask = new GameObject("MaskCamera", typeof(Camera)).AddComponent<CameraMaskController>();
        var groundCam = new GameObject("GroundCamera").AddComponent<Camera>();
        groundCam.orthographic = true;
        groundCam.orthographicSize = 2f;
        var ground = new GameObject("Ground", typeof(MeshRenderer));
        ground.SetActive(false);
        ground.AddComponent<GroundTexture>().cam = groundCam;
        ground.SetActive(true);
        var player = Player(Vector3.zero);
        // The tunnels sit 20 units apart; the player at the origin is inside Here, Visited is
        // marked visited and Unknown is not.
        var here = Tunnel("Here", Vector3.zero);
        var visited = Tunnel("Visited", new Vector3(20f, 0f, 0f));
        visited.Visited = true;
        var unknown = Tunnel("Unknown", new Vector3(40f, 0f, 0f));
        Engine.Run(2f);

        Assert.Same(fog, WarFogEffect.active);
        Assert.Same(here, LordeTo.Area.Current);
        // The current area has no fog, a visited one gets visitedStrength and an unknown one
        // unvisitedStrength.
        Assert.Equal(0f, here.WarFogMaterial.GetFloat("_Strength"), 3);
        Assert.Equal(fog.visitedStrength, visited.WarFogMaterial.GetFloat("_Strength"), 2);
        Assert.Equal(fog.unvisitedStrength, unknown.WarFogMaterial.GetFloat("_Strength"), 2);
        var fogCam = cam.transform.Find("WarFog Camera").GetComponent<Camera>();
        // The fog camera renders at a quarter of the screen width, for example 480 pixels for a
        // 1920-pixel camera.
        Assert.Equal(cam.pixelWidth / 4, fogCam.targetTexture.width);
        Assert.Equal(cam.orthographicSize, fogCam.orthographicSize);

        // the captured screen, at screen size, feeds the duel effect's material once it is shown
        Assert.Equal(Screen.width, ScreenTexCapture.outputTex.width);
        duel.SetActive(true);
        var duelRenderer = duel.GetComponent<MeshRenderer>();
        // The duel renderer stays disabled, yet its material already holds the captured screen
        // texture.
        Assert.False(duelRenderer.enabled);
        Assert.Same(ScreenTexCapture.outputTex, duelRenderer.material.GetTexture("_ScreenTex"));
        var material = (Material)typeof(DoubleImageEffect).GetField("material", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(doubled);
        Assert.Equal(0.02f, material.GetFloat("_Distance"));

        // the mask camera draws layer 28 only in frames where the player has moved
        var maskCam = mask.GetComponent<Camera>();
        player.transform.position = new Vector3(0.5f, 0f, 0f);
        Engine.Step();
        // A frame with movement draws layer 28; the next frame with no movement draws nothing.
        Assert.Equal(1 << 28, maskCam.cullingMask);
        Engine.Step();
        Assert.Equal(0, maskCam.cullingMask);

        // the ground's render texture is 200 px per unit of the ground camera's half height, at the screen's aspect
        Assert.Equal((int)(400f * Screen.width / Screen.height) / 100f, ground.transform.localScale.x, 4);
        Assert.Equal(4f, ground.transform.localScale.y, 4);
        Assert.Empty(Errors);
    }

    // ---- 15. pooled particle recycling ----

    [Fact]
    public void PooledParticlesGoBackToThePoolOnceAllTheirParticlesHaveDied()
    {
        var prefab = Prefab("Spark", typeof(ParticleSystem));
        var ps = prefab.GetComponent<ParticleSystem>();
        // Neither system loops; the parent's particles live 0.3 s and the child's 1.2 s, so the
        // last child particle dies at 0.3 + 1.2 = 1.5 s.
        Set(ps, "m_Loop", false);
        Set(ps, "m_Duration", 0.3f);
        Set(ps, "m_StartLifetime", 0.3f);
        var trail = Child(prefab, "Trail", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        Set(trail, "m_Loop", false);
        Set(trail, "m_Duration", 0.3f);
        Set(trail, "m_StartLifetime", 1.2f);
        var list = MivadorObjectPool.shared.GetParticleArray(prefab);

        var spark = list.PopObject();
        Engine.Run(1.4f);
        Assert.True(spark.activeSelf);      // the child's particles still live until 1.5 s
        Engine.Run(0.6f);
        Assert.False(spark.activeSelf);
        // The prefab keeps a single recycle component after the pop.
        Assert.Single(prefab.GetComponents<MivadorRecycleParticleComponent>());

        // popped again it plays again, and is recycled again when it dies
        Assert.Same(spark, list.PopObject());
        Engine.Run(1f);
        Assert.True(spark.activeSelf);
        Engine.Run(1f);
        Assert.False(spark.activeSelf);
        Assert.Empty(Errors);
    }

    // ---- 10. shadows ----

    [Fact]
    public void FakeShadowsRenderTheSourceShadowAndObstacleLayersEachFrameForTheComposite()
    {
        var cam = MainCamera();
        var shadow = cam.gameObject.AddComponent<FakeShadowEffect>();
        shadow.shadowMask = LayerMask.GetMask("Shadow");
        shadow.obstacleMask = LayerMask.GetMask("Obstacle");
        // Two frames let the effect create its textures and shadow camera.
        Engine.Step(2);

        Assert.Equal(cam.pixelWidth, shadow.sourceTexture.width);
        Assert.Equal(cam.pixelHeight, shadow.obstacleTexture.height);
        Assert.Same(shadow.obstacleTexture, shadow.shadowCamera.targetTexture);
        Assert.Equal(shadow.obstacleMask.value, shadow.shadowCamera.cullingMask);
        Assert.Same(shadow.sourceTexture, shadow.shadowShaderMaterial.GetTexture("_MainTex"));
        Assert.Same(shadow.shadowTexture, shadow.shadowShaderMaterial.GetTexture("_ShadowTex"));
        Assert.Same(shadow.obstacleTexture, shadow.shadowShaderMaterial.GetTexture("_ObstacleTex"));
        // Changing the main camera's size is copied to the shadow camera on the next frame.
        cam.orthographicSize = 4f;
        Engine.Step();
        Assert.Equal(4f, shadow.shadowCamera.orthographicSize);
        Assert.Empty(Errors);
    }

    // ---- 9. fire light, light mesh ----

    [Fact]
    public void LightMeshesMapOntoTheObstacleCameraViewAndFireMasksFadeWhenTheFireGoesOut()
    {
        var obstacleCam = new GameObject("ObstacleCamera").AddComponent<Camera>();
        obstacleCam.orthographic = true;
        // With size 5 the obstacle view is 10 units high and 10 × aspect wide, the w used below.
        obstacleCam.orthographicSize = 5f;
        obstacleCam.transform.position = new Vector3(0f, 0f, -10f);
        var lightCam = new GameObject("LightCamera", typeof(Camera));
        lightCam.SetActive(false);
        var effect = lightCam.AddComponent<ShadowLightEffect>();
        effect.obstacleCamera = obstacleCam;
        effect.obstacleMask = LayerMask.GetMask("Obstacle");
        lightCam.SetActive(true);
        effect.SetupLightSprite();      // as the room does once its cameras are placed

        var fire = new GameObject("Fire");
        var glow = Child(fire, "Glow", typeof(SpriteRenderer));
        // Both the sprite and the nested mesh carry the fireMask tag, so the controller finds
        // masks at any depth under the fire.
        glow.tag = "fireMask";
        var flame = Child(fire, "Flame");
        var halo = Child(flame, "Halo", typeof(MeshFilter));
        halo.tag = "fireMask";
        halo.transform.position = new Vector3(1f, 2f, 0f);
        halo.transform.localScale = new Vector3(2f, 2f, 1f);
        // Four vertices, all at the mesh origin, are enough for the light mesh to write uv2.
        halo.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[4] };
        var lightMesh = halo.AddComponent<LightMesh>();
        var controller = fire.AddComponent<FireLightController>();
        Engine.Step(2);

        var uv = halo.GetComponent<MeshFilter>().mesh.uv2;
        float w = 10f * obstacleCam.aspect;
        Assert.Equal(0.5f, uv[0].x, 3);
        Assert.Equal(0.4f, uv[0].y, 3);
        Assert.Equal(0.5f + 2f / w, uv[1].x, 3);
        Assert.Equal(0.2f, uv[1].y, 3);
        Assert.NotNull(halo.GetComponent<MeshRenderer>());

        // the obstacle layer is drawn into a half-size texture a second after the effect starts
        Engine.Run(1.2f);
        Assert.Equal(effect.obstacleMask.value, obstacleCam.cullingMask);
        Assert.Equal(Screen.width / 2, obstacleCam.targetTexture.width);

        // the burnt-out fire fades every mask below it, sprite and light mesh alike
        Engine.Run(0.5f);
        Assert.Equal(1f, glow.GetComponent<SpriteRenderer>().color.a);
        // Once FadeOut is set, the sprite's and the light mesh's alpha both fall near 0 within 0.5
        // s.
        controller.FadeOut = true;
        Engine.Run(0.5f);
        Assert.InRange(glow.GetComponent<SpriteRenderer>().color.a, 0f, 0.05f);
        Assert.InRange(lightMesh.color.a, 0f, 0.05f);
        Assert.Empty(Errors);
    }

    // ---- 7. two-hand sword and hammer hit effects ----

    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    // An enemy on layer 21 (the layer these weapons' effects are limited to) with its hurtbox.
    static UnitController Enemy(string name, Vector3 at, int hp)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = 21;
        go.transform.position = at;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        var hit = Child(go, "Hurtbox", typeof(Rigidbody2D), typeof(CircleCollider2D));
        hit.GetComponent<Rigidbody2D>().gravityScale = 0f;
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        // The hurtbox is a gravity-free trigger child with UnitHit, which the player's attack box
        // overlaps.
        hit.AddComponent<UnitHit>();
        go.SetActive(true);
        return uc;
    }

    [Fact]
    public void TwoHandAndHammerHitsPickEffectsByAttackStepAndTheThirdTwoHandBlowCutsTheKillDown()
    {
        // the knock-back smoke the killing blows raise, shipped under Resources
        foreach (var smoke in new[] { "tong_qi_b", "cici" })
            Resources.Register("VisualEffect/" + smoke, Prefab(smoke, typeof(ParticleSystem)));
        var player = Player(Vector3.zero);
        player.Orientation = UnitOrientation.RIGHT;
        var atk = Child(player.gameObject, "atk");
        // The attack box sits on PlayerUnitOffence and stays disabled until a swing.
        atk.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        var box = atk.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.enabled = false;
        // Weapon builds an inactive weapon with a fixed damage and its hit-effect component,
        // activates it and adds it to the player.
        T Weapon<T, TFx>(string category, int damage, out TFx fx) where T : NorviLor.WeaponBase where TFx : UnitHitSpecialEffect
        {
            var go = new GameObject("Weapon_" + category);
            go.SetActive(false);
            var w = go.AddComponent<T>();
            w.WeaponCategoryName = category;
            w.DamageMin = w.DamageMax = damage;
            fx = go.AddComponent<TFx>();
            go.SetActive(true);
            player.Weapons.AddWeapon(w);
            return w;
        }
        Weapon<NorviLor.WeaponTwoHandSword, TwoHandSwordUnitHitSpecialEffect>("TwoHandSword", 10, out var great);
        great.Slash1 = Prefab("Slash1", typeof(SpriteRenderer));
        great.Slash3 = Prefab("Slash3", typeof(SpriteRenderer));
        great.Blood1 = Prefab("Blood", typeof(SpriteRenderer));
        great.DeathEffect3 = Prefab("Death3", typeof(SpriteRenderer));
        great.PursueEffect = Prefab("Pursue", typeof(SpriteRenderer));
        // The orc has 15 HP at x = 0.5, inside reach of the attack box.
        var orc = Enemy("Orc", new Vector3(0.5f, 0f, 0f), 15);
        Engine.Step(2);
        // Swing sets the attack step, enables the box for two frames and disables it for one, so
        // each swing makes a fresh overlap.
        void Swing(float step)
        {
            player.SetUnitProperty("PLAYER_ATTACK_INDEX", step);
            box.enabled = true;
            Engine.Step(2);
            box.enabled = false;
            Engine.Step();
        }

        // Step 1 deals 10 of 15 HP, leaving 5, and spawns one Slash1 and a blood effect scaled by
        // 2.
        Swing(1f);
        Assert.Equal(5, orc.CurrentHP);
        Assert.Equal(1, Count("Slash1(Clone)"));
        Assert.Equal(Vector3.one * 2f, GameObject.Find("Blood(Clone)").transform.localScale);
        // Step 3 kills the orc, spawning Death3 and Slash3, and the orc is destroyed two frames
        // later.
        Swing(3f);
        Assert.Equal(1, Count("Death3(Clone)"));
        Assert.Equal(1, Count("Slash3(Clone)"));
        Engine.Step(2);
        Assert.True(orc == null);

        // the hammer's effects come from the weapon's own attack step, its death effect on the killing blow
        player.Weapons.NextWeapon(false);
        Weapon<NorviLor.WeaponHammer, HammerUnitHitSpecailEffect>("Hammer", 10, out var hammer);
        player.Weapons.NextWeapon(false);
        Assert.Equal("Hammer", player.Weapons.CurWeapon().CategoryName);
        hammer.Effect2 = Prefab("Smash2", typeof(SpriteRenderer));
        hammer.DeathEffect2 = Prefab("Crush2", typeof(SpriteRenderer));
        var golem = Enemy("Golem", new Vector3(0.5f, 0f, 0f), 15);
        Engine.Step();
        // Two step-2 hammer blows on 15 HP: the first leaves 5 with Smash2 only, the second kills
        // and adds one Crush2.
        Swing(2f);
        Assert.Equal(1, Count("Smash2(Clone)"));
        Assert.Equal(0, Count("Crush2(Clone)"));
        Swing(2f);
        Assert.Equal(2, Count("Smash2(Clone)"));
        Assert.Equal(1, Count("Crush2(Clone)"));
        Assert.Empty(Errors);
    }
}

