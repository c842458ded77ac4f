/*
 * Applies a set of stat changes chosen in the inspector by pairs of flag and value, and undoes
 * them on deactivation. Each flag is handled on its own, so several can be active at once. The
 * changes cover a custom unit property, the roll count, roll max, roll recovery speed, base
 * damage, HP max and unrecoverable HP max. Some change fields directly and also add a
 * UnitPropBoost; OnDeactive subtracts the same values and removes each boost by Id. For a few
 * known custom property names, the skill UI is shown whenever the matching message arrives.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_UnitProperty: PassiveSkillActionBase
	{
		[Header("自定义属性")]
		public bool CustomProperty;
		public string CustomPropertyName;
		public float CustomPropertyValue;
		public string CustomVisualEffect;

		[Header("翻滚")]
		public bool RollCount;
		public float RollCountValue;

		[Header("翻滚上限")]
		public bool RollMax;
		public int RollMaxValue;

		[Header("翻滚恢复速度,小数表示")]
		public bool RollCountIncSpeed;
		public float RollCountIncSpeedValue;

		[Header("攻击力提升,小数表示")]
		public bool DamageInc;
		public float DamageIncValue;

		[Header("增加HP上限")]
		public bool HpMaxInc;
		public int HpMaxIncValue;

		[Header("增加不可恢复的HP上限")]
		public bool HpMaxUnrecoverableInc;
		public int HpMaxUnrecoverableIncValue;

		/// <summary>
		/// Boosts are kept so OnDeactive can remove exactly the entries added in OnActive by their
		/// Id.
		/// </summary>
		private UnitPropBoost rollBoost;
		private UnitPropBoost damageBoost;
		private UnitPropBoost hpMaxBoost;
		private UnitPropBoost rollMaxBoost;

		public override object Param
		{
			get
			{
				// Only the first set flag in this order decides Param, even when several are
				// enabled.
				if (CustomProperty)
				{
					return CustomPropertyValue;
				}
				else if (RollCount)
				{
					return RollCountValue;
				}
				else if (RollMax)
				{
					return RollMaxValue;
				}
				else if (RollCountIncSpeed)
				{
					return RollCountIncSpeedValue;
				}
				else if (DamageInc)
				{
					return DamageIncValue;
				}
				else if (HpMaxInc)
				{
					return HpMaxIncValue;
				}
				else if (HpMaxUnrecoverableInc)
				{
					return HpMaxUnrecoverableIncValue;
				}
				return null;
			}
		}

		protected override void OnActive(UnitController uc)
		{
			if (CustomProperty)
			{
				uc.AddUnitProperty(CustomPropertyName, CustomPropertyValue);
				uc.TheBuffMgr.AddBuffVisualEffect(CustomVisualEffect);

				// Each listed property name maps to one message; any other name only sets the
				// property and visual effect, with no UI hook.
				if (CustomPropertyName.Equals("StoneBreaker"))
				{
					MessageCenter.shared.Register("StoneBreaker", ShowUI);
				}
				else if (CustomPropertyName.Equals("StoneBomber"))
				{
					MessageCenter.shared.Register("StoneBomber", ShowUI);
				}
				else if (CustomPropertyName.Equals("StoneMiner"))
				{
					MessageCenter.shared.Register("StoneMiner", ShowUI);
				}
				else if (CustomPropertyName.Equals("LawnMower"))
				{
					MessageCenter.shared.Register("LawnMower", ShowUI);
				}
				else if (CustomPropertyName.Equals("OnDiet"))
				{
					MessageCenter.shared.Register("EAT_FOOD", ShowUI);
				}
				else if (CustomPropertyName.Equals("HpMaxLock"))
				{
					MessageCenter.shared.Register("EndRoll", ShowUI);
				}
				else if (CustomPropertyName.Equals("FireBlessing"))
				{
					MessageCenter.shared.Register("FireBlessing", ShowUI);
				}
				else if (CustomPropertyName.Equals("LifeJacket_NoDamageInWater"))
				{
					MessageCenter.shared.Register("SafeInWater", ShowUI);
				}
			}

			// RollCount is added once to the current count, and OnDeactive does not subtract it
			// again.
			if (RollCount)
			{
				var rollCtrl = uc.GetComponent<PlayerRollController>();
				if (rollCtrl != null)
				{
					rollCtrl.CurRollCount += RollCountValue;
				}
			}

			if (RollMax)
			{
				var rollCtrl = uc.GetComponent<PlayerRollController>();
				if (rollCtrl != null)
				{
					// RollMax is raised directly on the controller and is also recorded as an
					// "IncreaseRollMax" boost.
					rollCtrl.RollMax += RollMaxValue;
					rollMaxBoost = Create(RollMaxValue);
					uc.AddProperty("IncreaseRollMax", rollMaxBoost);
				}
			}

			if (RollCountIncSpeed)
			{
				rollBoost = Create(RollCountIncSpeedValue);
				uc.AddProperty("IncreaseRollIncSpeed", rollBoost);
				uc.TheBuffMgr.AddBuffVisualEffect("StaminaIncreaseEffect");
				// EffectDuration is passed as the cooldown length, so the skill UI counts down
				// over that span.
				_skill?.StartCD(EffectDuration);
			}

			if (DamageInc)
			{
				damageBoost = Create(DamageIncValue);
				uc.AddProperty("IncreaseBaseDamage", damageBoost);
				uc.TheBuffMgr.AddBuffVisualEffect("AttUp");
			}

			if (HpMaxInc)
			{
				uc.HPMAX += HpMaxIncValue;
				// Integer division: an HpMaxIncValue of 45 gives a boost of 2, and values below 20
				// give 0.
				hpMaxBoost = Create(HpMaxIncValue / 20);
				uc.AddProperty("IncreaseHpMax", hpMaxBoost);
			}

			if (HpMaxUnrecoverableInc)
			{
				uc.HpMaxUnrecoverable += HpMaxUnrecoverableIncValue;
			}
		}

		protected override void OnDeactive(UnitController uc)
		{
			if (CustomProperty)
			{
				// Adding the negated value cancels the activation, so CustomPropertyName and
				// CustomPropertyValue must not change while the skill is active.
				uc.AddUnitProperty(CustomPropertyName, -CustomPropertyValue);
				uc.TheBuffMgr.RemoveBuffVisualEffect(CustomVisualEffect);

				// These branches mirror the ones in OnActive, so each handler is unregistered from
				// the message it was registered on.
				if (CustomPropertyName.Equals("StoneBreaker"))
				{
					MessageCenter.shared.UnRegister("StoneBreaker", ShowUI);
				}
				else if (CustomPropertyName.Equals("StoneBomber"))
				{
					MessageCenter.shared.UnRegister("StoneBomber", ShowUI);
				}
				else if (CustomPropertyName.Equals("StoneMiner"))
				{
					MessageCenter.shared.UnRegister("StoneMiner", ShowUI);
				}
				else if (CustomPropertyName.Equals("LawnMower"))
				{
					MessageCenter.shared.UnRegister("LawnMower", ShowUI);
				}
				else if (CustomPropertyName.Equals("OnDiet"))
				{
					MessageCenter.shared.UnRegister("EAT_FOOD", ShowUI);
				}
				else if (CustomPropertyName.Equals("HpMaxLock"))
				{
					MessageCenter.shared.UnRegister("EndRoll", ShowUI);
				}
				else if (CustomPropertyName.Equals("FireBlessing"))
				{
					MessageCenter.shared.UnRegister("FireBlessing", ShowUI);
				}
				else if (CustomPropertyName.Equals("LifeJacket_NoDamageInWater"))
				{
					MessageCenter.shared.UnRegister("SafeInWater", ShowUI);
				}
			}

			if (RollMax)
			{
				var rollCtrl = uc.GetComponent<PlayerRollController>();
				if (rollCtrl != null)
				{
					rollCtrl.RollMax -= RollMaxValue;
					uc.RemoveProperty("IncreaseRollMax", rollMaxBoost.Id);
				}
			}

			if (RollCountIncSpeed)
			{
				uc.RemoveProperty("IncreaseRollIncSpeed", rollBoost.Id);
				uc.TheBuffMgr.RemoveBuffVisualEffect("StaminaIncreaseEffect");
			}

			if (DamageInc)
			{
				uc.RemoveProperty("IncreaseBaseDamage", damageBoost.Id);
				uc.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
			}

			if (HpMaxInc)
			{
				uc.HPMAX -= HpMaxIncValue;
				uc.RemoveProperty("IncreaseHpMax", hpMaxBoost.Id);
			}

			if (HpMaxUnrecoverableInc)
			{
				uc.HpMaxUnrecoverable -= HpMaxUnrecoverableIncValue;
			}
		}

		void ShowUI(object w, object l)
		{
			_skill.Show(Vector3.zero);
		}
	}
}
