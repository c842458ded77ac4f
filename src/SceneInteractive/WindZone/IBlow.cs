/// <summary>
/// 会被风吹动 (标记)
/// </summary>
public interface IBlow
{
}
