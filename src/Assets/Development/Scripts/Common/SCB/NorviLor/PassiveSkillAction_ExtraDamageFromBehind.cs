/*
 * Adds a flat extraDamage to hits on targets that are not facing the owner's position and shows
 * the skill when it does. OnActive only records the owner that GetExtraDamage needs.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamageFromBehind : PassiveSkillActionBase, IExtraDamage
    {
        [SerializeField]
        private int extraDamage = 45;

        private UnitController owner;

        public ExtraDamageStage Stage
        {
            get
            {
                return ExtraDamageStage.Normal;
            }
        }

        public int GetExtraDamage(SeldaVan.UnitController target, int damage)
        {
            int extra = 0;
            // The bonus applies whenever the facing check fails for the owner's current position.
            if (!IsUnitFacingPosition.Check(target, owner.transform.position))
            {
                extra = extraDamage;
                _skill.Show(Vector3.zero);
            }
            return extra;
        }

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
        }
    }
}
