/*
 * Runs the roll-cut and dual-attack window. A start message picks the hit freeze duration and
 * calls ThroughWater to decide whether the sprint may pass through obstacles. It then activates
 * this object and starts CoIncreaseDamage, which adds a temporary damage bonus, schedules
 * CoDisable to hide the object, and afterwards restores colliders, properties and ghosting. While
 * that window is open, a UnitAWillBeatUnitB message with this player as attacker shakes the
 * camera, freezes the game and fires the "Blur" trigger. ShakeScreenUtil jitters a camera's local
 * position during an ease and puts it back at the end.
 */
using UnityEngine;
using System.Collections;
using Mivador;
using Spine;
using SeldaVan;
using BehaviorDesigner.Runtime;
using Spine.Unity.Modules;

public class PlayerRollCut : MonoBehaviour {
  public bool IsFreezeGame = true;
  public float FreezeGameDuration = 0.15f;
  public float DualAttackFreezeGameDuration = 0.2f;
  public float RollCutDmgInc = 2;
  public bool IsShakeScreen;
  public GameObject RollCutEffect;

  private ShakeScreenUtil _shake = new ShakeScreenUtil();

  private Animator anim;
  private UnitController _uc;
  private CircleCollider2D uc_collider;
  private SkeletonGhost uc_skeleton_ghost;
  private PlayerRollController uc_prc;
  private PlayerProgrammableObstacle uc_ppo;
  private PlayerFrameFreeze uc_f;
  private float _freezeDuration;
  private Coroutine _lastCoDisable;
  private Coroutine _lastCoIncreaseDamage;

  void Awake() {
    anim = GetComponentInChildren<Animator>(true);
    _uc = transform.GetComponentInParent<UnitController>();
    uc_collider = _uc.GetComponent<CircleCollider2D>();
    uc_skeleton_ghost = _uc.GetComponentInChildren<SkeletonGhost>();
    uc_prc = _uc.GetComponentInChildren<PlayerRollController>();
    uc_ppo = _uc.GetComponentInChildren<PlayerProgrammableObstacle>();
    uc_f = _uc.GetComponentInChildren<PlayerFrameFreeze>();
    // Registration happens here, before the object hides itself, and lasts until OnDestroy.
    Share<MessageCenter>.shared.Register(this, true);
    gameObject.SetActive(false);
  }

  void OnDestroy() {
    Share<MessageCenter>.shared.UnRegister(this, false);
  }

  void OnEnable() {
    RollCutEffect.SetActive(true);
  }

  IEnumerator CoDisable(float duration) {
    yield return new WaitForSeconds(duration);
    RollCutEffect.SetActive(false);
    gameObject.SetActive(false);
    _lastCoDisable = null;
  }

  IEnumerator CoIncreaseDamage(float duration, float inc) {
    if (_lastCoDisable != null) {
      Singleton<CoroutineUtil>.shared.StopCoroutine(_lastCoDisable);
    }
    // Both coroutines run on the CoroutineUtil singleton, because Unity stops the coroutines of a
    // deactivated GameObject and CoDisable deactivates this one.
    _lastCoDisable = Singleton<CoroutineUtil>.shared.StartCoroutine(CoDisable(duration));

    // The same value is subtracted after duration, so the property returns to its earlier total.
    _uc.AddUnitProperty("IncreaseBaseDamageRollCut", inc);
    yield return new WaitForSeconds(duration);
    _uc.AddUnitProperty("IncreaseBaseDamageRollCut", -inc);

    // 修复翻滚结束后没有及时挂接 targetable 隐藏 debug ShowTargetMark 相关问题
    uc_collider.enabled = false;
    uc_collider.enabled = true;
    _uc.RemoveUnitProperty("BDPlayerCanCharge_PlayerCharging");
    if (uc_ppo != null) {
      Collider2D col = uc_ppo.ObstacleCollider;
      if (col != null) {
        col.enabled = false;
        col.enabled = true;
      }
    }
    if (uc_skeleton_ghost != null) {
      uc_skeleton_ghost.ghostingEnabled = false;
    }
    _lastCoIncreaseDamage = null;
  }

