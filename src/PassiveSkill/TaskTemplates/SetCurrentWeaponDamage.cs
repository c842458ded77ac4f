/*
 * Writes MinDamage and MaxDamage into the current weapon when it is a WeaponBase; it is the
 * counterpart of GetCurrentWeaponDamage.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 设置当前武器攻击的最小和最大值
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("设置当前武器伤害的最小值和最大值")]
    public class SetCurrentWeaponDamage : BaseAction
    {
        public SharedInt MinDamage;
        public SharedInt MaxDamage;

        public override void OnStart()
        {
            base.OnStart();

            WeaponBase wb = uc.Weapons.CurWeapon() as WeaponBase;
            // Other weapon types are left unchanged. The two values are written as given, with no
            // check that min is not above max.
            if (wb)
            {
                wb.DamageMin = MinDamage.Value;
                wb.DamageMax = MaxDamage.Value;
            }
        }
    }
}
