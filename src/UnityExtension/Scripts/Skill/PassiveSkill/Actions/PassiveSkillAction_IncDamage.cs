/*
 * Gives a stacking weapon damage bonus that lasts EffectDuration seconds. Each activation stops
 * the previous timer coroutine and starts a new one on the shared CoroutineUtil runner. That
 * coroutine raises the stack by one up to MaxStack and replaces the "IncreaseBaseDamage" property
 * and "AttUp" visual with ones sized to the new stack. When time runs out it removes both and
 * resets the stack. Because the old coroutine is stopped before its cleanup runs, repeated
 * activations keep the bonus and restart the timer.
 */
using UnityEngine;
using System.Collections;
using SeldaVan;
using Mivador;

namespace NorviLor {
    public class PassiveSkillAction_IncDamage : PassiveSkillActionBase {

        [Header("武器造成的伤害提升比率")]
        public float DamageBoost = 0.5f;

        [Header("最大叠加次数")]
        public int MaxStack = 2;

        protected UnitController owner;
        protected UnitPropBoost inc_damage_boost;
        protected Coroutine current_damage_boost;
        protected int current_stack;

        /// <summary>
        /// Example with DamageBoost 0.5 and MaxStack 2: the first call gives 0.5, the second 1.0,
        /// and the third keeps 1.0 and only restarts the timer.
        /// </summary>
        protected IEnumerator DamageBoostStackWithDuration(float boost_value, int max_stack, float duration, UnitController uc_player) {
            if (uc_player == null) {
                yield break;
            }
            int temp_stack = Mathf.Min(current_stack + 1, max_stack);
            // When the stack is already at the cap, the existing property is left as it is.
            if (temp_stack != current_stack) {
                // The previous boost is removed first, so this skill holds only one
                // "IncreaseBaseDamage" boost at a time.
                if (inc_damage_boost != null) {
                    uc_player.RemoveProperty("IncreaseBaseDamage", inc_damage_boost.Id);
                    inc_damage_boost = null;
                    uc_player.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
                }
                inc_damage_boost = UnitPropBoost.Create(uc_player, temp_stack * DamageBoost, true);
                uc_player.AddProperty("IncreaseBaseDamage", inc_damage_boost);
                uc_player.TheBuffMgr.AddBuffVisualEffect("AttUp");
                current_stack = temp_stack;
            }
            float duration_timer = 0f;
            // The countdown adds scaled frame time, so a paused time scale also pauses the bonus.
            while (duration_timer < duration) {
                duration_timer += Time.deltaTime;
                yield return null;
            }

            // This cleanup is skipped when a newer activation stops the coroutine early, which is
            // how the bonus survives re-triggering.
            if (inc_damage_boost != null && uc_player != null) {
                uc_player.RemoveProperty("IncreaseBaseDamage", inc_damage_boost.Id);
                inc_damage_boost = null;
                uc_player.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
                current_stack = 0;
            }
        }
        protected override void OnActive(UnitController uc) {
            owner = uc;
            if (current_damage_boost != null) {
                CoroutineUtil.shared.StopCoroutine(current_damage_boost);
            }
            current_damage_boost = CoroutineUtil.shared.StartCoroutine(DamageBoostStackWithDuration(DamageBoost, MaxStack, EffectDuration, owner));
        }

        /// <summary>
        /// Deactivation removes the bonus and stack immediately, whatever time remains.
        /// </summary>
        protected override void OnDeactive(UnitController uc) {
            if (current_damage_boost != null) {
                CoroutineUtil.shared.StopCoroutine(current_damage_boost);
            }
            if (inc_damage_boost != null) {
                uc.RemoveProperty("IncreaseBaseDamage", inc_damage_boost.Id);
                inc_damage_boost = null;
                uc.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
            }
            current_stack = 0;
        }

        /// <summary>
        /// Shows the skill display; the signature matches the message handlers.
        /// </summary>
        private void ShowUI(object w, object l) {
            this._skill.Show(Vector3.zero);
        }
    }
}
