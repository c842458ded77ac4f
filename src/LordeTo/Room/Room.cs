/*
 * A Unity component that runs one dungeon room: it places the player, switches lighting and fog
 * for daytime, tracks the room's enemy units, and locks and unlocks the doors. Awake picks the
 * room's random seed, finds exits, captures scene lights and subscribes to unit death and
 * replacement events. Start may spawn the player first, then applies daytime lighting, activates
 * the selected plan and collects the enemies, which stay hidden until entry. Player placement goes
 * through EnterFromDoor, which tweens the player in from a matching exit or falls back to a scene
 * entrance, a silent entrance or a spawn effect. The OnAreaEnter override shows the units, locks
 * the doors on a first visit and sets up fog, lights and blending. The units list is shared by
 * spawning, death, replacement, disable and exit handlers and can hold destroyed entries, so most
 * loops test each unit before using it.
 */
using ProceduralDungeon;
using SeldaVan;
using SCBInput;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Pathfinding;
using UnitSpawn;
using Mivador;
using UnitUtility = SCBUtility.UnitUtility;

using BehaviorDesigner.Runtime;

namespace LordeTo
{
/// <summary>
/// The required BoxCollider2D is cached in Awake; its bounds drive entry-side detection in
/// EnablePredefinedUnits and the spawn region in SpawnUnits and SpawnUnit.
/// </summary>
[RequireComponent(typeof (BoxCollider2D))]
public class Room : Area
{
    public Room()
    {
        
    }
    /// <summary>
    /// Pairs a point light with the intensity it had in Awake, so LightTune always scales from the
    /// captured value and repeated calls do not compound.
    /// </summary>
    public class LightInfo
    {
        public Light TheLight;
        public float OrgLightIntensity;
    }

    public enum DoorType
    {
        None,
        AutoGen,
        Custom,
    }

    public Color AmbientColor = Color.white;
    /// <summary>
    /// These objects are switched off in Awake and switched on in OnAreaEnter.
    /// </summary>
    public GameObject[] ObjectsOnlyActiveForCurrent;
    public Transform PlayerSpawnPivot;

    /// <summary>
    /// Lock returns early when this list is empty, so a room with no doors never locks and never
    /// gets a camera restriction.
    /// </summary>
    public List<TunnelDoor> Doors = new List<TunnelDoor>();
    /// <summary>
    /// When true, the first entry locks the doors; the value is also what OnAreaEnter returns to
    /// the base Area.
    /// </summary>
    public bool AutoLockDoors { get; set; } = true;
    /// <summary>
    /// When set to Daytime.specific, Start and OnEnable copy specificDaytimeColor and
    /// specificLightName into DaytimeConfig before SetLight runs.
    /// </summary>
    public Daytime specificDaytime = Daytime.random;
    public float playerLightIntensity = 2.5f;
    public float playerLightRange = 4;
    /// <summary>
    /// Filled in Awake only when KeepLights is false; LightTune walks it on every call.
    /// </summary>
    private List<LightInfo> _listLightInfo = new List<LightInfo>();

    public DoorType DoorConfig;
    /// <summary>
    /// The argument is Visited as read at entry time, so it is false on the first entry and true on
    /// later ones.
    /// </summary>
    public delegate void EnterRoom(bool alreadyEntered);
    public event EnterRoom OnRoomEntered;
    public float FogBlurSize = 1;
    public int FogBlurIterations = 4;
    public bool singleFogOfWar = true;
    /// <summary>
    /// Sent to every child BehaviorTree the first time UnlockDoors runs, and never again for this
    /// room.
    /// </summary>
    public const string DoorOpenEvent = "ROOM_MSG_DOOR_OPEN";
    /// <summary>
    /// Broadcast with the room's name as payload each time the player enters.
    /// </summary>
    public const string PlayerEnterEvent = "SYSTEM_PLAYER_AREA_ENTER";
    /// <summary>
    /// Added by GenerateRoomCameraRestriction; removed by DisableRoomCameraRestriction on unlock or
    /// disable.
    /// </summary>
    private CameraAreaRestriction RoomCamAreaRestriction = null;
    public bool CanSpawnUnits { get; set; } = false;
    public bool SpawnPlayerOnStart { get; set; } = false;
    public Transform unitSpawnRoot;
    public Transform pathBonusRoot;
    public bool HasDirectionalLight { get; private set; }
    /// <summary>
    /// Set in Awake from LayoutMgr.RoomSeed when a seed is pending, otherwise from this object's
    /// instance ID.
    /// </summary>
    public int RandomState { get; set; }
    /// <summary>
    /// Supplies the room's world size and fog texture to the minimap, edge fog and shadow camera
    /// code.
    /// </summary>
    [HideInInspector]  public RoomMark UnitMarks;
    public UnitSpawner UnitSpawner { get; set; }
    private BoxCollider2D col2D;
    /// <summary>
    /// This is a deferred LINQ query over the lights array found in Awake, so it is re-run each
    /// time it is enumerated. It stays null when KeepLights is true, which is harmless only because
    /// EnableDirectioalLights(true) returns before enumerating.
    /// </summary>
    private IEnumerable<Light> directionalLights;
    private GameObject lightObj = null;
    /// <summary>
    /// Cached in Start from InitTest.Player; SetLight reads its rain controller and OnDestroy
    /// closes its light.
    /// </summary>
    private GameObject Player = null;
    public float fogMoveSpeed = 5.0f;
    public float decorateSize = 2.0f;

    public BoxCollider2D Collider
    {
        get { return col2D; }
        private set { col2D = value; }
    }

    public GameObject SelectedPlan {get; set;}
    public bool GlobalLightOpen = false;
    public bool DontCreateExitTrigger = false;
    /// <summary>
    /// OnAreaEnter calls this static delegate without a null check, so it must be assigned before
    /// any room is entered.
    /// </summary>
    static public Room.SetUILightState handlerSetUILightState;
    public GameObject fogOfWarGameObj;
    public bool enableBlend = true;
    public delegate void SetUILightState(bool param);
    private RoomGridGraph astarGraph;
    /// <summary>
    /// Looks up the RoomGridGraph lazily on this object or an ancestor; the Unity bool test also
    /// repeats the lookup after the cached component has been destroyed.
    /// </summary>
    public RoomGridGraph AstarGraph
    {
        get
        {
            if(!astarGraph)
            {
                astarGraph = GetComponentInParent<RoomGridGraph>();
            }

            return astarGraph;
        }
    }

    public ProceduralDungeon.RoomConfiguration Configuration { get; set; }

    public override IEnumerable<UnitController> Units
    {
        get { return units; }
    }

    public IEnumerable<RoomExit> Exits { get; private set; }

