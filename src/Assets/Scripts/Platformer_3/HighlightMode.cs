public enum HighlightMode
{
}
