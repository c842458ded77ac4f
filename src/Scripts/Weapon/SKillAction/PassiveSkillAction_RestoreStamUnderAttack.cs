/*
 * Whenever the owner is beaten, adds one roll charge, capped at RollMax, as long as the count is
 * below the maximum; it also shows the skill and fires OnActionTriggered.
 */
using Mivador;
using SeldaVan;
using UnityEngine;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreStamUnderAttack : PassiveSkillActionBase
    {
        UnitController owner;
		public UnityEvent OnActionTriggered;
        private PlayerRollController rollCtrl;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
			rollCtrl = owner.GetComponent<PlayerRollController>();
			MessageCenter.shared.Register("UnitABeatUnitB", RecoverStam);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("UnitABeatUnitB", RecoverStam);
        }

        private void RecoverStam(object w, object l)
        {
            if (owner.Equals(l))
            {
                // When the count is already full, none of the effects run. Example: 2.6 of 3
                // becomes 3, not 3.6.
                if (rollCtrl.CurRollCount < rollCtrl.RollMax)
                {
					_skill?.Show(Vector3.zero);
					OnActionTriggered.Invoke();
					rollCtrl.CurRollCount = Mathf.Min(rollCtrl.CurRollCount + 1.0f, rollCtrl.RollMax);
                }
            }
        }
    }
}
