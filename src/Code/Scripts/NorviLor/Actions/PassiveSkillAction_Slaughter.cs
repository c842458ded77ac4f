/*
 * Heals the owner by 5 HP for each kill of an enemy-layer unit during a duel. A duel counts when
 * the duel effect object is active or either duel property is positive.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_Slaughter : PassiveSkillActionBase
	{
		int enemyLayer;
		UnitController owner;
		PlayerDuelSystem duelSystem;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			enemyLayer = LayerMask.NameToLayer("EnemyUnit");
			// The true argument lets the duel system be found even on an inactive child.
			duelSystem =  uc.GetComponentInChildren<PlayerDuelSystem>(true);

			MessageCenter.shared.Register("UnitAKillUnitB", OnPlayerKillEnemy);
		}

		protected override void OnDeactive(UnitController uc)
		{
			owner = null;
			duelSystem = null;
			MessageCenter.shared.UnRegister("UnitAKillUnitB", OnPlayerKillEnemy);
		}

		void OnPlayerKillEnemy(object w, object l)
		{
			// Kill messages can still arrive after OnDeactive has cleared these fields, so the
			// handler returns early in that case.
			if (owner == null || duelSystem == null)
				return;

			var info = w as UnitDamageParam;
			// The first argument must be damage info whose Source is the owner, and the second
			// must be a unit on the "EnemyUnit" layer.
			if (info == null || info.Source != owner)
				return;

			var kill = l as UnitController;
			if (kill == null || kill.gameObject.layer != enemyLayer)
				return;

			var duel_time = owner.GetUnitProperty("PLAYERDUELSYSTEM");
			var duel_pursue = owner.GetUnitProperty("PLAYER_DUEL_PURSUE");
			if(duelSystem.EffectObject.activeInHierarchy || duel_time > 0f || duel_pursue > 0f)
			{
				owner.CurrentHP += 5;
			}
		}
	}
}
