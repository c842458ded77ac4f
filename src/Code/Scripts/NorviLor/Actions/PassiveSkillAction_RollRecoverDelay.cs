/*
 * Holds back an extra roll-recovery boost until the owner goes a while without action. Each
 * "PLAYER_ATTACK" message, and each "UnitABeatUnitB" message whose second argument is the owner,
 * calls FastRecover. FastRecover restarts a coroutine that removes any boost already granted,
 * waits Delay seconds, then adds an "IncreaseRollIncSpeed" boost of size Boost. A polling
 * coroutine, started once, shows the skill UI while the boost is held. Both run on
 * CoroutineUtil.shared, so OnDeactive has to stop them and take the boost back.
 */
using System;
using System.Collections;
using UnityEngine;
using Mivador;
using SeldaVan;

namespace NorviLor
{
	public class PassiveSkillAction_RollRecoverDelay : PassiveSkillActionBase
	{
		UnitController owner;
		public float Delay = 3f;
		public float Boost = 1f;
		PlayerRollController player_roll_controller;
		UnitPropBoost stamina_rec_boost;
		protected Coroutine current_delay;
		/// <summary>
		/// Non-zero while the delayed boost is applied; both coroutines and OnDeactive read it as
		/// the "boost active" flag.
		/// </summary>
		protected float current_multiplier_fix;
		protected Coroutine current_effect;

		protected IEnumerator FixStaminaMultiplierWithDelay(float total_delay_time, float fix_value, UnitController uc_player)
		{
			if (uc_player == null)
			{
				yield break;
			}
			// A new hit or attack cancels the current boost at once, so recovery speeds up only
			// after Delay uninterrupted seconds.
			if (current_multiplier_fix != 0f)
			{
				if (stamina_rec_boost != null)
				{
					uc_player.RemoveProperty("IncreaseRollIncSpeed", stamina_rec_boost.Id);
					stamina_rec_boost = null;
				}
				current_multiplier_fix = 0f;
			}
			float delay_time_counter = 0f;
			while (delay_time_counter < total_delay_time)
			{
				delay_time_counter += Time.deltaTime;
				yield return null;
			}
			if (current_multiplier_fix == 0f && uc_player != null)
			{
				stamina_rec_boost = UnitPropBoost.Create(uc_player, Boost, false);
				uc_player.AddProperty("IncreaseRollIncSpeed", stamina_rec_boost);
				current_multiplier_fix = fix_value;
			}
		}

		protected IEnumerator RecoverEffect(float interval, UnitController uc_player, PlayerRollController pc_player)
		{
			while (true)
			{
				if (pc_player == null || uc_player == null)
				{
					break;
				}
				// With a positive "StamToHp" property the UI follows missing HP instead of missing
				// roll count.
				if (uc_player.GetUnitProperty("StamToHp") > 0f)
				{ 
					if (uc_player.CurrentHP < uc_player.HPMAX && current_multiplier_fix != 0f)
					{
						ShowUI();
					}
				}
				else if (pc_player.CurRollCount < pc_player.RollMax && current_multiplier_fix != 0f)
				{ 
					ShowUI();
				}         
				yield return new WaitForSeconds(interval);
			}
		}

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			player_roll_controller = uc.GetComponent<PlayerRollController>();
			MessageCenter.shared.Register("UnitABeatUnitB", OnUnitBeat);
			MessageCenter.shared.Register("PLAYER_ATTACK", FastRecover);
			FastRecover();
		}

		protected override void OnDeactive(UnitController uc)
		{
			MessageCenter.shared.UnRegister("UnitABeatUnitB", OnUnitBeat);
			MessageCenter.shared.UnRegister("PLAYER_ATTACK", FastRecover);
			if (current_delay != null)
			{
				CoroutineUtil.shared.StopCoroutine(current_delay);
			}
			if (current_effect != null)
			{
				CoroutineUtil.shared.StopCoroutine(current_effect);
			}
			if (current_multiplier_fix != 0f && uc != null)
			{
				if (stamina_rec_boost != null)
				{
					uc.RemoveProperty("IncreaseRollIncSpeed", stamina_rec_boost.Id);
					stamina_rec_boost = null;
				}
				current_multiplier_fix = 0f;
			}
		}

		void OnUnitBeat(object w, object l)
		{
			if (l.Equals(owner))
			{
				FastRecover();
			}
		}

		void FastRecover(object w = null, object l = null)
		{
			if (current_delay != null)
			{
				CoroutineUtil.shared.StopCoroutine(current_delay);
			}
			// Stopping the old coroutine first restarts the wait from zero: with a 3 s Delay, an
			// attack 2 s into the wait moves the boost to 3 s after that attack.
			current_delay = CoroutineUtil.shared.StartCoroutine(FixStaminaMultiplierWithDelay(Delay, Boost, owner));
			// The polling coroutine starts only on the first call and keeps running until
			// OnDeactive stops it.
			if (current_effect == null)
			{
				current_effect = CoroutineUtil.shared.StartCoroutine(RecoverEffect(0.5f, owner, player_roll_controller));
			}
		}

		private void ShowUI()
		{
			_skill?.Show(Vector3.zero);
		}
	}
}
