/*
 * Grants up to four unit properties while the current weapon is a Karate "Foot" weapon.
 * OnChangeWeapon runs on activation and on every "SYSTEM_PLAYER_SET_WEAPON_INDEX" message. For
 * each enabled option it removes the old boost, then adds a new one keyed by this component's
 * instance id only if the Foot check passes. Deactivation unregisters the handler and removes
 * whatever boosts remain.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_KarateProperty : PassiveSkillActionBase
	{
		[SerializeField] float moveSpeedBoost = 0;
		[SerializeField] bool stoneBreaker = false;
		[SerializeField] bool charge = false;
		[SerializeField] int chargeDamage = 0;

		UnitController owner;
		UnitPropBoost speedBoost;
		UnitPropBoost stoneBoost;
		UnitPropBoost chargeBoost;
		UnitPropBoost chargeDamageBoost;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			Share<MessageCenter>.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnChangeWeapon);
			// Called directly so boosts apply to the weapon already held, without waiting for a
			// change.
			OnChangeWeapon(null, null);
		}

		protected override void OnDeactive(UnitController uc)
		{
			Share<MessageCenter>.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnChangeWeapon);
			RemoveBoost(uc, ref speedBoost, "IncreaseMoveSpeed");
			RemoveBoost(uc, ref stoneBoost, "StoneBreaker");
			RemoveBoost(uc, ref chargeBoost, "PlayerCharge");
			RemoveBoost(uc, ref chargeDamageBoost, "PlayerChargeDamageSpecial");
		}

		/// <summary>
		/// Removes the boost by its id and nulls the field, so a second call does nothing.
		/// </summary>
		static void RemoveBoost(UnitController uc, ref UnitPropBoost boost, string prop)
		{
			if (boost != null)
			{
				uc.RemoveProperty(prop, boost.Id);
				boost = null;
			}
		}

		void UpdateProperty(ref UnitPropBoost boost, string prop, float value)
		{
			UpdateProperty(owner, GetInstanceID(), ref boost, prop, value);
		}

		/// <summary>
		/// Removing before adding keeps at most one boost per field on the unit, even when the
		/// weapon index is set to the same weapon again.
		/// </summary>
		public static void UpdateProperty(UnitController owner, int boostId, ref UnitPropBoost boost, string prop, float value)
		{
			RemoveBoost(owner, ref boost, prop);

			if (owner.Weapons.IsCurrentWeaponKarate("Foot"))
			{
				boost = new UnitPropBoost
				{
					Id = boostId,
					Value = value,
				};
				owner.AddProperty(prop, boost);
			}
		}

		void OnChangeWeapon(object w, object l)
		{
			// Options left at zero or false never create a boost, so their fields stay null and
			// removal skips them.
			if (moveSpeedBoost > 0)
			{
				UpdateProperty(ref speedBoost, "IncreaseMoveSpeed", moveSpeedBoost);
			}

			if(stoneBreaker)
			{
				UpdateProperty(ref stoneBoost, "StoneBreaker", 1);
			}

			if(charge)
			{
				UpdateProperty(ref chargeBoost, "PlayerCharge", 1);
			}

			if(chargeDamage > 0)
			{
				UpdateProperty(ref chargeDamageBoost, "PlayerChargeDamageSpecial", chargeDamage);
			}
		}
	}
}
