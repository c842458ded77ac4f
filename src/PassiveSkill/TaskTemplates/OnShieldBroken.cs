/*
 * Waits for a SHIELD_BREAK message from any sender, returning Running until it arrives and Success
 * afterwards. The flag is reset on each start, so earlier breaks do not count.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("盾碎")]
    public class OnShieldBroken : BaseConditional
    {
        [OnMessage("SHIELD_BREAK")]
        void OnMessage(object w, object l)
        {
            triggered = true;
        }

        bool triggered;

        public override void OnStart()
        {
            base.OnStart();

            triggered = false;
        }

        public override TaskStatus OnUpdate()
        {
            if(!triggered)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
