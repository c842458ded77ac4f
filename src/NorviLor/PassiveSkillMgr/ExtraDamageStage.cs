namespace NorviLor
{
    /// <summary>
    /// 被动技能额外伤害的计算阶段
    /// </summary>
    public enum ExtraDamageStage
    {
        /// <summary>
        /// 基于乘以倍率后的伤害
        /// </summary>
        Normal,
        /// <summary>
        /// 基于再加上Normal额外伤害后的伤害
        /// </summary>
        Post,
    }
}
