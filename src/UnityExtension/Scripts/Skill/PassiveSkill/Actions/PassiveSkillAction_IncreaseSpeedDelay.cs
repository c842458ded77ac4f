/*
 * Gives a movement speed boost once Delay seconds pass without the owner attacking or being the
 * second unit of a "UnitABeatUnitB" message. Activation and each such event call SpeedBoost, which
 * restarts the delay coroutine. That coroutine strips any active boost, waits, then adds the
 * "IncreaseMoveSpeed" property and visual effect. A second coroutine, started once, shows the
 * skill display while the boost is active and the owner moves. Both run on the shared
 * CoroutineUtil runner and are stopped on deactivation.
 */
using System.Collections;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_IncreaseSpeedDelay : PassiveSkillActionBase {
        public float Delay = 3f;
        public float Boost = 0.25f;
        public string EffectName = "FastWalking";

        private UnitController owner;
        private PlayerRollController player_roll_controller;
        private UnitPropBoost move_speed_boost;
        protected Coroutine current_delay;
        /// <summary>
        /// Non-zero exactly while the boost is applied; both coroutines read it as the applied
        /// flag.
        /// </summary>
        protected float current_speed_fix;
        protected Coroutine current_effect;
        /// <summary>
        /// Example with Delay 3: an attack at 0 s schedules the boost for 3 s, and another attack
        /// at 2 s moves it to 5 s. An attack after the boost appears removes it at once and
        /// schedules it again 3 s later.
        /// </summary>
        protected IEnumerator IncMoveSpeedWithDelay(float total_delay_time, float fix_value, UnitController uc_player) {
            if (uc_player == null) {
                yield break;
            }
            // This part runs before the first yield, so the boost is removed immediately when
            // SpeedBoost restarts the coroutine.
            if (current_speed_fix != 0f) {
                if (move_speed_boost != null) {
                    uc_player.RemoveProperty("IncreaseMoveSpeed", move_speed_boost.Id);
                    move_speed_boost = null;
                    uc_player.TheBuffMgr.RemoveBuffVisualEffect(EffectName);
                }
                current_speed_fix = 0f;
            }
            float delay_time_counter = 0f;
            // The wait adds scaled frame time, so a paused time scale also pauses it.
            while (delay_time_counter < total_delay_time) {
                delay_time_counter += Time.deltaTime;
                yield return null;
            }
            // Adds the boost only if it is still absent after the wait.
            if (current_speed_fix == 0f && uc_player != null) {
                move_speed_boost = UnitPropBoost.Create(uc_player, Boost, true);
                uc_player.AddProperty("IncreaseMoveSpeed", move_speed_boost);
                uc_player.TheBuffMgr.AddBuffVisualEffect(EffectName);
                ShowUI();
                current_speed_fix = fix_value;
            }
        }

        /// <summary>
        /// Compares the owner's position each frame, and pauses interval seconds after each display
        /// while moving.
        /// </summary>
        protected IEnumerator IncSpeedEffect(float interval, UnitController uc_player) {
            if (uc_player == null) {
                yield break;
            }
            Vector3 last_uc_player_pos = uc_player.transform.position;
            Vector3 movement;
            while (true) {
                if (uc_player == null) {
                    yield break;
                }
                movement = uc_player.transform.position - last_uc_player_pos;
                // Example: with interval 0.5, an owner who keeps moving while boosted triggers the
                // display about twice a second.
                if (current_speed_fix > 0f && movement.magnitude > 0f) {
                    ShowUI();
                    yield return new WaitForSeconds(interval);
                }
                last_uc_player_pos = uc_player.transform.position;
                yield return null;
            }
        }

        protected override void OnActive(UnitController uc) {
            owner = uc;
            player_roll_controller = uc.GetComponent<PlayerRollController>();
            Share<MessageCenter>.shared.Register("UnitABeatUnitB", OnUnitBeat);
            Share<MessageCenter>.shared.Register("PLAYER_ATTACK", SpeedBoost);
            // Starts the countdown immediately on activation.
            SpeedBoost();
        }

        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnUnitBeat);
            Share<MessageCenter>.shared.UnRegister("PLAYER_ATTACK", SpeedBoost);
            if (current_delay != null) {
                CoroutineUtil.shared.StopCoroutine(current_delay);
            }
            if (current_effect != null) {
                CoroutineUtil.shared.StopCoroutine(current_effect);
            }
            // Deactivation removes the boost, whatever stage the delay is at.
            if (current_speed_fix != 0f && uc != null) {
                if (move_speed_boost != null) {
                    uc.RemoveProperty("IncreaseMoveSpeed", move_speed_boost.Id);
                    move_speed_boost = null;
                    uc.TheBuffMgr.RemoveBuffVisualEffect(EffectName);
                }
                current_speed_fix = 0f;
            }
        }

        private void OnUnitBeat(object w, object l) {
            // Only messages whose second argument is the owner restart the delay.
            if (l.Equals(owner)) {
                SpeedBoost();
            }
        }

        private void SpeedBoost(object w = null, object l = null) {
            if (current_delay != null) {
                CoroutineUtil.shared.StopCoroutine(current_delay);
            }
            current_delay = CoroutineUtil.shared.StartCoroutine(IncMoveSpeedWithDelay(Delay, Boost, owner));
            // Only one display coroutine is created; later calls restart just the delay.
            if (current_effect == null) {
                current_effect = CoroutineUtil.shared.StartCoroutine(IncSpeedEffect(0.5f, owner));
            }
        }

        private void ShowUI() {
            this._skill?.Show(Vector3.zero);
        }
    }
}
