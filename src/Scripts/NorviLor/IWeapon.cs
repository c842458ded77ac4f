namespace NorviLor
{
    public interface IWeapon
    {
    }
}
