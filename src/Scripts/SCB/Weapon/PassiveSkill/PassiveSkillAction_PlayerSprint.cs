/*
 * Extends sprinting to sword weapons and raises roll-cut damage while active. Activation adds
 * either SingleHandSword, or both TwoHandSword and Hammer, to BDPlayerSprint's static category
 * list. It also subscribes ShowUI to sprints and writes multiplier into the first PlayerRollCut
 * found. Deactivation removes the same categories and writes defaultValue back.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PlayerSprint : PassiveSkillActionBase
	{
		[SerializeField] bool swordOnly = true;
		[SerializeField] float multiplier;

		PlayerRollCut rollCut;
		/// <summary>
		/// Reports multiplier plus one; for example, 0.5 gives 1.5.
		/// </summary>
		public override object Param => multiplier + 1;
		private float defaultValue;

		protected override void OnActive(UnitController uc)
		{
			if(swordOnly)
			{
				BDPlayerSprint.WeaponCategories.Add("SingleHandSword");
			}
			else
			{
				BDPlayerSprint.WeaponCategories.Add("TwoHandSword");
				BDPlayerSprint.WeaponCategories.Add("Hammer");
			}

			BDPlayerSprint.OnPlayerSprint += ShowUI;

			rollCut = uc.GetComponentInChildren<PlayerRollCut>(true);
			if (rollCut)
			{
				rollCut.RollCutDmgInc = multiplier;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			if (rollCut)
			{
				rollCut.RollCutDmgInc = defaultValue;
			}

			if (swordOnly)
			{
				BDPlayerSprint.WeaponCategories.Remove("SingleHandSword");
			}
			else
			{
				BDPlayerSprint.WeaponCategories.Remove("TwoHandSword");
				BDPlayerSprint.WeaponCategories.Remove("Hammer");
			}

			BDPlayerSprint.OnPlayerSprint -= ShowUI;
		}

		void ShowUI()
		{
			_skill?.Show(Vector3.zero);
		}
	}
}
