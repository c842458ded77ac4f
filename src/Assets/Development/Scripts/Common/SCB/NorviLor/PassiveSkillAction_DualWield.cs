/*
 * Sets the static WeaponDualWielding.ExtraBuffCount from this skill while it is active.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DualWield : PassiveSkillActionBase
    {
        [SerializeField]
        private int extraBuffCount;

        public override object Param
        {
            get { return extraBuffCount; }
        }

        protected override void OnActive(UnitController uc)
        {
            var count = WeaponDualWielding.ExtraBuffCount ?? 0;
            // Keeps the larger of this skill's count and any existing value, with null treated as
            // 0. Skills with 2 and 3 leave 3.
            WeaponDualWielding.ExtraBuffCount = Mathf.Max(extraBuffCount, count);
        }

        protected override void OnDeactive(UnitController uc)
        {
            // Clears the value only if it still equals this skill's count, so a larger count set
            // by another skill survives.
            if (WeaponDualWielding.ExtraBuffCount == extraBuffCount)
            {
                WeaponDualWielding.ExtraBuffCount = null;
            }
        }
    }
}
