/*
 * Generic condition that listens for the message named by Message. OnStart clears the received
 * flag and registers a callback under that name, and the callback sets the flag. OnUpdate returns
 * Running until the flag is set and Success after.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace PassiveSkill
{
    /// <summary>
    /// 通用的全局消息监听
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("通用的消息监听条件，仅在缺少其他专属条件时使用")]
    public class OnPassiveSkillMessage : BaseConditional
    {
        public SharedString Message;

        /// <summary>
        /// Subclasses can read the flag, but only this class sets it.
        /// </summary>
        protected bool MsgReceived { get; private set; }

        public override void OnStart()
        {
            base.OnStart();
            MsgReceived = false;

            Mivador.Share<Mivador.MessageCenter>.shared.Register(Message.Value, OnMessage);
        }

        public override void OnBehaviorComplete()
        {
            base.OnBehaviorComplete();

            // The callback is removed only when the whole behaviour completes, alongside the base
            // class unregistering the task itself.
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister(Message.Value, OnMessage);
        }

        private void OnMessage(object w, object l)
        {
            MsgReceived = true;
        }

        public override TaskStatus OnUpdate()
        {
            if (!MsgReceived)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
