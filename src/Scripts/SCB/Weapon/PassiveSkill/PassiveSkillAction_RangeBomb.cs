/*
 * Turns full-strength player hits into a delayed area blast. On each "PLAYER_DAMAGE_OTHERS"
 * message, a target already marked with the bomb property loses the mark and triggers area damage
 * around it. Then, if this hit was full strength, the target is marked again.
 */
using BehaviorDesigner.Runtime;
using Mivador;
using SeldaVan;
using System.Linq;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_RangeBomb : PassiveSkillActionBase
	{
		public float AoePercent = 0.75f;
		public float AoeRadius = 1.5f;
		public LayerMask AoeMask;
		private const string BombId = "Bomb_On_Next_Damage";

		UnitController owner;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			Share<MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnRangeArrow);
		}

		protected override void OnDeactive(UnitController uc)
		{
			Share<MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnRangeArrow);
		}

		void OnRangeArrow(object w, object l)
		{
			var param = l as PlayerDamageParam;

			if(param == null)
			{
				return;
			}
			
			// Detonation is checked before marking, so a mark set by this hit waits for the next
			// one.
			if(param.Target.GetUnitProperty(BombId, 0) != 0)
			{
				param.Target.RemoveUnitProperty(BombId);

				DealAoeDamage(param.Target, param.Value);
			}

			if(param.FullStrength)
			{
				param.Target.AddUnitProperty(BombId, 1);
			}
		}

		private void DealAoeDamage(UnitController target, int damage)
		{
			// Every UnitHit within the radius on AoeMask takes the rounded share, including the
			// target if it is on that mask. For example, 40 damage at the default 0.75 deals 30 to
			// each.
			var hits = Physics2D.OverlapCircleAll(target.transform.position, AoeRadius, AoeMask).Select(m => m.GetComponent<UnitHit>()).Where(m => m);
			foreach(var hit in hits)
			{
				hit.DealDamage(Mathf.RoundToInt(damage * AoePercent), owner);
			}

			_skill?.Show(Vector3.zero);
		}
	}
}
