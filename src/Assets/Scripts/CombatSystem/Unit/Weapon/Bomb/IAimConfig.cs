namespace NorviLor
{
    /// <summary>
    /// 投掷时需要瞄准的物件 (标记)
    /// </summary>
    public interface IAimConfig
    {
    }
}
