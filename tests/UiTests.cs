/*
 * Runs front-end and world behaviours against the TestWorld engine: the title menu loading the
 * home scene behind a loading screen, a tutorial trigger, dungeon room joining, the camp path
 * selector, mini-map A*, grass driven by a behaviour tree, target selectors, the heart HP bar and
 * the settings rows. UI facts build prefab-shaped objects from bare GameObjects, wire private
 * fields with Set and register assets with Resources before the code under test needs them. They
 * then send EventSystem events or step the engine and check the outcome. Facts that need the boot
 * scene or saved settings call Boot or PrefsUtil.Initialize first, while the pure-logic facts
 * construct their objects directly.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using LORVIRAUtility;
using LordeTo;
using Mivador;
using ProceduralDungeon;
using SCBUI;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiTests : TestWorld
{
    static void Boot()
    {
        // bInit is a private static flag on GameInit; statics outlive a single fact, so clearing
        // it by reflection lets the Boot scene initialize again in each fact that calls Boot.
        typeof(GameInit).GetField("bInit", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        Scenes.Register();
        SceneManager.LoadScene("Boot");
        // Two frames let the Boot scene's objects start before the save data is loaded.
        Engine.Step(2);
        PrefsUtil.Initialize();
    }

    /// <summary>
    /// The object is deactivated before it becomes an asset, like the inactive prefab roots built
    /// elsewhere in these facts.
    /// </summary>
    static GameObject Prefab(GameObject go) { go.SetActive(false); return Resources.MakeAsset(go); }

    // The loading screen prefab Misc/LoadingFx: the fade image with its Animation, the footstep text, the spine girl and the tip.
    static void RegisterLoadingFx()
    {
        var fx = new GameObject("LoadingFx", typeof(RectTransform));
        fx.SetActive(false);
        var fg = Child(fx, "Foreground", typeof(RectTransform), typeof(Image), typeof(Animation));
        var steps = Child(fx, "Footstep", typeof(RectTransform), typeof(Text));
        Child(fx, "Girl", typeof(RectTransform), typeof(Spine.Unity.SkeletonGraphic));
        var advice = Child(fx, "Advice");
        var tip = Child(fx, "Tip", typeof(RectTransform), typeof(Text));
        // LoadingTip writes into the Tip text, and the title fact reads the same private tipUI
        // field back by reflection.
        Set(fx.AddComponent<LoadingTip>(), "tipUI", tip.GetComponent<Text>());
        var effect = fx.AddComponent<LoadingImageEffect>();
        Set(effect, "foreground", fg.GetComponent<Image>());
        Set(effect, "footstep", steps.GetComponent<Text>());
        // healthyGamingAdvice gets the bare Advice object, which has no components besides its
        // transform.
        Set(effect, "healthyGamingAdvice", advice);
        Resources.Register("Misc/LoadingFx", Resources.MakeAsset(fx));
    }

    [Fact]
    public void TitleMenuMovesToContinueAndLoadsTheHomeSceneBehindALoadingScreenWithATip()
    {
        Boot();
        RegisterLoadingFx();
        // home2 is registered as a scene whose only content is HomeRoot, so finding HomeRoot later
        // shows that the load happened.
        SceneManager.Register("home2", () => new GameObject("HomeRoot"));
        new GameObject("EventSystem", typeof(EventSystem));

        var canvas = new GameObject("Menu", typeof(RectTransform), typeof(CanvasGroup));
        canvas.SetActive(false);
        Text Label(string name) => Child(canvas, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var menuOptions = Child(canvas, "MenuOptions", typeof(RectTransform));
        // Play and Continue are the two MenuOptions buttons, in that order; Continue is wired to
        // GoHome below.
        var buttons = new[] { "Play", "Continue" }.Select(n => Child(menuOptions, n, typeof(RectTransform), typeof(Button), typeof(Animator), typeof(MenuButton))).ToList();
        var playOptions = Child(canvas, "PlayOptions", typeof(RectTransform));
        var langOptions = Child(canvas, "LangOptions", typeof(RectTransform));
        Child(langOptions, "en", typeof(RectTransform), typeof(Button), typeof(Animator), typeof(MenuButton));
        var settings = Child(canvas, "Settings", typeof(RectTransform));
        settings.SetActive(false);
        var advice = Child(canvas, "HealthAdvice", typeof(RectTransform), typeof(CanvasGroup));
        var logo = Child(canvas, "Logo", typeof(Spine.Unity.SkeletonAnimation), typeof(LocalizedSpine));
        var menu = canvas.AddComponent<Menu>();
        Set(menu, "healthAdvice", advice.GetComponent<CanvasGroup>());
        Set(menu, "healthGamingAdvice", new GameObject[0]);
        Set(menu, "localizedObjects", new GameObject[0]);
        Set(menu, "logo", logo.GetComponent<LocalizedSpine>());
        // GameScene names home2, the scene registered above.
        Set(menu, "GameScene", "home2");
        Set(menu, "TutorialScene", "Tutorial");
        Set(menu, "version", Label("Version"));
        Set(menu, "playButton", Label("PlayText"));
        var save = Label("SaveText");
        Set(menu, "saveButton", save);
        Set(menu, "steamButton", Child(canvas, "Steam"));
        Set(menu, "menuOptions", menuOptions);
        Set(menu, "playOptions", playOptions);
        Set(menu, "langOptions", langOptions);
        Set(menu, "settings", settings.AddComponent<UISettings>());
        Set(menu, "buttonGroup", canvas.GetComponent<CanvasGroup>());
        buttons[0].GetComponent<Button>().onClick.AddListener(menu.Play);
        buttons[1].GetComponent<Button>().onClick.AddListener(menu.GoHome);
        canvas.SetActive(true);
        // Five frames for the menu to start, show its buttons, label the save and take focus.
        Engine.Step(5);

        Assert.True(buttons.All(b => b.activeSelf));
        // The save label names file 1, the slot loaded in Boot.
        Assert.Equal("Save: File 1", save.text);
        var selected = EventSystem.current.currentSelectedGameObject;
        Assert.Same(canvas, selected);

        // Down then Submit on the focused canvas are expected to reach Continue and load home2.
        ExecuteEvents.Execute(selected, new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Down }, ExecuteEvents.moveHandler);
        ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        // After 1.5 seconds of engine time the home scene is loaded, Menu is disabled and the
        // loading effect is still fading.
        Engine.Run(1.5f);

        Assert.NotNull(GameObject.Find("HomeRoot"));
        Assert.False(menu.enabled);
        Assert.True(LoadingImageEffect.active.IsFading);

        // ShowTip is static and acts on LoadingImageEffect.active; the tip text is checked against
        // four accepted strings, so the check does not depend on which one is drawn or on the
        // language.
        LoadingImageEffect.ShowTip();
        Engine.Run(0.5f);
        var tip = LoadingImageEffect.active.GetComponent<LoadingTip>();
        var tipText = ((Text)typeof(LoadingTip).GetField("tipUI", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tip)).text;
        Assert.True(new[] { "Roll to dodge attacks.", "Unlock new items with relics at the shelter.", "翻滚可以躲避攻击。", "在庇护所可以用遗物解锁新的物品。" }.Contains(tipText), "tip: " + tipText);
    }

    [Fact]
    public void TutorialPromptShowsWhileThePlayerStandsInItsTriggerAndIsRemembered()
    {
        PrefsUtil.Initialize();
        var ui = new GameObject("RollHint");
        ui.SetActive(false);
        var receiverGo = new GameObject("Tutorials UI");
        receiverGo.SetActive(false);
        var receiver = receiverGo.AddComponent<PlayerIntroductionReceiver>();
        // The receiver maps the Roll category to the RollHint object, which starts hidden.
        Set(receiver, "tutorials", new[] { new PlayerIntroductionReceiver.Tutorial { Category = PlayerIntroduction.Category.Roll, UI = ui } });
        receiverGo.SetActive(true);

        var zone = new GameObject("RollZone");
        zone.AddComponent<BoxCollider2D>().isTrigger = true;
        var intro = zone.AddComponent<PlayerIntroduction>();
        // Both colliders keep Unity's default 1x1 size, so a player at x = 5 does not overlap the
        // zone at the origin and one at x = 0 does.
        intro.SetCategory(PlayerIntroduction.Category.Roll);

        var player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        player.transform.position = new Vector3(5, 0, 0);
        player.AddComponent<BoxCollider2D>();
        // A Rigidbody2D with no gravity lets the trigger register as the transform is moved,
        // without the player falling.
        player.AddComponent<Rigidbody2D>().gravityScale = 0;
        Engine.Step(3);
        Assert.False(ui.activeSelf);

        player.transform.position = Vector3.zero;
        Engine.Step(3);
        Assert.True(ui.activeSelf);
        // Entering also records the Tutorial1 room key in the current save data.
        Assert.True(PrefsUtil.CurSaveData.HasValue(RoomCategory.Tutorial1.ToString()));

        player.transform.position = new Vector3(5, 0, 0);
        Engine.Step(3);
        // Leaving hides the prompt again.
        Assert.False(ui.activeSelf);
        Assert.Empty(Errors);
    }

    static RoomConfiguration RoomCfg(string scene, params Door.Dir[] dirs)
    {
        // Each config is a room of one grid cell whose doors all accept Lv1, the level the fact
        // groups rooms by.
        var cfg = ScriptableObject.CreateInstance<RoomConfiguration>();
        cfg.SceneName = scene;
        cfg.Grids = new Vector2Int(1, 1);
        cfg.Doors = dirs.Select(d => new DoorConfiguration { Dir = d, acceptableLevels = Level.Lv1 }).ToArray();
        return cfg;
    }

    [Fact]
    public void BlockBuilderJoinsRoomsOnlyThroughOppositeDoors()
    {
        // The block's first room keeps one door as the block's own exit; the rooms join through opposite doors.
        var a = RoomCfg("A", Door.Dir.Down, Door.Dir.Right);
        var b = RoomCfg("B", Door.Dir.Left);
        var c = RoomCfg("C", Door.Dir.Right);
        var builder = new BlockBuilder();
        // A has Down and Right and B has Left: Right pairs with Left, and Down keeps a null
        // partner as the block's exit.
        builder.LayoutRooms(new[] { a, b }.SelectMany(m => m.ToGroup(Level.Lv1)).ToList());
        var layout = Assert.Single(builder.Layouts);
        Assert.Equal(new[] { a, b }, layout.Vertices.OrderBy(m => m.SceneName));
        Assert.True(layout.GetEdgesOfVertex(a, out var edges));
        Assert.Contains(edges, e => e.Item1.Dir == Door.Dir.Right && e.Item2 != null && e.Item2.Room == b && e.Item2.Dir == Door.Dir.Left);

        Assert.Contains(edges, e => e.Item1.Dir == Door.Dir.Down && e.Item2 == null);

        // Right meets only Left: a room with no opposite door cannot be joined.
        var none = new BlockBuilder();
        none.LayoutRooms(new[] { a, c }.SelectMany(m => m.ToGroup(Level.Lv1)).ToList());
        // C's only door is Right, which matches neither of A's doors, so no layout may hold both
        // rooms.
        Assert.DoesNotContain(none.Layouts, g => g.Vertices.Contains(c) && g.Vertices.Contains(a));
    }

    [Fact]
    public void PathSelectorSetsTheHighlightedRouteOnConfirm()
    {
        new GameObject("EventSystem", typeof(EventSystem));
        var panel = new GameObject("Panel-PathSelector", typeof(RectTransform), typeof(CanvasGroup));
        panel.SetActive(false);
        var page = Child(panel, "Page", typeof(RectTransform));
        var group = Child(page, "Routes", typeof(RectTransform), typeof(ToggleGroup));
        foreach (var name in new[] { "Weapon", "Resource", "Ability" })
        {
            var t = Child(group, name, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
            t.graphic = Child(t.gameObject, "Check", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // Only Ability's check graphic is opaque; the fact expects that route to be chosen,
            // not the focused Weapon toggle.
            t.graphic.color = new Color(1, 1, 1, name == "Ability" ? 1 : 0);
        }
        Set(panel.AddComponent<UIPanelPathSelector>(), "selections", new[] { group.GetComponent<ToggleGroup>() });
        Resources.Register("UI/Panel-PathSelector", Resources.MakeAsset(panel));

        var routeGo = new GameObject("Route");
        routeGo.SetActive(false);
        var route = routeGo.AddComponent<Route>();
        route.enabled = false;
        routeGo.SetActive(true);
        var player = new GameObject("Player") { tag = "Player" };
        var invoker = new GameObject("Camp").AddComponent<InvokePathSelector>();
        bool finished = false;
        invoker.EV.AddListener(() => finished = true);
        Route.Reset();

        invoker.Show();
        Engine.Step(2);
        // While the selector is open the Player object is deactivated.
        Assert.False(player.activeSelf);
        Assert.Equal("Weapon", EventSystem.current.currentSelectedGameObject.name);

        // Pressing Atk on Rewired player 0 confirms; two frames later the choice is Ability and
        // the invoker's EV has fired.
        Rewired.ReInput.players.GetPlayer(0).SetButton("Atk", true);
        Engine.Step(2);
        Assert.Equal(CampRoute.Ability, Route.PlayerChoice);
        Assert.True(finished);
        Engine.Run(1f);
        // A second later the panel's CanvasGroup has faded to alpha 0.
        Assert.Equal(0f, Object.FindObjectOfType<UIPanelPathSelector>().GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void MiniMapAStarGoesAroundWalls()
    {
        var map = new Dictionary<Vector2Int, int>();
        // Worked case: cells (2,0) to (2,3) are walls in a 5x5 grid, so the only way from (0,0) to
        // (4,0) passes the gap at (2,4).
        for (int y = 0; y < 4; y++) map[new Vector2Int(2, y)] = 1;
        var goal = new Vector2Int(4, 0);
        // The heuristic is the straight-line distance to the goal.
        var path = new DummyAStar(map, 5, 5).Find(Vector2Int.zero, goal, n => Vector2Int.Distance(n, goal)).ToList();
        Assert.Equal(Vector2Int.zero, path.First());
        Assert.Equal(goal, path.Last());
        Assert.DoesNotContain(path, p => map.ContainsKey(p));
        Assert.Contains(new Vector2Int(2, 4), path);
    }

    /// <summary>
    /// Behaviour-tree root task that records the tree's 'index' variable each time it starts; Seen
    /// is static so the grass fact can read it afterwards.
    /// </summary>
    class RecordIndex : BehaviorDesigner.Runtime.Tasks.Action
    {
        public static readonly List<int> Seen = new List<int>();
        public override void OnStart() { Seen.Add((int)Owner.GetVariable("index").GetValue()); }
    }

    [Fact]
    public void GrassPlaysTheTreeBranchOfWhatTouchesItAndBurns()
    {
        // Seen is shared, so it is cleared at the start and again after setup, which drops the
        // runs from the grass starting up.
        RecordIndex.Seen.Clear();
        var fire = new GameObject("grass_fire");
        // The fire prefab is registered at VisualEffect/grass_fire; the fact later finds its clone
        // after Ignite.
        Resources.Register("VisualEffect/grass_fire", Prefab(fire));
        var grassGo = new GameObject("Grass");
        grassGo.SetActive(false);
        grassGo.AddComponent<BoxCollider2D>().isTrigger = true;
        var bt = grassGo.AddComponent<BehaviorTree>();
        bt.GetBehaviorSource().RootTask = new RecordIndex();
        // The tree declares 'index' and 'idle anim', the two variables the fact reads back.
        bt.GetBehaviorSource().Variables.Add(new SharedInt { Name = "index" });
        bt.GetBehaviorSource().Variables.Add(new SharedString { Name = "idle anim" });
        var grass = grassGo.AddComponent<GrassBehaviour>();
        grassGo.SetActive(true);
        Engine.Step(2);
        RecordIndex.Seen.Clear();

        var walker = new GameObject("Walker") { layer = LayerMask.NameToLayer("PlayerUnit") };
        walker.transform.position = new Vector3(0, 0, 0);
        walker.AddComponent<BoxCollider2D>();
        walker.AddComponent<Rigidbody2D>().gravityScale = 0;
        Engine.Step(3);
        // A PlayerUnit-layer body entering the trigger runs the tree with index 1.
        Assert.Contains(1, RecordIndex.Seen);

        walker.transform.position = new Vector3(9, 0, 0);
        Engine.Step(3);
        // Leaving runs it with index 2 and sets the idle animation to grass_stand_01.
        Assert.Equal(2, RecordIndex.Seen.Last());
        Assert.Equal("grass_stand_01", bt.GetVariable("idle anim").GetValue());

        grass.Ignite();
        Engine.Step(3);
        Assert.True(grass.IsIgnited);
        // Ignite spawns a copy of the fire prefab, named with Unity's (Clone) suffix.
        Assert.NotNull(GameObject.Find("grass_fire(Clone)"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void TargetSelectorsPickLivingUnitsOfTheLayerInRangeAndTheStrongest()
    {
        UnitController Unit(string name, string layer, float x, int hp)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = new Vector3(x, 0, 0);
            var uc = go.AddComponent<UnitController>();
            uc.HP = hp;
            return uc;
        }
        var near = Unit("near", "EnemyUnit", 1, 30);
        var strong = Unit("strong", "EnemyUnit", 3, 80);
        // Worked case: near (x 1, 30 HP) and strong (x 3, 80 HP) are expected; far at x 500 is out
        // of range despite its 200 HP, and ally is on PlayerUnit. The highest-HP pick is strong
        // because far is excluded first.
        Unit("far", "EnemyUnit", 500, 200);
        var ally = Unit("ally", "PlayerUnit", 0.5f, 100);
        var gps = new GameObject("GPS");
        var all = gps.AddComponent<TargetSelectorAllUnitsWithLayerID>();
        var highest = gps.AddComponent<TargetSelectorEnemyUnitHighestHP>();

        Assert.Equal(new[] { near, strong }, all.Targets);
        Assert.Equal(new[] { strong }, highest.Targets);
        // A bare TargetSelectorBase is expected to return the ally first.
        Assert.Equal(ally, gps.AddComponent<TargetSelectorBase>().Targets.First());

        var canvas = new GameObject("WorldSpaceCanvas", typeof(RectTransform));
        Resources.Register("UI/WorldSpaceCanvas", Prefab(canvas));
        // Adding UIMgr is expected to create a copy of the registered WorldSpaceCanvas.
        new GameObject("UIMgr").AddComponent<UIMgr>();
        Assert.NotNull(GameObject.Find("WorldSpaceCanvas(Clone)"));
    }

    [Fact]
    public void PlayerHpBarShowsOneHeartPerTwentyHpFilledByCurrentHp()
    {
        var heart = new GameObject("Heart", typeof(RectTransform));
        Child(heart, "Back", typeof(RectTransform), typeof(Image));
        Child(heart, "Fill", typeof(RectTransform), typeof(Image));
        Child(heart, "Weak", typeof(RectTransform), typeof(Image));
        var hud = new GameObject("HP", typeof(RectTransform));
        hud.SetActive(false);
        var bar = hud.AddComponent<UIPlayerHP>();
        bar.PrefabHP = Prefab(heart);
        // LowHp is the HUD's first child, so hearts start at child index 1 and the heart count
        // subtracts one.
        bar.LowHpFx = Child(hud, "LowHp");
        hud.SetActive(true);

        var player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("PlayerUnit") };
        var uc = player.AddComponent<UnitController>();
        uc.HP = 60;
        // _hpMaxOrg is private and set to 60 by reflection; at one heart per 20 HP, 60 / 20 gives
        // three hearts.
        typeof(UnitController).GetField("_hpMaxOrg", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(uc, 60);
        Singleton<UnitMgr>.shared.AddUnitToDict(Singleton<GameNetWorkMgr>.shared.ClientIndex, player);
        Engine.Step(3);
        Assert.Equal(3, hud.transform.childCount - 1);

        // Worked case: 30 HP fills heart 1 with 20 (1), heart 2 with 10 of 20 (0.5) and leaves
        // heart 3 at 0; GetChild(1) is each heart's Fill image, after Back.
        uc.CurrentHP = 30;
        Engine.Step();
        var fills = Enumerable.Range(1, 3).Select(i => hud.transform.GetChild(i).GetChild(1).GetComponent<Image>().fillAmount).ToArray();
        Assert.Equal(new[] { 1f, 0.5f, 0f }, fills);
        // At 30 of 60 HP the low-HP effect stays off.
        Assert.False(bar.LowHpFx.activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SettingsRowsChangeVolumeAndSaveKeepsThem()
    {
        Boot();
        new GameObject("EventSystem", typeof(EventSystem));
        var root = new GameObject("Menu", typeof(RectTransform));
        // The panel sits under a Menu root and stays inactive until UISettings is wired.
        var panel = Child(root, "Settings", typeof(RectTransform), typeof(Animator));
        panel.SetActive(false);
        var group = Child(panel, "Rows", typeof(RectTransform), typeof(ToggleGroup));
        // Row order matters: after two Up moves the fact expects index 5, Save, to be on.
        var rows = new[] { "Music", "Sound", "Resolution", "Fullscreen", "Language", "Save", "Cancel" }
            .Select(n => Child(group, n, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>()).ToList();
        foreach (var r in rows) r.group = group.GetComponent<ToggleGroup>();
        Text Label(GameObject row) => Child(row, "Value", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var settings = panel.AddComponent<UISettings>();
        Set(settings, "group", group.GetComponent<ToggleGroup>());
        Set(settings, "musicVol", Child(rows[0].gameObject, "Slider", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>());
        Set(settings, "soundVol", Child(rows[1].gameObject, "Slider", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>());
        var music = Label(rows[0].gameObject);
        Set(settings, "musicVolume", music);
        Set(settings, "soundVolume", Label(rows[1].gameObject));
        Set(settings, "resolution", Label(rows[2].gameObject));
        Set(settings, "fullscreen", Label(rows[3].gameObject));
        Set(settings, "language", Label(rows[4].gameObject));
        Set(settings, "saveAnimator", rows[5].gameObject.AddComponent<Animator>());
        // Music starts at 0.5 before the panel opens, so the change is measured from there.
        PrefsUtil.SaveData.Settings.MusicVolume = 0.5f;
        panel.SetActive(true);
        Engine.Step();

        var move = new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right };
        // Worked case: two Right moves take the music volume from 0.5 to 0.56, which shows both in
        // AudioListener.volume and as the 56% label.
        ExecuteEvents.Execute(panel, move, ExecuteEvents.moveHandler);
        ExecuteEvents.Execute(panel, move, ExecuteEvents.moveHandler);
        Assert.Equal(0.56f, AudioListener.volume, 3);
        Assert.Equal("56%", music.text.Replace(" ", ""));

        ExecuteEvents.Execute(panel, new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Up }, ExecuteEvents.moveHandler);
        ExecuteEvents.Execute(panel, new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Up }, ExecuteEvents.moveHandler);
        Assert.True(rows[5].isOn);
        // Submit on Save writes the settings and closes the panel.
        ExecuteEvents.Execute(panel, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        Assert.False(panel.activeSelf);

        // Reloading from storage still gives 0.56, so Save wrote it.
        PrefsUtil.Initialize();
        Assert.Equal(0.56f, PrefsUtil.SaveData.Settings.MusicVolume, 3);
        Assert.Empty(Errors);
    }
}
