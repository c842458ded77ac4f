/*
 * Swaps the owner's base max HP and roll count at 20 HP per roll. OnActive and OnDeactive run the
 * same swap, so deactivating converts the values back.
 */
using Mivador;
using SeldaVan;
using UnityEngine;


namespace NorviLor
{
    public class PassiveSkillAction_ExchangeHpStam : PassiveSkillActionBase
    {
        protected override void OnActive(UnitController uc)
        {
            Exchange(uc);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Exchange(uc);
        }

        private static void Exchange(UnitController uc)
        {
            var baseHp = uc.HPMAX - uc.HpMaxEquipment;
            var roll = uc.GetComponentInChildren<PlayerRollController>();
            uc.HPMAX = roll.RollMax * 20 + uc.HpMaxEquipment;
            // Base HP 100 with 3 rolls becomes 60 HP with 5 rolls. HP rounds up, so 90 HP also
            // gives 5 rolls.
            roll.RollMax = Mathf.CeilToInt(baseHp / 20f);
        }
    }
}
