/*
 * Succeeds once the unit's current action has been "run" for longer than Duration seconds. It
 * stays Running while the unit keeps running and fails as soon as any other action is current.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("单位移动满足指定时长则成功，否则失败")]
    public class IsUnitMoving : BaseConditional
    {
        [Tooltip("单位移动的时长")]
        public SharedFloat Duration;

        float duration;

        public override void OnStart()
        {
            base.OnStart();

            duration = 0;
        }

        public override TaskStatus OnUpdate()
        {
            TaskStatus re = TaskStatus.Failure;

            if (uc.ActionMgr.ActiveActionCategory.CurAction.Equals("run"))
            {
                duration += Time.deltaTime;

                // The comparison is strict: with Duration 0.5 and 0.2-second frames, the third
                // running frame (total 0.6) succeeds. With Duration 0, the first running frame
                // succeeds.
                re = duration > Duration.Value ? TaskStatus.Success : TaskStatus.Running;
            }

            return re;
        }
    }
}
