/*
 * Waits for a LOCK_ROOM_DOOR message whose l is false, which counts as the room battle ending, and
 * then returns Success. The room category in w is not checked.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("房间战斗结束")]
    public class OnBattleComplete : BaseConditional
    {
        [OnMessage("LOCK_ROOM_DOOR")]
        void OnMessage(object w, object l)
        {
            // Messages that lock the door (l true) are ignored here; PlayerEnterRoom reacts to
            // those.
            if(l.Equals(false))
            {
                triggered = true;
            }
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
