/*
 * Passive skill that grants its owner a ShieldAmount-point shield lasting ShieldTime seconds
 * whenever the message named EventName is sent. The handler is registered on activation and
 * removed on deactivation under that name.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkill_AddShieldByEvent : PassiveSkillActionBase
{
	[Header("触发护盾的事件名称")]
	[SerializeField]
	private string EventName = "PLAYER_ACCUMLATE_ATTACK_START";

	[Header("护盾的时长")]
	[SerializeField]
	private float ShieldTime = 3f;

	[Header("护盾量")]
	[SerializeField]
	private int ShieldAmount = 20;

	private UnitController owner;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		Mivador.Share<Mivador.MessageCenter>.shared.Register(EventName, AddShieldEvent);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister(EventName, AddShieldEvent);
	}

	private void AddShieldEvent(object w = null, object l = null)
	{
		// Does nothing if the skill was never activated or the owner object is gone.
		if ((bool)owner)
		{
			PassiveSkill.AddShield.Create(owner, string.Empty, ShieldAmount, ShieldTime);
		}
	}
}
