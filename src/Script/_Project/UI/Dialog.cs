namespace SCBUI
{
	/// <summary>
	/// 对话框: 类名即对话时禁用/恢复输入所用的键 (UnitUtility.EnableInput(..., "Dialog"))
	/// </summary>
	public static class Dialog
	{
	}
}
