/*
 * Three read-write properties share who threw the object, which way, and which item.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 被投掷出的物体: 记录投掷者, 方向与来源道具
    /// </summary>
    public interface IThrowItem
    {
        UnitController Thrower { get; set; }

        Vector3 ThrowItemDirection { get; set; }

        IItem TheItem { get; set; }
    }
}
