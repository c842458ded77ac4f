/*
 * Abstract base for aimed ranged player weapons. DoAction tracks the aim button through HandleAim
 * on every call; on "attack1" it aims at the mouse when the left button is held, or otherwise
 * along the guide line's aim-assist direction, faces the unit that way and calls Fire. It then
 * scales the spine time by the attack or move speed bonus, plays the base action and, after an
 * attack, starts CoWaitNextAttack to allow the next shot. Subclasses supply aim handling, the
 * guide animation, the attack frequency, firing and projectile spawning.
 */
using System;
using System.Collections;
using Mivador;
using SCBInput;
using LORVIRAUtility;
using UnityEngine;

namespace SeldaVan
{
    public abstract class PlayerProjectileActionGroup : PlayerDefaultActionGroup
    {
        protected bool _showAim;
        protected Coroutine _lastCoWaitNextAttack;
        protected bool _lastAim;
        /// <summary>
        /// Reported as Accumulation; subclasses reset it when firing.
        /// </summary>
        protected float _lastAccu;
        protected float _atkBtnPressedTimeElapsed;
        protected PlayerAimGuideLine _guideLine;

        protected abstract string GuideAnim { get; }
        public override float Accumulation
        {
            get { return _lastAccu; }
        }

        /// <summary>
        /// Clears all Atk input, empties the guide line's charge display and stops the aim sound
        /// before the base reset.
        /// </summary>
        public override void ResetAccumulation()
        {
            InputMgr.shared.ClearButton("Atk");
            InputMgr.shared.ClearButtonHold("Atk");
            InputMgr.shared.ClearButtonDown("Atk");
            _guideLine.UpdateAccum(0);
            _guideLine.ResetAccum();
            _lastAccu = 0;
            AkSoundEngine.PostEvent("Stop_Weapon1_Bow_XL",Owner);
            base.ResetAccumulation();
        }

        /// <summary>
        /// The guide line is searched once, including inactive children; activation sets its
        /// animation and deactivation hides it.
        /// </summary>
        protected override void OnActivate(bool active)
        {
            if (_guideLine == null)
            {
                _guideLine = Owner.GetComponentInChildren<PlayerAimGuideLine>(true);
            }

            if (active == true)
            {
                SetAnim(GuideAnim);
            }
            else
            {
                _guideLine.Show(false, 0f);
                _guideLine.ShowAnim(false, false);
            }

            base.OnActivate(active);
        }

        #region Action
        protected virtual bool ShowGuideLine => false;
        /// <summary>
        /// 执行指定的动作
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="orientation"></param>
        /// <param name="loop"></param>
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop,
            Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            var dir = Vector3.zero;
            var end = Vector3.zero;
            // Runs for every action, not only attacks, so press and release edges are never
            // missed.
            var stop = HandleAim();
            var uc = GetUnitController();
            if (actionName == "attack1")
            {
                if (!stop)
                {
                    _guideLine.UpdateAimDirection(true);
                }

                end = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (Input.GetMouseButton(0))
                {
                    dir = end - (_guideLine.transform.position + _guideLine.PlayerAimingOffset);
                }
                else
                {
                    dir = _guideLine.AimAssistantDirection;
                    // Without the mouse, builds an end point 5 units from the owner along the
                    // aim-assist direction, then aims at it from the guide line origin plus its
                    // aiming offset.
                    end = dir * 5 + Owner.transform.position;
                    dir = end - (_guideLine.transform.position + _guideLine.PlayerAimingOffset);
                }

                orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(dir,
                    uc.ActionMgr.ActiveActionCategory.D2O);
                uc.Orientation = orientation;
                Fire(dir, orientation);
                _atkBtnPressedTimeElapsed = 0;
            }

            // Chooses the speed bonus: attack speed for "attack1", move speed for "run". Example:
            // IncreaseAttackSpeed 0.25 gives TimeScale 1.25.
            var iasProperty = "";
            switch (actionName)
            {
                case "attack1":
                    iasProperty = "IncreaseAttackSpeed";
                    break;
                case "run":
                    iasProperty = "IncreaseMoveSpeed";
                    break;
            }

            TimeScale = 1 + uc.GetUnitProperty(iasProperty, 0f);
            if (SpineAnim != null)
            {
                SpineAnim.timeScale = TimeScale;
            }

            var re = base.DoAction(actionName, orientation, loop, theEvent);
            // Restarts the wait so only one runs after each attack; it runs on the shared
            // CoroutineUtil rather than on the unit.
            if (this._lastActionName == "attack1")
            {
                if (_lastCoWaitNextAttack != null)
                    Singleton<CoroutineUtil>.shared.StopCoroutine(_lastCoWaitNextAttack);
                _lastCoWaitNextAttack = Singleton<CoroutineUtil>.shared.StartCoroutine(CoWaitNextAttack());
            }

            return re;
        }

        /// <summary>
        /// Waits the attack frequency divided by 1 + attack speed bonus (0.5 s with bonus 0.25
        /// gives 0.4 s), falling back to a factor of 1 if reading the property throws. Afterwards,
        /// the first frame with Atk held marks the action complete.
        /// </summary>
        protected virtual IEnumerator CoWaitNextAttack()
        {
            var dur = GetAttackFreqency();
            var ias = 1f;
            try
            {
                ias = GetUnitController().GetUnitProperty("IncreaseAttackSpeed", 0f) + 1f;
            }
            catch
            {
            }

            yield return new WaitForSeconds(dur / ias);
            // Ends without completing if another action replaced the attack.
            while (!_IsComplete && this._lastActionName == "attack1")
            {
                if (InputMgr.shared.GetButton("Atk", 0f))
                {
                    _IsComplete = true;
                    yield break;
                }

                yield return null;
            }
        }

        protected abstract bool HandleAim();
        protected abstract void SetAnim(string guideAnim);
        protected abstract float GetAttackFreqency();
        protected abstract void Fire(Vector3 direction, UnitOrientation orientation);
        protected abstract GameObject EmitProjectile(Vector3 direction, UnitOrientation orientation);
        #endregion
    }
}
