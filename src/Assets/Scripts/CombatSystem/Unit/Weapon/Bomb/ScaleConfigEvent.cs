using System;
using UnityEngine;
using UnityEngine.Events;

namespace SCB
{
    /// <summary>
    /// 缩放配置事件(参数为缩放)
    /// </summary>
    [Serializable]
    public class ScaleConfigEvent : UnityEvent<Vector3>
    {
    }
}
