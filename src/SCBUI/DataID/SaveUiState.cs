namespace SCBUI
{
    /// <summary>
    /// 存档界面的状态: 每帧处理输入, 确认, 取消 (Cancel 返回 true 表示已处理, 界面不关闭)
    /// </summary>
    public abstract class SaveUiState
    {
        /// <summary>
        /// 复制存档时的来源存档位
        /// </summary>
        protected static int copySource = -1;

        protected readonly SaveDataUI ui;

        protected SaveUiState(SaveDataUI ui)
        {
            this.ui = ui;
        }

        public virtual void HandleInput()
        {
        }

        /// <summary>
        /// 把选中的存档位设为当前存档
        /// </summary>
        public virtual void Confirm()
        {
            var index = ui.GetCurrentIndex();
            if (index < 0)
            {
                return;
            }
            PrefsUtil.SaveData.Index = index;
            PrefsUtil.Save();
            ui.UpdateActiveRecords(index);
        }

        public virtual bool Cancel()
        {
            return false;
        }
    }
}
