/*
 * Plays a scripted boss introduction for the room this sits on, then sets up what happens when the
 * boss dies. When the room reports entry with a false flag, input and the player are switched off
 * and the camera follower is paused. The main camera is then tweened onto the boss while its
 * orthographic size eases to CameraSize. Once the pan ends, CoFinish waits, fires FinishEvent on
 * the behavior tree, waits again, zooms back, restores control and subscribes handlers to
 * UnitController.OnUnitDead, each of which removes itself once it sees the boss die.
 */
using UnityEngine;
using LordeTo;
using SeldaVan;
using SCBUtility;
using Pathfinding;
using System.Collections;
using Pathfinding.RVO;

using UnityEngine.UI;
using System;
using BehaviorDesigner.Runtime;

public class BossIntro : MonoBehaviour {
    public UnitSpawner UnitRoot;
    public Transform Boss;
    public Vector3 Offset;
    public float Duration;
    public float Wait;

    const float DefaultCameraSize = 3f;
    public float CameraZoomDelay = 0;
    public float DisableTime = 30;
    public float CameraSize = 3;

    public BehaviorTree Target;
    public string FinishEvent;
    public string BossName;

    public bool GameOverOnDead = true;
    public bool UnlockDoorOnDead = true;

    public GameObject BonusChest;
    public Transform ChestPivot;

    private PathProcessor.GraphUpdateLock? pathLock;

    /// <summary>
    /// Hands the spawner to the Room and listens for its entry event; without a Room component the
    /// intro never starts.
    /// </summary>
    private void Awake() {
        var room = GetComponent<Room>();
        if(room) {
            room.UnitSpawner = UnitRoot;
            room.OnRoomEntered += OnEnterRoom;
        }
    }

    void OnEnterRoom( bool entered ) {
        // Only the false case plays the intro; a true notification is ignored.
        if( entered) {
            return;
        }
        this.SendMessage("EnableCameraEffects", false, SendMessageOptions.DontRequireReceiver);
        UnitUtility.EnableInput(false, "Dialog");
        UnitUtility.EnablePlayer(false);
        if(CameraFollower.active) {
            CameraFollower.active.enabled = false;
        }
        // Offset may only shift x and y, and the camera keeps its own z so the orthographic view
        // does not move in depth.
        Offset.z = 0;
        var targetPos = Boss.position + Offset;
        targetPos.z = Camera.main.transform.position.z;

        var m = LeanTween.move( Camera.main.gameObject, targetPos, Duration );
        m.setEase(LeanTweenType.easeInOutExpo);
        // Input and the player are locked again when the pan completes, so the lock holds through
        // the Wait and DisableTime delays.
        m.setOnComplete(()=>{     
            StartCoroutine( CoFinish(this.Wait) );
            UnitUtility.EnableInput(false, "Dialog");
            UnitUtility.EnablePlayer(false);
        });
        Area.Current.CustomCameraControl = true;
        // The zoom uses the same Duration and ease as the pan, so both finish together;
        // CustomCameraControl stays set until the zoom-back in CoFinish completes.
        var cam = LeanTween.value(gameObject, Area.Current.CameraSize, CameraSize, Duration);
        cam.setOnUpdate( UpdateCameraSize );
        cam.setEase(LeanTweenType.easeInOutExpo);
    }

    void OnDisable() {
        if( pathLock.HasValue ) {
            pathLock.Value.Release();
        }
         if( CameraFollower.active) {
            CameraFollower.active.enabled = true;
        }
        UnitUtility.EnableInput(true, "Dialog");
        UnitUtility.EnablePlayer(true);
    }

    IEnumerator CoFinish(float duration ) {
        yield return new WaitForSeconds( duration );
        if( Target && !string.IsNullOrEmpty( FinishEvent) ) {
            Target.SendEvent( FinishEvent );
        }
        
        yield return new WaitForSeconds( DisableTime );
        var cam = LeanTween.value(this.gameObject, CameraSize, Area.Current.CameraSize, 2 );
        cam.setOnUpdate( UpdateCameraSize );
        cam.setEase(LeanTweenType.easeOutExpo);
        cam.setOnComplete(()=>{
            Area.Current.CustomCameraControl = false;
        });
        
        // Ends the intro: the camera follower, input and player come back before the death
        // handlers are attached.
        this.enabled = false;
        OnDisable();
        if( GameOverOnDead) {
            UnitController.OnUnitDead +=GoHome;
        }

        if( BonusChest) {
            UnitController.OnUnitDead += DropBonusChest;
        }

        if( UnlockDoorOnDead ) {
            UnitController.OnUnitDead += UnlockRoomDoor;
        }

    }

    void UnlockRoomDoor( GameObject obj) {
        if( IsBoss( obj) ) {
            var room = GetComponent<Room>();
            if( room ) {
                room.UnlockDoors();
            }
            UnitController.OnUnitDead -= UnlockRoomDoor;
        }
    }

    void UpdateCameraSize(float size) {
        Camera.main.orthographicSize = size;
    }

    /// <summary>
    /// Strips a trailing "(Clone)" before an exact comparison, so "Boss(Clone)" becomes "Boss" and
    /// matches a BossName of "Boss".
    /// </summary>
    bool IsBoss( GameObject obj ) {
        string objName = obj.name;
        if( objName.EndsWith("(Clone)", StringComparison.InvariantCulture)) {
            var idx = objName.IndexOf("(Clone)", StringComparison.InvariantCulture);
            objName = objName.Remove( idx );
        }
        return objName.Equals( BossName );
    }

    void DropBonusChest(GameObject obj) {
        var ctrl = obj.GetComponent<UnitController>();
        // The chest drops only for the boss at zero or less HP, and the handler unsubscribes first
        // so a second death event spawns nothing.
        if( IsBoss(obj) && ctrl.CurrentHP <= 0) {
            UnitController.OnUnitDead -= DropBonusChest;
            var start = Vector3.zero;
            if(ChestPivot){
                start = ChestPivot.position;
            } else {
                start = obj.transform.position;
            }
            var chest = Instantiate( BonusChest );
            // The chest is spawned 2 units above the pivot and bounces down onto it in 0.5 s.
            chest.transform.position = start + Vector3.up * 2;
            LeanTween.moveY( chest, start.y, 0.5f).setEaseOutBounce();
            // StartCoroutine needs an active object, so the shake is skipped when this one is
            // inactive.
            if( gameObject.activeInHierarchy) {
                StartCoroutine( CoShakeScreen(0.4f) );
            }
        }
    }

    IEnumerator CoShakeScreen( float delay) {
        yield return new WaitForSeconds( delay );
        var cam = Camera.main.transform;
        var oldPos = cam.position;
        // The follower is paused so it does not overwrite the jitter; for about 0.2 s the camera
        // is offset by up to 0.03 units each frame, then control returns to the follower rather
        // than to oldPos.
        CameraFollower.active.enabled = false;
        float time = 0.2f;
        while( time > 0) {
            cam.position = oldPos + (Vector3)UnityEngine.Random.insideUnitCircle * 0.03f;
            time -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        CameraFollower.active.enabled = true;
    }

    void GoHome(GameObject obj) {
        // Matches by prefix rather than through IsBoss, so a "(Clone)" suffix still matches; on a
        // match it starts PlayerHPTest.CoGameOver with false.
        if(obj.name.StartsWith(BossName) ) {
            UnitController.OnUnitDead -=GoHome;
            var h = FindObjectOfType<PlayerHPTest>();
            if( h ) {
                h.StartCoroutine(h.CoGameOver(false));
            }
        }
    }
}
