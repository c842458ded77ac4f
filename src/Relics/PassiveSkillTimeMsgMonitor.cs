/*
 * Rate-limits the Msg trigger: a message that arrives before nextTriggerTime is dropped, and an
 * accepted one blocks the next for duration seconds. For example, duration 2 at time 10 ignores
 * messages until 12.
 */
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillTimeMsgMonitor : PassiveSkillMsgMonitorBase
    {
        [SerializeField] private float duration;

        float nextTriggerTime = 0;

        protected override void OnMsg(object w, object l)
        {
            if (nextTriggerTime > Time.time)
                return;

            nextTriggerTime = Time.time + duration;

            base.OnMsg(w, l);
        }
    }
}
