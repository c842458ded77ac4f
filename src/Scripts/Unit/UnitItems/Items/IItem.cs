namespace NorviLor
{
    public interface IItem
    {
    }
}
