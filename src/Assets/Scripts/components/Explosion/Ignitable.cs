/// <summary>
/// 可燃物 (草, 树, 漏油...)
/// </summary>
public interface Ignitable
{
    bool IsIgnited { get; }

    void Extinguish();
}
