/*
 * Pickup contract sharing the owning unit, its direction and a target position.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 可拾起并投出的普通物件 (炸弹等)
    /// </summary>
    public interface IPickupCommon
    {
        UnitController UC { get; set; }

        Vector3 UnitDirection { get; set; }

        Vector3 TargetPosition { get; set; }
    }
}
