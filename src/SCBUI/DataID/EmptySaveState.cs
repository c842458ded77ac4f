namespace SCBUI
{
    /// <summary>
    /// 选中空存档位: 只能选为当前存档 (开始新游戏)
    /// </summary>
    public class EmptySaveState : SaveUiState
    {
        public EmptySaveState(SaveDataUI ui) : base(ui)
        {
        }
    }
}
