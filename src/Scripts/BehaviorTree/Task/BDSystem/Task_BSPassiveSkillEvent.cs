/*
 * Broadcasts the message named by MessageName through MessageCenter when the task starts, passing
 * the owning unit's instance ID as the argument.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCB;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 向脚本发送被动技能消息
    /// </summary>
    /// <remarks>
    /// 用于BD行为树
    /// 向脚本发送消息
    /// <para> __Inputs__ </para>
    /// <para>	MessageType消息名称(string)	:MessageName	</para>
    /// </remarks>
    [TaskCategory("SCB/System"), TaskDescription("发送被动技能消息")]
    public class BSPassiveSkillEvent : Action
    {
        /// <summary>消息容器的数值型</summary>
        public SharedString MessageName;

        private UnitController uc;

        public override void OnStart()
        {
            if(uc == null)
            {
                uc = GetComponent<UnitController>();
            }
            // Without a UnitController the message still goes out, carrying -1 as the ID; the
            // controller lookup is cached across runs.
            int uid = uc ? uc.UnitInstanceID : -1;
            MessageCenter.shared.SendMessage(MessageName.Value, uid);
        }

    }
}
