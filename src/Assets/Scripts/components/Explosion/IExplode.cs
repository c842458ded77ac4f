/// <summary>
/// 爆炸
/// </summary>
public interface IExplode
{
    /// <summary>
    /// 恢复爆炸期间忽略的碰撞
    /// </summary>
    void ResetIgnoreCollisions();
}
