namespace NorviLor
{
    public interface IOwnable
    {
    }
}
