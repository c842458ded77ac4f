using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCB;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 向脚本发送消息
    /// </summary>
    /// <remarks>
    /// 用于BD行为树
    /// 向脚本发送消息
    /// <para> __Inputs__ </para>
    /// <para>	MessageType消息名称(string)	:MessageName	</para>
    /// <para>附带参数信息( object) :ParamW</para>
    /// <para>附带参数信息( object) :ParamL</para>
    /// </remarks>
    [TaskCategory("SCB/System"), TaskDescription("向脚本发送消息")]

    public class BSSendMessageToScript : Action
    {
        /// <summary>消息容器的数值型</summary>
        public SharedString MessageName;
        public SharedGenericVariable ParamW;
        public SharedGenericVariable ParamL;

        public override void OnStart()
        {
            // ParamW and ParamL must both hold values, since their inner values are read directly.
            // They are sent in the order W, then L.
            object ParamWValue = ParamW.Value.value.GetValue();
            object ParamLValue = ParamL.Value.value.GetValue();
            MessageCenter.shared.SendMessage(MessageName.Value, ParamWValue, ParamLValue);
        }

    }
}
