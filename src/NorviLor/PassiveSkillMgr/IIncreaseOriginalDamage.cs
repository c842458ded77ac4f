/*
 * Implementers compute added base damage from owner, target and current original damage, and flash
 * an icon.
 */
using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能: 增加武器原始伤害
    /// </summary>
    public interface IIncreaseOriginalDamage
    {
        int GetIncOriginalDamage(UnitController owner, UnitController target, int current_org_damage);
        void FlashIcon();
    }
}
