/*
 * Generic door contract: each door exposes its room and whether it is an entrance.
 */
namespace ProceduralDungeon
{
    /// <summary>
    /// 图中的边端点（门），连接到所在的房间
    /// </summary>
    public interface IDoor<V>
    {
        V Room { get; }

        bool IsEntrance { get; }
    }
}
