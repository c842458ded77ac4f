/*
 * Declares the contract for a buff, either a state on a unit or an affix on a weapon or item. It
 * covers identity and stacking limit, grade and minimum grade, target, owner and managing BuffMgr,
 * and display text. It also covers damage calculation with its critical flag, damage type and base
 * source, plus hooks for start, end, timer reset, effect scaling, pick-up and drop.
 */
using NorviLor;

namespace SeldaVan
{
    /// <summary>
    /// buff接口: 单位身上的状态, 或武器/道具上的词条
    /// </summary>
    public interface IBuff
    {
        BuffMgr.BuffEnum BuffType { get; }
        string BuffID { get; }
        int MaxBuffCount { get; set; }
        BuffMgr Parent { get; set; }
        WeaponGradeEnum Grade { get; set; }
        WeaponGradeEnum MinGrade { get; }
        IBuffTargetEnum Target { get; }
        IOwnable Owner { get; set; }
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// 暴击
        /// </summary>
        bool Critical { get; }
        IBuffCalDamageType CalDamageType { get; }
        IBuffCalSource CalSource { get; }

        /// <summary>
        /// 计算伤害
        /// </summary>
        /// <param name="owner">buff的持有者</param>
        /// <param name="target">目标</param>
        /// <param name="orgDamage">原始伤害</param>
        float CalDamage(UnitController owner, UnitController target, float orgDamage = 0f);

        IBuff ShallowCopy();
        void AdjustEffect(float adjustModifier);
        void StartBuff();
        void EndBuff();
        void ResetTimer();

        /// <summary>
        /// 拥有者拿起该buff
        /// </summary>
        void OnPickUp();

        /// <summary>
        /// 拥有者放下该buff
        /// </summary>
        void OnDropOff();
    }
}
