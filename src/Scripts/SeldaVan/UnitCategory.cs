namespace SeldaVan
{
    /// <summary>
    /// 敌人类型 (房间出口与单位配置按它匹配; None 表示不限)
    /// </summary>
    public enum UnitCategory
    {
        None,
        Normal,
    }
}
