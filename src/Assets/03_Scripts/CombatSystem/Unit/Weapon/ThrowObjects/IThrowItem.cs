namespace NorviLor
{
    public interface IThrowItem
    {
    }
}
