namespace SeldaVan
{
    /// <summary>
    /// 延后生效的单位属性 (进入下一场景时 ApplyPendingProperties 生效, 再下一次时撤销)
    /// </summary>
    public interface IPendingProp
    {
        string Name { get; }

        void Apply(UnitController uc);

        void Cancel(UnitController uc);
    }
}
