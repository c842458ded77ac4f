/*
 * Makes the owner take extra damage whenever a "UnitABeatUnitB" message names the owner as its
 * second argument. The extra part is the hit's damage times Percent, dealt through the owner's
 * PlayerHit with the same source.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_TakeExtraDamage : PassiveSkillActionBase
	{
		public float Percent = 0.5f;

		private UnitController owner;
		private PlayerHit hit;

		protected override void OnActive(UnitController uc)
		{
			owner = uc as UnitController;
			hit = uc.GetComponentInChildren<PlayerHit>(true);
			MessageCenter.shared.Register("UnitABeatUnitB", OnTakeDamage);
		}

		protected override void OnDeactive(UnitController uc)
		{
			MessageCenter.shared.UnRegister("UnitABeatUnitB", OnTakeDamage);
		}

		void OnTakeDamage(object w, object l)
		{
			var info = w as UnitDamageParam;
			if (owner.Equals(l))
			{
				// With damage 30 and Percent 0.5 the extra is 15; RoundToInt rounds halves to
				// even, so a damage of 5 gives 2.
				hit.DealDamage(Mathf.RoundToInt(info.Damage * Percent), info.Source);
			}
		}
	}
}
