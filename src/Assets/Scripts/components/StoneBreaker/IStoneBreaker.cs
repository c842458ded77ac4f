/// <summary>
/// 可破坏石头 (标记)
/// </summary>
public interface IStoneBreaker
{
}
