/*
 * Sets the owner's PlayerDuelSystem DuelDamagePercent to extra while active and back to 0
 * afterwards.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DuelDamage : PassiveSkillActionBase
    {
        [SerializeField]
        private float extra = 2f;

        private PlayerDuelSystem duel;

        protected override void OnActive(UnitController uc)
        {
            // Also searches inactive children, so a disabled duel system is still found. Without
            // one, the skill does nothing.
            duel = uc.GetComponentInChildren<PlayerDuelSystem>(true);
            if(duel)
            {
                duel.DuelDamagePercent = extra;
            }
        }

        protected override void OnDeactive(UnitController uc)
        {
            if (duel)
            {
                duel.DuelDamagePercent = 0;
            }
        }
    }
}
