/*
 * Produces three kinds of hit-stop: it stops the player's own Spine skeletons, stops another
 * unit's animations, or pauses battle time for the whole game. Durations come from inspector
 * fields, chosen either by the current weapon category and attack index or by damage bands. Awake
 * registers with MessageCenter so that the roll and beat messages can set _break, which ends a
 * running player freeze early. _uc is found in Start, so FreezePlayer and FreezeGame depend on
 * Start having run. Each unit gets at most one tracked freeze coroutine.
 */
using UnityEngine;
using Spine;
using SeldaVan;
using NorviLor;
using Mivador;
using Pathfinding;
using BehaviorDesigner.Runtime;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;

public class PlayerFrameFreeze : MonoBehaviour {
  public SkeletonAnimation Sa;
  public SkeletonAnimation WeaponAnim;
  [Header("硬直")]
  public float StunDuraitonSingleSword;
  public float StunDurationTwoHandSword;
  public float StunDurationHammer;
  public float StunDurationBoomerang;
  /// <summary>
  /// Set to the most recently awakened instance.
  /// </summary>
  public static PlayerFrameFreeze shared { get; private set; }

  public float FreezeDuration = 0.15f;

  // 运行时数据
  private UnitController _uc;
  private Coroutine gameFreezeRoutine = null;
  /// <summary>
  /// One running freeze coroutine per unit, so a new freeze on the same unit replaces the old one.
  /// An entry is removed when its coroutine finishes or when UnfreezeUnit runs.
  /// </summary>
  private Dictionary<UnitController, Coroutine> unitFreezeMap;
  private bool _break;
  /// <summary>
  /// Is -1 while no player freeze is running. Otherwise it holds the attack index that started the
  /// current freeze.
  /// </summary>
  private int _lastAttackIndex = -1;

  void Awake() {

    Share<MessageCenter>.shared.Register(this, true);

    shared = this;
    unitFreezeMap = new Dictionary<UnitController, Coroutine>();
  }

  void OnDestroy() {
    Share<MessageCenter>.shared.UnRegister (this, false);
    StopAllCoroutines ();
  }

  // 自身卡顿
  [Header("玩家帧冻结")]
  public float DurationDamage20 = 0.15f;
  public float DurationDamage40 = 0.2f;
  public float DurationDamageMax = 0.3f;
	
  [Header("单位帧冻结")]
	
  public float FreezeDurationSingleSword = 0.15f;						//单手剑
  public float FreezeDurationTwoHandedSword = 0.15f;					//双手剑
  public float FreezeDurationHammer = 0.15f;							//锤子
  public float FreezeDurationBoomerang = 0.15f;							//回旋镖
  public float FreezeDurationFist = 0.03f;								//拳头
  public float FreezeDurationFoot = 0.05f;								//脚
  public float freezeDurationHeavyKick = 0.12f;							//脚

  /// <summary>
  /// 当前武器帧卡顿时间
  /// </summary>
  public float CurrentFreezeDuration(UnitHit target = null) {
    // This is the fallback for an unmatched category. It is also returned as is when anything in
    // the try throws, because the empty catch swallows every exception.
    float r = FreezeDuration;
    try {
      IWeapon weapon = this._uc.Weapons.CurWeapon ();
      float attackIndex = this._uc.GetUnitProperty ("PLAYER_ATTACK_INDEX");
      switch (weapon.CategoryName) {
      case "SingleHandSword":               // 单手剑
        // Only the third attack freezes. Index 3 gives FreezeDurationSingleSword, while index 1
        // gives 0, which the freeze methods treat as no freeze.
        r = Mathf.Approximately(attackIndex, 3) ? FreezeDurationSingleSword : 0;
        break;
      case "TwoHandSword":                  // 双手剑
        // This is an exact type test. A target whose UnitHit is a subclass gets 0, and a plain
        // UnitHit or a null target gets the two-handed duration.
        r = target && (target.GetType() != typeof(UnitHit)) ? 0 : FreezeDurationTwoHandedSword;
        break;
		
      case "Hammer":                        // 锤子
        r = this.FreezeDurationHammer;
        break;
      case "Boomerang":						//回旋镖
        r = this.FreezeDurationBoomerang;
        break;
      case "Foot":
        // Attack index 2 uses the heavy kick value, which is 0.12 instead of 0.05 with the default
        // fields.
        r = Mathf.Approximately(attackIndex, 2) ? this.freezeDurationHeavyKick : this.FreezeDurationFoot;
        break;
      case "Fist":
        r = this.FreezeDurationFist;        	// 拳头
        break;
      default:
        break;
      }
    } catch {
    }		
    return r;
  }

