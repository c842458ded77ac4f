/*
 * Saves the owner from dying once. A hook on OnCalcHp turns an HP value of exactly 0 into 1,
 * disables input and the player, and unsubscribes itself so it cannot fire again. It then starts a
 * coroutine that plays the death action and waits 2 s, disables the skill and plays the revival
 * animation. After 0.3 s more it restores full HP and control.
 */
using Mivador;
using SeldaVan;
using System.Collections;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_ProtectedByGod : PassiveSkillActionBase
	{
		UnitController owner;
		[SerializeField] Spine.Unity.SkeletonAnimation sfx;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			uc.OnCalcHp += ModifyHp;
		}

		protected override void OnDeactive(UnitController uc)
		{
			uc.OnCalcHp -= ModifyHp;
		}

		int ModifyHp(int hp)
		{
			if(hp == 0)
			{
				_skill?.Show(Vector3.zero);
				SCBUtility.UnitUtility.EnableInput(false, "Dialog");
				SCBUtility.UnitUtility.EnablePlayer(false);
				OnDeactive(owner);
				StartCoroutine(CoRevivePlayer());
				return 1;
			}

			return hp;
		}

		IEnumerator CoRevivePlayer()
		{
			owner.ActionMgr.ActiveActionCategory.DoAction("Die", owner.Orientation);
			yield return new WaitForSeconds(2.0f);
			_skill?.SetDisabled();
			sfx.AnimationState.SetAnimation(0, "recovery_life", false);
			yield return new WaitForSeconds(0.3f);
			owner.CurrentHP = owner.HPMAX;
			SCBUtility.UnitUtility.EnableInput(true, "Dialog");
			SCBUtility.UnitUtility.EnablePlayer(true);
		}
	}
}
