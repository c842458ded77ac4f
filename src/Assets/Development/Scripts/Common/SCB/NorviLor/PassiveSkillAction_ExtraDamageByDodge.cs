/*
 * On activation, deals a fixed damage from the owner to each UnitHit found among colliders within
 * radius on mask. It keeps no state afterwards.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamageByDodge : PassiveSkillActionBase
    {
        [SerializeField]
        private int damage = 90;

        [SerializeField]
        private float radius = 1.0f;

        [SerializeField]
        private LayerMask mask;

        protected override void OnActive(UnitController uc)
        {
            // Colliders without a UnitHit are skipped.
            foreach(var c in Physics2D.OverlapCircleAll(uc.transform.position, radius, (int)mask))
            {
                UnitHit hit = c.GetComponent<UnitHit>();
                if(hit)
                {
                    hit.DealDamage(damage, uc, null);
                }
            }
        }
    }
}
