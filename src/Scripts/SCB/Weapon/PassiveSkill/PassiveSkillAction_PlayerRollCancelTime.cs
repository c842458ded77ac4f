/*
 * Sets RollCancelTime on the owner's PlayerHit while active, searching inactive children too, and
 * sets it to 0 on deactivation. Nothing happens if no PlayerHit is found.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PlayerRollCancelTime : PassiveSkillActionBase
	{
		public float RollCancelTime = 0.25f;

		protected override void OnActive(UnitController uc)
		{
			var h = uc.GetComponentInChildren<PlayerHit>(true);
			if (h)
			{
				h.RollCancelTime = RollCancelTime;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			var h = uc.GetComponentInChildren<PlayerHit>(true);
			if (h)
			{
				h.RollCancelTime = 0f;
			}
		}
	}
}
