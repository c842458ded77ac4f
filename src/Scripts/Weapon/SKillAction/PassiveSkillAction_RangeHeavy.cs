/*
 * On each PLAYER_DAMAGE_OTHERS message whose payload is a full-strength PlayerDamageParam, deals
 * splash damage to every unit with a UnitHit in a circle around the hit target. The unit that
 * matches the target takes Percent of the original value, and each other unit takes AoePercent.
 */
using Mivador;
using UnityEngine;
using System.Linq;
using SeldaVan;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RangeHeavy : PassiveSkillActionBase
    {
        //重磅一击
        public float Percent = 1.5f;
        //触发范围
        public float AoeRadius = 1.5f;
        //触发效果
        public float AoePercent = 0.75f;

        public LayerMask AoeMask;

        UnitController owner;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            MessageCenter.shared.Register("PLAYER_DAMAGE_OTHERS", OnRangeArrow);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnRangeArrow);
        }

        private void OnRangeArrow(object w, object l)
        {
			// Any other payload type is ignored.
			if (l is PlayerDamageParam result)
            {
                if (result.FullStrength)
                {
                    var hit_list = Physics2D.OverlapCircleAll(result.Target.transform.position, AoeRadius, AoeMask).Select(m => m.GetComponent<UnitHit>()).Where(m => m);
                    foreach (var one in hit_list)
                    {
                        // Example: a Value of 20 gives the target round(1.5 × 20) = 30 and each
                        // neighbour round(0.75 × 20) = 15. The null argument attaches no buff.
                        one.DealDamage(Mathf.RoundToInt((one == result.Target ? Percent : AoePercent) * result.Value), owner, null);
                    }
                }
            }
        }
    }
}
