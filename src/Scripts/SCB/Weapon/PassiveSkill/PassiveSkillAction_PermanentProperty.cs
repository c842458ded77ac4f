/*
 * Raises max HP and the roll limit once on activation, each only if its flag is set, and records
 * each raise as a unit property.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	//常增属性被动词条
	public class PassiveSkillAction_PermanentProperty : PassiveSkillActionBase
	{
		[Header("增加HP上限")]
		public bool HpMaxInc;
		public int HpMaxIncValue;
		[Header("翻滚上限")]
		public bool RollMax;
		public int RollMaxValue;

		protected override void OnActive(UnitController uc)
		{
			if (HpMaxInc)
			{
				uc.HPMAX += HpMaxIncValue;
				// Integer division: a raise of 50 records 2, and any raise under 20 records 0.
				uc.AddUnitProperty("IncreaseHpMax", HpMaxIncValue / 20);
			}


			if (RollMax)
			{
				var playerRoll = uc.GetComponent<PlayerRollController>();
				if(playerRoll != null)
				{
					playerRoll.RollMax += RollMaxValue;
					uc.AddUnitProperty("IncreaseRollMax", RollMaxValue);
				}
			}
		}
	}
}
