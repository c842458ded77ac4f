/*
 * Waits for a PLAYER_SPRINT message from any sender, returning Running until it arrives and
 * Success afterwards.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

using Mivador;
using SeldaVan;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("触发翻滚攻击")]
    public class IsPlayerSprinting : BaseConditional
    {
        [OnMessage("PLAYER_SPRINT")]
        void OnMessage(object w, object l)
        {
            triggered = true;
        }

        bool triggered;

        public override void OnStart()
        {
            base.OnStart();
            // Resetting the flag here ignores sprint messages received before this run began.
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
