/*
 * Input condition that succeeds once InputMgr reports the named button held for at least Duration
 * seconds, with CacheDuration passed along to the query and ClearButtonHold called only on success
 * when ClearCacheIfSuccess is set.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCBInput;
using Mivador;

namespace SeldaVan
{
    [TaskCategory("SCB/Input")]
    [TaskDescription("如果持续按住按键，时长超过Duration, 返回 true")]
    public class BDConditionalHoldBtn : Conditional
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The name of the button")]
        public SharedString buttonName;
        public SharedFloat Duration;
        public SharedFloat CacheDuration;
        public bool ClearCacheIfSuccess;

        public override TaskStatus OnUpdate()
        {
            var duration = InputMgr.shared.GetButtonHoldDuration(buttonName.Value, CacheDuration.Value);
            // For example, Duration 0.5 with a reported hold of 0.6 gives Success, and a hold of
            // 0.4 gives Failure.
            var result = duration >= Duration.Value ? TaskStatus.Success : TaskStatus.Failure;
            if (result == TaskStatus.Success && ClearCacheIfSuccess)
            {
                InputMgr.shared.ClearButtonHold(buttonName.Value);
            }
            return result;
        }
    }
}
