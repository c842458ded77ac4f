/*
 * Passive skill that listens for the unit-beats-unit message. When the owner lands a hit of at
 * least Multiplier times its current weapon's minimum damage, it adds the buff from a sibling
 * BuffDataMonobehaviour to the hit unit and shows an effect on that unit. The buff data component
 * is fetched once, on activation.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_AddBuffByDamage : PassiveSkillActionBase
{
	public float Multiplier = 2f;

	[SerializeField]
	private GameObject sfx;

	private UnitController owner;

	private BuffDataMonobehaviour buffData;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		buffData = base.gameObject.GetComponent<BuffDataMonobehaviour>();
		Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnPlayerDamageEnemy);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnPlayerDamageEnemy);
	}

	private void OnPlayerDamageEnemy(object w, object l)
	{
		UnitDamageParam unitDamageParam = w as UnitDamageParam;
		if (unitDamageParam != null && !(unitDamageParam.Source != owner))
		{
			WeaponBase weaponBase = owner.Weapons.CurWeapon() as WeaponBase;
			// Threshold example: with DamageMin 10 and Multiplier 2, a 19-point hit is ignored and
			// a 20-point hit applies the buff. The second message argument must be a live
			// UnitController that has a buff manager.
			if (!(unitDamageParam.Damage < weaponBase.DamageMin * Multiplier) && l is UnitController unitController && (bool)unitController && (bool)unitController.TheBuffMgr)
			{
				unitController.TheBuffMgr.AddBuff(buffData.Buff);
				CreateSfx(unitController);
				_skill?.Show();
			}
		}
	}

	private void CreateSfx(UnitController unit)
	{
		// sfx is optional. When it is assigned, a fresh copy is handed to the unit to display.
		if ((bool)sfx)
		{
			GameObject newObj = UnityEngine.Object.Instantiate(sfx);
			unit.ShowSfx(newObj);
		}
	}
}
