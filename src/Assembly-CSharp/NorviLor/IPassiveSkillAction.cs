using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 被动技能的效果, 由监视器触发
    /// </summary>
    public interface IPassiveSkillAction
    {
        /// <summary>
        /// 描述文本的格式化参数
        /// </summary>
        object Param { get; }
        void Active(UnitController uc);
        void Deactive(UnitController uc);
    }
}
