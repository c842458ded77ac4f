using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 伤害来源: 命中目标时由 UnitHit 回调
    /// </summary>
    public interface IDamageSource
    {
        void OnHitTarget(UnitController targetUC, GameObject source);
    }
}
