/*
 * Lets every "Bow" action group on the owner pierce through targets at PierecePercent damage while
 * active. Deactivation only turns piercing off and leaves the percent as set.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	//穿透伤害被动词条
	public class PassiveSkillAction_Pierece : PassiveSkillActionBase
	{
		public float PierecePercent = 1;

		UnitController owner;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			foreach(PlayerBowActionGroup m in uc.ActionMgr.FindAllAcionGroups("Bow"))
			{
				m.PierceDamagePercent = PierecePercent;
				m.CanPierceThrough = true;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			foreach (PlayerBowActionGroup m in uc.ActionMgr.FindAllAcionGroups("Bow"))
			{
				m.CanPierceThrough = false;
			}
		}
	}
}