    /// <summary>
    /// The guard returns only when Exits is already set and empty. A room with no exits is
    /// therefore searched once, while a room with exits is searched and its exits closed again on
    /// every call.
    /// </summary>
    public void FindExits()
    {
        if (Exits != null && !Exits.Any())
            return;

        // includeInactive is true so disabled exits are also found; each one gets a back reference
        // to this room and starts closed.
        Exits = GetComponentsInChildren<RoomExit>(true);
        foreach (var exit in Exits)
        {
            exit.Room = this;
            exit.Close();
        }
    }

    public Color specificDaytimeColor;
    public string specificLightName;

    protected override void Awake() {
        base.Awake();
        // Current-only objects stay hidden until the player actually enters this room.
        EnableObjectsOnlyActiveForCurrent(false);

        // The pending seed is cleared after reading, so it applies to exactly one room; the next
        // room falls back to its instance ID unless a new seed is set.
        int? roomSeed = LayoutMgr.RoomSeed;
        if (roomSeed != null) {
            RandomState = roomSeed.Value;
            LayoutMgr.RoomSeed = null;
        } else {
            RandomState = GetInstanceID();
        }

        // The configs are static and loaded from Resources/Spawners once, then shared by every
        // room.
        if (AllUnitConfigs == null)
        {
            AllUnitConfigs = Resources.LoadAll<UnitSpawnConfig>(@"Spawners");
        }

        // OnDisable, OnUnitDead, ReplaceUnit and the spawn methods all work on this list, so it
        // must exist before they run.
        units = new List<UnitController>();
        Collider = GetComponent<BoxCollider2D>();
        FindExits();

        if (!KeepLights)
        {
            // FindObjectsOfType returns every active Light in the loaded scenes, not only this
            // room's children, so the captured point lights and directional lights are scene-wide.
            var lights = FindObjectsOfType<Light>();
            directionalLights = from m in lights where m.type == LightType.Directional select m;

            var pointLights = from m in lights where m.type == LightType.Point && m.gameObject.layer == 0 select m;
            if(pointLights != null) foreach(var light in pointLights)
                {
                    LightInfo lightInfo = new LightInfo();
                    lightInfo.TheLight = light;
                    lightInfo.OrgLightIntensity = light.intensity;
                    _listLightInfo.Add(lightInfo);
                }

            // Evaluating the query here fixes HasDirectionalLight at Awake time.
            HasDirectionalLight = directionalLights.Any();
            // Order matters: LightTune(1) restores full ambient and original intensities and
            // enables every nonzero captured light, and EnablePointLights(false) then turns off
            // only this room's child point lights and the main unit's light.
            EnableDirectioalLights(false);

            LightTune(1.0f);
            EnablePointLights(false);
        } else
        {
            // With KeepLights set, the dungeon's default lights are turned off and the unscaled
            // AmbientColor is registered directly.
            if(DungeonMgr.active)
            {
                foreach(Light light in DungeonMgr.active.DefaultLights)
                {
                    light.enabled = false;
                }

                MivadorLightMgr.shared.SetRoomAmbientLightColor(this, AmbientColor);
            }
        }

        
        // Both events are static or shared, so OnDestroy must remove these handlers or destroyed
        // rooms would keep receiving callbacks.
        UnitController.OnUnitDead += OnUnitDead;
        UnitMgr.shared.OnUnitReplaced += ReplaceUnit;
    }

    private IEnumerator Start()
    {
        // Start runs as a coroutine, so it can wait for SpawnPlayer to finish before
        // InitTest.Player is read.
        if (SpawnPlayerOnStart)
            yield return StartCoroutine(SpawnPlayer());
        Player = InitTest.Player;

        // Any exception from the daytime and light setup is discarded, so EnablePlan and the rest
        // of Start still run.
        try
        {
            if (specificDaytime == Daytime.specific)
            {
                SetSpecificDaytime();
                DaytimeConfig.CurrentDaytime = specificDaytime;
            }
            SetLight();
        } catch (Exception)
        {
        }
        EnablePlan();

        // Snapshot of the spawn root's direct children in hierarchy order; GetCustomUnitSpawnPoint
        // cycles through it.
        if (unitSpawnRoot)
        {
            unitSpawnPoints = new Transform[unitSpawnRoot.childCount];
            for (int i = 0; i < unitSpawnRoot.childCount; i++)
                unitSpawnPoints[i] = unitSpawnRoot.GetChild(i);
        }



        // Turning blending off forces daylight, but SetLight has already run above, so the forced
        // daytime only affects later SetLight calls.
        if (Camera.main != null)
        {
            var blend = Camera.main.GetComponent<ScreenBlendWithPenetrate>();
            if (blend!=null)
            {
                blend.enableBlend = this.enableBlend;
                if(this.enableBlend==false)
                {
                    DaytimeConfig.CurrentDaytime
                        = Daytime.daylight;
                }
            }
          
        }

        // Debug path that builds the combined shadow map for this room alone, clears each exit's
        // shadow and draws the edge fog.
        if (testFog)
        {
            Debug.Log("Draw test fog of war");
            List<Room> roomList = new List<Room>();
            roomList.Add(this);
            ShadowMapCombiner.boundaryData boundary
                = ShadowMapCombiner.GetInstance().CombineShadowMap(roomList);
            foreach (RoomExit exit in Exits)
                ShadowMapCombiner.GetInstance().ClearExitShadow(exit, ref boundary);
            ShadowMapCombiner.GetInstance().DrawTileMapEdgeFog(boundary, roomList);
        }
        // Points the static fog edge detector at this room's fog object; OnAreaEnter repeats this
        // on every entry.
        if (this.fogOfWarGameObj != null)
        {
            FogEdgeDetector.edgeController
                = this.fogOfWarGameObj.GetComponent<edgeMoveController>();
        }
    }

    /// <summary>
    /// Copies this room's colour and light name into the static DaytimeConfig; callers set
    /// CurrentDaytime afterwards.
    /// </summary>
    public void SetSpecificDaytime()
    {
        DaytimeConfig.specificColor = this.specificDaytimeColor;
        DaytimeConfig.specificLightName = this.specificLightName;
    }

   
    /// <summary>
    /// Activates the plan and scans its graph, then collects the room's live enemies and hides them
    /// until the player enters.
    /// </summary>
    private void EnablePlan()
    {
        if (SelectedPlan)
        {
            SelectedPlan.SetActive(true);

            StartCoroutine(CoScanRoomGraph());
        }
        // Only active children count, since GetComponentsInChildren is called without
        // includeInactive; a unit must also be alive, be on the EnemyUnit layer and not carry the
        // "neutral" property.
        units.AddRange(GetComponentsInChildren<UnitController>()
            .Where(m => m.Alive)
            .Where(m => m.gameObject.layer == LayerMask.NameToLayer("EnemyUnit"))
            .Where(m => !m.SpecialProperties.Contains("neutral")));
        // The Unity bool test skips entries that have already been destroyed.
        foreach(var unit in units.Where(m => m))
            unit.gameObject.SetActive(false);
    }

    private bool roomGraphScanned = false;

