/// <summary>
/// 暂停级别: 战斗内(顿帧, 弹出提示), 游戏菜单, 最高(Steam界面)
/// </summary>
public enum PauseLevel
{
    Battle,
    Game,
    Max
}
