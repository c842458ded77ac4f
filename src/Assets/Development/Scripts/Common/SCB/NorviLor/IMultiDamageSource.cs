using System;

namespace NorviLor
{
    /// <summary>
    /// 分阶段积蓄伤害的来源, 特效跟随阶段变化
    /// </summary>
    public interface IMultiDamageSource
    {
        /// <summary>
        /// OnStage passes the stage number so effects can follow it; OnReset passes nothing.
        /// </summary>
        event Action<int> OnStage;

        event Action OnReset;
    }
}
