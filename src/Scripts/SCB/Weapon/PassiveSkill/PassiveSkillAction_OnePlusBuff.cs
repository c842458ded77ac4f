/*
 * Sets WeaponBase's static OnePlusBuff flag and shows the skill UI on each OnBuffPlus event while
 * active; deactivation undoes both.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_OnePlusBuff : PassiveSkillActionBase
	{
		protected override void OnActive(UnitController uc)
		{
			WeaponBase.OnePlusBuff = true;
			WeaponBase.OnBuffPlus += ShowUI;
		}

		protected override void OnDeactive(UnitController uc)
		{
			WeaponBase.OnePlusBuff = false;
			WeaponBase.OnBuffPlus -= ShowUI;
		}

		void ShowUI()
		{
			_skill?.Show(Vector3.zero);
		}
	}
}
