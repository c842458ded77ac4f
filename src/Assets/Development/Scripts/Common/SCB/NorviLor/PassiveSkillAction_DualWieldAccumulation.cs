/*
 * Changes the dual-wield heavy attack's accumulation time while active and adds damage to that
 * attack in proportion to what was accumulated. OnActive writes accumulationTime into a static on
 * UnitWeaponMgr, and OnDeactive restores 0.2. GetExtraDamage supplies the bonus.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DualWieldAccumulation : PassiveSkillActionBase, IExtraDamage
    {
        [SerializeField]
        private float extraDamageMultiplier;

        [RangeAttribute(0.5f, 1.5f)]
        [SerializeField]
        private float accumulationTime;

        private UnitController owner;

        public override object Param
        {
            // Reports the total factor, so a multiplier of 0.5 is shown as 1.5.
            get { return extraDamageMultiplier + 1; }
        }

        public ExtraDamageStage Stage
        {
            get
            {
                return ExtraDamageStage.Normal;
            }
        }

        public int GetExtraDamage(UnitController target, int damage)
        {
            var player = owner.ActionMgr.ActiveActionCategory as PlayerDualWieldingActionGroup;
            // Only the "attack5" action of the dual-wielding group earns a bonus; every other case
            // returns 0.
            if(player != null && player.CurAction.Equals("attack5"))
            {
                // With LastAccumulation 0.8, multiplier 0.5 and 100 damage, mult is 0.4 and the
                // bonus is 40, rounded down.
                var mult = player.LastAccumulation * extraDamageMultiplier;
                return Mathf.FloorToInt(damage * mult);
            }

            return 0;
        }

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            UnitWeaponMgr.DualWieldingHeavyAttack = accumulationTime;
        }

        protected override void OnDeactive(UnitController uc)
        {
            UnitWeaponMgr.DualWieldingHeavyAttack = 0.2f;//default value
        }
    }
}
