/*
 * Chills and then freezes units that enter this trigger. A hit on a collider with a UnitHit
 * component adds a stacking COLD buff while HasBuffType reports fewer than two COLD. Once two are
 * reported, the next hit runs a coroutine that removes COLD, waits one frame, then adds an ICE
 * buff. That ICE buff deals 1 damage per interval for the same duration.
 */
using UnityEngine;
using System.Collections;

namespace SeldaVan {

public class BuffIceBullet : MonoBehaviour {

	// 使用两次冰冻debuff来消除
	[SerializeField]
	private float  duration = 3f;

	void OnTriggerEnter2D(Collider2D collision){

		if (collision.GetComponent<UnitHit>() == null) {
			return;
		}

		UnitController unit = collision.GetComponentInParent<UnitController> ();
		// The count check is what turns the third hit in a row into a freeze instead of another
		// chill.
		if (unit.TheBuffMgr.HasBuffType (BuffMgr.BuffEnum.COLD) < 2) {
			//添加冰冻buff
			BuffPeriodicDamage_Handler _period = new BuffPeriodicDamage_Handler {
				BuffType = BuffMgr.BuffEnum.COLD,
				MaxBuffCount = 3,
				Duration = duration,
			};
			unit.TheBuffMgr.AddBuff (_period);

		} else {
			StartCoroutine (CoFreeze (unit));
		}

	}

	// 添加冻住buff
	IEnumerator CoFreeze(UnitController target) {

		target.TheBuffMgr.RemoveBuff (BuffMgr.BuffEnum.COLD);
		yield return null;
        BuffPeriodicDamage_Handler _period = new BuffPeriodicDamage_Handler
        {
            BuffType = BuffMgr.BuffEnum.ICE,
            Target = IBuffTargetEnum.TARGET,
            Damage = 1,            
            DamageInterval = 1,
            Duration = duration,
            MaxBuffCount = 10,
        };

        target.TheBuffMgr.AddBuff (_period);

	}

	public float IceDuration{ get{ return duration; } }
}

}
