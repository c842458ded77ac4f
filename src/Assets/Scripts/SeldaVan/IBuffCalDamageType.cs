namespace SeldaVan
{
    /// <summary>
    /// buff参与伤害计算的阶段 (WeaponBase.CalDamage)
    /// </summary>
    public enum IBuffCalDamageType
    {
        /// <summary>
        /// 与EXTRA相同, 在最后加上额外伤害
        /// </summary>
        DEFAULT,
        /// <summary>
        /// 加在基础伤害上
        /// </summary>
        BASIC,
        /// <summary>
        /// 返回值累加到伤害倍率
        /// </summary>
        MULTIPLIER,
        /// <summary>
        /// 额外伤害
        /// </summary>
        EXTRA,
    }
}