  /// 穿越河流进冲刺距离
  private void ThroughWater() {
    float distance = 2.5f;
    // With a collider radius of 0.5, safeMargin is 0.58, the ray length is 3.08 and the landing
    // circle radius is 0.44.
    float safeMargin = uc_collider.radius + 0.08f;
    float radius = uc_collider.radius - 0.06f;
    var raycast = Physics2D.RaycastAll(
      _uc.transform.position, _uc.UnitMovementDirection, distance + safeMargin
    );
    // Hits inside the player's own margin, on units, and on the programmable obstacle layer are
    // ignored.
    var rayobstacles = System.Linq.Enumerable.Where(raycast, m =>
      m.distance > safeMargin && 
      !m.transform.GetComponentInParent<UnitController>() && 
      m.collider.gameObject.layer != UnitController.ProgrammableObstacleLayer
     );
    bool safeToMove = true;
    float rayDistance = distance;
    BDUnitMoveSlowDownToZero.OnPlatform = false;
    foreach (var raycastHit in rayobstacles) {
      // A platform redirects the sprint toward the platform's centre and uses its raw hit
      // distance. sprintDuration is set to 0.17 when the platform is closer than 1.5 units,
      // otherwise 0.2.
      if (raycastHit.collider.CompareTag("Platform") && raycastHit.distance > safeMargin) {
        rayDistance = raycastHit.distance;
        _uc.UnitMovementDirection = (raycastHit.transform.position - _uc.transform.position).normalized;
        float duration = rayDistance < 1.5f ? 0.17f : 0.2f;
        _uc.GetComponent<BehaviorTree>().GetVariable("sprintDuration").SetValue(duration);
        BDUnitMoveSlowDownToZero.OnPlatform = true;
        break;
      } else if (!raycastHit.collider.isTrigger) {
        // A solid hit shortens the sprint so it stops safeMargin before the obstacle. A wall at
        // 2.0 with a margin of 0.58 gives 1.42.
        float dist = raycastHit.distance - safeMargin;
        if (dist < rayDistance) {
          rayDistance = dist;
        }
        if (rayDistance <= 0) {
          safeToMove = false;
          break;
        }
      }
    }

    if (safeToMove) {
      // Any solid collider that is not a unit and overlaps the landing circle cancels the pass.
      foreach (var m in Physics2D.OverlapCircleAll(_uc.transform.position + _uc.UnitMovementDirection * rayDistance, radius)) {
        var isObstacle = m.gameObject.layer != UnitController.ProgrammableObstacleLayer && 
          !m.isTrigger && m.transform.GetComponentInParent<UnitController>() == null;
        if (isObstacle) {
          safeToMove = false;
        }
      }
    }

    if (safeToMove) {
      // Disabling the collider lets the sprint pass through. CoIncreaseDamage later turns the
      // collider back on and removes the property.
      uc_collider.enabled = false;
      _uc.AddUnitProperty("BDPlayerCanCharge_PlayerCharging", 1);
    }
  }

  [OnMessage("WM.PLAYER.DUAL.ATTACK.START")]
  void OnMsgDualStart(object w, object l) {
    _freezeDuration = DualAttackFreezeGameDuration;
    ThroughWater();
    gameObject.SetActive(true);
    // A bonus of 0 adds no damage but still opens the 0.2 s window that OnMsgBeat checks, and the
    // cleanup still runs.
    _lastCoIncreaseDamage = Singleton<CoroutineUtil>.shared.StartCoroutine(CoIncreaseDamage(0.20f, 0));
    if (uc_skeleton_ghost != null)
      uc_skeleton_ghost.ghostingEnabled = true;
  }

  [OnMessage("WM.PLAYER.ROLLCUT.START")]
  void OnMsgRollCutStart(object w, object l) {
    _freezeDuration = FreezeGameDuration;
    ThroughWater();
    // Inserted at the front because OnMsgRollCutEnd removes index 0.
    _uc.SpecialProperties.Insert(0, "endure");
    gameObject.SetActive(true);
    _lastCoIncreaseDamage = Singleton<CoroutineUtil>.shared.StartCoroutine(CoIncreaseDamage(0.23f, RollCutDmgInc));
    Singleton<SCBInput.InputMgr>.shared.ClearButton("Atk");
    Singleton<SCBInput.InputMgr>.shared.ClearButtonDown("Atk");
    Singleton<SCBInput.InputMgr>.shared.ClearButtonHold("Atk");
  }

  [OnMessage("WM.PLAYER.ROLLCUT.END")]
  void OnMsgRollCutEnd(object w, object l) {
    gameObject.SetActive(false);
    _uc.SpecialProperties.RemoveAt(0);
  }

  [OnMessage("UnitAWillBeatUnitB")]
  void OnMsgBeat(object w, object l) {
    // Reacts only when this player is the attacker, the target's UnitHit is exactly UnitHit, and a
    // damage window is open.
    if ((w as UnitController) != _uc)
      return;
    UnitController uc = l as UnitController;
    if(uc && uc.GetComponentInChildren<UnitHit>().GetType() != typeof(UnitHit))
      return;
    if (_lastCoIncreaseDamage == null)
      return;
    if (IsShakeScreen) {
      _shake.ShakeScreen(Camera.main, 0.1f, 0.05f);
    }
    if (IsFreezeGame) {
      // _freezeDuration holds the value set by whichever start message arrived last.
      uc_f.FreezeGame(_freezeDuration, false, true);
    }
    anim.SetTrigger("Blur");
  }
}

public class ShakeScreenUtil {
  private Camera _camera;
  private float _amount;
  private SCB.SCBEase<Vector3> _ease = new SCB.SCBEase<Vector3>();

  public ShakeScreenUtil() {
    _ease.OnFinish += delegate {
      _camera.transform.localPosition = _ease.StartValue;
    };
    _ease.OnEasing += delegate(float value) {
      if (_camera != null) {
        // A random point within a sphere of radius amount, flattened so the camera keeps its
        // depth.
        Vector3 shakeAmount = Random.insideUnitSphere * _amount;
        shakeAmount.z = 0;
        _camera.transform.localPosition = _ease.StartValue + shakeAmount;
      }
    };
  }

  /// <summary>
  /// 震动屏幕
  /// </summary>
  /// <param name="camera">主摄像机</param>
  /// <param name="duration">持续时间/秒</param>
  /// <param name="amount">抖动幅度</param>
  public void ShakeScreen(Camera camera, float duration, float amount) {
    // Cancelling first means a new shake replaces one already in progress.
    _ease.Cancel();
    _camera = camera;
    _amount = amount;
    _ease.StartValue = camera.transform.localPosition;
    _ease.StartEasing(duration, SCB.SCBEase.EaseType.linear, null);
  }
}