  public float GetStunDuration() {
    return this._uc.Weapons.CurWeapon().StunDuration;
  }

  [OnMessageAttribute("PLAYER_ROLL")]
  private void OnMsg(object w, object l) {
    _break = true;
  }
  [OnMessageAttribute("UnitAWillBeatUnitB")]
  private void OnMsg2(object w, object l) {
    if ((l as UnitController) == _uc) {
      _break = true;
    }
  }

  void Start() {
    _uc = GetComponentInParent<UnitController> ();
  }

  private bool IsValid() {
    return true;
  }

  /// <summary>
  /// Calculates the duration of the freeze frame according to the damage caused.
  /// </summary>
  /// <param name="damage">Damage.</param>
  public float CalcDurationByDamage(int damage) {
    // Damage 19 gives DurationDamage20, damage 20 to 39 gives DurationDamage40, and 40 or more
    // gives DurationDamageMax. Zero and negative damage fall in the first band.
    if (damage < 20) {
      return DurationDamage20;
    } else if (damage < 40) {
      return DurationDamage40;
    } else {
      return DurationDamageMax;
    }
  }

  /// <summary>
  /// 自身帧冻结
  /// </summary>
  public void FreezePlayer(float duration = 0.1f) {
    if (!IsValid() || Mathf.Approximately(duration, 0))
      return;
    // 仅处理最开始的帧冻结
    int atkIdx = Mathf.RoundToInt(_uc.GetUnitProperty("PLAYER_ATTACK_INDEX", -1));
    // A freeze starts only on a new, positive attack index, so several hits within one attack
    // freeze once. CoFreezePlayer resets _lastAttackIndex to -1 when it ends, so the same index
    // can freeze again later.
    if (atkIdx != _lastAttackIndex && atkIdx > 0) {
      _lastAttackIndex = atkIdx;
      _break = false;
      StartCoroutine(CoFreezePlayer(duration));
    }
  }

  /// <summary>
  /// 单位帧冻结对应武器的帧冻结时间.
  /// </summary>
  /// <param name="uc">单位.</param>
  public void FreezeUnit(UnitController uc)
  {
    // target may be null, and CurrentFreezeDuration accepts a null target.
    UnitHit target = uc.GetComponentInChildren<UnitHit> ();
    FreezeUnit (uc, this.CurrentFreezeDuration(target));
  }

  /// <summary>
  /// 单位帧冻结
  /// </summary>
  public void FreezeUnit(UnitController uc, float duration) {
    if (!IsValid() || Mathf.Approximately(duration, 0))
      return;
	
    // Stopping the earlier coroutine skips its own reset to speed 1. The unit's speed is restored
    // only when the new coroutine ends.
    UnfreezeUnit(uc);
    // Unity does not start coroutines on an inactive GameObject, hence the check.
    if (gameObject.activeInHierarchy)
      unitFreezeMap[uc] = StartCoroutine(CoFreezeUnit(uc, duration));
  }
	
  public void UnfreezeUnit(UnitController uc)
  {
    if (unitFreezeMap.ContainsKey (uc)) {
      Coroutine c = unitFreezeMap [uc];
      if (c != null) {
        StopCoroutine (c);
      }
      unitFreezeMap.Remove (uc);
    }
  }

  /// <summary>
  /// 整个游戏帧冻结
  /// </summary>
  public void FreezeGame(float duration, bool interpolate = false, bool force_unpause = false) {
    if (Mathf.Approximately(duration, 0))
      return;
    // A second call restarts the freeze with the new duration instead of stacking it. The stopped
    // routine never reaches its Unpause.
    if (gameFreezeRoutine != null)
      StopCoroutine(gameFreezeRoutine);
    gameFreezeRoutine = StartCoroutine(CoFreezeGame(duration, interpolate, force_unpause));
  }

