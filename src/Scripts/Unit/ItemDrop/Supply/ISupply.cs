/// <summary>
/// 追踪到目标后生效的补给 (能量球等)
/// </summary>
public interface ISupply
{
    void OnHit(SeldaVan.UnitController uc);
}