    /// <summary>
    /// Rescans the room's graph, waits one frame, then updates the graph inside the bounds of every
    /// solid collider and every collider on the programmable obstacle layer. The flag is set only
    /// after that, and it stops later calls from scanning again.
    /// </summary>
    private IEnumerator CoScanRoomGraph()
    {
        if (roomGraphScanned)
            yield break;

        if (!AstarGraph)
            yield break;

        AstarGraph.IssueScan();
        yield return null;

        foreach (var col in GetComponentsInChildren<Collider2D>())
        {
            // Triggers are skipped because they do not block movement, unless they sit on the
            // programmable obstacle layer.
            if (!col.isTrigger || col.gameObject.layer == UnitController.ProgrammableObstacleLayer)
                AstarPath.active.UpdateGraphs(col.bounds);
        }

        roomGraphScanned = true;
    }

    private IEnumerator SpawnPlayer()
    {
        // No player exists yet: reset the unit manager, enable the Init object's InitTest with the
        // player disabled by default, and poll once per frame until the player appears.
        if (InitTest.Player == null)
        {
            var init = GameObject.FindWithTag("Init");
            UnitMgr.shared.Reset();
            var InitTest = init.GetComponent<InitTest>();
            if (InitTest)
            {
                InitTest.enabled = true;
                InitTest.DisablePlayerByDefault = true;
                while (!InitTest.Player)
                    yield return new WaitForEndOfFrame();

                var ctrl = InitTest.Player.GetComponent<UnitController>();
                ctrl.Orientation = UnitOrientation.DOWN;
                LayoutConfig layoutConfig = LayoutMgr.Config;
                if (layoutConfig != null)
                {
                    // Initial skills are applied through their pick-up hooks; initial items are
                    // spawned at the player and collected by coroutine, and the static item list
                    // is cleared so they are granted only once.
                    if(layoutConfig.InitialSkills!=null)
                    {
                        foreach (PassiveSkill_ItemPickUp skill in layoutConfig.InitialSkills)
                            skill.OnPickUp(ctrl);
                    }

                    foreach (var item in LayoutConfig.InitialItems)
                    {
                        var items = Instantiate(item, ctrl.transform.position, Quaternion.identity);
                        StartCoroutine(items.CoPickUp(ctrl));
                    }

                    LayoutConfig.InitialItems.Clear();
                }

                CameraFollower.active.EnableCameraFollower();
            }
        } else
        {
            // The player already exists, so only the spawn config is refreshed and the current
            // items and weapons are re-broadcast.
            DungeonMgr.UpdateUnitSpawnConfig(this);
            var ctrl = InitTest.Player.GetComponent<UnitController>();
            Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_ITEM", ctrl.Items);
            Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_WEAPON", ctrl.Weapons);
        }

        yield return new WaitForEndOfFrame();

        // With no active room the entrance is null, and EnterFromDoor falls back to the entrance
        // or spawn path.
        var entrance = LayoutMgr.ActiveRoom?.Entrance;
        EnterFromDoor(entrance);
    }

