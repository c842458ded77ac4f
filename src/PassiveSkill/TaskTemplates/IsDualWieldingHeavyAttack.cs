/*
 * Waits for a DUAL_WIELDING_HEAVY_ATTACK message from any sender, returning Running until the
 * message arrives and Success afterwards.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;


namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("玩家发动双持的蓄力击")]
    public class IsDualWieldingHeavyAttack : BaseConditional
    {
        [OnMessage("DUAL_WIELDING_HEAVY_ATTACK")]
        void OnMessage(object w, object l)
        {
            triggered = true;
        }

        bool triggered;

        public override void OnStart()
        {
            base.OnStart();

            // Clearing the flag on each start discards messages received before this run, so only
            // a new heavy attack counts.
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
