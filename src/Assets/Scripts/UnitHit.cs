  /*
   * Resolves how a unit reacts to being hit. Trigger contacts from offence-layer colliders are
   * filtered by a per-collider invincibility window, ignored collision pairs and a tread check.
   * Each accepted hit goes either through an IDamageSource on the hitting object or through
   * default damage taken from the attacking UnitController. Changes in HP then drive the
   * behavior-tree hit signals, ice-buff handling, a white flash, hit effects and death handling.
   * Ongoing contact with a weaponless fire raiser deals timed damage ticks and sets a fire slow
   * property. Awake must run first, because it caches the parent UnitController that nearly every
   * path depends on and registers enemy units for the "IceMelt" sink message.
   */
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using System;
  using NorviLor;
  using BehaviorDesigner.Runtime;
  using SCBUtility;
  using PassiveSkill;
  using Mivador;
  using static SCBUtility.UnitUtility;

  namespace SeldaVan
  {
      /// <summary>
      /// 被擊打
      /// 
      /// 註：
      /// 必需包含在攻擊對象中. 如: player, enemy 
      /// HUD 則為獨立. 
      /// </summary>
      public class UnitHit : MonoBehaviour
      {
          /// <summary>
          /// When true, a contact from a running unit's tread collider passes the layer filter in
          /// OnTriggerEnter2DGameObject even though it is not on an offence layer.
          /// </summary>
          [SerializeField] bool DestroyOnTread = false;
          [SerializeField]
          string hitActionKey = "hit";

          /// <summary>
          /// Name of the bool behavior-tree variable that SetBTHitVariable and CoSetHitVariable set
          /// to signal a hit.
          /// </summary>
          [SerializeField]
          string hitVariableName = "hit";

          /// <summary>
          /// When false, OnTriggerEnter2D ignores every contact and skips recording it for
          /// invincibility; fire contacts in OnTriggerStay2D are not gated by it.
          /// </summary>
          [HideInInspector]
          public bool IsValid = true;

          /// <summary>
          /// Looked up in the parents during Awake; it stays null when no AkGameObj exists above
          /// this object.
          /// </summary>
          public AkGameObj Sound { get; private set; }

          /// <summary>
          /// Added to the unit's SfxPos when effects are placed in world space, or used as the
          /// local position of attached effects; Awake replaces it with (0, 0.4, 0) unless
          /// CustomOffset is set.
          /// </summary>
          [SerializeField]
          public Vector3 Offset;

          /// <summary>
          /// Owning unit found in the parents; when it is null, most handlers return early.
          /// </summary>
          protected UnitController _uc = null;
          /// <summary>
          /// The behavior tree's "hitcount" variable; SetBTHitVariable adds one per hit reaction
          /// and HitCountDecrease removes one every two seconds.
          /// </summary>
          protected SharedVariable _hc = null;

          public UnitController UnitCtrl
          {
              get { return _uc; }
          }

          /// <summary>
          /// Keeps the inspector value of Offset instead of the default that Awake assigns.
          /// </summary>
          public bool CustomOffset;

          /// <summary>
          /// When non-empty, this replaces the blood effect name and also disables the
          /// UnitHitSpecialEffect path in OnHitSpecialEffect.
          /// </summary>
          public string HitEffectName2;

          /// <summary>
          /// Suppresses only the fallback blood or ice effect; a UnitHitSpecialEffect can still
          /// play.
          /// </summary>
          public bool Bloodless;

          /// <summary>
          /// Per-collider cooldown used by Invincible; it defaults to ProtectDuration, and any
          /// value of zero or less disables the check.
          /// </summary>
          public virtual float InvincibleDuration { get => ProtectDuration; }

          public float ProtectDuration = -1;

          /// <summary>
          /// Wait before the first fire tick of a new contact; later ticks use the fire raiser's
          /// DamageInterval.
          /// </summary>
          protected virtual float FirstDamageDelay { get { return 0.1f; } }

          /// <summary>
          /// Frame of the most recent stay contact with a fire raiser; LateUpdate compares it with
          /// the current frame to apply the slow.
          /// </summary>
          int lastFireDamageFrame = 0;
          /// <summary>
          /// Time of the last fire tick, or of the contact start before the first tick; null means
          /// no fire contact is active.
          /// </summary>
          float? fireDamageBeginTime;
          float normalDamageDelay = 1;
          float damageDelay;
          /// <summary>
          /// Deals periodic fire damage while a weaponless unit carrying IFireRaiser overlaps this
          /// collider, at most one recorded fire contact per frame.
          /// </summary>
          protected virtual void OnTriggerStay2D(Collider2D other)
          {
              if (lastFireDamageFrame == Time.frameCount) { return; }
              if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnitOffence") && other.gameObject.layer != LayerMask.NameToLayer("EnemyUnitOffence")) { return; }

              // After a gap of more than 50 frames the contact counts as new. For example, last
              // frame 140 and current frame 200 gives 140 < 150, so the timer resets and the next
              // tick waits FirstDamageDelay again.
              if (lastFireDamageFrame < Time.frameCount - 50)
              {
                  fireDamageBeginTime = null;
              }

              // Base tick damage is 5, raised to the attacker's DefaultDamage when that is larger.
              var damage = 5;
              var ouc = other.GetComponentInParent<UnitController>();
              if (ouc && ouc.Weapons.CurWeapon() == null)
              {
                  var fire = ouc.GetComponent<IFireRaiser>();
                  if (fire != null)
                  {
                      damage = Mathf.Max(damage, ouc.DefaultDamage);
                      if (!fireDamageBeginTime.HasValue)
                      {
                          fireDamageBeginTime = Time.time;
                          damageDelay = FirstDamageDelay;
                          normalDamageDelay = fire.DamageInterval;
                      }
                      lastFireDamageFrame = Time.frameCount;
                  }
              }

              // A tick fires once the elapsed time reaches damageDelay. If contact starts at
              // t=2.0, the first tick comes at 2.1 or later; with DamageInterval 0.5, the next
              // comes at 2.6 or later.
              if (_uc && fireDamageBeginTime.HasValue && (Time.time - fireDamageBeginTime.Value >= damageDelay))
              {
                  damageDelay = normalDamageDelay;
                  fireDamageBeginTime = Time.time;
                  // A FireBlessing target is healed by 5 while below maximum HP, and it never
                  // takes the fire damage or the hit reactions.
                  if (_uc.GetUnitProperty("FireBlessing") > 0)
                  {
                      if (_uc.CurrentHP < _uc.HPMAX)
                      {
                          _uc.CurrentHP += 5;
                          Share<MessageCenter>.shared.SendMessage("FireBlessing");
                      }
                      return;
                  }

                  // The returned value is the HP actually removed after shields and factors, so a
                  // fully blocked tick skips the reactions below.
                  damage = DoDamage(damage);

                  if (damage > 0)
                  {
                      FlashWhite();
                      DoHitAction(damage);
                      OnHitSpecialEffect(other.gameObject);
                      var data = new UnitDamageParam() { Damage = damage, Buff = BuffMgr.BuffEnum.FIRE };
                      Share<MessageCenter>.shared.SendMessage("UnitABeatUnitB", data, _uc);
                  }
                  if (!_uc.Alive)
                  {
                      OnDead(ouc);
                  }
              }
          }

          /// <summary>
          /// FireSlowMovement is -0.5 only on frames where OnTriggerStay2D recorded a fire contact,
          /// and it returns to 0 otherwise.
          /// </summary>
          protected virtual void LateUpdate()
          {
              var fireSlow = lastFireDamageFrame == Time.frameCount;
              if (_uc)
              {
                  _uc.SetUnitProperty("FireSlowMovement", fireSlow ? -0.5f : 0f);
              }
          }
          
          /// <summary>
          /// The dictionary is created before the unit lookup, so Invincible works even without a
          /// unit. Without a unit, Awake returns before the IceMelt registration and before the
          /// hit-count coroutine starts.
          /// </summary>
          protected virtual void Awake()
          {
              Sound = this.GetComponentInParent<AkGameObj>();
              _damageTimeMap = new Dictionary<Collider2D, float>();
              if (!CustomOffset)
              {
                  Offset = new Vector3(0, 0.4f, 0);
              }
              
              _uc = GetComponentInParent<UnitController>();
              if(_uc == null)
              {
                  Debug.LogError("UnitHit: failed to get UC from parent", this);
                  return;
              }
              else
              {
                  // Only units with an enemy category listen for IceMelt; OnDead removes this
                  // registration.
                  if (_uc.EnemyType != UnitCategory.None)
                  {
                      Share<MessageCenter>.shared.Register("IceMelt", Sink);
                  }
              }
              var bt = _uc.GetComponent<BehaviorTree>();
              if (bt != null)
              {
                  _hc = bt.GetVariable("hitcount");
              }
              // The coroutine ends at once when the tree has no "hitcount" variable.
              StartCoroutine(HitCountDecrease());
          }

          /// <summary>
          /// IsValid and invincibility are checked only here, so direct callers of
          /// OnTriggerEnter2DGameObject bypass both. The short-circuit means a contact that arrives
          /// while the component is invalid never refreshes the collider's timestamp.
          /// </summary>
          protected void OnTriggerEnter2D(Collider2D other)
          {
              if (!IsValid || Invincible(other))
              {
                  return;
              }

              OnTriggerEnter2DGameObject(other.gameObject);
          }

          public virtual void OnTriggerEnter2DGameObject(GameObject otherGo)
          {
              if (_uc == null || !_uc.Alive || otherGo == null) { return; }

              // The offence-layer filter is skipped only for a qualifying tread contact when
              // DestroyOnTread is set.
              if (!DestroyOnTread || !(PlayerTread(otherGo)))
              {
                  if (otherGo.layer != LayerMask.NameToLayer("PlayerUnitOffence") && otherGo.layer != LayerMask.NameToLayer("EnemyUnitOffence"))
                  {
                      return;
                  }
              }

              // Pairs marked with Physics2D.IgnoreCollision are dropped; c1 is null if the other
              // object has no Collider2D.
              var col = GetComponent<Collider2D>();
              var c1 = otherGo.GetComponent<Collider2D>();
              if (col && Physics2D.GetIgnoreCollision(col, c1)) 
              {
                  return;
              }

              UnderAttack(otherGo);
          }

          /// <summary>
          /// Resolves the attacker through ReferenceUnitController and ignores attackers that have
          /// neither a weapon nor default damage. Reactions are driven by the HP difference, so a
          /// hit that leaves HP unchanged gets no flash or effect but still goes through the death
          /// check.
          /// </summary>
          public virtual void UnderAttack(GameObject otherGo)
          {
              if (gameObject.layer == LayerMask.NameToLayer("Ground")) { return; }

              if (_uc == null) { return; }

              var ouc = otherGo.GetComponentInParent<UnitController>();
              if (ouc != null && ouc.ReferenceUnitController != null) { 
                  ouc = ouc.ReferenceUnitController; 
              }

              if(ouc == null || (ouc.Weapons.CurWeapon() == null && ouc.DefaultDamage == 0)) { return; }

              int oldHp = _uc.CurrentHP;
              OnHit(otherGo);
              int newHp = _uc.CurrentHP;

              if (oldHp != newHp)
              {
                  DoHitAction(oldHp - newHp);
                  FlashWhite();
                  OnHitSpecialEffect(otherGo);
              }

              if (!_uc.Alive)
              {
                  OnDead(ouc);
              }
          }

          /// <summary>
          /// Clears the last-hit state that OnHitSpecialEffect reads afterwards; an IDamageSource
          /// on the hitting object takes priority over default damage.
          /// </summary>
          protected virtual void OnHit(GameObject otherGo)
          {
              _lastDamageSource = null;
              _lastHasIceEffect = false;
              var ouc = otherGo.GetComponentInParent<UnitController>();
              if (ouc != null && ouc.ReferenceUnitController != null) { ouc = ouc.ReferenceUnitController; }
              var source = otherGo.GetComponent<IDamageSource>();
              if (source != null)
              {
                  OnHitByDamageSource(source, otherGo, ouc);
              }
              else
              {
                  OnHitByDefault(otherGo, ouc);
              }
          }
          /// <summary>
          /// Uses a UnitHitSpecialEffect from the hitting object or from the attacker's current
          /// weapon, but only when the hit carried no ice and HitEffectName2 is empty; otherwise a
          /// blood or ice prefab is loaded from Resources.
          /// </summary>
          protected virtual void OnHitSpecialEffect(GameObject damageSourceGo)
          {
              var effect = damageSourceGo.GetComponentInChildren<UnitHitSpecialEffect>();
              var ouc = damageSourceGo.GetComponentInParent<UnitController>();
              if (effect == null &&
                  ouc != null &&
                  ouc.Weapons != null &&
                  ouc.Weapons.CurWeapon() != null &&
                  ouc.Weapons.CurWeapon().WeaponGameObject)
              {
                  effect = ouc.Weapons.CurWeapon().WeaponGameObject.GetComponent<UnitHitSpecialEffect>();
              }

              if (effect != null && !_lastHasIceEffect && string.IsNullOrEmpty(HitEffectName2))
              {
                  // A true result means the effect spawned itself; otherwise the prefab returned
                  // by SpecialEffect is instantiated, and SpecialEffect is called a second time
                  // for that.
                  if (effect.CreateSpecialEffect(ouc, _uc, this)) { return; }

                  if (effect.SpecialEffect(ouc, _uc, this) == null) { return; }

                  var fx = Instantiate(effect.SpecialEffect(ouc, _uc, this));
                  // Attached effects follow this object at Offset; the others are placed once at
                  // the unit's SfxPos plus Offset.
                  if (effect.EffectAttachTarget)
                  {
                      fx.transform.SetParent(transform);
                      fx.transform.localPosition = Offset;
                  }
                  else
                  {
                      fx.transform.position = _uc.SfxPos + Offset;
                  }
              }
              else
              {
                  // Without an attacker, or when Bloodless is set, no fallback effect is shown.
                  if (ouc == null || Bloodless) { return; }

                  // "BloodFirstTime" is used when the hit killed the target; HitEffectName2
                  // overrides both names, and an ice hit overrides all of them with att_byice.
                  var name = "Blood";
                  if (_uc != null && _uc.Alive == false) { name = "BloodFirstTime"; }

                  if (!string.IsNullOrEmpty(HitEffectName2))
                  {
                      name = HitEffectName2;
                  }

                  GameObject effectPrefab;
                  if (_lastHasIceEffect)
                  {
                      var prefab = Resources.Load("VisualEffect/att_byice") as GameObject;
                      effectPrefab = Instantiate(prefab);
                  }
                  else
                  {
                      var prefab = Resources.Load("VisualEffect/" + name) as GameObject;
                      effectPrefab = Instantiate(prefab);
                  }

                  // From here on the attacker is the referenced controller, so the rotation below
                  // points away from that unit.
                  ouc = ouc.ReferenceUnitController == null ? ouc : ouc.ReferenceUnitController;

                  effectPrefab.transform.position = _uc.SfxPos + Offset;
                  var sa = effectPrefab.GetComponent<SpaceArrangement>();
                  if (sa != null)
                  {
                      sa.Owner = _uc.gameObject;
                      sa.UpdateEveryFrame = true;
                      sa.UpdateSortingOrder = true;
                  }

                  var tr = effectPrefab.GetComponent<TranslateZOffset>();
                  if (tr != null)
                  {
                      // With the default Offset of 0.4 this gives an OffsetY of -0.42.
                      tr.OffsetY = -Offset.y - 0.02f;
                  }

                  // The effect is doubled in size when the attacker's CriticalAttack property,
                  // rounded, equals the current frame number.
                  if (ouc != null && Mathf.RoundToInt(ouc.GetUnitProperty("CriticalAttack")) == Time.frameCount)
                  {
                      effectPrefab.transform.localScale = Vector3.one * 2;
                  }
                  // Z rotation is the 0–360 angle from +x to the direction from attacker to
                  // target; an attacker directly to the left of the target gives direction (1,0)
                  // and an angle of 0.
                  effectPrefab.transform.localEulerAngles = new Vector3(0, 0, MathUtility.AngleBetween(Vector2.right, ((Vector2)(_uc.transform.position - ouc.transform.position)).normalized, MathUtility.AngleSignFlag.Angle360));
              }
          }

          /// <summary>
          /// Skips destructible or neutral units and attackers without a current weapon; only bow
          /// and sword categories spawn DeadBlood, and its behavior tree receives the angle.
          /// </summary>
          protected virtual void OnDeadSpecialEffect(UnitController damageUC)
          {
              if (_uc.gameObject.layer == LayerMask.NameToLayer("Destructible") ||
                  _uc.SpecialProperties.Contains("neutral"))
              {
                  return;
              }

              if (damageUC == null || damageUC.Weapons == null) { return; }

              var dw = damageUC.Weapons.CurWeapon();
              if (dw == null) { return; }

              var bloodEffectName = "DeadBlood";
              // The angle is signed from Vector2.left to the attacker's facing direction, so a
              // facing of (1,0) gives 180. A zero direction falls back to a random whole number
              // from 0 to 359.
              var src = Oritation2Direction(damageUC.Orientation);
              float degree;
              if (src != Vector2.zero)
              {
                  degree = Vector2.SignedAngle(Vector2.left, src);
              }
              else
              {
                  degree = UnityEngine.Random.Range(0, 360);
              }
              switch (dw.CategoryName)
              {
                  case "Bow":
                  case "TwoHandSword":
                  case "SingleHandSword":
                      var prefab = Resources.Load<GameObject>("VisualEffect/" + bloodEffectName);
                      if (prefab)
                      {
                          var fx = Instantiate(prefab);
                          fx.transform.position = transform.position;
                          var bt = fx.GetComponent<BehaviorTree>();
                          if (bt)
                          {
                              bt.SetVariableValue("degree", degree);
                          }
                      }
                      break;
                  default:
                      break;
              }
          }

          /// <summary>
          /// Returns true when either the hit variable or the hit counter exists. An already-true
          /// hit variable is pulsed false and then true, so the tree sees a new hit. A value that
          /// cannot be cast to bool is swallowed, and the variable is then set to true.
          /// </summary>
          protected virtual bool SetBTHitVariable(BehaviorTree bt, int hpDelta)
          {
              if (!bt)
              {
                  return false;
              }
              bool result = false;

              var v = bt.GetVariable(hitVariableName);
              if (v != null)
              {
                  try
                  {
                      if ((bool)v.GetValue())
                      {
                          // The pulse runs on the shared CoroutineUtil instead of on this
                          // MonoBehaviour.
                          Singleton<CoroutineUtil>.shared.StartCoroutine(CoSetHitVariable(bt));
                          result = true;
                      }
                  }
                  catch { }

                  if (!result)
                  {
                      v.SetValue(true);
                  }

                  result = true;
              }

              if (_hc != null)
              {
                  var hc = (int)_hc.GetValue();
                  _hc.SetValue(hc + 1);
                  result = true;
              }

              return result;
          }

          /// <summary>
          /// Sets brightness to 9 and resets it to 1 after 0.16 s. It prefers the unit's SpineAnim
          /// and otherwise uses a SkeletonRenderer found in the parents.
          /// </summary>
          public virtual void FlashWhite()
          {
              var c = 9.0f;
              if (_uc != null && _uc.ActionMgr != null && _uc.ActionMgr.SpineAnim != null)
              {
                  _uc.ActionMgr.SpineAnim.SetBrightness(c);
                  Singleton<CoroutineUtil>.shared.StartCoroutine(CoResetColor(_uc));
              }
              else
              {
                  var renderer = this.GetComponentInParent<Spine.Unity.SkeletonRenderer>();
                  if (renderer)
                  {
                      renderer.SetBrightness(9);
                      Singleton<CoroutineUtil>.shared.StartCoroutine(CoResetColor(renderer));
                  }
              }
          }

          #region Damage invincible
          /// <summary>
          /// Maps each hitting collider to the Time.time of its last accepted hit.
          /// </summary>
          Dictionary<Collider2D, float> _damageTimeMap;
          /// <summary>
          /// With a duration of 0.5, a hit at t=1.0 is accepted and a hit at 1.3 is rejected
          /// without being recorded, so the window still counts from 1.0 and a hit at 1.6 is
          /// accepted again.
          /// </summary>
          private bool Invincible(Collider2D other)
          {
              if (InvincibleDuration <= 0)
              {
                  return false;
              }

              // Expired entries are pruned only once the map holds more than 20 colliders.
              if (_damageTimeMap.Count > 20)
              {
                  var list = new List<Collider2D>();
                  foreach (var item in _damageTimeMap)
                  {
                      if (item.Key != null)
                      {
                          if (Time.time - item.Value >= InvincibleDuration)
                          {
                              list.Add(item.Key);
                          }
                      }
                  }

                  foreach (var item in list)
                  {
                      _damageTimeMap.Remove(item);
                  }
              }

              if (_damageTimeMap.ContainsKey(other))
              {
                  var recordTime = _damageTimeMap[other];
                  if (Time.time - recordTime < InvincibleDuration)
                  {
                      return true;// invincible
                  }
              }

              _damageTimeMap[other] = Time.time;
              return false;
          }

          #endregion

          /// <summary>
          /// Layer 0 marks a unit that is already sinking, so a repeat call returns 0 without
          /// posting Drown or starting a second kill. The return value is the sorting order used
          /// for the sink effect.
          /// </summary>
          public int KillBySink()
          {
              if (_uc.gameObject.layer == 0)
              {
                  return 0;
              }

              _uc.gameObject.layer = 0;
              var msgCenter = _uc.GetComponent<UnitBehaviorTreeMsgCenter>();
              if (msgCenter)
              {
                  msgCenter.PostAIMessage("Drown", null);
              }

              StartCoroutine(CoKill());
              return HideSkeletonRenderer(_uc);
          }

          /// <summary>
          /// Removes 100 HP per frame until HP drops to zero or below; 250 HP takes three frames
          /// (150, 50, -50).
          /// </summary>
          IEnumerator CoKill()
          {
              while (_uc.CurrentHP > 0)
              {
                  _uc.CurrentHP -= 100;
                  yield return null;
              }
          }

          /// <summary>
          /// IceMelt handler whose first argument is expected to be a Collider2D array of water
          /// areas. The destroyed-object check covers a component that is still registered.
          /// </summary>
          void Sink(object w, object l)
          {
              if (!this) {
                return;
              }
              var waters = w as Collider2D[];
              if(waters == null)
              {
                  return;
              }
              StartCoroutine(CoSink(waters));
          }

          /// <summary>
          /// Only the first water area whose bounds contain this position triggers the sink, and
          /// the Sink effect is drawn at the unit's former sorting order.
          /// </summary>
          IEnumerator CoSink(Collider2D[] waters)
          {
              // wait some time to avoid bullets hit others
              yield return new WaitForSeconds(0.4f);
              foreach (var w in waters)
              {
                  if(w.bounds.Contains(transform.position))
                  {
                      var sortOrder = KillBySink();
                      var prefab = Resources.Load<Renderer>("VisualEffect/Sink");
                      if(prefab)
                      {
                          var render = Instantiate(prefab, _uc.transform);
                          render.transform.localPosition = Vector3.zero;
                          render.sortingOrder = sortOrder;
                      }
                      break;
                  }
              }

          }

          /// <summary>
          /// Disables all Spine skeleton renderers and sprite renderers under the unit. It returns
          /// the first non-zero sorting order among the skeletons, or 0 if there is none.
          /// </summary>
          public static int HideSkeletonRenderer(UnityEngine.Component unit)
          {
              int result = 0;
              foreach (var skeleton in unit.GetComponentsInChildren<Spine.Unity.SkeletonRenderer>())
              {
                  var render = skeleton.GetComponent<Renderer>();
                  if (result == 0)
                  {
                      result = render.sortingOrder;
                  }
                  render.enabled = false;
                  skeleton.ForceInvisibleUpdate();
              }

              foreach (var sprite in unit.GetComponentsInChildren<SpriteRenderer>())
              {
                  sprite.enabled = false;
              }

              return result;
          }

          #region OnHit
          /// <summary>
          /// Weapon of the attacker behind the last damage-source hit; OnHit resets it before every
          /// hit.
          /// </summary>
          protected IWeapon _lastDamageSource;
          /// <summary>
          /// Whether the target already had an ICE buff when a damage-source hit arrived; it
          /// switches the hit effect to the ice variant.
          /// </summary>
          protected bool _lastHasIceEffect;
          /// <summary>
          /// Ice duration carried by the latest hit; DoHitAction uses it to extend an existing ICE
          /// buff instead of removing it.
          /// </summary>
          protected float _increaseIceDuration;
          /// <summary>
          /// The ice state is sampled before OnHitTarget applies damage. On a kill, a frozen target
          /// is not knocked back, and the murderer's name and last action are recorded.
          /// </summary>
          void OnHitByDamageSource(IDamageSource source, GameObject otherGo, UnitController ouc)
          {
              var hasIceEffect = false;
              if (_uc.TheBuffMgr != null)
              {
                  _lastHasIceEffect = hasIceEffect = _uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) > 0;
              }

              _increaseIceDuration = 0;

              _lastDamageSource = ouc.Weapons.CurWeapon();
              source.OnHitTarget(_uc, otherGo);

              if (!_uc.Alive)
              {
                  if (!hasIceEffect)
                  {
                      KnockBack(otherGo, true);
                  }
                  if (ouc != null)
                  {
                      if (ouc.ActionMgr != null && ouc.ActionMgr.ActiveActionCategory != null)
                      {
                          _uc.MurdererAction = ouc.ActionMgr.ActiveActionCategory.LastAction;
                      }
                      _uc.MurdererName = ouc.gameObject.name;
                  }
              }
          }

          /// <summary>
          /// Announces the hit before damage is applied. AFTER_DO_DAMAGE is sent for every hit,
          /// even one that deals 0. A surviving target gets UnitABeatUnitB unless the hitting
          /// object carries ExtraDamageNotify, and a killed one gets knockback and UnitAKillUnitB.
          /// </summary>
          void OnHitByDefault(GameObject otherGo, UnitController ouc)
          {
              Share<MessageCenter>.shared.SendMessage("UnitAWillBeatUnitB", ouc, _uc);

              int damage = 0;
              var oldHp = _uc.CurrentHP;
              bool extra = false;
              string weaponType = null;
              var fire = ouc.GetComponent<IFireRaiser>();
              var explode = ouc.GetComponent<IExplode>();
              var aoe = ouc.GetComponent<AOEDamage>();
              var ice = ouc.GetComponentInChildren<BuffIceBullet>();
              var throwable = ouc.GetComponentInParent<IThrowItem>();

              _increaseIceDuration = ice ? ice.IceDuration : 0;

              bool intermittentFire = false;
              // Only a pure fire attacker, with no explode or AOE component, can count as
              // intermittent. Its damage here is 0, because OnTriggerStay2D deals the ticks.
              if (fire != null && explode == null && aoe == null)
              {
                  intermittentFire = fire.Intermittent || _uc.GetUnitProperty("FireBlessing") > 0;
              }

              if (!intermittentFire)
              {
                  damage = CalcDefaultDamage(ouc, fire, explode, throwable, out extra);
              }

              if (ouc.Weapons.CurWeapon() != null)
              {
                  weaponType = ouc.Weapons.CurWeapon().CategoryName;
              }


              var data = new UnitDamageParam()
              {
                  Source = ouc,
                  Extra = extra,
                  Damage = damage,
                  HpBeforeDamage = oldHp,
                  WeaponType = weaponType
              };

              Share<MessageCenter>.shared.SendMessage("AFTER_DO_DAMAGE", data, _uc);


              if (_uc.Alive)
              {
                  if (!otherGo.GetComponent<ExtraDamageNotify>())
                  {
                      Share<MessageCenter>.shared.SendMessage("UnitABeatUnitB", data, _uc);
                  }
              }
              else
              {
                  KnockBackUnit.KnockBack(ouc.gameObject, _uc, 0.5f, 0.1f, true);
                  Share<MessageCenter>.shared.SendMessage("UnitAKillUnitB", data, _uc);

                  if (ouc != null)
                  {
                      if (ouc.ActionMgr != null && ouc.ActionMgr.ActiveActionCategory != null)
                      {
                          _uc.MurdererAction = ouc.ActionMgr.ActiveActionCategory.LastAction;
                      }
                      _uc.MurdererName = ouc.gameObject.name;
                  }
              }
          }

          /// <summary>
          /// Knockback is 0.2 for explosions; the fire raiser's distance replaces it, and a
          /// power-throw stun replaces both with 0.5. DefaultDamage 10 plus PowerThrowDamage 4
          /// sends 14 into DoDamage and sets extra to true.
          /// </summary>
          int CalcDefaultDamage(UnitController ouc, IFireRaiser fire, IExplode explode, IThrowItem throwable, out bool extra)
          {
              extra = false;
              float knock = 0;
              if (explode != null)
              {
                  knock = 0.2f;
              }

              if (fire != null && fire.KnockBack)
              {
                  knock = fire.KnockBackDistance;
              }

              int damage = ouc.DefaultDamage;

              if (throwable != null && throwable.Thrower)
              {
                  var thrower = throwable.Thrower;
                  var extraDamage = thrower.Weapons.PowerThrowDamage();
                  if (extraDamage > 0)
                  {
                      extra = true;
                      damage += extraDamage;
                  }

                  var stun = thrower.Weapons.PowerThrowStun();
                  if (stun > 0)
                  {
                      knock = 0.5f;

                      var buffHandler = new BuffStunSpecial_Handler()
                      {
                          MaxBuffCount = 1,
                          Duration = stun,
                          BuffType = BuffMgr.BuffEnum.STUN
                      };
                      // The stun buff is added before damage is applied, so it lands even when
                      // shields absorb all of the damage.
                      _uc.TheBuffMgr.AddBuff(buffHandler);
                  }
              }

              damage = DoDamage(damage);

              // Knockback happens only when damage actually got through DoDamage.
              if (damage > 0 && knock > 0)
              {
                  KnockBackUnit.KnockBack(ouc.gameObject, _uc, knock, 0.1f, true);
              }
              return damage;
          }
          #endregion

          /// <summary>
          /// True when the other object is on the UnitTread layer and its unit's current action
          /// name starts with "run".
          /// </summary>
          bool PlayerTread(GameObject otherGo)
          {
              var ouc = otherGo.GetComponentInParent<UnitController>();
              return otherGo.layer == LayerMask.NameToLayer("UnitTread") && ouc &&
                  ouc.ActionMgr.ActiveActionCategory.CurAction.StartsWith("run", StringComparison.InvariantCulture);
          }

          /// <summary>
          /// Two null yields keep the variable false across frames before it is set back to true.
          /// </summary>
          IEnumerator CoSetHitVariable(BehaviorTree bt)
          {
              bt.SetVariableValue(hitVariableName, false);

              yield return null;

              yield return null;
              bt.SetVariableValue(hitVariableName, true);
          }

          /// <summary>
          /// Waits for the delay, then resets brightness on this component's unit; it does nothing
          /// if the unit or its SpineAnim is gone by then.
          /// </summary>
          protected IEnumerator CoResetColor(UnitController uc, float delay = 0.16f)
          {
              yield return new WaitForSeconds(delay);
              if (uc == null || uc.gameObject == null || _uc == null || _uc.ActionMgr == null || _uc.ActionMgr.SpineAnim == null)
              {
                  yield break;
              }

              _uc.ActionMgr.SpineAnim.SetBrightness(1);
          }


          IEnumerator CoResetColor(Spine.Unity.SkeletonRenderer renderer, float delay = 0.16f)
          {
              yield return new WaitForSeconds(delay);
              renderer.SetBrightness(1);
          }

          void KnockBack(GameObject unit, bool death)
          {
              KnockBackUnit.KnockBack(unit, _uc, 0.5f, 0.1f, false);
          }

          #region 通用
          /// <summary>
          /// Spawns the prefab at the given position, keeps the prefab's x and y rotation, and
          /// turns z toward the other object. The instance is destroyed after 3 s.
          /// </summary>
          public static GameObject CreateFx(GameObject prefab, Vector3 position, GameObject other)
          {
              var fx = Instantiate(prefab);
              fx.transform.position = position;
              var eular = prefab.transform.eulerAngles;
              var dis = other.transform.position - position;
              eular.z = MathUtility.AngleBetween(Vector2.right, ((Vector2)(dis)).normalized, MathUtility.AngleSignFlag.Angle360);
              fx.transform.localEulerAngles = eular;

              Destroy(fx, 3);
              return fx;
          }
          #endregion

          /// <summary>
          /// Decreases hitcount by one every 2 s without going below 0, so a count of 3 reaches 0
          /// after 6 s.
          /// </summary>
          IEnumerator HitCountDecrease()
          {
              if (_hc == null)
              {
                  yield break;
              }

              while (true)
              {
                  yield return new WaitForSeconds(2);
                  int hc = Math.Max(0, (int)_hc.GetValue() - 1);
                  _hc.SetValue(hc);

              }
          }

          /// <summary>
          /// Any hit breaks an existing ICE buff, unless the current _increaseIceDuration is
          /// positive. In that case the buff's duration is raised to at least that value and
          /// restarted.
          /// </summary>
          private void DoHitAction(int deltaHp)
          {
              var bt = _uc.GetComponent<BehaviorTree>();
              if (!SetBTHitVariable(bt, deltaHp))
              {
                  if (_uc.ActionMgr != null)
                  {
                      var category = _uc.ActionMgr.ActiveActionCategory;
                  }
              }

              IBuff buff;
              if (_uc.TheBuffMgr != null && _uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE, out buff) > 0)
              {
                  if (_increaseIceDuration > 0)
                  {
                      if (buff is BuffProperties prop)
                      {
                          prop.Duration = Math.Max(prop.Duration, _increaseIceDuration);
                          prop.StartBuff();
                          return;
                      }
                  }

                  _uc.TheBuffMgr.RemoveBuff(BuffMgr.BuffEnum.ICE);
              }
          }

          /// <summary>
          /// Multiplies the value from the shield's Block by damageDecreaseFactor and by (1 +
          /// IncreaseAllInjure), then rounds. For example, 10 × 0.8 × 1.25 = 10. HP is reduced only
          /// for a positive result, but the result is returned either way.
          /// </summary>
          int DoDamage(int damage)
          {
              var result = Mathf.RoundToInt(_uc.TheShieldMgr.Block(damage) * _uc.damageDecreaseFactor * (1 + _uc.GetUnitProperty("IncreaseAllInjure")));
              if (result > 0)
              {
                  _uc.CurrentHP -= result;
              }
              return result;
          }

          /// <summary>
          /// Items drop only when the attacker is known. For the Destructible layer, the A* graphs
          /// are updated over the old collider bounds. The IceMelt handler is unregistered last.
          /// </summary>
          private void OnDead(UnitController attacker)
          {
              var dropItemAgent = GetComponentInParent<IItemDrop>();

              if (dropItemAgent != null && attacker != null)
              {
                  dropItemAgent.DropItem(_uc, attacker);
              }

              // Without a collider the bounds stay null, so the graph update is skipped.
              var bounds = new Bounds?();

              // update path finder
              var collider = GetComponent<Collider2D>();
              if(collider != null)
              {
                  bounds = collider.bounds;
                  collider.enabled = false;
                  var rb = collider.GetComponentInParent<Rigidbody2D>();
                  // disable rigidbody to avoid WhitenoxStoneMonster Dead
                  if (rb) rb.simulated = false;
              }

              if (gameObject.layer == LayerMask.NameToLayer("Destructible") && AstarPath.active && bounds.HasValue)
              {
                  AstarPath.active.UpdateGraphs(bounds.Value);
              }

              OnDeadSpecialEffect(attacker);

              Share<MessageCenter>.shared.UnRegister("IceMelt", Sink);
          }

          /// <summary>
          /// Direct damage path for other code that bypasses triggers and invincibility. It shows
          /// the extra-damage effect instead of a flash and reports either extra or cleave damage.
          /// A given buff is applied even when no HP was removed.
          /// </summary>
          public void DealDamage(int damage, UnitController attacker, IBuff buff = null, bool isExtraDamage = true, GameObject hitFx = null)
          {
              var nd = DoDamage(damage);

              if (nd > 0)
              {
                  this.DoHitAction(nd);
                  ShowExtraDamageEffect(hitFx);

                  var record = new DamageRecord()
                  {
                      Value = nd,
                      Heavy = true,
                      Buff = (BuffMgr.BuffEnum)(buff?.BuffType ?? BuffMgr.BuffEnum.OTHER)
                  };
                  if (isExtraDamage)
                  {
                      Share<MessageCenter>.shared.SendMessage("DEAL_EXTRA_DAMAGE", _uc, record);
                  }
                  else
                  {
                      Share<MessageCenter>.shared.SendMessage("DEAL_CLEAVE_DAMAGE", _uc, record);
                  }
              }

              if (buff != null)
              {
                  WeaponBase.ApplyBuffOnTarget(buff, _uc, tmp => tmp.CalDamage(attacker, _uc), attacker?.Weapons.CurWeaponIndex == 2);
              }

              if (!_uc.Alive)
              {
                  this.OnDead(attacker);
              }
          }

          /// <summary>
          /// Falls back to the effect_critical_att resource, mirrors it around the Y axis when the
          /// unit's orientation includes LEFT, and destroys it after 3 s.
          /// </summary>
          void ShowExtraDamageEffect(GameObject prefab)
          {
              var effect = prefab;
              if (effect == null)
              {
                  effect = Resources.Load<GameObject>("effect_critical_att");
              }

              var fx = Instantiate(effect);
              fx.transform.position = this.transform.position;
              if ((_uc.Orientation & UnitOrientation.LEFT) != 0)
              {
                  fx.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);                             
              }
              Destroy(fx, 3);
          }
      }
  }
