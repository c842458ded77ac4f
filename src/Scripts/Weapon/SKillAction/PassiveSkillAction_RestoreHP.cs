/*
 * Regenerates HP after the owner is beaten while below HPRecoverThreshold. CheckHP arms recovery
 * after a short delay. Update then adds 1 HP each time the accumulated per-second rate reaches 1,
 * and stops at the threshold.
 */
using Mivador;
using UnityEngine;
using SeldaVan;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreHP : PassiveSkillActionBase
    {
        //转为吸血职业技能
        public int HPRecoverThreshold = 40;
        public int HPRecoverPerSec = 3;

        private float HPSum = 0.0f;

        UnitController owner;

        bool beginRecoverHP;
        float beginRecoverTime;
        float startHP;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            //beat
            MessageCenter.shared.Register("UnitABeatUnitB", CheckHP);
            // Runs the check once on activation with the owner as the beaten unit, so recovery
            // starts at once if HP is already low.
            CheckHP(null, owner);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("UnitABeatUnitB", CheckHP);
        }

        private void CheckHP(object w, object l)
        {
            if (owner.Equals(l))
            {
                if (owner.CurrentHP < HPRecoverThreshold)
                {
                    startHP = owner.CurrentHP;
                    // Recovery is armed only while HP is above 0. Each new hit below the threshold
                    // pushes the 0.3 second delay back.
                    beginRecoverHP = startHP>0;
                    beginRecoverTime = Time.time + 0.3f;
                    _skill?.Show(Vector3.zero);
                }
            }
        }
        void Update()
        {
            if (beginRecoverHP && Time.time > beginRecoverTime)
            {
                // Example: at 3 per second the sum reaches 1 after about 0.33 s and grants 1 HP.
                // Any excess over 1 is dropped when the sum resets.
                HPSum += Time.deltaTime * HPRecoverPerSec;
                if (HPSum >= 1f)
                {
                    // Capped at the threshold, so with the default of 40 recovery never lifts HP
                    // above 40.
                    owner.CurrentHP = Mathf.Min(owner.CurrentHP + 1, HPRecoverThreshold);
                    HPSum = 0.0f;
                }
                if (owner.CurrentHP >= HPRecoverThreshold)
                {
                    beginRecoverHP = false;
                }
            }
        }

    }
}
