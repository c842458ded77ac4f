/*
 * Moves the player on when a player-layer collider enters this trigger. It either loads a named
 * scene through LoadingImageEffect or, when no scene name is set, generates the next procedural
 * layout. Layouts come from a static queue built by PlanLevels from a LevelConfig resource. The
 * queue and its index are shared by every trigger and kept across loads until ClearLayout or
 * SetupLevel resets them. Configure adjusts the scene name and fade behaviour for generated rooms,
 * and the trigger also registers itself as a minimap mark.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ProceduralDungeon;
using UnityEngine;
using UnityEngine.Events;
using SCB;
using LordeTo;
using Room = LordeTo.Room;
using SCBUI;
using SeldaVan;

public class NextSceneTrigger : MonoBehaviour, IMapMark {
    public string NextSceneName;
    public ProceduralDungeon.LevelConfig WholeLevel;
    public ProceduralDungeon.LayoutConfig NextLayout;
    public bool AutoFadeOut;//When True, Wait a moment and load next scene , otherwise wait until Fade In animation goes done.
	public bool ShowElevator;

    public UnityEvent OnNextScene;
    public SoundEvent NextSceneEvent;

    [SerializeField] private Sprite icon;
    public Sprite Icon { get { return icon; } }

    public bool Available { get { return true; } }

    public bool ShowAlways { get { return false; } }

    private bool triggered = false;
    private Rigidbody2D body;

    /// <summary>
    /// Static, so the planned order and position survive across triggers and scene loads;
    /// layoutIndex is the next entry GetNextLayout will return.
    /// </summary>
    private static List<LayoutConfig> layoutQueue = new List<LayoutConfig>();

    private static int layoutIndex;

    public static IEnumerable<LayoutConfig> LayoutQueue { get { return layoutQueue; } }
    public static int LayoutIndex { get { return layoutIndex; } }

    public static void ClearLayout() {
        layoutIndex = 0;
        layoutQueue.Clear();
    }

    void Awake() {
        body = GetComponent<Rigidbody2D>();
        Mivador.Singleton<SCBInput.InputMgr>.shared.bEnable = true;

        // A level config assigned in the scene wins; otherwise the resource chosen by
        // LoadWholeLevel is used.
        if( WholeLevel == null) {
            WholeLevel = LoadWholeLevel();
        }
    }

    private void Start() {
        MiniMap.AddMark(this, GetComponentInParent<Area>());
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Fires once: this flag, plus switching off the body's simulation, stops further trigger
        // callbacks.
        if(triggered)
			return;

        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence") ||
        other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitDefence") ||
        other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit"))
        {
            triggered = true;
            body.simulated = false;

            NextSceneEvent.Invoke(other.gameObject);
            LoadNextScene();
        }
    }

    public void DisablePlayer() {
        NextRoomTrigger.DisablePlayer(CameraFollower.active.gameObject);
    }

    public void PlayerRun() {
        StartCoroutine(BackgroundMusic.CoFadeOut());
        Vector2 direction = Vector2.right;
        NextRoomTrigger.PlayerRunOut(CameraFollower.active.gameObject, direction, false);
    }

    public void LoadNextScene()
    {
        if (InitTest.Player) {
            InitTest.Player.SetActive(false);
        }
        OnNextScene.Invoke();
        Debug.Log("Trigger Next Scene: " + NextSceneName);
        // An empty or whitespace name means the procedural flow; a null NextLayout then falls
        // through to the queue in LoadNextLayout.
        if (string.IsNullOrWhiteSpace(NextSceneName)) {
            LoadNextLayout(NextLayout);
            return;
        }
        LoadingImageEffect.LoadScene(NextSceneName, AutoFadeOut, null);
        LoadingImageEffect.active.StartCoroutine(BackgroundMusic.CoFadeOut());
    }

    /// <summary>
    /// Generates the given layout directly, without touching the queue, the index or the
    /// extra-skill choice.
    /// </summary>
    public void LoadLayout(LayoutConfig layout) {
        OnNextScene.Invoke();
        StartCoroutine(BackgroundMusic.CoFadeOut());
        StartCoroutine(CoGenerateLayout(layout, false));
    }

    public static ProceduralDungeon.LevelConfig LoadWholeLevel() {
        string cfgName = "Layout/LevelConfig";
        if( AppConfig.IsDemo) {
            cfgName = "Layout/LevelConfig_Demo";
        } else if( AppConfig.IsBoss) {
            cfgName = "Layout/LevelConfig_BossOnly";
        }

        return Resources.Load<LevelConfig>(cfgName);
    }

    /// <summary>
    /// Resets the queue to the plan built from "Layout/&lt;configName&gt;" and starts reading it at
    /// levelIndex.
    /// </summary>
    public static void SetupLevel(string configName, int levelIndex) {
        layoutIndex = levelIndex;
        layoutQueue.Clear();
        var config = Resources.Load<LevelConfig>("Layout/" + configName);
        layoutQueue.AddRange( PlanLevels(config) );
    }

    IEnumerator CoGenerateLayout( LayoutConfig cfg, bool extraSkill )
    {
        if( extraSkill) {
            Route.PlayerChoice = CampRoute.Ability;
            GameObject relicParent = new GameObject("Extra Relics");
            GameObject orb = new GameObject("Fake Orb");
            orb.SetActive(false);
            orb.transform.SetParent(relicParent.transform);
           var bonus = relicParent.AddComponent<PathBonus>();
            yield return null;//wait for Start callback
           var selector = bonus.CreateRelics3in1( UIRelicSelector.BackgroundMode.DarkNight );
            // A Unity object compares as null once destroyed, so this waits until the relic
            // selector is gone.
            while(selector) {
                yield return null;
            }
        }

        // The fade starts first, and generation follows after 0.5 s, replacing the current layout.
        LoadingImageEffect.FadeIn();
        yield return new WaitForSeconds(0.5f);
        LayoutMgr.Generate(cfg, LayoutMgr.Mode.Replace);
    }

    public static IEnumerable<LayoutConfig> PlanLevels(LevelConfig levelConfig = null) {
        if( levelConfig == null) {
            levelConfig = LoadWholeLevel();
        }

        // Example: an R1 of 3 and an R2 of 5 give five passes. R2 is used for any index whose
        // round is above 0 and R1 otherwise. An index with no entry in that array adds nothing and
        // raises the round, so the result can be shorter than levelCount and later queue positions
        // shift.
        int levelCount = Mathf.Max(levelConfig.R1.Length, levelConfig.R2.Length);
        var levels = new List<LayoutConfig>(levelCount);
        for(int i = 0; i < levelCount; i++) {
            int round = LordeTo.RoundMgr.RoundOfLevel(i);
            LayoutConfig level = null;
            if( round > 0) {
                if( i < levelConfig.R2.Length) {
                    level = levelConfig.R2[i];
                }
            } else {
                if( i < levelConfig.R1.Length) {
                    level = levelConfig.R1[i];
                }
            }

            if( level != null) {
                levels.Add( level );
            } else {
                //只有当无可用房间时，才进入下一阶段
                LordeTo.RoundMgr.IncreaseRound( i );
            }
        }

        return levels;
    }

    private void LoadNextLayout(LayoutConfig cfg = null) {
        bool extraSkill = false;
        if (cfg == null) {
            // The queue is filled lazily from the default level config the first time it is found
            // empty.
            if (layoutQueue.Count == 0) {
                var layouts = PlanLevels();
                layoutQueue.AddRange(layouts);
            }
            // Failures while checking or popping the extra-skill choice are logged, and the layout
            // still loads without the selection.
            try {
                if (InitTest.Player && !LayoutMgr.Config.IsCamp) {
                    var ability = InitTest.Player.GetComponent<PlayerAbility>();
                    if (ability && ability.ExtraSkillDownstairs) {
                        extraSkill = true;
                        ability.PopExtraSkillSelection();
                    }
                }
            }
            catch(Exception e) {
                Debug.LogError("exception when try to pop extra skill selection:\n" + e.Message);
            }

            int? specificLevel = null;
            var room = GetComponentInParent<Room>();
            if( room && room.Configuration != null) {
                var next = room.Configuration.GotoLevel;
                // A positive GotoLevel on the parent room's configuration jumps the queue to that
                // index; zero or less keeps the current order.
                if(next> 0) {
                    specificLevel = next;
                }
            }
            cfg = GetNextLayout(specificLevel);
            // layoutIndex already points past the layout just taken when it is reported to
            // RoundMgr.
            LordeTo.RoundMgr.SetNextLevel( layoutIndex );
        }
        StartCoroutine(BackgroundMusic.CoFadeOut());
        StartCoroutine(CoGenerateLayout(cfg, extraSkill));
    }

    public static LayoutConfig GetNextLayout(int? index) {
        if( index.HasValue ) {
            layoutIndex = index.Value;
        }
        // Post-increment: with index 2 this returns layoutQueue[2] and leaves layoutIndex at 3; an
        // index at or past Count throws.
        return layoutQueue[layoutIndex++];
    }

    public void Configure(string nextLevel, bool increaseRoundOnFinish) {
        if( increaseRoundOnFinish ) {
            // CurrentLevel is captured now, so the round is raised for the level active when
            // Configure ran, not when the event fires.
            var lastLevel = LordeTo.RoundMgr.CurrentLevel;
            OnNextScene.AddListener( ()=> {
                LordeTo.RoundMgr.IncreaseRound( lastLevel );
            });
        }

        if( string.IsNullOrWhiteSpace( nextLevel ) ) {//手动生成的节点或下一个为菜单
            if( !NextSceneName.Equals("Menu")) {//不会返回菜单的配置,因此屏蔽
                NextSceneName = String.Empty;
            }
        } else if( NextLayout == null){//由生成机生成的地综场景
            // The given scene name takes over, with automatic fade-out, only when no explicit
            // NextLayout is set.
            AutoFadeOut = true;
            NextSceneName = nextLevel;
        }
    }

    public void SetAutoFadeOut( bool auto ) {
        AutoFadeOut = auto;
    }

    public static void IncreaseIndex() {
        layoutIndex ++;
    }
}
