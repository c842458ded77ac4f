/*
 * Kick weapon that shakes the camera on every hit and pushes the target harder the farther the
 * player has moved in the current foot action. Knockback distance depends on the attack index and
 * on the active action group.
 */
using SeldaVan;
using SCBUtility;
using UnityEngine;

namespace NorviLor
{
    public class WeaponFoot : WeaponBase
    {
        [SerializeField]
        private float knockBackMin = 1.5f;
        [SerializeField]
        private float knockBackMax = 5f;
        public float MinKnockbackDistance { get { return knockBackMin; } }

        [SerializeField]
        private float attackSpeedMultiplier = 1f;
        /// <summary>
        /// Never below 1, so a smaller multiplier cannot slow attacks.
        /// </summary>
        public float AttackSpeed { get { return Mathf.Max(attackSpeedMultiplier, 1.0f); } }

        [SerializeField]
        private float shakeDistance = 0.03f;

        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            base.OnHitTarget(targetUC, source);

            float knockback;
            Camera camera = Camera.main;
            if (camera != null)
            {
                var toTarget = targetUC.transform.position - source.transform.position;
                toTarget.z = 0;
                float shakeDist = shakeDistance;
                ShakeCamera(camera, toTarget, shakeDist, 0.03f);
            }

            //计算击退
            if(Mathf.RoundToInt(Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", 0))>1)
            {
                var footState = Mgr.UC.ActionMgr.ActiveActionCategory as PlayerFootActionGroup;
                if(footState != null)
                {
                    // Uses the distance from the rush start point when there is one, otherwise the
                    // group's MoveDistance.
                    var dist = footState.RushStartPos.HasValue ? Vector3.Distance(footState.RushStartPos.Value, Mgr.UC.transform.position) : footState.MoveDistance;
                    // Mathf.Lerp clamps the ratio to 0..1. With min 1.5, max 5, a distance of 2
                    // and MaxDistance 4, the ratio is 0.5 and the knockback is 3.25.
                    knockback = Mathf.Lerp(knockBackMin, knockBackMax, dist / footState.MaxDistance);
                }
                else
                {
                    // Without a foot action group, or on the first attack index, the push drops to
                    // a tenth of the minimum (0.15 by default).
                    knockback = knockBackMin * 0.1f;
                }
            }
            else
            {

                knockback = knockBackMin * 0.1f;
            }

            KnockBackUnit.KnockBack2(source, targetUC, Mgr.UC.UnitMovementDirection, knockback, 0.2f);
        }
    }
}
