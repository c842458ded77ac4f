using NorviLor;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 消耗品上的自定义效果, 使用时 (PickupConsumable.OnConsumeBtnDown) 逐个调用 Apply
    /// </summary>
    public abstract class BuffCustomProperties : MonoBehaviour
    {
        public abstract void Apply(ItemBase item);
    }
}
