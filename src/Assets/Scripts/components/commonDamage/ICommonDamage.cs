/// <summary>
/// 普通伤害源, 可破坏草木 (标记)
/// </summary>
public interface ICommonDamage
{
}
