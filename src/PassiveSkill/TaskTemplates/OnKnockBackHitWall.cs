/*
 * Waits for a KNOCK_BACK_WALL message from any sender, stores the sender as the Unit that hit the
 * wall, and then returns Success.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;


namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("击退后撞到墙")]
    public class OnKnockBackHitWall : BaseConditional
    {
        [OnMessage("KNOCK_BACK_WALL")]
        void OnMessage(object w, object l)
        {
            triggered = true;
            // A sender that is not a GameObject still triggers the task but leaves Unit null.
            Unit.Value = w as GameObject;
        }

        bool triggered;

        [SharedRequired]
        public SharedGameObject Unit;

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
