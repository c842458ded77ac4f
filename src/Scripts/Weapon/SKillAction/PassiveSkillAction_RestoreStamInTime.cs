/*
 * Gives a temporary bonus to the roll controller's per-second stamina regeneration for Duration
 * seconds, spreading StaminaRecoverValue over that time. Each activation stops the previous
 * coroutine on the shared CoroutineUtil runner and starts a new one. currentRecoverValue records
 * the bonus in force, so it is added once and removed once, either when the coroutine ends or in
 * OnDeactive.
 */
using System.Collections;
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreStamInTime : PassiveSkillActionBase
    {
        //体力恢复
        [Header("体力恢复量")]
        public float StaminaRecoverValue = 1.0f;
        [Header("持续时间")]
        public float Duration = 3.0f;
        protected PlayerRollController player_roll_controller;
        protected Coroutine currentRestore;
        protected float currentRecoverValue;
        protected IEnumerator RestoreStaminaInTime(float total_recover_value, float duration, PlayerRollController pc)
        {
            // Example: 1 stamina over 3 seconds gives about 0.333 extra per second.
            float recover_per_sec = total_recover_value / duration;
            // Skipped while a bonus is still recorded, as when a stopped coroutine never reached
            // its cleanup. The existing bonus then stays and only the timer restarts.
            if (currentRecoverValue == 0f && pc != null)
            {
                pc.ExtraRecoveryPerSecond += recover_per_sec;
                currentRecoverValue = recover_per_sec;
            }
            float duration_time_counter = 0.0f;
            while (duration_time_counter < duration)
            {
                // Unity's overloaded null check also ends the wait early if the controller has
                // been destroyed.
                if (pc == null)
                {
                    break;
                }
                duration_time_counter += Time.deltaTime;
                yield return null;
            }
            if (currentRecoverValue != 0f)
            {
                pc.ExtraRecoveryPerSecond -= recover_per_sec;
                currentRecoverValue = 0f;
            }
        }
        protected override void OnActive(UnitController uc)
        {
            if (player_roll_controller == null)
            {
                player_roll_controller = uc.GetComponent<PlayerRollController>();
            }
            if (currentRestore != null)
            {
                CoroutineUtil.shared.StopCoroutine(currentRestore);
            }
            currentRestore = CoroutineUtil.shared.StartCoroutine(RestoreStaminaInTime(StaminaRecoverValue, Duration, player_roll_controller));

        }
        protected override void OnDeactive(UnitController uc)
        {
            if (currentRestore != null)
            {
                CoroutineUtil.shared.StopCoroutine(currentRestore);
            }

            // Removes the bonus when the coroutine was stopped before its own cleanup ran.
            if (currentRecoverValue > 0f && player_roll_controller != null)
            {
                player_roll_controller.ExtraRecoveryPerSecond -= currentRecoverValue;
                currentRecoverValue = 0f;
            }
        }
    }
}
