namespace NorviLor
{
    public interface IShield
    {
    }
}