    /// <summary>
    /// Destroys and removes dead or destroyed units; the index advances only when an entry is kept.
    /// Example: [alive, dead, alive] removes index 1 and leaves two entries. An empty list returns
    /// before the camera restriction is removed.
    /// </summary>
    private void OnDisable()
    {
        if (units == null || units.Count == 0)
            return;

        for (int i = 0; i < units.Count; )
        {
            var unit = units[i];
            if (unit == null ||
                unit.gameObject == null ||
                !unit.Alive)
            {
                if (unit && unit.gameObject)
                    Destroy(unit.gameObject);
                units.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        DisableRoomCameraRestriction();
    }

    /// <summary>
    /// Removes the event handlers added in Awake and closes the cached player's light if it is on.
    /// </summary>
    private void OnDestroy()
    {
        UnitController.OnUnitDead -= OnUnitDead;
        UnitMgr.shared.OnUnitReplaced -= ReplaceUnit;

        if (Player != null)
        {
            PlayerLightMgr playerLight = Player.GetComponent<PlayerLightMgr>();
            if (playerLight != null && playerLight.isLightOpen)
            {
                playerLight.CloseLight();
            }
        }
    }

    /// <summary>
    /// Bounds are always filled in; the texture is built only when the marks are not empty and the
    /// minimap does not already hold this room, otherwise false is returned.
    /// </summary>
    public bool GetMiniMapTexture(out Bounds bounds, out Texture texture)
    {
        texture = null;
        bounds = new Bounds
        {
            center = transform.position,
            size = UnitMarks.WorldSize,
        };

        if (UnitMarks.Empty || MiniMap.active.HasArea(this))
            return false;

        texture = UnitMarks.ToFogTexture();
        return true;
    }


    private void EnableObjectsOnlyActiveForCurrent(bool enable)
    {
        // Null array entries and destroyed objects are skipped.
        if (ObjectsOnlyActiveForCurrent == null)
            return;

        foreach (var obj in ObjectsOnlyActiveForCurrent)
        {
            if (obj)
            {
                if (obj.name.StartsWith("unit"))
                    obj.SetActive(enable);
                else
                    obj.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Door entry finds the exit matching the door's direction and runs the player in from it.
    /// Without a match, the method uses the room's SceneEntrance, then its SilentEntrance, then the
    /// spawn effect.
    /// </summary>
    public void EnterFromDoor(Door door)
    {
        TunnelDoor targetDoor = null;
        Vector3? runInToPos = null;
        var direction = Vector2.zero;
        if (door != null)
        {
            direction = Door.ToVector(door.Direction);
            runInToPos = EnterFromDirection(ref direction, out targetDoor);
        }


        if (runInToPos != null)
        { 
            if (targetDoor)
            {
                // The duration is half the distance: a run-past point 3 units from the entrance
                // tweens for 1.5 seconds.
                var runPastPos = targetDoor.GetPlayerRunPastPos(-direction);
                var duration = Vector3.Distance(runPastPos, runInToPos.Value) * 0.5f;
                PlayerRunIn("run", runInToPos.Value, runPastPos - runInToPos.Value, duration, true);
            }
            else
            {
                PlayerRunIn("run", runInToPos.Value, -direction, 0.5f);
            }

            // Rooms with a CameraPathRestriction child only refocus the camera; other rooms fully
            // re-enable the follower.
            if (GetComponentInChildren<CameraPathRestriction>()) {
                CameraFocusPositioin(InitTest.Player, runInToPos.Value);
            } else {
                EnableCameraFollower(InitTest.Player);
            }
        }
        else
        {
            var sceneEntrance = GetComponentInChildren<SceneEntrance>();
            if (sceneEntrance)
            {
                // This returns early, so FadeOut and VisitActiveRoom are not called on this path.
                StartCoroutine(sceneEntrance.CoEnter(this));
                return;
            }
            else if (GetComponentInChildren<SilentEntrance>())
            {
                var silentEntrance = GetComponentInChildren<SilentEntrance>();
                silentEntrance.Enter(this);
                CameraFocusPositioin(InitTest.Player, silentEntrance.transform.position);
            }
            else
            {
                StartCoroutine(CoSpawnPlayer());
            }
        }

        // Fades out the loading image and marks the active room as visited once placement has
        // started.
        LoadingImageEffect.FadeOut();
        LayoutMgr.VisitActiveRoom();
    }


    /// <summary>
    /// The first exit whose Direction equals the vector wins. The entry point is taken from
    /// DoorPosition (which also replaces the caller's direction through the ref parameter), then
    /// Anchor, and otherwise is shifted half a unit along the wall. On no match it logs an error
    /// and returns null.
    /// </summary>
    private Vector3? EnterFromDirection(ref Vector2 direction, out TunnelDoor door)
    {
        foreach (var exit in Exits)
        {
            if (exit.Direction != direction)
                continue;

            var entrance = exit.Position;
            var dir = exit.GetDir();
            if (exit.DoorPosition)
            {
                entrance = exit.DoorPosition.position;
                direction = Door.ToVector(exit.DoorDirection);
            }
            else if (exit.Anchor)
            {
                entrance = exit.Anchor.position;
            }
            else if (dir == Door.Dir.Left || dir == Door.Dir.Right)
            {
                // Side exits shift up by 0.5 and others right: a right exit at (10, 4) yields (10,
                // 4.5).
                entrance += Vector3.up * 0.5f;
            }
            else
            {
                entrance += Vector3.right * 0.5f;
            }

            door = exit.LockableDoor;
            return entrance;
        }
        
        Debug.LogError(string.Format("failed to enter {0} from direction: {1}", name, direction));
        door = null;
        return null;
    }

    /// <summary>
    /// Turns on input, the player, its AI and physics; it then records a safe position and syncs
    /// transforms so physics sees the new placement.
    /// </summary>
    private void EnterAtSpawnPoint()
    {
        InputMgr.shared.bEnable = true;
        InitTest.Player.SetActive(true);
        EnableAiControllers(InitTest.Player, true);
        var body = InitTest.Player.GetComponent<Rigidbody2D>();
        body.simulated = true;

        RecordPlayerPosition();
        Physics2D.SyncTransforms();

        // StartCoroutine fails on an inactive GameObject, hence the activeInHierarchy check.
        if (gameObject.activeInHierarchy)
            StartCoroutine(CoScanRoomGraph());
    }

    void RecordPlayerPosition()
    {
        var programmableObstacle = InitTest.Player.GetComponentInChildren<PlayerProgrammableObstacle>();
        if (programmableObstacle)
            programmableObstacle.RecordSafePosition();
    }

    /// <summary>
    /// Spawns at PlayerSpawnPivot, or the room centre when none is set. When the effect prefab
    /// exists, it waits for the loading overlay to close, moves the camera and player, and plays
    /// "appearance" once. The player is only activated when that animation completes.
    /// </summary>
    private IEnumerator CoSpawnPlayer()
    {
        var pos = PlayerSpawnPivot ? PlayerSpawnPivot.position : transform.position;
        Action enableCamera = () =>
        {
            InitTest.Player.transform.position = pos;
            EnableCameraFollower(InitTest.Player);
        };

        var fx = Resources.Load<Spine.Unity.SkeletonAnimation>(@"VisualEffect/PlayerSpawnSfx");
        if (fx)
        {
            var sfx = Instantiate(fx, pos, Quaternion.identity) ;

            while(LoadingImageEffect.active && LoadingImageEffect.active.gameObject.activeSelf)
            {
                yield return null;
            }

            enableCamera();
            var track = sfx.AnimationState.SetAnimation(0, "appearance", false);
            track.Complete += entry =>
            {
                EnterAtSpawnPoint();
                Destroy(sfx.gameObject);
            };
        }
        else
        {
            enableCamera();
            EnterAtSpawnPoint();
        }
    }

    /// <summary>
    /// Tweens the player from startPos to startPos + direction with physics, hit box and AI off,
    /// then restores them when the tween completes. The hit body's previous simulated state is
    /// saved so it is restored exactly rather than forced on.
    /// </summary>
    public void PlayerRunIn(string anim, Vector2 startPos, Vector2 direction, float duration = 0.5f, bool autoEnterArea = false)
    {
        var player = InitTest.Player;
        var uc = player.GetComponent<UnitController>();
        uc.Body.simulated = false;
        var hit = player.GetComponentInChildren<PlayerHit>();
        var hitBody = hit.GetComponent<Rigidbody2D>();
        var hitBodySimulated = hitBody.simulated;
        hitBody.simulated = false;

        player.transform.position = startPos;
        player.SetActive(true);
        var ctrl = player.GetComponent<UnitController>();
        if (ctrl)
        {
            var orientation = UnitUtility.Direction2UnitOrientation(direction);
            ctrl.Orientation = orientation;
            ctrl.ActionMgr.ActiveActionCategory.DoAction(anim, orientation, true);
        }
        EnableAiControllers(player, false);

        var targetPos = startPos + direction;
		var tween = LeanTween.move(player, targetPos, duration);
        tween.setOnComplete(()=>
        {
            EnableAiControllers(player, true);
            InputMgr.shared.bEnable = true;
            if (ctrl)
            {
                ctrl.Body.simulated = true;
                ctrl.ActionMgr.ActiveActionCategory.DoAction("idle", ctrl.Orientation);
            }
            uc.Body.simulated = true;
            hitBody.simulated = hitBodySimulated;

            RecordPlayerPosition();

            // With autoEnterArea, the base Area entry, including OnAreaEnter, is triggered for the
            // player at the end of the run.
            if (autoEnterArea)
                Enter(player);

            Physics2D.SyncTransforms();

            // The graph rescan only happens the first time, because CoScanRoomGraph checks its
            // flag.
            StartCoroutine(CoScanRoomGraph());
        });
        tween.setEaseOutSine();

        // Rolls keep the current camera focus; every other animation focuses on the tween's end
        // point.
        if (!anim.Equals("roll"))
           CameraFocusPositioin(player, targetPos);
    }

    /// <summary>
    /// Expects the player to carry a UnitBehaviorTreeMsgCenter; both the component and its AI
    /// controller are toggled.
    /// </summary>
    void EnableAiControllers(GameObject player, bool enable)
    {
        UnitBehaviorTreeMsgCenter ai = player.GetComponent<UnitBehaviorTreeMsgCenter>();
        ai.enabled = enable;
        ai.EnableAIController(enable);
    }

    /// <summary>
    /// Resets any camera fix, snaps the focus to the player, enables the follower and hard-resets
    /// it; players without a follower are ignored.
    /// </summary>
    public void EnableCameraFollower(GameObject player)
    {
        var cameraFollower = player.GetComponent<CameraFollower>();
        if (cameraFollower)
        {
            var pos = player.transform.position;
            cameraFollower.ResetCameraFix();
            cameraFollower.Focus(pos, true);
            cameraFollower.enabled = true;
            cameraFollower.HardReset();
        }
    }

    /// <summary>
    /// Only refocuses on pos; unlike EnableCameraFollower, it does not enable or reset the
    /// follower.
    /// </summary>
    private void CameraFocusPositioin(GameObject player, Vector3 pos)
    {
        var cameraFollower = player.GetComponent<CameraFollower>();
        if (cameraFollower) {
            cameraFollower.ResetCameraFix();
            cameraFollower.Focus(pos, true);
        }
    }

    /// <summary>
    /// Creates a new root-level GameObject on every call; GetSpawnPosition and CoSpawnPlayer then
    /// use it.
    /// </summary>
    public void MovePlayerSpawnPoint(Vector2 position)
    {
        GameObject point = new GameObject("New Spawn Point");
        point.transform.position = position;
        PlayerSpawnPivot = point.transform;
    }

    /// <summary>
    /// Ambient RGB scales linearly with alpha kept, and a zero percent removes this room's ambient
    /// entry. Point lights scale by percent^2.2: at 0.5 the factor is about 0.218, so an original
    /// intensity of 2 becomes about 0.44. A light is disabled when its result is zero.
    /// </summary>
    public void LightTune(float percent)
    {
        var ambientColor = AmbientColor * percent;
        ambientColor.a = AmbientColor.a;
        if (Mathf.Approximately(percent, 0))
        {
            MivadorLightMgr.shared.RemoveRoomAmbientLightColor(this);
        } else
        {
            MivadorLightMgr.shared.SetRoomAmbientLightColor(this, ambientColor);
        }

        if (_listLightInfo == null) return;
        foreach (var light in _listLightInfo)
        {
            light.TheLight.intensity = light.OrgLightIntensity * Mathf.Pow(percent, 2.2f);
            light.TheLight.enabled = !Mathf.Approximately(light.TheLight.intensity, 0);
        }
    }

    /// <summary>
    /// Only active child point lights on layer 0 are affected, plus the first light under unit 0.
    /// </summary>
    public void EnablePointLights(bool enabled)
    {
        var pointLights = from m in GetComponentsInChildren<Light>() where m.type == LightType.Point && m.gameObject.layer == 0 select m;
        foreach (var light in pointLights)
        {
            light.enabled = enabled;
        }

        var mainUnit = UnitMgr.shared.GetUnit(0);
        if (mainUnit) {
            var ulight = mainUnit.GetComponentInChildren<Light>();
            if (ulight) {
                ulight.enabled = enabled;
            }
        }
    }

    /// <summary>
    /// Only disabling is performed; a true argument is a no-op, so OnAreaEnter's call does not turn
    /// directional lights back on.
    /// </summary>
    private void EnableDirectioalLights(bool enable)
    {
        if (enable)
            return;

        foreach (var light in directionalLights)
        {
            light.enabled = enable;
        }
    }

 

    /// <summary>
    /// Entering disables the other rooms, shows the current-only objects and the units, and locks
    /// the doors on the first visit. It then sets up fog, lights, the UI light state and blending.
    /// </summary>
    protected override bool OnAreaEnter(GameObject player)
    {
        DungeonMgr.DisableOtherRooms(this);
        EnableObjectsOnlyActiveForCurrent(true);
        Share<MessageCenter>.shared.SendMessage(PlayerEnterEvent, name);

        // Each activation is guarded separately so one failing unit does not stop the rest from
        // appearing.
        foreach(var unit in units)
        {
            try
            {
                if(unit && unit.gameObject)
                {
                    unit.gameObject.SetActive(true);
                }
            } catch(Exception)
            {
                Debug.LogError("failed to activate unit!");
            } 
        }

        // Visited is still false on the first entry here, so the lock and fog hand-off happen once
        // per room.
        if (!Visited && AutoLockDoors)
            Lock();

        if(!Visited)
        {
            FogEdgeController controller = player.GetComponent<FogEdgeController>();
            if (controller != null)
            {
                controller.fogEdgeObj = fogOfWarGameObj;
            }
        }

        EnableDirectioalLights(true);
        if(OnRoomEntered != null) {
            OnRoomEntered(Visited);
        }

        handlerSetUILightState(GlobalLightOpen);

        // The player light follows openPlayerLight on every entry: opened when true, closed if
        // currently open when false.
        if (openPlayerLight)
        {
            PlayerLightMgr playerLight = player.GetComponentInParent<PlayerLightMgr>();
            if (playerLight != null) {
                playerLight.OpenLight();
            }
        }
        else
        {
            PlayerLightMgr playerLight = player.GetComponentInParent<PlayerLightMgr>();
            if(playerLight != null && playerLight.isLightOpen) {
                playerLight.CloseLight();
            }
        }

        if (this.fogOfWarGameObj != null)
        {
            FogEdgeDetector.edgeController
                = this.fogOfWarGameObj.GetComponent<edgeMoveController>();
        }


        if (Camera.main != null)
        {
            var blend = Camera.main.GetComponent<ScreenBlendWithPenetrate>();
            if (blend != null)
            {
                blend.enableBlend = this.enableBlend;
            }

        }

        return AutoLockDoors;
    }

    /// <summary>
    /// Destroys dead units' objects but leaves their entries; later passes that test for null, such
    /// as OnDisable and OnUnitDead, drop them.
    /// </summary>
    protected override void OnAreaExit()
    {
        foreach (var unit in units)
        {
            if (unit && !unit.Alive)
                Destroy(unit.gameObject);
        }
    }

    /// <summary>
    /// Toggles the outline and reflection effects on the main camera when they are present.
    /// </summary>
    public void EnableCameraEffects(bool enable)
    {
        if (!Camera.main)
            return;

        var outline = Camera.main.GetComponent<cakeslice.OutlineEffect2>();
        if (outline)
            outline.enabled = enable;

        var reflection = Camera.main.GetComponent<ReflectionEffect>();
        if (reflection)
            reflection.enabled = enable;
    }

    /// <summary>
    /// Modify the control camera range area by judging the numbers of room splicing channels 
    /// </summary>
    public void GenerateRoomCameraRestriction()
    {
        // Reads the four splicing markers' offsets from the room centre; only x of left/right and
        // y of top/bottom are used later.
        Vector3 l_pos = Vector3.zero, r_pos = Vector3.zero, t_pos = Vector3.zero, b_pos= Vector3.zero;
        Vector3 l_pos_new = Vector3.zero, r_pos_new = Vector3.zero, t_pos_new = Vector3.zero, b_pos_new = Vector3.zero;
        Vector3 size = new Vector3(0, 0.5f, 0);
        Vector3 size_new = new Vector3(0.15f, 0.5f, 0);
        DrawGrid[] drawGrids = gameObject.GetComponentsInChildren<DrawGrid>();
        for (int i = 0; i < drawGrids.Length; i++)
        {
            switch (drawGrids[i].name)
            {
                case "Splicing area_l":
                    l_pos = drawGrids[i].transform.position - transform.position;
                    break;
                case "Splicing area_r":
                    r_pos = drawGrids[i].transform.position - transform.position;
                    break;
                case "Splicing area_t":
                    t_pos = drawGrids[i].transform.position - transform.position;
                    break;
                case "Splicing area_b":
                    b_pos = drawGrids[i].transform.position - transform.position;
                    break;
            }
        }

        // A missing side mirrors its opposite: left (-8,0) with no right marker gives right (8,0).
        // If both sides of an axis are missing, no restriction is added.
        if (b_pos == Vector3.zero)
            b_pos = -t_pos;
        if (t_pos == Vector3.zero)
            t_pos = -b_pos;
        if (l_pos == Vector3.zero)
            l_pos = -r_pos;
        if (r_pos == Vector3.zero)
            r_pos = -l_pos;
        if ((b_pos == Vector3.zero && t_pos == Vector3.zero) || (l_pos == Vector3.zero && r_pos == Vector3.zero))
            return;

        // Offset is the markers' midpoint plus (0, 0.5), and size is their span plus (0.15, 0.5).
        // Example: left -8, right 8, top 5, bottom -5 gives offset (0, 0.5) and size (16.15,
        // 10.5).
        l_pos_new = new Vector3(r_pos.x + l_pos.x, t_pos.y + b_pos.y , 0) * 0.5f + size;
        r_pos_new = new Vector3(r_pos.x - l_pos.x, t_pos.y - b_pos.y, 0) + size_new;
        // AddComponent adds a new restriction each time this runs.
        RoomCamAreaRestriction = gameObject.AddComponent<CameraAreaRestriction>();
        RoomCamAreaRestriction.CameraBoundOffset = l_pos_new;
        RoomCamAreaRestriction.CameraBoundSize = r_pos_new;


    }

    public void DisableRoomCameraRestriction()
    {
        if (RoomCamAreaRestriction != null)
        {
            MonoBehaviour.Destroy(RoomCamAreaRestriction);
        }
    }

    private void SendLockDoorEvent() {
        if(Configuration != null) {
            Share<MessageCenter>.shared.SendMessage("LOCK_ROOM_DOOR", Configuration.Category, true);
        }
    }

    /// <summary>
    /// doorLocked is set only here, so a room locks at most once, even after UnlockDoors. Locking
    /// freezes the camera at its position, builds the restriction and eases the camera into it.
    /// </summary>
    public void Lock() {
        if (doorLocked || Doors.Count == 0)
            return;

        doorLocked = true;
        LockDoors();

        var camera = CameraFollower.active;
        camera.Focus(camera.transform.position, true);
        GenerateRoomCameraRestriction();
        camera.StartCoroutine(camera.EaseToRestriction(0));
    }

    /// <summary>
    /// Closes the doors and disables chests and rabbit-hole repair. It then notifies listeners,
    /// starts the periodic unit path check and plays the door sound on the camera object.
    /// </summary>
    public void LockDoors()
    {
        foreach (var door in Doors)
        {
            door.Close();
        }

        foreach (var chest in GetComponentsInChildren<Chest>())
        {
            chest.ToggleInteraction(false);
        }

        foreach(var rabbitHole in GetComponentsInChildren<RabbitHoleTrigger>())
        {
            rabbitHole.AllowRepair(false);
        }

        SendLockDoorEvent();
            StartCoroutine(CoCheckOutsideUnits());

        AkSoundEngine.PostEvent("Play_IN_Door", CameraFollower.active.gameObject);
    }

    /// <summary>
    /// Reverses LockDoors and drops the camera restriction. The one-time door-open event also ends
    /// the CoCheckOutsideUnits loop, which runs while _doorOpenEventSent is false.
    /// </summary>
    public void UnlockDoors()
    {
        foreach (var door in Doors)
        {
            door.Open();
        }

        foreach (var chest in GetComponentsInChildren<Chest>())
        {
            chest.ToggleInteraction(true);
        }

        foreach (var rabbitHole in GetComponentsInChildren<RabbitHoleTrigger>())
        {
            rabbitHole.AllowRepair(true);
        }

        DisableRoomCameraRestriction();

        if (!_doorOpenEventSent)
        {
            foreach (var tree in GetComponentsInChildren<BehaviorTree>())
            {
                tree.SendEvent(Room.DoorOpenEvent);
            }

            _doorOpenEventSent = true;
        }
    }

    /// <summary>
    /// Opens the doors regardless of remaining units, then logs the names of those still tracked.
    /// Null entries are logged as "Null" and removed in the same pass.
    /// </summary>
    public override void ForceOpenDoors()
    {
        UnlockDoors();
        if (units.Count > 0)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Force Open Doors! Units inside: ");
            for (int i = 0; i < units.Count; )
            {
                var unit = units[i];
                sb.AppendFormat("{0} | ", unit != null ? unit.name : "Null");
                if (unit == null)
                    units.RemoveAt(i);
                else
                    ++i;
            }

            Debug.LogError(sb.ToString());
        }
    }

    /// <summary>
    /// The player's position is captured once. Every 3 seconds until the door-open event is sent,
    /// it paths each active child unit to that point one by one, and logs each unit whose path
    /// fails.
    /// </summary>
    private IEnumerator CoCheckOutsideUnits()
    {
        var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
        if (!player)
            yield break;

        var playerPos = player.transform.position;
        List<UnitController> compList = new List<UnitController>(16);
        while (!_doorOpenEventSent)
        {
            yield return new WaitForSeconds(3);
            GetComponentsInChildren<UnitController>(true, compList);
            foreach (var unit in compList)
            {
                if (unit && unit.gameObject.activeInHierarchy)
                {
                    var path = ABPath.Construct(unit.transform.position, playerPos, null);
                    AstarPath.StartPath(path, false);
                    yield return StartCoroutine(path.WaitForPath());
                    if (path.error)
                    {
                        Debug.LogError("Outside Unit: " + unit.name + " - " + path.errorLog + " "
                            + string.Format("- active: {0} - {1}", unit.gameObject.activeInHierarchy, unit.transform.position), unit);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pivot set in the inspector or by MovePlayerSpawnPoint overrides the base Area position.
    /// </summary>
    public override Vector2 GetSpawnPosition()
    {
        if (PlayerSpawnPivot)
            return PlayerSpawnPivot.position;

        return base.GetSpawnPosition();
    }

    /// <summary>
    /// Loads the Golden or Mini chest prefab and drops it at a random point within 2 units of the
    /// camera.
    /// </summary>
    public void DropChest(bool bigChest)
    {
        var prefab = Resources.Load<GameObject>(string.Format(@"Environment/{0}Chest", bigChest ? @"Golden" : @"Mini"));
        if(prefab)
        {
            var pos = (Vector2)CameraFollower.active.transform.position;
            pos += UnityEngine.Random.insideUnitCircle * 2.0f;
            DropChest(prefab, pos);
        }
    }

    /// <summary>
    /// Sorting order comes from the drop position so the chest layers correctly with the scene.
    /// </summary>
    private void DropChest(GameObject prefab, Vector2 pos)
    {
        var chest = Instantiate(prefab, pos, Quaternion.identity);
        int sortingOrder = SpaceArrangementUtil.Position2SortingOrder(pos);
        var renderer = chest.GetComponentInChildren<Renderer>();
        if (renderer)
            renderer.sortingOrder = sortingOrder;
    }

    public void Scan()
    {
        Debug.Log("Don't scan A* graph here!");
    }

    /// <summary>
    /// Both saves are keyed by this GameObject's name.
    /// </summary>
    public void Accomplish()
    {
        DialogTrigger.SaveChat(this.name);
        RoomConfiguration.Save(name);
    }

    /// <summary>
    /// Creates a child sprite with the fog shader and draws blurred edge fog from UnitMarks using
    /// FogBlurSize and FogBlurIterations. It then adds an edge move controller sized to the room
    /// and driven by fogMoveSpeed.
    /// </summary>
    private GameObject DrawEdgeFogOfWar() {
        Sprite FOWBaseSprite = Resources.Load<Sprite>(@"FogOfWar/FOWBaseTex");
        Material FOWBaseMat = new Material(Resources.Load<Shader>(@"FogOfWar/OutputMainTex"));

        var go = new GameObject() {name = "fogBaseTex"}; 
        go.AddComponent<SpriteRenderer>();
        var fogSrpite = go.GetComponent<SpriteRenderer>();
        fogSrpite.sprite = FOWBaseSprite;
        fogSrpite.sortingLayerName = "TopMost";
        fogSrpite.sortingOrder = 1;
        go.GetComponent<Renderer>().material = FOWBaseMat;
        go.AddComponent<DrawFogOfWarBasedTileMap>();
        go.transform.position = gameObject.transform.position;
        go.transform.SetParent(gameObject.transform,true);

        DrawFogOfWarBasedTileMap drawFog = go.GetComponent<DrawFogOfWarBasedTileMap>();
        drawFog.SetUp(UnitMarks);
        drawFog.DrawEdgeFog(FogBlurSize, FogBlurIterations);

        go.AddComponent<edgeMoveController>();
        go.GetComponent<edgeMoveController>().initData(transform.position
            , UnitMarks.WorldSize, fogMoveSpeed);
        return go;
    }

    /// <summary>
    /// Orthographic size is half the larger world side: a 20 by 12 room gives 10. The camera sits
    /// at the room's x and y and the main camera's z, and is left disabled.
    /// </summary>
    private void CreateShadowObstacleCam() {
        GameObject lightCamera = (GameObject)GameObject.Instantiate(Resources.Load(@"FireShadow/obstacleCamera", typeof(GameObject)));

        lightCamera.GetComponent<Camera>().orthographicSize = Mathf.Max(UnitMarks.WorldSize.x, UnitMarks.WorldSize.y) / 2;
        lightCamera.gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, Camera.main.transform.position.z);
        lightCamera.GetComponent<Camera>().enabled = false;

        lightCamera.GetComponent<ShadowLightEffect>().SetupLightSprite();
    }

    /// <summary>
    /// OnEnable runs before Start and again on each reactivation, so daytime and lights are
    /// reapplied whenever the room is re-enabled.
    /// </summary>
    void OnEnable() {
        if (specificDaytime == Daytime.specific)
        {
            SetSpecificDaytime();
            DaytimeConfig.CurrentDaytime = specificDaytime;
        }
        SetLight();
    }

    /// <summary>
    /// Inside the "light" child, the child named after the enabled light is turned on and the
    /// others are turned off. The exception is "rainy", which stays as it is when puddles exist and
    /// is then forced on. When the enabled light is "rainy", the first loop is skipped entirely.
    /// </summary>
    private void SetLight() {

        if (lightObj == null)
        {
            FindLightObj();
        }

        if (lightObj != null)
        {
            if (DaytimeConfig.GetInstance().GetEnabledLight() != "rainy")
            {
                foreach (Transform item in lightObj.transform)
                {
                    if (item.name == DaytimeConfig.GetInstance().GetEnabledLight())
                    {
                        item.gameObject.SetActive(true);
                    }
                    else if (item.name == "rainy"){
                        if (!DaytimeConfig.hasPuddle) {
                            item.gameObject.SetActive(false); 
                        }
                    }
                    else {
                        item.gameObject.SetActive(false);
                    }
                }
            }
            if (DaytimeConfig.hasPuddle)
            {
                foreach (Transform item in lightObj.transform)
                {
                    if (item.name == "rainy")
                    {
                        item.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Rain on the player is on only for rainy daytime with blending enabled.
        if (Player != null) {
            PlayerRainController rainController = Player.GetComponent<PlayerRainController>();
            if (rainController != null) {
                if (DaytimeConfig.CurrentDaytime == Daytime.rainy) {
                    rainController.SetRainState(true);
                }else {
                    rainController.SetRainState(false);
                }

                if (this.enableBlend==false)
                {
                    rainController.SetRainState(false);
                }

            }
        }
    }

    /// <summary>
    /// The first direct child named "light" is cached and activated.
    /// </summary>
    private void FindLightObj() {
        foreach (Transform child in transform) {
            if (child.name.Equals("light")) {
                lightObj = child.gameObject;
                lightObj.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Acts only while this room is the current area; it removes entries matching the dead object
    /// as well as null entries.
    /// </summary>
    void OnUnitDead(GameObject unit) {
        if (Area.Current != this)
            return;
        for (int i = 0; i < units.Count;) {
            if (units[i] == null || units[i].gameObject == unit) {
                units.RemoveAt(i);
            } else {
                i++;
            }
        }
    }

    /// <summary>
    /// The new unit takes the old unit's slot, or is appended when the old one is not tracked here,
    /// and is moved under the old unit's parent.
    /// </summary>
    private void ReplaceUnit(UnitController oldUnit, UnitController newUnit) {
        int index = units.IndexOf(oldUnit);
        if (index >= 0)
            units[index] = newUnit;
        else
            units.Add(newUnit);

        if (oldUnit && newUnit) {
            newUnit.transform.SetParent(oldUnit.transform.parent);
        } else {
            Debug.LogError(string.Format("Replace Unit failed: {0} -> {1}", newUnit, oldUnit));
        }
    }

    /// <summary>
    /// The entry side is the bounds edge nearest the player: a player left of min.x gets closest x
    /// equal to min.x, giving Vector2.left. A player inside the bounds usually matches no edge and
    /// gets zero. The spawner's units replace the list.
    /// </summary>
    private bool EnablePredefinedUnits(UnitSpawner spawner, GameObject player)
    {
        Vector2 direction = Vector2.zero;
        var closestPoint = col2D.bounds.ClosestPoint(player.transform.position);
        if (closestPoint.x == col2D.bounds.min.x)
            direction = Vector2.left;
        else if (closestPoint.x == col2D.bounds.max.x)
            direction = Vector2.right;
        else if (closestPoint.y == col2D.bounds.min.y)
            direction = Vector2.down;
        else if (closestPoint.y == col2D.bounds.max.y)
            direction = Vector2.up;

        units.Clear();
        units.AddRange(spawner.Spawn(direction));

        return units.Count > 0;
    }

    /// <summary>
    /// Shared by all rooms, it starts at EnemyUnitIDOrigin in the static constructor and is
    /// incremented once per spawned unit.
    /// </summary>
    private static int enemyId;
    /// <summary>
    /// Refuses while any tracked unit is alive. The "room_" configs are ordered by name and
    /// UnitIndex selects one, so UnitIndex must have a value. An index past the end, such as 5 with
    /// three configs, falls back to a random config.
    /// </summary>
    private bool SpawnCustomUnits()
    {
        if (AllUnitConfigs == null || units.Any(m => m.Alive))
            return false;

        var unitsConfiguration = from m in AllUnitConfigs where m.name.StartsWith("room_") orderby m.name select m.Units;
        if (unitsConfiguration.Count() == 0)
            return false;

        if (UnitIndex.Value < unitsConfiguration.Count())
        {
            List<UnitSpawnConfig.UnitReq> UnitRequirement = unitsConfiguration.ElementAt(UnitIndex.Value);
            return SpawnUnits(UnitRequirement);
        }

        return SpawnRandomUnits();
    }

    /// <summary>
    /// Chooses uniformly among the configs without the "room_" prefix whose category matches
    /// UnitConfig.
    /// </summary>
    private bool SpawnRandomUnits()
    {
        if (AllUnitConfigs == null || units.Any(m => m.Alive))
            return false;

        var unitsConfiguration = from m in AllUnitConfigs where !m.name.StartsWith("room_") && m.Category == UnitConfig.Category select m.Units;
        if (unitsConfiguration.Count() == 0)
            return false;

        var index = UnityEngine.Random.Range(0, unitsConfiguration.Count());
        var UnitRequirement = unitsConfiguration.ElementAt(index);
        return SpawnUnits(UnitRequirement);
    }

    /// <summary>
    /// Uses the A* graph named after this room. The list is cleared first, so a missing graph
    /// returns false.
    /// </summary>
    private bool SpawnUnits(List<UnitSpawnConfig.UnitReq> UnitRequirement)
    {
        var graphs = from m in AstarPath.active.graphs where m.name.Equals(name) select m;
        units.Clear(); // remove invalid units which is out of range
        if (graphs.Count() > 0)
        {
            var graph = graphs.First() as GridGraph;

            Bounds b = col2D.bounds;
            // Expand with -1 shrinks each axis by one unit, half a unit per side: a 10 by 8 room
            // samples a 9 by 7 region.
            b.Expand(-Vector2.one); // remove outside nodes
            var nodes = from m in graph.GetNodesInRegion(b) where m.Walkable select m;
            if (nodes.Count() == 0)
            {
                Debug.LogErrorFormat("No walkable area in A* region: {0}", name);
                return false;
            }

            UnitRequirement.ForEach(
                req => {
                    GameObject prefab = req.Prefab;
                    if (prefab == null)
                    {
                        // A requirement without a prefab picks a random prefab of the same rank
                        // from UnitConfig.
                        var q = from m in UnitConfig.Units where m.Rank == req.Rank select m.Prefab;
                        prefab = q.ElementAt(UnityEngine.Random.Range(0, q.Count()));
                    }

                    for (int i = 0; prefab != null && i < req.Count; ++i)
                    {
                        // A spawn root means round-robin spawn points; otherwise each unit lands
                        // on a random walkable node.
                        Vector3 nextPos = unitSpawnRoot ? GetCustomUnitSpawnPoint(graph) : GetRandomUnitSpawnPoint(nodes);
                        var unit = Instantiate(prefab, nextPos, Quaternion.identity);
                        unit.transform.SetParent(transform);
                        units.Add(unit.GetComponent<UnitController>());
                        UnitMgr.shared.AddUnitToDict(enemyId++, unit);
                    }
                }
            );
        }
        else
        {
            Debug.LogErrorFormat("failed to find A* region with name: {0}", name);
        }

        return units.Count > 0;
    }

    private Vector3 GetRandomUnitSpawnPoint(IEnumerable<GraphNode> nodes)
    {
        // The node query is re-enumerated for both Count and ElementAt.
        var index = UnityEngine.Random.Range(0, nodes.Count());
        var node = nodes.ElementAt(index);
        return (Vector3)node.position;
    }

    private int customSpawnIndex = 0;
    private Transform[] unitSpawnPoints;
    public static UnitSpawnConfig[] AllUnitConfigs;
    /// <summary>
    /// Cycles the spawn points, e.g. with three points: 0, 1, 2, 0, and snaps each to the nearest
    /// graph position. It needs unitSpawnPoints from Start with at least one entry.
    /// </summary>
    private Vector3 GetCustomUnitSpawnPoint(GridGraph graph)
    {
        Vector3 nextPos = unitSpawnPoints[customSpawnIndex].position;
        customSpawnIndex = (customSpawnIndex + 1) % unitSpawnPoints.Length;
        return graph.GetNearest(nextPos).clampedPosition;
    }

    private bool _doorOpenEventSent = false;
    private bool doorLocked = false;
    public bool testFog = false;

    /// <summary>
    /// Same sampling as SpawnUnits, but it expects the room's graph and a walkable node to exist,
    /// and does not parent the unit to the room.
    /// </summary>
    public void SpawnUnit(GameObject prefab)
    {
        var graphs = from m in AstarPath.active.graphs where m.name.Equals(name) select m;
        GridGraph graph = graphs.First() as GridGraph;
        Bounds b = col2D.bounds;
        b.Expand(-Vector2.one); // remove outside nodes
        var nodes = from m in graph.GetNodesInRegion(b) where m.Walkable select m;
        var index = UnityEngine.Random.Range(0, nodes.Count());
        var node = nodes.ElementAt(index);
        var spawnPos = (Vector3)node.position;

        var unit = Instantiate(prefab, spawnPos, Quaternion.identity);
        units.Add(unit.GetComponent<UnitController>());
        UnitMgr.shared.AddUnitToDict(enemyId++, unit);
    }

    public int? UnitIndex;
    public IUnitSpawner Spawner;
    public UnitConfig UnitConfig;
    public UnitSpawnConfig[] UnitConfiguration;
    public bool openPlayerLight = false;
    /// <summary>
    /// Chooses Awake's lighting path: false captures and dims scene lights, while true disables the
    /// dungeon default lights instead.
    /// </summary>
    [SerializeField]
    private bool KeepLights = false;
    private List<UnitController> units;
    static Room() {
        enemyId = UnitInstanceIDMgr.shared.EnemyUnitIDOrigin;
    }
}
}
