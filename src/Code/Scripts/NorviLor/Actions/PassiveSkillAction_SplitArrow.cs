/*
 * Turns on split arrows while active by writing the damage share and arrow count into static
 * fields on RangeWeaponArrow. Deactivation sets both back to zero.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_SplitArrow : PassiveSkillActionBase
	{
		public float DamagePercent = 0.2f;
		public int SplitArrowCount = 4;

		private UnitController owner;

		public override object Param
		{
			get
			{
				return DamagePercent;
			}
		}

		protected override void OnActive(UnitController uc)
		{
			owner = uc as UnitController;
			// These fields are static, so they apply to all arrows, not only the owner's.
			RangeWeaponArrow.splitArrowDamagePercent = DamagePercent;
			RangeWeaponArrow.splitArrowsCount = SplitArrowCount;
		}

		protected override void OnDeactive(UnitController uc)
		{
			// Zero count and zero percent turn splitting off.
			RangeWeaponArrow.splitArrowDamagePercent = 0f;
			RangeWeaponArrow.splitArrowsCount = 0;
		}
	}
}
