/*
 * Waits for a WM.PLAYER.DUEL.ISDUELLING message from any sender, stores l as the counter Target
 * and returns Success; before that it returns Running.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;


namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("对招后触发反击")]
    public class IsPlayerCountering : BaseConditional
    {
        [SharedRequired]
        public SharedGameObject Target;

        [OnMessage("WM.PLAYER.DUEL.ISDUELLING")]
        void OnMessage(object w, object l)
        {
            triggered = true;
            // Unlike IsPlayerDuelling, w is not checked here. An l that is not a GameObject leaves
            // Target null.
            Target.Value = l as GameObject;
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
