/*
 * Adds a move-speed boost while the owner's current weapon category equals WeaponType. The skill
 * checks the weapon on activation and again on every "SYSTEM_PLAYER_SET_WEAPON_INDEX" message.
 * isIncreaseSpeed makes sure the boost is added or removed only once per change.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_SpeedupByWeapon : PassiveSkillActionBase
	{
		public string WeaponType = "Bow";
		public float speedUpValue = 0.08f;

		private UnitController owner;
		/// <summary>
		/// True while the boost is registered on the owner, so add and remove calls always pair up.
		/// </summary>
		bool isIncreaseSpeed;
		private UnitPropBoost boost;

		/// <summary>
		/// Exposes the speed-up value to PassiveSkillActionBase callers.
		/// </summary>
		public override object Param
		{
			get
			{
				return speedUpValue;
			}
		}

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			// One boost object is made per activation and reused across every weapon switch, so
			// removal by its Id matches what was added.
			boost = Create(speedUpValue);
			if (owner.Weapons.CurWeapon().CategoryName == WeaponType && !isIncreaseSpeed)
			{
				isIncreaseSpeed = true;
				owner.AddProperty("IncreaseMoveSpeed", boost);
			}
			MessageCenter.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", WithBow);
		}

		protected override void OnDeactive(UnitController uc)
		{
			if (isIncreaseSpeed)
			{
				owner.RemoveProperty("IncreaseMoveSpeed", boost.Id);
				isIncreaseSpeed = false;
			}
			MessageCenter.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", WithBow);
		}

		void WithBow(object w, object l)
		{
			int weaponIndex = (int)w;
			// Only messages whose second argument equals the local ClientIndex are handled, and
			// the category is then read from the owner's current weapon.
			if (GameNetWorkMgr.shared.ClientIndex.Equals(l))
			{
				var weapon = owner.Weapons.CurWeapon();
				if (weapon.CategoryName== WeaponType && !isIncreaseSpeed)
				{
					isIncreaseSpeed = true;
					owner.AddProperty("IncreaseMoveSpeed", boost);
				}
				else if (isIncreaseSpeed && weapon.CategoryName != WeaponType)
				{
					isIncreaseSpeed = false;
					owner.RemoveProperty("IncreaseMoveSpeed", boost.Id);
				}
			}
		}
	}
}
