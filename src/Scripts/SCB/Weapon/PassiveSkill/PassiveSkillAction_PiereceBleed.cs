/*
 * Applies a bleed to targets hit by a piercing arrow. One periodic-damage bleed handler is built
 * on activation from the serialized duration, damage and interval. On each "Player_Arrow_Hit"
 * message (arrow, target), the code asks the owner's "Bow" action groups whether the arrow's unit
 * pierces through. If any says yes, the target takes zero direct damage carrying that handler.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PiereceBleed : PassiveSkillActionBase
	{
		public float buffDuration = 3;
		public float buffDamage = 10;
		public float buffInterval = .5f;

		UnitController owner;
		PlayerHit hit;
		BuffPeriodicDamage_Handler<BuffPeriodicDamageBleed> buffBleed;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			// A new handler is made on each activation, so later edits to the public fields only
			// apply after reactivation.
			buffBleed = new BuffPeriodicDamage_Handler<BuffPeriodicDamageBleed>();
			buffBleed.BuffType = BuffMgr.BuffEnum.BLEED;
			buffBleed.Damage = buffDamage;
			buffBleed.Duration = buffDuration;
			buffBleed.MaxBuffCount = 1;
			buffBleed.DamageInterval = buffInterval;


			Share<MessageCenter>.shared.Register("Player_Arrow_Hit", OnArrowHitEnemy);
		}

		protected override void OnDeactive(UnitController uc)
		{
			Share<MessageCenter>.shared.UnRegister("Player_Arrow_Hit", OnArrowHitEnemy);
		}

		private void OnArrowHitEnemy(object w, object l)
		{
			var arrow = w as RangeWeaponArrow;
			var hitTarget = l as UnitController;
			if (hitTarget != null && arrow != null)
			{
				var unit = arrow.GetComponent<UnitController>();
				var hitTargetHit = hitTarget.GetComponentInChildren<UnitHit>();
				bool bPierceThrough = false;
				// One matching group is enough; the loop checks every group without stopping
				// early.
				foreach (IUnitActionGroup mActGroup in owner.ActionMgr.FindAllAcionGroups("Bow"))
				{
					PlayerBowActionGroup mBowActGroup = mActGroup as PlayerBowActionGroup;
					if (mBowActGroup.CheckPierceThrough(unit))
						bPierceThrough = true;
				}
				if (hitTargetHit && bPierceThrough)
				{
					// Zero damage means the hit carries only the bleed handler.
					hitTargetHit.DealDamage(0, w as UnitController, buffBleed, true);
				}
			}
		}
	}
}
