/*
 * Limits the stacking bonus from PassiveSkillAction_IncDamage to one new stack per "PLAYER_ATTACK"
 * message. Each activation consumes stack_enable and the attack message sets it again, so
 * activations in between are ignored and do not restart the timer. Deactivation stops the timer,
 * removes the bonus, reopens the gate and unsubscribes.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_IncDamageWithStackControl : PassiveSkillAction_IncDamage {

        [Header("收到此事件后才可继续叠加")]
        public string StackSwitchMessage = "PLAYER_ATTACK";

        /// <summary>
        /// Gate: true means the next activation may add a stack.
        /// </summary>
        protected bool stack_enable = true;
        /// <summary>
        /// Keeps the attack handler registered once across repeated activations, until deactivation
        /// clears it.
        /// </summary>
        private bool is_init = false;

        [OnMessage("PLAYER_ATTACK")]
        protected void ResetStackEnable(object w = null, object l = null) {
            stack_enable = true;
        }

        protected override void OnActive(UnitController uc) {
            // The first owner seen is kept for later activations.
            if(owner == null) {
                owner = uc;
            }
            if (!is_init) {
                Share<MessageCenter>.shared.Register("PLAYER_ATTACK", ResetStackEnable);
                is_init = true;
            }
            if (!stack_enable) {
                return;
            }
            stack_enable = false;
            if (current_damage_boost != null) {
                CoroutineUtil.shared.StopCoroutine(current_damage_boost);
            }
            // Uses the base-class timer coroutine, so expiry still removes the bonus and resets
            // the stack.
            current_damage_boost = CoroutineUtil.shared.StartCoroutine(DamageBoostStackWithDuration(DamageBoost, MaxStack, EffectDuration, owner));
        }

        protected override void OnDeactive(UnitController uc) {
            if (current_damage_boost != null) {
                CoroutineUtil.shared.StopCoroutine(current_damage_boost);
            }
            if (inc_damage_boost != null) {
                uc.RemoveProperty("IncreaseBaseDamage", inc_damage_boost.Id);
                uc.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
            }
            current_stack = 0;
            stack_enable = true;
            // Unsubscribing here and clearing is_init lets the next activation register again.
            Share<MessageCenter>.shared.UnRegister("PLAYER_ATTACK", ResetStackEnable);
            is_init = false;
        }
    }
}
