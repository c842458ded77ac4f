/*
 * Relays hits to the damage source stored in RealWeapon, and ignores them while none is assigned.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class FakeWeapon : MonoBehaviour, IDamageSource
    {
        public IDamageSource RealWeapon { get; set; }

        public void OnHitTarget(UnitController target, GameObject source)
        {
            RealWeapon?.OnHitTarget(target, source);
        }
    }
}
