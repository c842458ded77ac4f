namespace SeldaVan
{
    public class UnitWeaponMgr
    {
    }
}
