/*
 * Adds StaminaRecoverValue to the owner's roll count each time the skill is activated, so it works
 * as a one-off refill rather than a lasting effect. The controller lookup is cached and then
 * cleared on deactivation.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreStam : PassiveSkillActionBase
    {
        //体力恢复
        [Header("体力恢复量")]
        public float StaminaRecoverValue = 1.0f;

        protected PlayerRollController player_roll_controller;
        protected override void OnActive(UnitController uc)
        {
            if (player_roll_controller == null)
            {
                player_roll_controller = uc.GetComponent<PlayerRollController>();
            }
            if (player_roll_controller != null)
            {
                // Adds without clamping to RollMax.
                player_roll_controller.CurRollCount += StaminaRecoverValue;
            }
        }
        protected override void OnDeactive(UnitController uc)
        {
            player_roll_controller = null;
        }
    }
}
