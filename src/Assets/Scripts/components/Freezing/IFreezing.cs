/// <summary>
/// 冰冻源 (标记)
/// </summary>
public interface IFreezing
{
}
