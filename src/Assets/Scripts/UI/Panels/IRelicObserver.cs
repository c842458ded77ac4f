/// <summary>
/// 遗物图标: 显示被动技能的触发, 冷却和数值
/// </summary>
public interface IRelicObserver {
	void Trigger();
	/// <summary>
	/// Each method updates one aspect of the icon independently of the others.
	/// </summary>
	void StartCD(float duration);
	void SetPercent(float percent);
	void SetText(string text);
	void Disable();
}
