/*
 * Two Behavior Designer conditions that test the current weapon of a UnitController found among
 * the parents: BDPlayerWeaponCategory compares its CategoryName, and BDPlayerWeaponName compares
 * the weapon object's name. Both look the controller up once in OnStart and fail when nothing
 * matches.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rewired;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/BDPlayerWeaponCategory")]
    [TaskDescription("whether player have a special type of weapon")]

    public class BDPlayerWeaponCategory : Conditional
    {
        public SharedString WeaponName;

        UnitController uc;

        public override void OnStart()
        {
            uc = gameObject.GetComponentInParent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            TaskStatus status = TaskStatus.Failure;

            if (uc != null)
            {
                IWeapon weapon = uc.Weapons.CurWeapon();
                if (weapon != null)
                {
                    // string.Equals here is ordinal and case-sensitive, so "hammer" does not match
                    // "Hammer".
                    status = weapon.CategoryName.Equals(WeaponName.Value) ? TaskStatus.Success : TaskStatus.Failure;
                }
            }

            return status;
        }
    }

    public class BDPlayerWeaponName : Conditional
    {
        public SharedGameObject Target;
        public SharedString WeaponName;
        public SharedBool Fuzzy;

        UnitController uc;

        public override void OnStart()
        {
            var target = GetDefaultGameObject(Target.Value);
            uc = target.GetComponentInParent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            bool result = false;
            // Only weapons that are WeaponBase instances are checked by name; any other IWeapon
            // fails.
            var weapon = uc.Weapons.CurWeapon() as WeaponBase;
            if (weapon != null)
            {
                if (Fuzzy.Value)
                {
                    // Fuzzy mode tests containment against the raw name, so a "(Clone)" suffix
                    // does not matter.
                    result = weapon.name.Contains(WeaponName.Value);
                }
                else
                {
                    string weaponName = weapon.name;
                    string keyword = "(Clone)";
                    // IndexOf is failed when trim by unicode characters, use manual code instead.
                    if (weaponName.LastIndexOf(keyword, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // Example: "Hammer (Clone)" loses its last seven characters and the
                        // trailing space, becoming "Hammer" before the exact comparison.
                        weaponName = weaponName.Substring(0, weaponName.Length - keyword.Length).TrimEnd(' ');
                    }
                    result = weaponName.Equals(WeaponName.Value);
                }
            }
            
            if(!result)
            {
                return TaskStatus.Failure;
            }
            
            return TaskStatus.Success;
        }
    }
}
