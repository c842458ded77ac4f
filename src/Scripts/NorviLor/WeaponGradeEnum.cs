namespace NorviLor
{
    /// <summary>
    /// 武器/词条品质, 按数值比较高低; 名称与数据库中的grade列一致.
    /// CUSTOM 不参与随机 (MinGrade 为 CUSTOM 的词条只能手动配置), 所以排在所有品质之后.
    /// </summary>
    public enum WeaponGradeEnum
    {
        WEAPON_NONE = 0,
        WHITE = 1,
        GREEN = 2,
        BLUE = 3,
        RED = 4,
        GOLD = 5,
        D = 6,
        CUSTOM = 100,
    }
}
