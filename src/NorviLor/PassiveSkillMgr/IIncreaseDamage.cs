using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能: 增加伤害倍率
    /// </summary>
    public interface IIncreaseDamage
    {
        /// <summary>
        /// The ratio is asked for each target, so it may differ between targets.
        /// </summary>
        float GetRatio(UnitController target);
        void FlashIcon();
    }
}
