namespace SeldaVan
{
    /// <summary>
    /// buff作用对象. 默认(未设置)为目标: 随机生成的燃烧/出血词条不设置Target, 命中时施加给目标
    /// </summary>
    public enum IBuffTargetEnum
    {
        TARGET,
        OWNER,
        WEAPON,
    }
}
