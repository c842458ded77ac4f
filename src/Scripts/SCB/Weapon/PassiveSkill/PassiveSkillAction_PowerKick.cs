/*
 * Strengthens kicks while a Karate "Foot" weapon is held. On activation and on every weapon
 * change, LosePower undoes any current boost. Then, if the Foot check passes, KickForce is
 * multiplied by powerModifier, abilityModifier is set and stunFx is handed to BarrelHit.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PowerKick : PassiveSkillActionBase
	{
		public float powerModifier = 2;
		public float effectModifier = 2;
		[SerializeField] GameObject stunFx;

		UnitController owner;
		PlayerPushController ownerPpc;
		/// <summary>
		/// Makes LosePower divide KickForce only after it was multiplied; for example, 10 becomes
		/// 20 and goes back to 10.
		/// </summary>
		bool hasPower;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			ownerPpc = uc.gameObject.GetComponent<PlayerPushController>();
			OnWeaponChanged();

			Share<MessageCenter>.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnWeaponChanged);
		}

		protected override void OnDeactive(UnitController uc)
		{
			Share<MessageCenter>.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnWeaponChanged);
			LosePower();
		}

		private void LosePower()
		{
			if (hasPower)
			{
				hasPower = false;
				BarrelHit.StunFx = null;
				ownerPpc.KickForce /= powerModifier;
				ownerPpc.abilityModifier = 1;
			}
		}

		private void OnWeaponChanged(object w=null, object l=null)
		{
			LosePower();

			if (owner.Weapons.IsCurrentWeaponKarate("Foot"))
			{
				hasPower = true;
				BarrelHit.StunFx = stunFx;
				ownerPpc.KickForce *= powerModifier;
				ownerPpc.abilityModifier = effectModifier;
			}
		}
	}
}
