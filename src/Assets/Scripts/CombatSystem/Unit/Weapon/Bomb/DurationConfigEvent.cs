using System;
using UnityEngine.Events;

namespace SCB
{
    /// <summary>
    /// 持续时间配置事件(参数为秒)
    /// </summary>
    [Serializable]
    public class DurationConfigEvent : UnityEvent<float>
    {
    }
}
