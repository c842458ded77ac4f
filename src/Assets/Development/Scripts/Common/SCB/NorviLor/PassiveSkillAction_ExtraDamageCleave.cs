/*
 * Spreads part of a hit's damage to units around its target. Two messages feed the same routine.
 * "UnitABeatUnitB" qualifies when its damage parameter is marked Extra, and "DEAL_EXTRA_DAMAGE"
 * carries a damage record and a controller. OnCleaveDamage then damages each UnitHit within
 * AoeRadius of the target, plays a cleave effect on each, and shows the skill once.
 */
using System.Linq;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamageCleave : PassiveSkillActionBase
    {
        public float AoeRadius = 1f;
        public float AoePercent = 0.5f;
        public LayerMask AoeMask;

        private UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            Share<MessageCenter>.shared.Register("UnitABeatUnitB", OnUnitBeat);
            Share<MessageCenter>.shared.Register("DEAL_EXTRA_DAMAGE", OnExtraDamage);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnUnitBeat);
            Share<MessageCenter>.shared.UnRegister("DEAL_EXTRA_DAMAGE", OnExtraDamage);
        }

        private void OnUnitBeat(object w, object l)
        {
            var param = w as UnitDamageParam;
            var target = l as UnitController;
            // Requires an Extra-flagged damage parameter and a controller target; anything else is
            // ignored.
            if(param == null || !param.Extra || target == null)
            {
                return;
            }

            var targetHit = target.GetComponentInChildren<UnitHit>();
            OnCleaveDamage(targetHit, param.Damage);
        }

        private void OnExtraDamage(object w, object l)
        {
            var record = l as DamageRecord;
            var ctrl = w as UnitController;
            if(record == null)
            {
                return;
            }

            var targetHit = ctrl.GetComponentInChildren<UnitHit>();
            OnCleaveDamage(targetHit, record.Value);
        }

        private void OnCleaveDamage(UnitHit target, int damage)
        {
            // Colliders are mapped to UnitHit, and those without one are dropped by the Where
            // filter through Unity's object truthiness.
            foreach (var unit in Physics2D.OverlapCircleAll(target.transform.position, AoeRadius, (int)AoeMask).Select(m => m.GetComponent<UnitHit>()).Where(m => m))
            {
                // The original target gets 0 and everyone else gets AoePercent: 50 damage at 0.5
                // gives 25 to each neighbour.
                int extraDamage = Mathf.RoundToInt(((unit == target ? 0f : AoePercent) * damage));
                unit.DealDamage(extraDamage, owner, null, false);
                // The effect plays on the original target as well, since it is still in the loop.
                ShowSfx(unit.UnitCtrl);
            }

            _skill?.Show(Vector3.zero);
        }

        private void ShowSfx(UnitController unit)
        {
            // Loads the prefab from Resources and instantiates one copy per damaged unit.
            var sfx = GameObject.Instantiate(Resources.Load<GameObject>("VisualEffect/CleaveDamageSfx"));
            unit.ShowSfx(sfx);
        }
    }
}
