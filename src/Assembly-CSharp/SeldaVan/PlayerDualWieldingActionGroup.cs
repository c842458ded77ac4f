/*
 * Extends the default group with a four-hit combo and a hold-to-charge heavy attack for dual
 * wielding. While Atk is held, "_attack51" is replayed to fill an aim guide line and keep the
 * group in the Accumulating state. "attack5" converts the hold time into a dash speed along the
 * aim direction. A hit or fall while charging clears the Atk input and calls ResetAccumulation,
 * which also plays "pursue" to end the charge. The combo counter and DurationModifier are static,
 * so all instances share them.
 */
namespace SeldaVan
{
    using Mivador;
    using SCBInput;
    using SCBUtility;
    using Spine;
    using System;
    using System.Collections;
    using UnityEngine;

    public class PlayerDualWieldingActionGroup : PlayerDefaultActionGroup
    {
        /// <summary>
        /// Only y is used: heavy attack DoAction writes twice the hold duration into it and
        /// CoInCreaseAtk zeroes it.
        /// </summary>
        private Vector2 _accumDuration = Vector2.zero;
        private Coroutine _lastCoPlayerAttackMove;
        /// <summary>
        /// Zero-based position in the attack1 to attack4 cycle, shared by all instances.
        /// </summary>
        private static int attackIndex = 0;
        private AccumulateStatus acc_status = AccumulateStatus.Normal;
        public const int LastAttackIndex = 4;
        public const int AccumAttackIndex = 5;
        private float attackTimer;
        public const string AccumulationAttack = "attack5";
        private static float _durationModifier = 1f;
        private float holdDuration;
        private float buffPercent;
        private PlayerAimGuideLine _guideLine;

        /// <summary>
        /// Grows with the square root of the duration: 0.25 gives 10 + 4 * 0.5 = 12.
        /// </summary>
        private float CalcAttackSpeed(float duration)
        {
            float delta = 4f * Mathf.Sqrt(duration);
            return (10f + delta);
        }

        /// <summary>
        /// Adds an IncreaseBaseDamage boost sized by DualWieldingHeavyAttack for duration seconds
        /// and removes it by id. No boost is added when that value is 0 or less.
        /// </summary>
        private IEnumerator CoInCreaseAtk(float duration)
        {
            UnitController uc = base.GetUnitController();
            UnitPropBoost boost = null;
            float boostMax = UnitWeaponMgr.DualWieldingHeavyAttack;
            if (boostMax > 0f)
            {
                boost = UnitPropBoost.Create(uc, boostMax, true);
                uc.AddProperty("IncreaseBaseDamage", boost);
            }
            yield return new WaitForSeconds(duration);
            if (boost != null)
            {
                uc.RemoveProperty("IncreaseBaseDamage", boost.Id);
            }
            this._accumDuration.y = 0f;
        }

