/*
 * Passive skill that works only while the owner carries a buff of type Buff. Each hit the owner
 * deals adds a follow-up hit carrying that buff, worth percentOfSource of the damage, to the
 * target. Each hit the owner takes heals it for percentOfTarget of the damage.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_BuffMasterDamage : PassiveSkillActionBase
{
	public BuffMgr.BuffEnum Buff;

	public float percentOfSource = 0.25f;

	public float percentOfTarget = 0.8f;

	private UnitController owner;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnMessage);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnMessage);
	}

	private void OnMessage(object w, object l)
	{
		if (!(owner.TheBuffMgr.HasBuffType(Buff, out var buff) == 0))
		{
			UnitDamageParam unitDamageParam = w as UnitDamageParam;
			if (unitDamageParam.Source == owner)
			{
				UnitHit unitHit = (l as UnitController).GetComponentInChildren<UnitHit>(includeInactive: true);
				if ((bool)unitHit)
				{
					// Values are truncated: a 30-point hit with 0.25 adds 7 damage, and 30 damage
					// taken with 0.8 heals 24.
					unitHit.DealDamage((int)((float)unitDamageParam.Damage * percentOfSource), owner, buff);
				}
			}
			else if (l.Equals(owner))
			{
				owner.CurrentHP += (int)((float)unitDamageParam.Damage * percentOfTarget);
			}
			// Runs for every such message while the buff is present, even when neither branch
			// above applied.
			_skill?.Show();
		}
	}
}
