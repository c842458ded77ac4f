/*
 * While active, sets the static PlayerAccumulator.aimModifier to 1 - reducePercent (0.7 with the
 * default) and resets it to 1 on deactivation. Param exposes reducePercent.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ReduceChargeDuration : PassiveSkillActionBase
    {
        public float reducePercent = 0.3f;

        public override object Param => reducePercent;

        protected override void OnActive(UnitController uc)
        {
            PlayerAccumulator.aimModifier = 1.0f - reducePercent;
        }

        protected override void OnDeactive(UnitController uc)
        {
            PlayerAccumulator.aimModifier = 1.0f;
        }

    }
}
