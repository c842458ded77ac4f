/*
 * State for a slot that holds data: Delete calls the screen's Delete, and C records the selected
 * slot as the copy source and switches to copy-paste.
 */
using UnityEngine;

namespace SCBUI
{
    /// <summary>
    /// 选中有数据的存档位: Delete 键删除, C 键复制到另一个存档位
    /// </summary>
    public class NormalSaveState : SaveUiState
    {
        public NormalSaveState(SaveDataUI ui) : base(ui)
        {
        }

        public override void HandleInput()
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                ui.Delete();
            }
            else if (Input.GetKeyDown(KeyCode.C))
            {
                // The source goes into the static field shared by all states so that the
                // copy-paste state can read it; a negative index means nothing is selected and no
                // switch happens.
                copySource = ui.GetCurrentIndex();
                if (copySource >= 0)
                {
                    ui.Switch(SaveDataUI.State.CopyPaste);
                }
            }
        }
    }
}
