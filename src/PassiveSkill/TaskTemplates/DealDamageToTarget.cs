/*
 * Deals a fixed amount of damage to one target GameObject through its UnitHit, credits this unit's
 * UnitController, and can attach a buff taken from a configured component.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 给指定的敌人造成伤害
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("给指定的敌人造成伤害")]
    public class DealDamageToTarget : BaseAction
    {
        [Tooltip("伤害的对象")]
        public SharedGameObject Target;
        [Tooltip("伤害值")]
        public SharedInt Damage;
        [Tooltip("属性脚本，类似于 Pickup_Hammer 上的击退属性")]
        public BuffDataMonobehaviour BuffConfig;

        public override void OnStart()
        {
            IBuff buff = null;
            // BuffConfig is optional; without it the damage carries no buff.
            if (BuffConfig)
            {
                buff = BuffConfig.Buff;
            }

            // An unset or destroyed target ends the task without dealing damage.
            if (!Target.Value)
            {
                return;
            }

            // The search covers the target and its children, so the UnitHit may sit on a child
            // object.
            UnitHit uh = Target.Value.GetComponentInChildren<UnitHit>();
            if (uh)
            {
                uh.DealDamage(Damage.Value, uc, buff, true);
            }
        }
    }
}
