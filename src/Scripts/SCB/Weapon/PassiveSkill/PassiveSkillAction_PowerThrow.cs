/*
 * Gives the owner's weapon manager delegates for bonus damage and stun on thrown hits while
 * active, and hands the stun effect to ThrowStoneHitTarget. Deactivation swaps the delegates for
 * ones that return 0.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PowerThrow : PassiveSkillActionBase
	{
		[SerializeField] float stunDuration;
		[SerializeField] GameObject stunFx;

		[SerializeField] int HeavyDamage = 100;
		[SerializeField] float HeavyProbability = .15f;
		UnitController owner;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			// An option set to 0 leaves the existing delegate as it is, both here and on
			// deactivation.
			if (HeavyDamage > 0)
			{
				uc.Weapons.PowerThrowDamage = CalcPowerThrowDamage;
			}

			if (stunDuration > 0)
			{
				uc.Weapons.PowerThrowStun = CalcStunDuration;
			}

			if (stunFx)
			{
				ThrowStoneHitTarget.StunFx = stunFx;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			if(HeavyDamage > 0)
			{
				uc.Weapons.PowerThrowDamage = () => 0;
			}

			if(stunDuration > 0)
			{
				uc.Weapons.PowerThrowStun = () => 0;
			}

			if(stunFx)
			{
				ThrowStoneHitTarget.StunFx = null;
			}
		}

		/// <summary>
		/// Rolls on each call and only while a Karate "Fist" weapon is held. With the defaults,
		/// about 15% of calls return 100 and the rest return 0.
		/// </summary>
		int CalcPowerThrowDamage()
		{
			if (owner.Weapons.IsCurrentWeaponKarate("Fist"))
			{
				if(Random.value < HeavyProbability)
				{
					return HeavyDamage;
				}
			}
			return 0;
		}

		float CalcStunDuration()
		{
			if(owner.Weapons.IsCurrentWeaponKarate("Fist"))
			{
				return stunDuration;
			}
			return 0;
		}
	}
}
