/*
 * Shortens the roll controller's recovery time while the owner wields a weapon of category
 * WeaponType. The skill checks the weapon on activation and on each weapon-switch message, and
 * isIncreaseSpeed keeps the change from being applied twice.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_StamRestoreSpeedUpByWeapon : PassiveSkillActionBase
	{
		public string WeaponType = "Bow";
		public float restoreSpeedModifer = 0.2f; // 体力恢复速度的增加百分比

		private UnitController owner;
		private PlayerHit hit;
		/// <summary>
		/// The fixed reduction, worked out once per activation from OriginRecoveryTime rather than
		/// the current value.
		/// </summary>
		float timeChangeValue;
		private PlayerRollController rollCtrl;
		bool isIncreaseSpeed;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			rollCtrl =  uc.GetComponent<PlayerRollController>();
			// With OriginRecoveryTime 5 and restoreSpeedModifer 0.2, the reduction is 1, so
			// RollRecoveryTime drops by 1 while the matching weapon is held.
			timeChangeValue = rollCtrl.OriginRecoveryTime * restoreSpeedModifer;
			if (owner.Weapons.CurWeapon().CategoryName == WeaponType && !isIncreaseSpeed)
			{
				isIncreaseSpeed = true;
				rollCtrl.RollRecoveryTime -= timeChangeValue;
			}
			MessageCenter.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", ChangeSpeed);
		}

		protected override void OnDeactive(UnitController uc)
		{
			if (isIncreaseSpeed)
			{
				// The same amount is added back, so any other changes made to RollRecoveryTime
				// meanwhile are kept.
				rollCtrl.RollRecoveryTime += timeChangeValue;
				isIncreaseSpeed = false;
			}
			MessageCenter.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", ChangeSpeed);
		}

		void ChangeSpeed(object w, object l)
		{
			int weaponIndex = (int)w;
			// Only the local client's switch is handled. Adding and subtracting by the same amount
			// each time keeps the change undone once the weapon category changes away.
			if (GameNetWorkMgr.shared.ClientIndex.Equals(l))
			{
				var weapon = owner.Weapons.CurWeapon();
				if (weapon.CategoryName== WeaponType && !isIncreaseSpeed)
				{
					isIncreaseSpeed = true;
					rollCtrl.RollRecoveryTime -= timeChangeValue;
				}
				else if (isIncreaseSpeed && weapon.CategoryName != WeaponType)
				{
					isIncreaseSpeed = false;
					rollCtrl.RollRecoveryTime += timeChangeValue;
				}
			}
		}
	}
}
