/*
 * After each roll ends, refills the owner's roll count to its maximum when the owner's current HP
 * is at or below hpThreshold, then fires OnActionTriggered and shows the skill.
 */
using Mivador;
using SeldaVan;
using UnityEngine;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RecoverStamLowHP : PassiveSkillActionBase
    {
        public float hpThreshold = 20.0f;
		public UnityEvent OnActionTriggered;
        private UnitController owner;
        private PlayerRollController rollCtrl;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			rollCtrl = owner.gameObject.GetComponent<PlayerRollController>();
			MessageCenter.shared.Register("EndRoll", EndRoll);
		}

		protected override void OnDeactive(UnitController uc)
		{
			owner = null;
			MessageCenter.shared.UnRegister("EndRoll", EndRoll);
		}

        private void EndRoll(object w, object l)
        {
            // The threshold is compared with raw CurrentHP rather than a fraction of max HP. With
            // the default, this triggers at 20 HP or less.
            if(owner.CurrentHP <= hpThreshold)
            {
				rollCtrl.CurRollCount = rollCtrl.RollMax;
				OnActionTriggered.Invoke();
				_skill?.Show(Vector3.zero);
			}
		}
    }
}
