namespace SeldaVan
{
    /// <summary>
    /// 单位头顶弹出的一条记录 (伤害, 回血, 金币...)
    /// </summary>
    public interface IUnitUiRecord
    {
        void CreateUI(UnitController uc);
    }
}
