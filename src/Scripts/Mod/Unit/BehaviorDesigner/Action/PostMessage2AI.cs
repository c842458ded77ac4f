/*
 * Sends a named AI message, with the current values of Parameters as arguments, to the
 * UnitBehaviorTreeMsgCenter on the target or, when the target is null, on the task's own object.
 * The task succeeds at once without waiting for the receiver. A target lacking that component gets
 * nothing, yet the task still succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("发送消息到 targetGameObject AI BehaviorTree 组件.\n 注意是 AI, 不是 Action。\n 该动作立即返回， 不会等待目标动作执行完毕" +
                     "\n 该动作与 HasReceivedAIMessage 配对使用")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class PostMessage2AI : Action
    {
        [Tooltip("The GameObject of the behavior tree that should have the message sent to it. If null use the current behavior")]
        public SharedGameObject targetGameObject;

        [Tooltip("The Message to send")] public SharedString msgName;

        [Tooltip("arguments to send")] public List<SharedVariable> Parameters = new List<SharedVariable>();

        private BehaviorTree behaviorTree;

        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            var gameObject = GetDefaultGameObject(targetGameObject.Value);
            var com = gameObject.GetComponent<UnitBehaviorTreeMsgCenter>();
            if (com != null)
            {
                // Values are read at send time and kept in Parameters order. HasReceivedAIMessage
                // copies a List<object> payload into its own variables by that same position.
                var args = new List<object>();
                foreach (var sharedVariable in Parameters)
                {
                    args.Add(sharedVariable.GetValue());
                }

                com.PostAIMessage(msgName.Value, args);
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetGameObject = null;
            msgName = "";
        }
    }
}
