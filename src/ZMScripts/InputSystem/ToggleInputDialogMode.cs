/*
 * Fungus command that copies dialogMode into InputMgr's DialogMode, then continues the flowchart
 * at once.
 */
using Fungus;
using UnityEngine;

namespace SCBInput {
	[CommandInfo("Input", "Toggle Dialog Mode", "切换战斗和对话框的输入")]
	public class ToggleInputDialogMode : Command {
		[SerializeField]
		private BooleanData dialogMode;

		public override void OnEnter() {
			InputMgr.shared.DialogMode = dialogMode.Value;
			Continue();
		}
	}
}
