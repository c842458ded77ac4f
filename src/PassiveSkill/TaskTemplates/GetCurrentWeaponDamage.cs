/*
 * Copies the current weapon's damage range and the unit's IncreaseBaseDamage property into shared
 * tree variables so later tasks can read them.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 获取当前武器攻击的最小和最大值
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("获取当前武器攻击的最小和最大值")]
    public class GetCurrentWeaponDamage : BaseAction
    {
        [SharedRequired]
        public SharedInt MinDamage;

        [SharedRequired]
        public SharedInt MaxDamage;

        [SharedRequired]
        public SharedInt IncreasedDamage;

        public override void OnStart()
        {
            base.OnStart();

            WeaponBase wb = uc.Weapons.CurWeapon() as WeaponBase;
            // If the current weapon is not a WeaponBase, MinDamage and MaxDamage keep their
            // previous values.
            if (wb)
            {
                MinDamage.Value = wb.DamageMin;
                MaxDamage.Value = wb.DamageMax;
            }

            // The cast truncates the float property toward zero; for example, 2.7 becomes 2.
            IncreasedDamage.Value = (int)uc.GetUnitProperty("IncreaseBaseDamage", 0f);
        }
    }
}
