/*
 * Reports whether a message posted through the AI message center has arrived. OnStart registers a
 * received handler and a cancel handler on the owning behavior tree, those handlers set or clear
 * eventReceived, and OnUpdate maps the flag to Success or Failure. The handlers stay registered
 * until a run ends with a message received, so a message arriving between runs is reported by the
 * next run.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskDescription("接受 PostMessage2AI 发出的消息。")]
    public class HasReceivedAIMessage : Conditional
    {
        [Tooltip("The name of the event to receive")]
        public SharedString MsgName = "";

        [Tooltip("Optionally store the first sent argument")]
        public List<SharedVariable> Parameters = new List<SharedVariable>();

        private bool eventReceived;
        private bool registered;
        private string _msgName;
        private string _msgCancelName;

        public override void OnStart()
        {
            // The event names are built once and cached: MsgName plus a fixed suffix, and the same
            // again with "_cancel". A later change to MsgName is not picked up.
            if (string.IsNullOrWhiteSpace(_msgName))
            {
                _msgName = MsgName.Value + "_2202d744-d513-42c0-9327-cddfb4cf176c";
            }

            if (string.IsNullOrWhiteSpace(_msgCancelName))
            {
                _msgCancelName = MsgName.Value + "_2202d744-d513-42c0-9327-cddfb4cf176c_cancel";
            }

            // This flag stops the handlers from being added again on each run while they are still
            // in place.
            if (!registered)
            {
                Owner.RegisterEvent<object>(_msgName, ReceivedEvent);
                Owner.RegisterEvent<object>(_msgCancelName, ReceivedCancelEvent);
                registered = true;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!eventReceived)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnEnd()
        {
            if (eventReceived)
            {
                Owner.UnregisterEvent<object>(_msgName, ReceivedEvent);
                Owner.UnregisterEvent<object>(_msgCancelName, ReceivedCancelEvent);
                registered = false;
            }

            eventReceived = false;
        }

        /// <summary>
        /// The event has been received
        /// </summary>
        private void ReceivedEvent()
        {
            eventReceived = true;
        }

        private void ReceivedCancelEvent(object arg1)
        {
            eventReceived = false;
        }

        /// <summary>
        /// Arguments are copied by position, up to the shorter list. For example, three Parameters
        /// and two values set only the first two. Null or None variables are skipped, and a payload
        /// that is not a List&lt;object&gt; only sets the flag.
        /// </summary>
        private void ReceivedEvent(object arg1)
        {
            ReceivedEvent();

            var objs = arg1 as List<object>;
            if (objs == null) return;
            if (Parameters == null) return;
            var count = Mathf.Min(Parameters.Count, objs.Count);
            for (var i = 0; i < count; i++)
            {
                var v = Parameters[i];
                if (v == null || v.IsNone) continue;
                v.SetValue(objs[i]);
            }
        }

        /// <summary>
        /// Exceptions from unregistering are swallowed, so shutdown always goes on to reset both
        /// flags.
        /// </summary>
        public override void OnBehaviorComplete()
        {
            try
            {
                if (Owner != null)
                {
                    Owner.UnregisterEvent<object>(_msgName, ReceivedEvent);
                }
            }
            catch
            {
            }

            eventReceived = false;
            registered = false;
        }
    }
}
