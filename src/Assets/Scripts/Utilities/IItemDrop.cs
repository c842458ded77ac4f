/*
 * One drop method taking triggering and target units, plus an optional list defaulting to null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 单位死亡时的掉落
    /// </summary>
    public interface IItemDrop
    {
        bool DropItem(UnitController ucTriggering, UnitController ucTarget, List<GameObject> drops = null);
    }
}
