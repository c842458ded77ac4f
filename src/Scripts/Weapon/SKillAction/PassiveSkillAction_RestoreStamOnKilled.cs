/*
 * Adds restorePercent to the owner's roll count when the owner kills a unit on EnemyLayers with an
 * allowed weapon type. The UnitAKillUnitB message carries the damage parameters in w and the
 * killed unit in l. Param exposes restorePercent.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreStamOnKilled : PassiveSkillActionBase
    {
        [Header("武器类型限制 空为不限制")]
        public string WeaponType = "Bow";//空字符串为不限制

        [Header("回复量 以格计算")]
        public float restorePercent = 0.2f;

        [Header("Layer组别")]
        public LayerMask EnemyLayers;

        UnitController owner;

        private PlayerHit hit;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            MessageCenter.shared.Register("UnitAKillUnitB", OnEnemyDead);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("UnitAKillUnitB", OnEnemyDead);
        }

        bool CheckWeaponType(string target_type)
        {
            // An empty WeaponType accepts any weapon; otherwise the names must match exactly, for
            // example "Bow".
            if(WeaponType == string.Empty)
            {
                return true;
            }
            return target_type == WeaponType;
        }

		private void OnEnemyDead(object w, object l)
		{
			var wp = w as UnitDamageParam;
			var target_controller = l as UnitController;
			if (wp != null && target_controller != null)
			{
				if (owner == wp.Source && CheckWeaponType(wp.WeaponType))
				{
					// Shift binds tighter than AND, so the victim's layer index becomes a one-bit
					// mask that is tested against EnemyLayers. For example, layer 8 gives 256,
					// which passes only if that bit is set.
					if ((1 << target_controller.gameObject.layer & EnemyLayers) == 0)
						return;

					// The controller is looked up again on each kill instead of being cached.
					PlayerRollController pc = owner.transform.GetComponent<PlayerRollController>();
					if ((pc != null))
					{
						pc.CurRollCount += restorePercent;
						_skill?.Show(Vector3.zero);
					}
				}
			}

		}
        

        public override object Param => restorePercent;
        
    }
}
