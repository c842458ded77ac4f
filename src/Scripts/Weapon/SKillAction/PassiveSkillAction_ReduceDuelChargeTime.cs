/*
 * While active, sets the static PlayerDualWieldingActionGroup.DurationModifier to
 * DuelChargeModifier and resets it to 1.0 on deactivation. Because the field is static, the value
 * is shared rather than kept per owner.
 */
using Mivador;
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillAction_ReduceDuelChargeTime : PassiveSkillActionBase
    {
        UnitController owner;
        public float DuelChargeModifier;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            PlayerDualWieldingActionGroup.DurationModifier = DuelChargeModifier;
        }
        protected override void OnDeactive(UnitController uc)
        {
            PlayerDualWieldingActionGroup.DurationModifier = 1.0f;
        }
    }
}
