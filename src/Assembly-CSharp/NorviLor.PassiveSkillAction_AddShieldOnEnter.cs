/*
 * Passive skill that gives its owner a shield of amount points lasting duration seconds. This
 * happens each time the room-door lock message arrives with true as its second argument.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_AddShieldOnEnter : PassiveSkillActionBase
{
	[SerializeField]
	private int amount = 20;

	[SerializeField]
	private float duration = 30f;

	private UnitController owner;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		Mivador.Share<Mivador.MessageCenter>.shared.Register("LOCK_ROOM_DOOR", OnEnterRoom);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("LOCK_ROOM_DOOR", OnEnterRoom);
	}

	private void OnEnterRoom(object w, object l)
	{
		// Equals(true) matches only a boxed bool true, so false, null or any other value adds no
		// shield.
		if (l != null && l.Equals(true))
		{
			PassiveSkill.AddShield.Create(owner, "LOCK_ROOM_DOOR", amount, duration);
		}
	}
}