  IEnumerator CoFreezeGame(float duration, bool interpolate, bool force_unpause = false) {
    TimeUtil.Pause(PauseLevel.Battle);
    
    // The wait is in real time, so the duration holds whatever the value of Time.timeScale.
    yield return new WaitForSecondsRealtime(duration);
		
    // If the player died during the freeze, the death sequence runs to completion before battle
    // time is unpaused.
    if (!_uc.Alive) {
      yield return _uc.StartCoroutine (CoPlayerDie ());
    }
    TimeUtil.Unpause(PauseLevel.Battle, interpolate, force_unpause);
  }

  IEnumerator CoPlayerDie() {
    UnitBehaviorTreeMsgCenter ushit = _uc.GetComponent<UnitBehaviorTreeMsgCenter> ();
    if (ushit) {
      ushit.EnableAIController (false);
    }
    _uc.ActionMgr.ActiveActionCategory.DoAction ("faildown", _uc.Orientation);
    // Time.timeScale rises by 0.01 per frame up to 0.3, which takes about 30 frames from 0. It
    // then rises by 0.05 per frame up to 1, about 14 more frames.
    while (Time.timeScale < 0.3f) {
      Time.timeScale += 0.01f;
      yield return null;
    }
    while (Time.timeScale < 1) {
      Time.timeScale += 0.05f;
      yield return null;
    }
  }

  IEnumerator CoFreezePlayer(float duration) {
    float timer = 0;
    // Inside the loop only a nonzero scale replaces the saved value, so the 0 forced below is
    // never saved as the scale to restore. The weapon is restored to the skeleton's saved scale,
    // not to its own.
    float lastTimeScale = Sa.timeScale;
    while (timer < duration) {
      // The timer uses scaled delta time, so it stalls while Time.timeScale is 0.
      timer += Time.deltaTime;
      if (Sa.timeScale != 0) {
        lastTimeScale = Sa.timeScale;
      }
      Sa.timeScale = 0;
      WeaponAnim.timeScale = 0;
      // _break ends the freeze early, but the restore after the loop still runs.
      if(_break) break;
      yield return null;
    }
    Sa.timeScale = lastTimeScale;
    WeaponAnim.timeScale = lastTimeScale;
    _lastAttackIndex = -1;
  }

  IEnumerator CoFreezeUnit(UnitController uc, float duration) {
    float timer = 0;
    if (uc == null || uc.ActionMgr == null)
      yield break;
    UnitActionGroupBase tmp = uc.ActionMgr.ActiveActionCategory as UnitActionGroupBase;
    if (tmp == null)
      yield break;
    while (timer < duration) {
      timer += Time.deltaTime;
      // The speed is reapplied every frame, so any change made elsewhere during the freeze is
      // overwritten.
      SetUnitAnimSpeed(tmp, 0);
      yield return null;
    }
    // The speed is restored to 1, not to the value it had before the freeze.
    SetUnitAnimSpeed(tmp, 1);
    unitFreezeMap.Remove(uc);
  }

  /// <summary>
  /// Applies one speed to the group, its main skeleton, its associated skeletons and each detached
  /// effect that carries a SkeletonAnimation. Destroyed effects and effects without Spine are
  /// skipped.
  /// </summary>
  private void SetUnitAnimSpeed(UnitActionGroupBase uag, float speed) {
    uag.TimeScale = speed;
    uag.SpineAnim.timeScale = speed;
    foreach (SkeletonAnimation sa in uag.ListSpineAnimAssociated) {
      sa.timeScale = speed;
    }
    if (uag.ListDetachedSpecialEffectInstantiated != null) {
      foreach (GameObject g in uag.ListDetachedSpecialEffectInstantiated) {
        if (g == null)
          continue;
        SkeletonAnimation sa = g.GetComponent<SkeletonAnimation>();
        if (sa == null)
          continue;
        sa.timeScale = speed;
      }
    }
  }
}
