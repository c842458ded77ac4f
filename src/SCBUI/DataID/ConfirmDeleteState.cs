/*
 * Save-screen state that deletes the selected record on confirm and returns to the normal state on
 * cancel.
 */
namespace SCBUI
{
    /// <summary>
    /// 确认删除选中的存档
    /// </summary>
    public class ConfirmDeleteState : SaveUiState
    {
        public ConfirmDeleteState(SaveDataUI ui) : base(ui)
        {
        }

        public override void Confirm()
        {
            ui.DeleteCurrent();
        }

        public override bool Cancel()
        {
            ui.Switch(SaveDataUI.State.Normal);
            return true;
        }
    }
}
