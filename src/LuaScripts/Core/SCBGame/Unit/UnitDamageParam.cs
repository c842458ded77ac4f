/*
 * Plain data holder for one damage event, with fields for the source unit, the amount, the HP
 * before the damage, a buff and a weapon type.
 */
using NorviLor;

namespace SeldaVan
{
    public class UnitDamageParam
    {
        public UnitController Source;
        public bool Extra;
        public int Damage;
        public int HpBeforeDamage;
        public BuffMgr.BuffEnum Buff;
        public string WeaponType;
    }
}
