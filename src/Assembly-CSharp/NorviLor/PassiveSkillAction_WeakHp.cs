/*
 * While active, lowers the owner's IncreaseAllInjure property by ReduceDamagePercent and adds
 * damage the owner takes to WeakHp. Update drains WeakHp from CurrentHP in chunks of up to
 * ReduceHp every Interval seconds. Each hit the owner deals clears up to RecoverHp of WeakHp
 * before it can drain.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_WeakHp : PassiveSkillActionBase
    {
        public int ReduceHp = 5;

        public int RecoverHp = 5;

        public float Interval = 0.25f;
        public float ReduceDamagePercent = 0.5f;

        UnitController owner;

        float timer = 0;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnMessage);
            owner.AddUnitProperty("IncreaseAllInjure", -ReduceDamagePercent);
        }

        protected override void OnDeactive(UnitController uc)
        {
            owner = null;
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnMessage);
            uc.AddUnitProperty("IncreaseAllInjure", ReduceDamagePercent);
        }

        void OnMessage(object w, object l)
        {
            var dp= w as UnitDamageParam;
            if (dp.Source == owner && owner.WeakHp > 0)
            {
                var val = Mathf.Min(owner.WeakHp, RecoverHp);
                owner.WeakHp -= val;
            }

            // A hit on the owner resets the timer, so draining pauses for a full Interval after
            // each hit.
            if (owner.Equals(l))
            {
                timer = 0.0f;
                owner.WeakHp += dp.Damage;
            }
        }

        private void Update()
        {
            if (owner == null || owner.WeakHp <= 0) { return; }

            // E.g. WeakHp 12 with ReduceHp 5 drains 5, then 5, then 2, one chunk per interval.
            if (timer > Interval)
            {
                timer = 0;
                var val = Mathf.Min(owner.WeakHp, ReduceHp);
                owner.WeakHp -= val;
                owner.CurrentHP -= val;
            }

            timer += Time.deltaTime;
        }
    }
}
