/*
 * Fist weapon that scales knockback by combo step and shakes the camera on one chosen step. The
 * current attack index comes from the owning unit's PLAYER_ATTACK_INDEX property.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponFist : WeaponBase
    {
        [SerializeField]
        private int knockBackIndex;
        [SerializeField]
        private float knockBackDistance = 3;

        [SerializeField]
        private float shakeDistance = 0.03f;

        public bool CanAccumulate = false;

        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            base.OnHitTarget(targetUC, source);

            float knockback;

            // The property is a float, so it is rounded before comparing with the serialized
            // index.
            var index = Mathf.RoundToInt(Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", 0));
            if (index == knockBackIndex)
            {
                var camera = Camera.main;
                if (camera != null)
                {
                    var toTarget = targetUC.transform.position - source.transform.position;
                    toTarget.z = 0;
                    // The camera shakes visibly only when the chosen index is also 3; otherwise
                    // the shake distance is 0.
                    float shakeDist = index == 3 ? shakeDistance : 0;
                    ShakeCamera(camera, toTarget, shakeDist, 0.03f);
                }
                knockback = knockBackDistance;
            }
            else
            {
                // Other combo steps push at 30 percent. A distance of 3 gives 0.9.
                knockback = knockBackDistance * 0.3f;
            }

            KnockBackUnit.KnockBack2(source, targetUC, Mgr.UC.UnitMovementDirection, knockback, 0.2f);
        }
    }
}
