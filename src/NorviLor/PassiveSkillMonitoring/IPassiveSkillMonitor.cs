/*
 * Monitors are switched on and off per unit through paired Active and Deactive calls.
 */
using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能的触发监视器
    /// </summary>
    public interface IPassiveSkillMonitor
    {
        void Active(UnitController uc);
        void Deactive(UnitController uc);
    }
}
