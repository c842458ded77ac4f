/*
 * Handles the clash when an enemy attack meets the player's duel collider. CanTriggerDuelSystem
 * decides whether a hit counts, and TriggerDuel runs CoDuel. CoDuel enables the collider, flags
 * the unit, messages UI and camera and shows the effect for DuelDuration in real time, then undoes
 * those steps. TriggerFightBack runs the pursue action for PursueDuration with an optional
 * base-damage boost and then calls back. The static switches are shared by every instance.
 */
using System;
using System.Collections;
using Mivador;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 对招系统: 玩家蓄力/出招时与敌人的攻击相撞, 双方停顿, 之后可追击 (反击)
    /// 挂在玩家子物体上, 其 Collider2D 在对招期间开启以吸收敌人的攻击
    /// </summary>
    public class PlayerDuelSystem : MonoBehaviour
    {
        [Flags]
        public enum DuelType
        {
            Weapon = 1,
        }

        /// <summary>
        /// 1008 弹反
        /// </summary>
        public static DuelType DuelEnabled { get; set; }

        /// <summary>
        /// 1006 蓄力击弹反
        /// </summary>
        public static bool ChargeDuelEnabled { get; set; }

        /// <summary>
        /// 对招后可以追击
        /// </summary>
        public static bool FightbackEnabled { get; set; }

        /// <summary>
        /// 1014 追击造成额外伤害 (倍数在 min/max 间随机)
        /// </summary>
        public static bool FightbackExtraDamage { get; set; }
        public static int FightbackMinDamage { get; set; }
        public static int FightbackMaxDamage { get; set; }

        [Header("对招特效")]
        public GameObject EffectObject;

        [Header("对招持续时间")]
        public float DuelDuration = 0.5f;

        [Header("追击持续时间")]
        public float PursueDuration = 0.8f;

        /// <summary>
        /// 追击时的伤害加成 (小数)
        /// </summary>
        public float DuelDamagePercent { get; set; }

        private UnitController _uc;
        private Collider2D _collider;
        private float _disabledUntil;

        private void Awake()
        {
            _uc = GetComponentInParent<UnitController>();
            _collider = GetComponent<Collider2D>();
            if (_collider)
            {
                // The collider stays off outside a duel, and only CoDuel turns it on.
                _collider.enabled = false;
            }
        }

        private static bool Unlocked
        {
            // True when the Weapon duel flag or the charge duel switch is set.
            get { return (DuelEnabled & DuelType.Weapon) != 0 || ChargeDuelEnabled; }
        }

        /// <summary>
        /// other 为敌人的攻击碰撞体; 对招已在进行中时也返回 true (攻击被吸收)
        /// </summary>
        public bool CanTriggerDuelSystem(Collider2D other, out UnitController otherUC, out UnitHit otherUH)
        {
            otherUC = null;
            otherUH = null;
            if (!other || !_uc || Time.time < _disabledUntil)
            {
                return false;
            }
            // A running duel (collider on) still absorbs hits even when both unlock switches are
            // off.
            if (!Unlocked && !(_collider && _collider.enabled))
            {
                return false;
            }

            // A hit is credited to the referenced unit when the attacker's controller points to
            // one. Self hits, dead units and units without a UnitHit are rejected.
            otherUC = other.GetComponentInParent<UnitController>();
            if (otherUC != null && otherUC.ReferenceUnitController != null)
            {
                otherUC = otherUC.ReferenceUnitController;
            }
            if (otherUC == null || otherUC == _uc || !otherUC.Alive)
            {
                otherUC = null;
                return false;
            }
            otherUH = otherUC.GetComponentInChildren<UnitHit>();
            return otherUH != null;
        }

        public void TriggerDuel(Collider2D other, UnitController otherUC, UnitHit otherUH)
        {
            // Only otherUC is used here.
            StartCoroutine(CoDuel(otherUC));
        }

        /// <summary>
        /// 一段时间内不能触发对招
        /// </summary>
        public void DisableDuelSystemForAWhile(float duration)
        {
            // Keeps the later end time, so a shorter call never cuts an existing lock: at time 10
            // with a lock until 13, a 1-second call keeps 13.
            _disabledUntil = Mathf.Max(_disabledUntil, Time.time + duration);
        }

        /// <summary>
        /// 对招后的追击, 结束时回调 onFinished
        /// </summary>
        public void TriggerFightBack(Action onFinished)
        {
            StartCoroutine(CoFightBack(onFinished));
        }

        private IEnumerator CoDuel(UnitController enemy)
        {
            if (_collider)
            {
                _collider.enabled = true;
            }
            _uc.SetUnitProperty("PLAYERDUELSYSTEM", 1f);

            // The midpoint of both units is only sent with the camera-focus message.
            var center = (_uc.transform.position + enemy.transform.position) * 0.5f;
            Share<MessageCenter>.shared.SendMessage("WM.PLAYER.DUEL.UI", true, enemy.gameObject);
            Share<MessageCenter>.shared.SendMessage("WM.PLAYER.DUEL.ISDUELLING", _uc.gameObject, enemy.gameObject);
            // An EffectObject carrying PlayerDuelEffect zooms the camera; any other effect object
            // is shown here and hidden after the wait.
            if (EffectObject)
            {
                var effect = EffectObject.GetComponent<PlayerDuelEffect>();
                if (effect)
                {
                    Share<MessageCenter>.shared.SendMessage("WM.PLAYER.DUEL.FOCUSCAMERA.START", center, null);
                    effect.ZoomCamera();
                }
                else
                {
                    EffectObject.SetActive(true);
                }
            }

            // The real-time wait keeps the duel length fixed even when Time.timeScale is slowed or
            // zero.
            yield return new WaitForSecondsRealtime(DuelDuration);

            if (EffectObject && !EffectObject.GetComponent<PlayerDuelEffect>())
            {
                EffectObject.SetActive(false);
            }
            if (_collider)
            {
                _collider.enabled = false;
            }
            _uc.SetUnitProperty("PLAYERDUELSYSTEM", 0f);
            // The enemy may be gone by now, so null is sent in place of its object.
            Share<MessageCenter>.shared.SendMessage("WM.PLAYER.DUEL.UI", false, enemy ? enemy.gameObject : null);
        }

        private IEnumerator CoFightBack(Action onFinished)
        {
            UnitPropBoost boost = null;
            // DuelDamagePercent is a fraction, e.g. 0.3; zero or less adds no boost.
            if (DuelDamagePercent > 0f)
            {
                boost = UnitPropBoost.Create(_uc, DuelDamagePercent, true);
                _uc.AddProperty("IncreaseBaseDamage", boost);
            }
            _uc.SetUnitProperty("PLAYER_DUEL_PURSUE", 1f);
            // The pursue action is requested only when the unit has an ActionMgr with an active
            // category.
            var group = _uc.ActionMgr ? _uc.ActionMgr.ActiveActionCategory : null;
            group?.DoAction("pursue", _uc.Orientation);

            // Unlike CoDuel, this wait is scaled, so slowed time lengthens the pursuit. The flag
            // and boost are removed before onFinished runs.
            yield return new WaitForSeconds(PursueDuration);

            _uc.SetUnitProperty("PLAYER_DUEL_PURSUE", 0f);
            if (boost != null)
            {
                _uc.RemoveProperty("IncreaseBaseDamage", boost.Id);
            }
            onFinished?.Invoke();
        }
    }
}
