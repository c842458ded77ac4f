/*
 * Waits for a DEAL_EXTRA_DAMAGE message, returning Running before it is triggered and Success
 * afterwards.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("当玩家制造了额外的伤害")]
    public class OnExtraDamage : BaseConditional
    {
        public SharedBool PerEnemy;

        [OnMessage("DEAL_EXTRA_DAMAGE")]
        void OnMessage(object w, object l)
        {
            // With PerEnemy set, every message triggers the task. Otherwise only a damage id l
            // that differs from the last one triggers it: for ids 7, 7, 8 it triggers on the first
            // 7 and on 8. lastDamageId survives restarts, and a null first id never triggers.
            if (PerEnemy.Value)
            {
                triggered = true;
            }
            else if(!object.Equals(lastDamageId, l))
            {
                triggered = true;
                lastDamageId = l;
            }
        }

        bool triggered;
        object lastDamageId;

        public override void OnStart()
        {
            base.OnStart();
            triggered = false;
        }

        public override TaskStatus OnUpdate()
        {
            if (!triggered)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
