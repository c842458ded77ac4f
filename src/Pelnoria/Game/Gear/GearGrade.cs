namespace NorviLor
{
    /// <summary>
    /// 装备品级 (取值来自装备预制体)
    /// </summary>
    public enum GearGrade
    {
    }
}
