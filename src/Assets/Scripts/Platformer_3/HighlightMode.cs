/// <summary>
/// 可拾取物被选中时的描边方式
/// </summary>
public enum HighlightMode
{
    FilledOnly,
    OutlineFilled,
}
