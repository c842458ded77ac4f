namespace SeldaVan
{
    /// <summary>
    /// 额外伤害以哪个伤害为基数计算
    /// </summary>
    public enum IBuffCalSource
    {
        DEFAULT,
        /// <summary>
        /// 基础伤害
        /// </summary>
        BASIC,
        /// <summary>
        /// 乘以倍率后的伤害
        /// </summary>
        WITH_MULTIPLIER,
    }
}
