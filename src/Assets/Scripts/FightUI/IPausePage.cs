using UnityEngine.EventSystems;

namespace SCBUI {
    /// <summary>
    /// 暂停菜单的一页 (背包, 遗物书, 系统), 由 FightUI_PauseMenu 转发输入
    /// </summary>
    public interface IPausePage {
        bool IsBusy { get; }

        /// <summary>
        /// MoveDirection is the EventSystems enum: Left, Up, Right, Down or None.
        /// </summary>
        void HandleMove(MoveDirection dir);

        void HandleSubmit();

        void ClearAll();
    }
}
