/*
 * Waits for a WM.PLAYER.DUEL.UI message whose w equals true, then stores l as the duel Target and
 * returns Success; until then the task returns Running.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;


namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("触发对招")]
    public class IsPlayerDuelling : BaseConditional
    {
        [SharedRequired]
        public SharedGameObject Target;

        [OnMessage("WM.PLAYER.DUEL.UI")]
        void OnMessage(object w, object l)
        {
            // Messages with any other w are ignored. An l that is not a GameObject leaves Target
            // null but still triggers the task.
            if (w.Equals(true))
            {
                triggered = true;
                Target.Value = l as GameObject;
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
            if (!triggered)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
