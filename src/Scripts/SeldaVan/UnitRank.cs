namespace SeldaVan
{
    /// <summary>
    /// 单位等级 (UnitConfig 按等级挑选单位预制体; 取值来自配置资源)
    /// </summary>
    public enum UnitRank
    {
    }
}