        /// <summary>
        /// The aim direction is read once, so the dash keeps its start direction;
        /// DualWieldingCharge marks the unit for the whole dash.
        /// </summary>
        private IEnumerator CoPlayerAttackMove(float duration, float speed)
        {
            float timer = 0f;
            UnitController uc = base.GetUnitController();
            uc.AddUnitProperty("DualWieldingCharge", 1f);
            Vector2 dir = this._guideLine.AimDirection;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                uc.RigidBodyMove((Vector3) ((dir * Time.deltaTime) * speed), true);
                yield return null;
            }
            uc.RemoveUnitProperty("DualWieldingCharge");
            this.holdDuration = 0f;
            this._lastCoPlayerAttackMove = null;
        }

        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            bool guardAcc = true;
            bool mergeOrientation = false;
            // Full-charge hold time, falling back to 0.2 seconds when the scaled heavy attack
            // value is not positive, which also keeps the accumulation ratio below from dividing
            // by zero.
            float pressDurationMax = ((UnitWeaponMgr.DualWieldingHeavyAttack * DurationModifier) > 0f) ? (UnitWeaponMgr.DualWieldingHeavyAttack * DurationModifier) : 0.2f;
            // Sent repeatedly while Atk is held. Only the first call after Normal sends the start
            // message, and mergeOrientation keeps the Accumulating state through the reset at the
            // end.
            if (actionName == "_attack51")
            {
                if (this._guideLine == null)
                {
                    this._guideLine = base.Owner.GetComponentInChildren<PlayerAimGuideLine>(true);
                }
                if (this._guideLine != null)
                {
                    this._guideLine.Show(true, 0f, 0.2f, 20f);
                    this._guideLine.ShowAccum(true, UnitWeaponMgr.DualWieldingHeavyAttack * DurationModifier);
                    this._guideLine.UpdateAccum(Singleton<InputMgr>.shared.GetButtonHoldDuration("Atk", -1f) / pressDurationMax);
                    orientation = UnitUtility.Direction2UnitOrientation(this._guideLine.AimDirection, base.D2O, 0f);
                }
                mergeOrientation = true;
                if (this.acc_status == AccumulateStatus.Normal)
                {
                    Share<MessageCenter>.shared.SendMessage("PLAYER_ACCUMLATE_ATTACK_START", null, null);
                }
                this.acc_status = AccumulateStatus.Accumulating;
            }
            // Combo step: the index resets if more than 0.5 seconds passed since the last hit. For
            // example, index 3 plays attack4 and wraps to 0.
            if (actionName == "attack")
            {
                if (this.attackTimer < Time.time)
                {
                    attackIndex = 0;
                }
                guardAcc = false;
                actionName = $"attack{attackIndex + 1}";
                attackIndex = (attackIndex + 1) % 4;
                this.attackTimer = Time.time + 0.5f;
            }
            // Both actions end a heavy attack dash. It must be stopped through CoroutineUtil
            // because that singleton started it.
            if ((actionName == "standoff") || (actionName == "pursue"))
            {
                base.GetUnitController().RemoveUnitProperty("DualWieldingCharge");
                if (this._lastCoPlayerAttackMove != null)
                {
                    Singleton<CoroutineUtil>.shared.StopCoroutine(this._lastCoPlayerAttackMove);
                    this._lastCoPlayerAttackMove = null;
                }
            }
            if (actionName == "attack5")
            {
                attackIndex = 0;
                if (this._lastCoPlayerAttackMove != null)
                {
                    Singleton<CoroutineUtil>.shared.StopCoroutine(this._lastCoPlayerAttackMove);
                }
                // guardAcc is only cleared by the combo branch, which never produces attack5, so a
                // direct attack5 always releases the charge here.
                if (guardAcc)
                {
                    if (DurationModifier > 0f)
                    {
                        // Hold time is divided by the modifier and capped at
                        // DualWieldingHeavyAttack. For example, 0.6 seconds held, modifier 1 and a
                        // cap of 0.5 give 0.5, so the dash runs 0.2 seconds at speed 5.
                        this.holdDuration = Mathf.Min((Singleton<InputMgr>.shared.GetButtonHoldDuration("Atk", -1f) / DurationModifier), UnitWeaponMgr.DualWieldingHeavyAttack);
                        this._accumDuration.y = (this.holdDuration * 2f) / DurationModifier;
                    }
                    else
                    {
                        this.holdDuration = UnitWeaponMgr.DualWieldingHeavyAttack;
                        this._accumDuration.y = UnitWeaponMgr.DualWieldingHeavyAttack * 2f;
                    }
                    this._lastCoPlayerAttackMove = Singleton<CoroutineUtil>.shared.StartCoroutine(this.CoPlayerAttackMove(0.2f, 10f * this.holdDuration));
                    Share<MessageCenter>.shared.SendMessage("DUAL_WIELDING_HEAVY_ATTACK", null, null);
                    Singleton<InputMgr>.shared.ClearButtonHold("Atk");
                    // Read while acc_status is still Accumulating (it resets further down), so
                    // this captures the guide line's charge fraction.
                    this.LastAccumulation = Mathf.Clamp01(this.Accumulation);
                    this._guideLine.Show(false, 0f, 0.2f, 20f);
                    this._guideLine.ShowAccum(false, 1f);
                }
            }
            // Being hit or knocked down while charging discards the held input so the charge
            // cannot release after recovery.
            if ((this.acc_status == AccumulateStatus.Accumulating) && (actionName.StartsWith("hit") || actionName.Equals("faildown")))
            {
                Singleton<InputMgr>.shared.ClearButton("Atk");
                Singleton<InputMgr>.shared.ClearButtonUp("Atk");
                Singleton<InputMgr>.shared.ClearButtonHold("Atk");
                Singleton<InputMgr>.shared.ClearButtonDown("Atk");
                this.ResetAccumulation();
            }
            // Any action except "_attack51" ends the charging state.
            if (!mergeOrientation)
            {
                this.acc_status = AccumulateStatus.Normal;
            }
            return base.DoAction(actionName, orientation, loop, theEvent);
        }

        protected override float CalcAnimSpeed(UnitController uc, string actionName, string speedKeyword)
        {
            if (actionName.Equals("pursue"))
            {
                return 0.6f;
            }
            return base.CalcAnimSpeed(uc, actionName, speedKeyword);
        }

        /// <summary>
        /// Calls DoAction("pursue"), which stops a running dash and resets the state to Normal, and
        /// also resets the combo, hold time and guide line.
        /// </summary>
        public override void ResetAccumulation()
        {
            base.ResetAccumulation();
            Singleton<InputMgr>.shared.ClearButton("Atk");
            Singleton<InputMgr>.shared.ClearButtonHold("Atk");
            Singleton<InputMgr>.shared.ClearButtonDown("Atk");
            this.DoAction("pursue", UnitOrientation.NONE, false, null);
            this.holdDuration = 0f;
            attackIndex = 0;
            this.attackTimer = 0f;
            if (this._guideLine == null)
            {
                this._guideLine = base.Owner.GetComponentInChildren<PlayerAimGuideLine>(true);
            }
            this._guideLine.Show(false, 0f, 0.2f, 20f);
            this._guideLine.ShowAccum(false, 1f);
        }

        public void SetBuffPercent(float percent)
        {
            this.buffPercent = percent;
        }

        /// <summary>
        /// Deactivation cancels any charge before the base pushes the recoil duration.
        /// </summary>
        protected override void OnActivate(bool active)
        {
            if (!active)
            {
                this.ResetAccumulation();
            }
            base.OnActivate(active);
        }

        private float MaxHoldDuration =>
            UnitWeaponMgr.DualWieldingHeavyAttack;

        /// <summary>
        /// Non-zero only while charging. Progress is measured by guide line display time, or by
        /// hold duration over the cap if no guide line was found.
        /// </summary>
        public override float Accumulation
        {
            get
            {
                float @value = 0f;
                if (this.acc_status == AccumulateStatus.Accumulating)
                {
                    @value = (this._guideLine != null) ? (this._guideLine.ShowTimeElapsed / this._guideLine.ShowTimeMax) : (this.holdDuration / this.MaxHoldDuration);
                }
                return @value;
            }
        }

        /// <summary>
        /// Charge fraction clamped to 0..1, captured at heavy attack release.
        /// </summary>
        public float LastAccumulation { get; private set; }

        public override float BuffPercent =>
            this.buffPercent;

        /// <summary>
        /// Static scale shared by every instance; it divides the hold time and multiplies the
        /// full-charge time.
        /// </summary>
        public static float DurationModifier
        {
            get => 
                _durationModifier;
            set
            {
                _durationModifier = value;
            }
        }

        private enum AccumulateStatus
        {
            Normal,
            Accumulating
        }
    }
}
