/*
 * Grants one bonus hit after a weapon switch that follows a third combo attack. GetExtraDamage
 * sets thirdAtkIdx when PLAYER_ATTACK_INDEX is 3. The next weapon-index message then sets the
 * WeaponMaster property to 1 and plays the player effect. The following hit spends the property,
 * returns extraDamage and spawns a hit effect at the target.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_NewWeaponMaster : PassiveSkillActionBase, IExtraDamage
	{
		public GameObject HitFx;
		public ParticleSystem PlayerFx;
		public float YOffset;

		[SerializeField] int extraDamage = 90;

		public ExtraDamageStage Stage => ExtraDamageStage.Normal;

		bool thirdAtkIdx;
		ParticleSystem fx;
		int? attackId;
		UnitController owner;

		protected override void OnActive(UnitController uc)
		{
			attackId = null;
			if(!fx)
			{
				fx = Instantiate(PlayerFx, transform.parent);
				fx.transform.localPosition = new Vector3(0, YOffset, 0);
				fx.Stop();
			}
			owner = uc;
			Mivador.Share<Mivador.MessageCenter>.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnWeaponChanged);
		}

		void OnWeaponChanged(object w, object l)
		{
			// Arms only while no bonus is pending, so repeated switches do not stack it.
			if(owner.GetUnitProperty("WeaponMaster", 0) == 0 && thirdAtkIdx)
			{
				thirdAtkIdx = false;
				owner.AddUnitProperty("WeaponMaster", 1f);
				if (fx && !fx.isPlaying)
				{
					fx.Play();
				}
				_skill.Show(Vector3.zero);
			}
		}


		protected override void OnDeactive(UnitController uc)
		{
			if(fx)
			{
				fx.Stop();
				// The 3-second delay lets particles already emitted finish.
				Destroy(fx.gameObject, 3);
				fx = null;
			}

			Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnWeaponChanged);
		}

		public int GetExtraDamage(UnitController target, int damage)
		{
			int extraDamageRet = 0;
			if (owner.GetUnitProperty("WeaponMaster", 0) > 0)
			{
				owner.SetUnitProperty("WeaponMaster", 0);
				extraDamageRet = extraDamage;
				if (fx && fx.isPlaying)
				{
					fx.Stop();
				}
				ShowEffect(target);
			}

			// Checked after the bonus is spent, so the hit that spends it can also set up the next
			// one.
			if(Mathf.Approximately(owner.GetUnitProperty("PLAYER_ATTACK_INDEX", 0), 3))
			{
				thirdAtkIdx = true;
			}
			return extraDamageRet;
		}

		private void ShowEffect(UnitController uc)
		{
			GameObject go = Instantiate(HitFx);
			go.transform.position = uc.transform.position;
			// The effect is flipped 180 degrees about Y when the target's orientation has the LEFT
			// flag.
			if ((uc.Orientation & UnitOrientation.LEFT) != 0)
			{
				go.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
			}
			Destroy(go, 3);
		}
	}
}
