/*
 * Conditions are tested per unit with CanTrigger and attached or detached through Active and
 * Deactive.
 */
using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能的触发条件
    /// </summary>
    public interface IPassiveCondition
    {
        bool CanTrigger(UnitController uc);
        void Active(UnitController uc);
        void Deactive(UnitController uc);
    }
}
