/*
 * Implementers report a stage and extra damage for a target from the current damage.
 */
using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能: 武器命中时追加固定伤害
    /// </summary>
    public interface IExtraDamage
    {
        ExtraDamageStage Stage { get; }
        int GetExtraDamage(UnitController target, int damage);
    }
}
