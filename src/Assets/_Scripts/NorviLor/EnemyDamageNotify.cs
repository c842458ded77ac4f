/*
 * Forwards a reported hit to the weapon assigned to Weapon, and does nothing when none is set.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    [DisallowMultipleComponent]
    public class EnemyDamageNotify : MonoBehaviour, IDamageSource
    {
        public IWeapon Weapon { get; set; }

        public void OnHitTarget(UnitController target, GameObject source)
        {
            Weapon?.OnHitTarget(target, source);
        }
    }
}
