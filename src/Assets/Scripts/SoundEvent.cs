using System;
using UnityEngine;
using UnityEngine.Events;

namespace SCB
{
    /// <summary>
    /// 音效事件(参数为发声的GameObject)
    /// </summary>
    [Serializable]
    public class SoundEvent : UnityEvent<GameObject>
    {
    }
}
