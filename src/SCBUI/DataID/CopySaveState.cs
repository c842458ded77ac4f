/*
 * Copy state for the save screen. On confirm it deep-clones the source record into the selected
 * slot, saves, refreshes that slot's row, and returns to normal. Cancel just clears the source.
 */
using ProtoBuf;

namespace SCBUI
{
    /// <summary>
    /// 复制存档: 选择目标存档位后确认, 来源存档的数据复制到目标
    /// </summary>
    public class CopySaveState : SaveUiState
    {
        public CopySaveState(SaveDataUI ui) : base(ui)
        {
        }

        public override void Confirm()
        {
            var target = ui.GetCurrentIndex();
            var records = PrefsUtil.SaveData.Records;
            // Rejects no selection, no source, copying onto itself, and a source past the end; the
            // state stays unchanged in these cases.
            if (target < 0 || copySource < 0 || target == copySource || copySource >= records.Count)
            {
                return;
            }

            // A deep clone keeps the target independent of the source record.
            var copy = Serializer.DeepClone(records[copySource]);
            records[target] = copy;
            PrefsUtil.Save();

            var items = ui.GetComponentsInChildren<SaveRecord>();
            if (target < items.Length)
            {
                items[target].Setup(target + 1, copy);
            }
            ui.UpdateActiveRecords(PrefsUtil.SaveData.Index);
            // Clearing the shared source stops a later confirm from reusing it.
            copySource = -1;
            ui.Switch(SaveDataUI.State.Normal);
        }

        public override bool Cancel()
        {
            copySource = -1;
            ui.Switch(SaveDataUI.State.Normal);
            return true;
        }
    }
}
