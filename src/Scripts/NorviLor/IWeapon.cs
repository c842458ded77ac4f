/*
 * Contract for a weapon held by a UnitWeaponMgr through Mgr. It covers display data (category,
 * grade, icon, ammo text, title, glitter color) and combat numbers. It also covers activation and
 * deactivation on a unit, drop-off and a special skill, and hits arrive through the inherited
 * OnHitTarget.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 武器: 由 UnitWeaponMgr 持有, 成为当前武器时激活
    /// </summary>
    public interface IWeapon : IDamageSource
    {
        UnitWeaponMgr Mgr { get; set; }

        string CategoryName { get; }

        GameObject WeaponGameObject { get; }

        WeaponGradeEnum Grade { get; }

        Sprite Icon { get; }

        string AmmoStatus { get; }

        string WeaponTitle { get; }

        float BuffBoost { get; }

        float StunDuration { get; }

        Color GlitterColor { get; }

        void OnActive(UnitController uc);

        void OnDeactive(UnitController uc);

        void OnDropOff();

        void CastSpecialSkill(UnitController caster);
    }
}
