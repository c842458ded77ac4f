/*
 * Swaps NormalBomb's static distance-multiplier delegate while active and resets it to a constant
 * 1 on deactivation.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_LongBombDistance : PassiveSkillActionBase
	{
		[SerializeField]
		float distanceMultiplier = 2;

		UnitController owner;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			NormalBomb.MaxDistanceMultiplier = CalcDistanceMultifier;
		}

		protected override void OnDeactive(UnitController uc)
		{
			NormalBomb.MaxDistanceMultiplier = () => 1;
		}

		/// <summary>
		/// Gives distanceMultiplier, floored at 1, for a "Fist" weapon or Karate dual wielding;
		/// otherwise 1. For example, 2 gives 2 and 0.5 gives 1.
		/// </summary>
		float CalcDistanceMultifier()
		{
			if (owner.Weapons.CurWeapon().CategoryName.Equals("Fist") || 
				owner.Weapons.KarateDualWielding)
			{
				return Mathf.Max(distanceMultiplier, 1);
			}

			return 1;
		}
	}
}
