/*
 * Passive skill that reacts when its owner is hit for at least damageThreshold. It plays the
 * "unatt_eff" animation on the sfx skeleton and waits half a second. It then adds the sibling
 * BuffDataMonobehaviour's buff to enemy units found within radius of this object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using NorviLor;
using Spine.Unity;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_AreaBuffOnDamage : PassiveSkillActionBase
{
	[SerializeField]
	private int damageThreshold = 20;

	[SerializeField]
	private float radius = 1f;

	[SerializeField]
	private SkeletonAnimation sfx;

	private UnitController owner;

	private BuffDataMonobehaviour buff;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		buff = base.GetComponent<BuffDataMonobehaviour>();
		Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnUnitBeatOther);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnUnitBeatOther);
	}

	private void OnUnitBeatOther(object w, object l)
	{
		// The owner is compared against the second argument, which is the unit that was hit. The
		// skill therefore fires on damage taken, not damage dealt.
		if (!l.Equals(owner) || (w as UnitDamageParam).Damage < damageThreshold)
		{
			return;
		}
		int mask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
		// Colliders are gathered now, at hit time. The UnitHit, UnitCtrl and buff-manager
		// filtering is deferred until the coroutine enumerates it, half a second later.
		IEnumerable<UnitController> units = Physics2D.OverlapCircleAll(base.transform.position, radius, mask).Where((Collider2D m) => m).Select((Collider2D m) => m.GetComponent<UnitHit>())
			.Where((UnitHit m) => (bool)m)
			.Select((UnitHit m) => m.UnitCtrl)
			.Where((UnitController m) => (bool)m.TheBuffMgr);
		StartCoroutine(CoApplyBuff(units));
	}

	private IEnumerator CoApplyBuff(IEnumerable<UnitController> units)
	{
		sfx.AnimationState.SetAnimation(0, "unatt_eff", loop: false);
		yield return new WaitForSeconds(0.5f);
		foreach (UnitController unit in units)
		{
			unit.TheBuffMgr.AddBuff(buff.Buff);
		}
		_skill?.Show();
	}
}
