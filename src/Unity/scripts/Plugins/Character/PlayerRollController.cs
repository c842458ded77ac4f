/*
 * Keeps the player's roll charges as a fractional count clamped to 0..RollMax. Update regenerates
 * the count each frame, and Decrease spends one roll's cost while clearing pending attack input
 * and showing an effect. When the StamToHp property is set, the base regeneration goes to HP
 * instead, at ten times the rate. RecordCurrentPosition snaps the saved position to the nearest
 * pathfinding node when a graph is active. Disabling the component sends EndRoll.
 */
using UnityEngine;
using SeldaVan;
using Rewired;
using SCBInput;
using Mivador;
using UnityEngine.Serialization;
using SCBUtility;

public class PlayerRollController : MonoBehaviour {
  public const float StamRec2HpRecMultiplier = 10;
  public const float HpRec2StamRecMultiplier = 0.1f;

  public static bool Disabled { get; set; }

  public float RollCost = 1;
  public int RollMax = 2;
  [Tooltip("多少秒能够恢复一次翻滚")]
  public float RollRecoveryTime = 3;
		
  public GameObject prefab;
	
  public float RecoveryMultiplier {
    get {
      if (_UC == null) {
        return 1;
      }
      // An IncreaseRollIncSpeed value of 0.5 gives a multiplier of 1.5, which makes regeneration
      // 50% faster.
      return 1 + this._UC.GetUnitProperty ("IncreaseRollIncSpeed");
    }
  }

  public float OriginRecoveryTime;
  public float ExtraRecoveryPerSecond;
	
  public float CurRollCount {
    get { 
      return curRollCount; 
    }
    set {
      curRollCount = Mathf.Clamp(value, 0, RollMax);
    }
  }

  public Vector3 LastRollPosition { get; private set; }

  public void RecordCurrentPosition() {
    Vector3 position = transform.position;
    if (AstarPath.active) {
      position = AstarPath.active.GetNearest(position).position;
    }
    LastRollPosition = position;
  }

  private UnitController _UC;
  private MivadorValueChangedNotifyFloat curRollCountNotifier = new MivadorValueChangedNotifyFloat();
  private float curRollCount;

  void Awake() {
    curRollCount = RollMax;
    curRollCountNotifier.OnValueChanged += delegate(float oldValue, float newValue) {

    };
    _UC = GetComponentInParent<UnitController>();
    OriginRecoveryTime = RollRecoveryTime;
  }
	
  float hp_rec_delta = 0;

  void Update() {
    var replaceStamRec = this._UC.GetUnitProperty ("StamToHp") > Mathf.Epsilon;
    float deltaStamina;
    if (replaceStamRec && this._UC.CurrentHP < this._UC.HPMAX) {
      // With RollRecoveryTime 3 and a multiplier of 1 this is 1/3 × 10, about 3.33 HP per second.
      // Fractions collect in hp_rec_delta, and only whole points are added.
      float deltaHp = 1f / RollRecoveryTime * RecoveryMultiplier * StamRec2HpRecMultiplier;
      this.hp_rec_delta += deltaHp * Time.deltaTime;
      int nearestHpRec = Mathf.FloorToInt (this.hp_rec_delta);
      if (nearestHpRec > 0) {
        this._UC.CurrentHP += nearestHpRec;
        this.hp_rec_delta -= nearestHpRec;
      }
    }
    if (replaceStamRec) {
      deltaStamina = ExtraRecoveryPerSecond;
    } else {
      deltaStamina = 1f / RollRecoveryTime * RecoveryMultiplier + ExtraRecoveryPerSecond;
    }
    deltaStamina += this._UC.GetUnitProperty ("IncreaseStamina");
    // A positive rate stops adding at RollMax or while the active action disables recovery. A
    // negative total still drains the count even then.
    if (deltaStamina > 0) {
      if (CurRollCount >= RollMax || _UC.ActionMgr.ActiveActionCategory.DisableRollRecovery)
        return;
    }
    CurRollCount += deltaStamina * Time.deltaTime;
    curRollCountNotifier.Value = CurRollCount;
  }

  void OnDisable() {
    Share<MessageCenter>.shared.SendMessage("EndRoll", _UC.UnitInstanceID);
  }

  void ShowFx() {
    if (prefab) {
      GameObject fx = Instantiate(prefab);
      fx.transform.position = transform.position;
      Vector2 direction = UnitUtility.Oritation2Direction(_UC.Orientation);
      fx.transform.rotation = Quaternion.FromToRotation(Vector2.up, -direction);
      Destroy(fx, 5);
    }
  }

  public void Decrease(bool showFx = true, float modifier = 1) {
    // Clearing every Atk state discards any attack press made before the roll.
    Singleton<InputMgr>.shared.ClearButton("Atk");
    Singleton<InputMgr>.shared.ClearButtonHold("Atk");
    Singleton<InputMgr>.shared.ClearButtonDown("Atk");
    _UC.Items.ConsumeBtnCancel();
    _UC.ActionMgr.ActiveActionCategory.ResetAccumulation();
    if (showFx) {
      ShowFx();
    }
    float rollCost = this._UC.GetUnitProperty ("HpMaxLock") > 0 ? 0 : RollCost;
    // Writes the field directly, so the count is floored at 0 but not capped. An HpMaxLock above 0
    // makes the roll free, and modifier scales the cost; for example, 0.5 halves it.
    curRollCount = Mathf.Max(0, curRollCount - rollCost * modifier);
  }
}
