/*
 * Passive skill that rolls Random.value against BuffRandom (10% by default) on each hit dealt by
 * its owner. On success it adds the sibling BuffDataMonobehaviour's buff to the hit unit at the
 * end of the frame.
 */
using System.Collections;
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_BuffMasterEffect : PassiveSkillActionBase
{
	public BuffMgr.BuffEnum Buff;

	public float BuffRandom = 0.1f;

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
		UnitController unitController = (w as UnitDamageParam).Source as UnitController;
		if (unitController == owner && Random.value < BuffRandom)
		{
			StartCoroutine(CoApplyBuff(l as UnitController));
		}
	}

	private IEnumerator CoApplyBuff(UnitController target)
	{
		// The buff component is looked up after this wait, on each application. If it is missing,
		// an error is logged and no buff is added.
		yield return new WaitForEndOfFrame();
		BuffDataMonobehaviour component = GetComponent<BuffDataMonobehaviour>();
		if ((bool)component)
		{
			target.TheBuffMgr.AddBuff(component.Buff);
		}
		else
		{
			Debug.LogError("failed to get buff component!", base.gameObject);
		}
	}
}
