// What the game's scenes and prefabs hold, as code: Unity would load these objects from
// scene and prefab files, which are engine assets and not part of the scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Unity.SharedVariables;
using Fungus;
using LordeTo;
using Rewired.Integration.UnityUI;
using SCBUI;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        Resources.Register("Autoload/RewiredInputManager", RewiredInputManager());
        Resources.Register("Misc/LoadingFx", LoadingFx());
        var tutorial = Prefab("Tutorials", typeof(CircleCollider2D), typeof(PlayerIntroduction));
        tutorial.GetComponent<CircleCollider2D>().isTrigger = true;
        Resources.Register("Tutorials", tutorial);
        Resources.Register("Dungeon/Chapter1", Chapter1());
        UIAssets();
        Resources.Register("UI/ItemIconCoverFlow", ItemIconCoverFlow());
        Assets();
        HubAssets();

        SceneManager.Register("Boot", Boot);
        SceneManager.Register("Menu", Menu);
        SceneManager.Register(Home.SceneName, Hub);
    }

    /// <summary>The first scene: the anti-indulgence system (its Awake loads "Menu") beside GameInit.</summary>
    static void Boot()
    {
        new GameObject("GameInit").AddComponent<GameInit>();
        var canvas = new GameObject("AntiIndulgence", typeof(RectTransform), typeof(Canvas));
        var tip = UI("Tip", canvas, typeof(Image));
        UI("Text", tip, typeof(Text));
        canvas.SetActive(false);
        Set(canvas.AddComponent<AntiIndulgenceSystem>(), "m_tip", tip.GetComponent<Image>());
        canvas.SetActive(true);
    }

    /// <summary>The title screen: the menu's buttons, settings and save slots.</summary>
    static void Menu()
    {
        new GameObject("EventSystem", typeof(EventSystem), typeof(RewiredStandaloneInputModule));
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var root = new GameObject("Menu", typeof(RectTransform), typeof(Canvas));
        root.SetActive(false);
        var menu = root.AddComponent<Menu>();
        var options = UI("MenuOptions", root, typeof(CanvasGroup));
        var play = UI("PlayOptions", root);
        var lang = UI("LanguageOptions", root);
        var settings = Settings(root);
        Button(options, "Play", menu.Play);
        Button(options, "Settings", menu.ShowSettings).AddListener(menu.PushGroup);
        Button(options, "Continue", menu.ResumeLastGame);
        Button(options, "Language", menu.ShowLanguageOptions);
        Button(options, "Quit", menu.Quit);
        var saves = SaveSlots(root, menu);
        Button(options, "Save", () => saves.SetActive(true)).AddListener(menu.PushGroup);
        Button(play, "Home", menu.GoHome);
        Button(lang, "中文", () => menu.SetLanguage("cn"));
        Button(lang, "English", () => menu.SetLanguage("en"));
        var closed = new UnityEngine.Events.UnityEvent();
        closed.AddListener(() => options.SetActive(true));
        closed.AddListener(menu.PopGroup);
        Set(settings, "OnClose", closed);
        Set(menu, "healthAdvice", UI("HealthAdvice", root, typeof(CanvasGroup)).GetComponent<CanvasGroup>());
        Set(menu, "healthGamingAdvice", new GameObject[0]);
        Set(menu, "localizedObjects", new[] { options });
        Set(menu, "logo", UI("Logo", root, typeof(SkeletonGraphic)).AddComponent<LocalizedSpine>());
        Set(menu, "GameScene", "home2");
        Set(menu, "TutorialScene", "home2");
        Set(menu, "version", UI("Version", root, typeof(Text)).GetComponent<Text>());
        Set(menu, "playButton", UI("PlayText", root, typeof(Text)).GetComponent<Text>());
        Set(menu, "saveButton", options.transform.Find("Save/Text").GetComponent<Text>());
        Set(menu, "steamButton", UI("Steam", root));
        Set(menu, "menuOptions", options);
        Set(menu, "playOptions", play);
        Set(menu, "langOptions", lang);
        Set(menu, "settings", settings);
        Set(menu, "buttonGroup", options.GetComponent<CanvasGroup>());
        root.SetActive(true);
    }

    /// <summary>The save-slot panel (inactive), opened by the title's Save button: the scroll view of the records (a row's template:
    /// number, chapter, time, border), the tips of its states (empty, normal, delete with its question, copy); closing it gives the menu back.</summary>
    static GameObject SaveSlots(GameObject parent, Menu menu)
    {
        var go = UI("SaveData", parent, typeof(ScrollRect));
        go.SetActive(false);
        var view = go.GetComponent<ScrollRect>();
        view.verticalScrollbar = UI("Scrollbar", go, typeof(Scrollbar)).GetComponent<Scrollbar>();
        view.content = UI("Content", go, typeof(ToggleGroup), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        var row = UI("Record", view.content.gameObject, typeof(Toggle), typeof(SaveRecord));
        row.GetComponent<Toggle>().group = view.content.GetComponent<ToggleGroup>();
        var record = row.GetComponent<SaveRecord>();
        foreach (var f in new[] { "id", "chapter", "lastTime" }) Set(record, f, UI(f, row, typeof(Text)).GetComponent<Text>());
        Set(record, "toggle", row.GetComponent<Toggle>());
        Set(record, "border", UI("Border", row, typeof(Image)).GetComponent<Image>());
        var ui = go.AddComponent<SaveDataUI>();
        Set(ui, "prefab", record);
        foreach (var tip in new[] { "emptyTip", "normalTip", "deleteTip", "duplicateTip" }) Set(ui, tip, UI(tip, go));
        UI("Text", go.transform.Find("deleteTip").gameObject, typeof(Text));
        var play = new UnityEngine.Events.UnityEvent();
        play.AddListener(menu.Play);
        Set(ui, "onPlay", play);
        var cancel = new UnityEngine.Events.UnityEvent();
        cancel.AddListener(menu.PopGroup);
        Set(ui, "onCancel", cancel);
        return go;
    }

    /// <summary>The hub: Home spawns the player prefab; a new save first plays the tutorial plot, whose end wakes the player.</summary>
    static void Hub()
    {
        new GameObject("EventSystem", typeof(EventSystem), typeof(RewiredStandaloneInputModule));
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var root = new GameObject("Home");
        root.SetActive(false);
        var home = root.AddComponent<Home>();
        var plot = new GameObject("TutorialPlot").AddComponent<Flowchart>();
        var wake = plot.gameObject.AddComponent<Fungus.SendMessage>();
        Set(wake, "Target", new GameObjectData { gameObjectVal = root });
        Set(wake, "Message", new StringData { stringVal = "EnablePlayer" });
        var talk = plot.gameObject.AddComponent<Wait>();
        talk._duration = 3f;
        plot.AddBlock("sleep talk").CommandList.AddRange(new Command[] { talk, wake });
        Set(home, "PlayerPrefab", Player());
        Set(home, "SpawnPosition", new GameObject("SpawnPosition").transform);
        Set(home, "tutorialPlot", plot);
        Set(home, "mainCamera", camera);
        Set(home, "pauseUI", HomePauseMenu());
        var chest = new GameObject("Chest", typeof(SkeletonAnimation));   // the items unlocked appear in it, beside the items-unlock NPC
        chest.transform.position = new Vector3(0.5f, -1.5f, 0f);
        var pivot = new GameObject("ItemPivot").transform;
        pivot.SetParent(chest.transform, false);
        Set(home, "itemPivot", pivot);
        root.SetActive(true);
        HubNpcs(home);
        var exit = new GameObject("ToChapter1", typeof(BoxCollider2D), typeof(Rigidbody2D));
        exit.SetActive(false);
        exit.transform.position = new Vector3(4f, 0f, 0f);
        exit.GetComponent<BoxCollider2D>().isTrigger = true;
        exit.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        exit.AddComponent<NextSceneTrigger>().NextLayout = Resources.Load<ProceduralDungeon.LayoutConfig>("Dungeon/Chapter1");
        exit.SetActive(true);
    }

    /// <summary>The hub's pause menu, Home's pauseUI ("Pause" opens it, "UICancel" closes it): its fade clips fade its canvas group
    /// in or out and end on OnStage, which shows or hides its system page (settings, home, exit).</summary>
    static Animator HomePauseMenu()
    {
        var go = new GameObject("PauseUI", typeof(RectTransform), typeof(Animator), typeof(SCBUtility.BgmUtil), typeof(CanvasGroup));
        go.SetActive(false);
        Fades(go, "OnStage");
        var page = UI("SystemPage", go);
        page.SetActive(false);
        var menu = go.AddComponent<Home_PauseMenu>();
        Set(menu, "systemUI", SystemPage(page));
        Set(menu, "bgmUtil", go.GetComponent<SCBUtility.BgmUtil>());
        go.SetActive(true);
        return go.GetComponent<Animator>();
    }

    /// <summary>The player prefab: body, skeleton and the action groups of the weapons offered (swords, bow, boomerang), the sword he starts with and
    /// the weapon skeleton whose attack animations carry the offence trigger (a bounding box, armed anew at each attack, that
    /// freezes the game on a hit), the defence trigger (under the skeleton, which a stunned player's struggle shakes) and the duel
    /// trigger, the aim line of the ranged weapons, the pick-up trigger, weapon and item switching, stamina
    /// (rolls), pushing, frame freeze, the wallet and abilities (relics), the "Action" tree (down for good once beaten down; roll on
    /// "Roll", ending with "EndRoll"; the hit reaction while "hit" is set; kick on the "kick" event; the bow drawn or the boomerang
    /// wound up while "Atk" is held, shot or thrown as it is released, or else the attack combo, on "Atk"; else move while the stick
    /// is held, or stand, each branch interrupting those after it), the camera follower and the network sync that announces him
    /// (and hands the HUD his weapons and items).</summary>
    static GameObject Player()
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("PlayerUnit");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var skeleton = UI("Skeleton", go, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var actions = go.AddComponent<UnitActionMgr>();
        actions.SpineAnim = skeleton;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 100;
        uc.DefaultWeapon = Sword();
        var weapon = UI("Weapon", go, typeof(SkeletonAnimation));
        var slashes = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        var attacks = new[] { "attack1", "attack2", "attack3" };
        slashes.animationNames = attacks.SelectMany(a => new[] { a + "_side", a + "_back", a + "_front" }).ToArray();
        weapon.GetComponent<SkeletonAnimation>().skeletonDataAsset = slashes;
        actions.ListSpineAnimAssociated.Add(weapon.GetComponent<SkeletonAnimation>());
        var atk = UI("atk", weapon, typeof(BoxCollider2D), typeof(BoundingBoxFollower), typeof(NorviLor.PlayerDamageNotify), typeof(PlayerFrameFreezeUtil));
        atk.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        atk.GetComponent<BoxCollider2D>().isTrigger = true;
        atk.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
        atk.transform.localPosition = new Vector3(0.6f, 0f, 0f);
        var hit = UI("Hit", skeleton.gameObject, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PlayerHit));
        hit.layer = LayerMask.NameToLayer("PlayerUnitDefence");
        hit.GetComponent<Rigidbody2D>().gravityScale = 0f;
        hit.GetComponent<CircleCollider2D>().isTrigger = true;
        var duel = UI("Duel", go, typeof(CircleCollider2D), typeof(PlayerDuelSystem));
        duel.GetComponent<CircleCollider2D>().isTrigger = true;
        hit.GetComponent<PlayerHit>().Duel = duel.GetComponent<PlayerDuelSystem>();
        SlowMotionEffects(go, duel.GetComponent<PlayerDuelSystem>());
        var pick = UI("ItemPick", go, typeof(CircleCollider2D));
        pick.GetComponent<CircleCollider2D>().isTrigger = true;
        pick.GetComponent<CircleCollider2D>().radius = 0.5f;
        Set(pick.AddComponent<ItemPick>(), "DivineLight", Prefab("DivineLight", typeof(SkeletonAnimation)));
        go.AddComponent<WeaponSwitch>();
        go.AddComponent<ItemSwitchAndConsume>();
        go.AddComponent<PlayerRollController>();
        go.AddComponent<PlayerPushController>().KickForce = 8f;
        var freeze = go.AddComponent<PlayerFrameFreeze>();
        freeze.Sa = skeleton;
        freeze.WeaponAnim = weapon.GetComponent<SkeletonAnimation>();
        atk.GetComponent<PlayerFrameFreezeUtil>().PFF = freeze;
        go.AddComponent<PlayerWallet>();
        var ability = go.AddComponent<PlayerAbility>();
        ability.RelicSelectorPrefab = Resources.Load<UIRelicSelector>("UI/Relics3in1");
        ability.RelicShopPrefab = RelicShop();
        ability.ItemShopPrefab = ItemShop();
        ability.RelicCategories = new[] { 1, 2, 4, 8, 32 };
        ability.KarateCategories = new[] { 64 };
        ability.BowCategories = new[] { 16 };
        var anims = attacks.Concat(new[] { "idle", "run", "roll", "hit", "faildown", "Die", "Sit", "Lookup", "Getup" }).Select(a => Anim(a)).ToList();
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerDefaultActionGroup", WeapoonCategoryName = "Default", ListAnims = anims });
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerSwordActionGroup", WeapoonCategoryName = "SingleHandSword", ListAnims = new List<UnitSpineAnimScriptObject>(anims) });
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerTwoHandActionGroup", WeapoonCategoryName = "TwoHandSword", ListAnims = new List<UnitSpineAnimScriptObject>(anims) });
        // the bow shoots and the boomerang is thrown with animations of their own (the sword's slashes stay hidden)
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerBowActionGroup", WeapoonCategoryName = "Bow", ListAnims = anims.Skip(1).Prepend(Anim("attack1", "shoot")).ToList() });
        actions.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "PlayerBoomerangActionGroup", WeapoonCategoryName = "Boomerang", ListAnims = anims.Append(Anim("attack0", "throw")).ToList() });
        AimLine(go);
        go.AddComponent<UnitBehaviorTreeMsgCenter>();
        var tree = go.AddComponent<BehaviorTree>();
        tree.BehaviorName = "Action";
        tree.SetVariable("hit", new SharedBool());
        tree.SetVariable("hitindex", new SharedInt());
        tree.SetVariable("hit_time", new SharedFloat());
        tree.SetVariable("playerObject", new SharedGameObject { Value = go });
        var down = new Sequence();
        down.AddChild(new IsPlayerBeatenDown { Player = new SharedGameObject { Name = "playerObject" } }, 0);
        down.AddChild(new Idle(), 1);
        var roll = new Sequence();
        roll.AddChild(new BDConditoinCheckInput { buttonName = "Roll", BtnStatus = BDConditoinCheckInput.BtnStatusEnum.DOWN }, 0);
        roll.AddChild(new BDPlayerCanRoll(), 1);
        roll.AddChild(new BdPlayerRollCountDecrease(), 2);
        var noParam = new GenericVariable { value = new SharedString() };
        roll.AddChild(new BSSendMessageToScript { MessageName = "BeginRoll", ParamW = new SharedGenericVariable { Value = noParam }, ParamL = new SharedGenericVariable { Value = noParam } }, 3);
        roll.AddChild(new BDUpdatePlayerOrientation(), 4);
        var rolling = new Parallel();
        rolling.AddChild(new BDPlaySpineAnimationOrientation { AnimName = "roll" }, 0);
        rolling.AddChild(new BDUnitMove { Speed = 5f, Duration = 0.4f, UpdateDirectionOnStart = true }, 1);
        roll.AddChild(rolling, 5);
        roll.AddChild(new BSPassiveSkillEvent { MessageName = "EndRoll" }, 6);
        var hurt = new Sequence();
        hurt.AddChild(new CompareSharedBool { variable = new SharedBool { Name = "hit" }, compareTo = new SharedBool { Value = true } }, 0);
        hurt.AddChild(new SetSharedBool { targetVariable = new SharedBool { Name = "hit" }, targetValue = new SharedBool() }, 1);
        hurt.AddChild(new BDPlaySpineAnimationOrientation { AnimName = "hit" }, 2);
        var aim = Ranged("Bow", BDConditoinCheckInput.BtnStatusEnum.HOLD, new BDPlaySpineAnimationOrientation { AnimName = "idle", Loop = true });
        var shoot = Ranged("Bow", BDConditoinCheckInput.BtnStatusEnum.UP, new BDPlayerAttack { AnimName = "attack1" });
        var windUp = Ranged("Boomerang", BDConditoinCheckInput.BtnStatusEnum.HOLD, new BDPlaySpineAnimationOrientation { AnimName = "idle", Loop = true });
        var toss = Ranged("Boomerang", BDConditoinCheckInput.BtnStatusEnum.UP, new BDBoomerangAttack { AnimName = "attack0" });
        var attack = new Sequence();
        for (int i = 0; i < attacks.Length; i++)
        {
            attack.AddChild(new BDConditoinCheckInput { buttonName = "Atk", BtnStatus = BDConditoinCheckInput.BtnStatusEnum.DOWN, BtnCacheDuration = i == 0 ? 0f : 1f }, 2 * i);
            attack.AddChild(new BDPlayerAttack { AnimName = attacks[i] }, 2 * i + 1);
        }
        var move = new Sequence();
        move.AddChild(new BDConditoinCheckAxis(), 0);
        move.AddChild(new BDUpdatePlayerOrientation(), 1);
        move.AddChild(new BDPlaySpineAnimationOrientation { AnimName = "run", Loop = true }, 2);
        move.AddChild(new BDUnitMove { Speed = 3f, Duration = 0.1f, UpdateDirectionOnStart = true }, 3);
        var kick = new Sequence();
        kick.AddChild(new HasReceivedEvent { eventName = "kick" }, 0);
        kick.AddChild(new BDUnitPush(), 1);
        var idle = new Sequence();
        idle.AddChild(new BDPlaySpineAnimationOrientation { AnimName = "idle", Loop = true }, 0);
        idle.AddChild(new Idle(), 1);
        var root = new Selector();
        foreach (var branch in new Composite[] { down, roll, hurt, kick, aim, shoot, windUp, toss, attack, move, idle })
        {
            branch.AbortType = AbortType.LowerPriority;
            root.AddChild(branch, root.Children.Count);
        }
        tree.GetBehaviorSource().RootTask = root;
        tree.RestartWhenComplete = true;
        go.AddComponent<CameraFollower>();
        go.AddComponent<GameNetWorkPlayerSyncServer>();
        return Resources.MakeAsset(go);
    }

    /// <summary>An action's animation asset: the skeleton's animation (named after the action, or as given) for each way the unit faces
    /// (facing left, the side animation mirrored).</summary>
    static UnitSpineAnimScriptObject Anim(string key, string spine = null)
    {
        var anim = ScriptableObject.CreateInstance<UnitSpineAnimScriptObject>();
        anim.Key = key;
        spine = spine ?? key;
        anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.RIGHT, SpineAnimName = spine + "_side" });
        anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.LEFT, SpineAnimName = spine + "_side", Scale = new Vector3(-1f, 1f, 1f) });
        anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.UP, SpineAnimName = spine + "_back" });
        anim.Values.Add(new UnitSpineAnimScriptObjectItem { Orientation = UnitOrientation.DOWN, SpineAnimName = spine + "_front" });
        return anim;
    }

    /// <summary>A ranged weapon's branch of the "Action" tree: with a weapon of the category in hand, the action on "Atk" held (he stands,
    /// each frame, while the action group draws and charges) or released (the action group emits the projectile, as charged).</summary>
    static Sequence Ranged(string category, BDConditoinCheckInput.BtnStatusEnum atk, Task action)
    {
        var branch = new Sequence();
        branch.AddChild(new BDPlayerWeaponCategory { WeaponName = category }, 0);
        branch.AddChild(new BDConditoinCheckInput { buttonName = "Atk", BtnStatus = atk }, 1);
        branch.AddChild(action, 2);
        return branch;
    }

    /// <summary>The player's aim line (inactive until a ranged weapon aims): its line, the charge gauge, the bow's aim and charge animations,
    /// the launcher's sight, dotted line, arc and blast circle.</summary>
    static void AimLine(GameObject player)
    {
        var aim = UI("AimLine", player, typeof(LineRenderer), typeof(PlayerAccumulator), typeof(PlayerAimGuideLine));
        aim.GetComponent<LineRenderer>().positionCount = 2;
        var guide = aim.GetComponent<PlayerAimGuideLine>();
        Set(guide, "_bow_aiming_anim", UI("BowAim", aim, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        Set(guide, "_bow_accumulate_anim", UI("BowAccumulate", aim, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        guide.BowAccumulateTransform = aim.transform.Find("BowAccumulate");
        Set(guide, "launcherAim", UI("LauncherAim", aim, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>());
        Set(guide, "launcherDotLine", UI("DotLine", aim));
        Set(guide, "spline", UI("Arc", aim, typeof(Dreamteck.Splines.SplineComputer)).GetComponent<Dreamteck.Splines.SplineComputer>());
        Set(guide, "damageCircle", UI("DamageCircle", aim));
    }

    /// <summary>The sword the player starts with (UnitController.DefaultWeapon).</summary>
    static GameObject Sword()
    {
        var go = new GameObject("Weapon_Sword");
        go.SetActive(false);
        new GameObject("icon", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
        var sword = go.AddComponent<NorviLor.WeaponSingleHandSword>();
        sword.WeaponCategoryName = "SingleHandSword";
        sword.DamageMin = sword.DamageMax = 10;
        return Resources.MakeAsset(go);
    }

    /// <summary>The loading screen prefab that LoadingImageEffect.LoadScene puts up between scenes.</summary>
    static GameObject LoadingFx()
    {
        var go = new GameObject("LoadingFx", typeof(RectTransform), typeof(Canvas));
        go.SetActive(false);
        var foreground = UI("Foreground", go, typeof(Image), typeof(Animation));
        UI("Girl", go, typeof(SkeletonGraphic));
        var tip = go.AddComponent<LoadingTip>();
        Set(tip, "tipUI", UI("Tip", go, typeof(Text)).GetComponent<Text>());
        var fx = go.AddComponent<LoadingImageEffect>();
        Set(fx, "shader", Shader.Find("LoadingImageEffect"));
        Set(fx, "foreground", foreground.GetComponent<Image>());
        Set(fx, "healthyGamingAdvice", UI("HealthyGamingAdvice", go));
        Set(fx, "footstep", UI("Footstep", go, typeof(Text)).GetComponent<Text>());
        return Resources.MakeAsset(go);
    }

    static Button.ButtonClickedEvent Button(GameObject group, string name, UnityEngine.Events.UnityAction onClick)
    {
        var go = UI(name, group, typeof(Button), typeof(Animator), typeof(MenuButton));
        UI("Text", go, typeof(Text)).GetComponent<Text>().text = name;
        go.GetComponent<Button>().onClick.AddListener(onClick);
        return go.GetComponent<Button>().onClick;
    }

    static GameObject UI(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>A prefab: built inactive, then taken out of the scene.</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        return Resources.MakeAsset(Inactive(name, components));
    }

    /// <summary>A prefab being built: inactive, so that its scripts do not wake; Resources.Register or MakeAsset takes it out of the scene.</summary>
    static GameObject Inactive(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>A serialized field as the scene file holds it.</summary>
    static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
