/*
 * Grants a move-speed boost while the owner carries the configured buff. Every add or remove of a
 * buff on the owner reruns Check, which adds or drops the boost. While the buff is present, Check
 * also sets the buff's periodic damage to zero.
 */
using System.Linq;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_SpeedupByBuff : PassiveSkillActionBase
	{
		[SerializeField]
		private BuffMgr.BuffEnum buff;
		[SerializeField]
		private float speedup = 0.3f;

		private UnitController owner;
		private UnitPropBoost boost;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			owner.TheBuffMgr.OnBuffAdded += Check;
			owner.TheBuffMgr.OnBuffRemoved += Check;
			// Check is run once here so a buff the owner already has counts straight away.
			Check(buff);
		}

		protected override void OnDeactive(UnitController uc)
		{
			owner.TheBuffMgr.OnBuffAdded -= Check;
			owner.TheBuffMgr.OnBuffRemoved -= Check;
			if (boost != null)
			{
				owner.RemoveProperty("IncreaseMoveSpeed", boost.Id);
				boost = null;
			}
		}

		private void Check(BuffMgr.BuffEnum buf)
		{
			// Check always tests the configured buff field and ignores its argument, so any buff
			// change triggers a full recheck.
			var buffs = owner.TheBuffMgr.GetBuffs(buff);
			if (buffs.Any())
			{
				// The boost is created only when none is held, so repeated checks do not stack it.
				if (boost == null)
				{
					boost = UnitPropBoost.Create(owner, speedup, false);
					owner.AddProperty("IncreaseMoveSpeed", boost);
				}

				// Each entry is cast to BuffPeriodicDamage_Handler, and zeroing both fields stops
				// its damage for as long as it lasts.
				foreach(BuffPeriodicDamage_Handler item in buffs)
				{
					item.Damage = 0f;
					item.DamagePercent = 0f;
				}
			}
			else
			{
				if (boost != null)
				{
					owner.RemoveProperty("IncreaseMoveSpeed", boost.Id);
					boost = null;
				}
			}
		}
	}
}
