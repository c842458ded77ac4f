using SeldaVan;

namespace UnitSpawn
{
    /// <summary>
    /// 单位被替换 (如变身) 时的通知
    /// </summary>
    public delegate void ReplaceUnit(UnitController oldUnit, UnitController newUnit);
}
