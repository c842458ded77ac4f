using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 标记额外伤害的来源: 命中时不发送 UnitABeatUnitB
    /// </summary>
    public class ExtraDamageNotify : MonoBehaviour
    {
    }
}
