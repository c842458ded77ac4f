/*
 * One-handed sword that shakes the camera on the third combo step and posts its serialized hit
 * sound on every hit.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponSingleHandSword : WeaponBase
    {
        [SerializeField]
        private string hitSound;
        [SerializeField]
        private float shakeDistance = 0.03f;

        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            base.OnHitTarget(targetUC, source);

            // The float property is rounded, so a value of 2.6 counts as step 3.
            if (Mathf.RoundToInt(Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", 0)) == 3)
            {
                var camera = Camera.main;
                if (camera != null)
                {
                    var toTarget = targetUC.transform.position - source.transform.position;
                    toTarget.z = 0;
                    ShakeCamera(camera, toTarget, shakeDistance, 0.03f);
                }
            }

            PostHitEvent(hitSound, source);
        }
    }
}
