/*
 * Overwrites the duration and damage of a buff of the chosen type that is already on the unit;
 * nothing happens when the unit has no such buff.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace PassiveSkill
{
    /// <summary>
    /// 修改单位上的Buff的时长和伤害值
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("修改单位上的Buff的时长和伤害值")]
    public class ModifyBuffOnUnit : BaseAction
    {
        public BuffMgr.BuffEnum Buff;
        public SharedFloat Duration;
        public SharedInt Damage;

        public override void OnStart()
        {
            base.OnStart();

            // A non-zero result means a buff of this type was found and returned through buff.
            if(uc.TheBuffMgr.HasBuffType(Buff, out var buff) != 0)
            {
                var buffProperty = buff as BuffProperties;
                // A zero or negative input leaves that field unchanged. A new duration also
                // restarts the buff's timer, so the buff runs from now.
                if (Duration.Value > 0)
                {
                    buffProperty.Duration = Duration.Value;
                    buffProperty.ResetTimer();
                }
                if (Damage.Value > 0)
                {
                    buffProperty.Damage = Damage.Value;
                }
            }
        }
    }
}
