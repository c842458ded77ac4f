/*
 * Switches on a set of player passive effects when the skill activates and switches them off when
 * it deactivates, driven by the inspector fields below. OnActive checks each flag or positive
 * value and sets a static or component setting; for several effects it also subscribes ShowUI to
 * the matching event. OnDeactive checks the same fields and reverses each one, so the fields must
 * keep their values between the two calls.
 */
using LordeTo;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_PlayerAbility : PassiveSkillActionBase
	{
		[Header("1008 弹反")]
		public bool Duel;
		[Header("1006 蓄力击弹反")]
		public bool ChargeDuel;
		[Header("1014 淘汰 （大剑追击）")]
		public bool FightBackExtraDamage;
		/// <summary>
		/// Copied into the duel system only when FightBackExtraDamage is set.
		/// </summary>
		public int FightBackMinDamage;
		public int FightBackMaxDamage;
		[Header("137 鹰眼")]
		public bool EagleEye;
		[Header("139 炼金术")]
		public float WeaponMorphProbability;
		[Header("141 点金手")]
		public bool ChestGoldMorph;
		[Header("142 收藏家")]
		public int ChestExtraCount;
		[Header("145 苦修")]
		public bool ExtraInGameSkill;
		[Header("151 开悟")]
		public int ExtraAbilityOption;
		[Header("152 灭火")]
		public bool FireExtinguisher;
		[Header("203 护盾")]
		public bool AddShield;
		/// <summary>
		/// Holds the minimap eagle-eye state from before activation, so deactivation restores it
		/// instead of forcing it off.
		/// </summary>
		private bool _eagleEyeBefore;

		protected override void OnActive(UnitController uc)
		{
			if (Duel)
			{
				// OR adds only the Weapon bit and leaves any other duel types enabled;
				// deactivation clears just that bit.
				PlayerDuelSystem.DuelEnabled |= PlayerDuelSystem.DuelType.Weapon;
			}

			if (ChargeDuel)
			{
				PlayerDuelSystem.ChargeDuelEnabled = true;
			}

			if(FightBackExtraDamage)
			{
				PlayerDuelSystem.FightbackExtraDamage = true;
				PlayerDuelSystem.FightbackMinDamage = FightBackMinDamage;
				PlayerDuelSystem.FightbackMaxDamage = FightBackMaxDamage;
			}

			if(EagleEye)
			{
				_eagleEyeBefore = MiniMap.EagleEye;
				MiniMap.EagleEye = true;
			}

			if(WeaponMorphProbability > 0)
			{
				WeaponBase.MorphProbability = WeaponMorphProbability;
				WeaponBase.OnMorphed += ShowUI;
			}

			if(ChestGoldMorph)
			{
				Chest.GoldMorph = true;
				Chest.OnMorphed += ShowUI;
			}

			if(ChestExtraCount > 0)
			{
				Chest.ExtraCount = ChestExtraCount;
				Chest.OnExtraItem += ShowUI;
			}

			if(FireExtinguisher)
			{
				PlayerRubbing.ExtinguishFire = true;
				PlayerRubbing.OnFireExtingguished += ShowUI;
			}

			if(AddShield)
			{
				// The shield is keyed by this class's name, and deactivation removes it with the
				// same key.
				PassiveSkill.AddShield.Create(uc, GetType().Name);
			}

			if(ExtraAbilityOption > 0)
			{
				// The component is looked up again on deactivation, so the unsubscribe there
				// reaches the same PlayerAbility on uc.
				var ability = uc.GetComponent<PlayerAbility>();
				ability.ExtraOptionCount = ExtraAbilityOption;
				ability.OnInGameRelicRequested += ShowUI;
			}

			if(ExtraInGameSkill)
			{
				var ability = uc.GetComponent<PlayerAbility>();
				ability.ExtraSkillDownstairs = true;
				ability.OnExtraSkillToBeAquired += ShowUI;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			if (Duel)
			{
				PlayerDuelSystem.DuelEnabled &= ~PlayerDuelSystem.DuelType.Weapon;
			}

			if (ChargeDuel)
			{
				PlayerDuelSystem.ChargeDuelEnabled = false;
			}

			if (FightBackExtraDamage)
			{
				PlayerDuelSystem.FightbackMinDamage = 0;
				PlayerDuelSystem.FightbackMaxDamage = 0;
				PlayerDuelSystem.FightbackExtraDamage = false;
			}

			if (EagleEye)
			{
				MiniMap.EagleEye = _eagleEyeBefore;
			}

			if (WeaponMorphProbability > 0)
			{
				// Reset to zero rather than to a saved value, unlike eagle eye.
				WeaponBase.MorphProbability = 0;
				WeaponBase.OnMorphed -= ShowUI;
			}

			if (ChestGoldMorph)
			{
				Chest.GoldMorph = false;
				Chest.OnMorphed -= ShowUI;
			}

			if (ChestExtraCount > 0)
			{
				Chest.ExtraCount = 0;
				Chest.OnExtraItem -= ShowUI;
			}

			if (FireExtinguisher)
			{
				PlayerRubbing.ExtinguishFire = false;
				PlayerRubbing.OnFireExtingguished -= ShowUI;
			}

			if (AddShield)
			{
				uc.TheShieldMgr.RemoveShield(GetType().Name);
			}

			if (ExtraAbilityOption > 0)
			{
				var ability = uc.GetComponent<PlayerAbility>();
				ability.ExtraOptionCount = 0;
				ability.OnInGameRelicRequested -= ShowUI;
			}

			if (ExtraInGameSkill)
			{
				var ability = uc.GetComponent<PlayerAbility>();
				ability.ExtraSkillDownstairs = false;
				ability.OnExtraSkillToBeAquired -= ShowUI;
			}
		}

		void ShowUI()
		{
			// Shared handler for every subscribed event; nothing is shown when _skill is null.
			_skill?.Show(Vector3.zero);
		}
	}
}
