using System;
using UnityEngine.Events;

namespace SCB
{
    /// <summary>
    /// 伤害配置事件(参数为伤害值)
    /// </summary>
    [Serializable]
    public class DamageConfigEvent : UnityEvent<int>
    {
    }
}
