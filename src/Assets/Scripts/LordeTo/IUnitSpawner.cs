namespace LordeTo
{
    /// <summary>
    /// 房间的单位生成配置 (挂在地牢管理器上, 由 DungeonMgr 分给房间)
    /// </summary>
    public interface IUnitSpawner
    {
    }
}
