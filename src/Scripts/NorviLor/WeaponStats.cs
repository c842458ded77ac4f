namespace NorviLor
{
    public class WeaponStats
    {
    }
}
