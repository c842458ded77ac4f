/*
 * Passive skill that heals its owner when the owner lands a hit of at least MultiplyTrigger times
 * the current weapon's minimum damage. Only the owner's first hit after each player-attack message
 * is checked. The PLAYER_ATTACK message or deactivation re-arms the check.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_AddHPByDamage : PassiveSkillActionBase
{
	[Header("回复血量格数")]
	public float HpRecPercent = 0.25f;

	[Header("伤害倍率检定")]
	public float MultiplyTrigger = 2f;

	[Header("收到此事件后才可继续触发")]
	public string TriggerResetMessage = "PLAYER_ATTACK";

	private UnitController owner;

	private bool trigger_enable = true;

	[Mivador.OnMessage("PLAYER_ATTACK")]
	protected void ResetTriggerEnable(object w = null, object l = null)
	{
		trigger_enable = true;
	}

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnDamage);
		Mivador.Share<Mivador.MessageCenter>.shared.Register("PLAYER_ATTACK", ResetTriggerEnable);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnDamage);
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PLAYER_ATTACK", ResetTriggerEnable);
		trigger_enable = true;
	}

	private void OnDamage(object w, object l)
	{
		UnitDamageParam unitDamageParam = w as UnitDamageParam;
		if (unitDamageParam != null && unitDamageParam.Source == owner)
		{
			if (!trigger_enable)
			{
				return;
			}
			// The flag is cleared before the damage check, so a weak first hit still uses up this
			// attack's chance to heal.
			trigger_enable = false;
			WeaponBase weaponBase = owner.Weapons.CurWeapon() as WeaponBase;
			if (unitDamageParam.Damage >= weaponBase.DamageMin * MultiplyTrigger)
			{
				// The heal is 20 times HpRecPercent, rounded, with a floor of 1. For example, 0.25
				// gives 5, while 0.01 rounds to 0 and is raised to 1.
				int value = Mathf.RoundToInt(20f * HpRecPercent);
				owner.CurrentHP += Mathf.Max(value, 1);
				_skill?.Show();
			}
		}
	}
}
