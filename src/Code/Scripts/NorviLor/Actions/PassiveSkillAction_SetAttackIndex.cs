/*
 * Sets a named behaviour-tree shared variable to true and starts the skill cooldown for the same
 * duration. Update sets the variable back to false once that time has passed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace NorviLor
{
	public class PassiveSkillAction_SetAttackIndex : PassiveSkillActionBase
	{
		[SerializeField]
		private string variable = "AttackIndex3";
		[SerializeField]
		private float duration = 0.5f;

		/// <summary>
		/// Null when no reset is pending; Update checks it every frame.
		/// </summary>
		private float? resetTime = null;
		private SharedVariable sharedVar = null;

		protected override void OnActive(SeldaVan.UnitController uc)
		{
			// register variable
			if (sharedVar == null)
			{
				var bt = uc.GetComponent<BehaviorTree>();
				sharedVar = bt.GetVariable(variable);
			}

			if (sharedVar != null)
			{
				sharedVar.SetValue(true);
				resetTime = Time.time + duration;
				_skill.StartCD(duration);
			}
			_skill.Show(Vector3.zero);
		}

		private void Update()
		{
			// Reactivating before the reset only pushes resetTime later, so the flag stays true
			// across back-to-back triggers.
			if (resetTime.HasValue && resetTime.Value < Time.time)
			{
				resetTime = null;
				sharedVar.SetValue(false);
			}
		}
	}
}
