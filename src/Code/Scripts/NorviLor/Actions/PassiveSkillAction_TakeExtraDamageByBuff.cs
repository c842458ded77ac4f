/*
 * Adds a flat bonus of damage to hits against a target that has at least one stack of buffType,
 * and shows the skill UI whenever the bonus applies.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_TakeExtraDamageByBuff : PassiveSkillActionBase, IExtraDamage
	{
		[SerializeField]
		int damage = 25;
		public BuffMgr.BuffEnum buffType;

        public ExtraDamageStage Stage
        {
			get
            {
				return ExtraDamageStage.Normal;
            }
        }

        /// <summary>
        /// Returns the configured flat amount whatever the incoming damage argument is, and 0 when
        /// the target lacks the buff.
        /// </summary>
        public int GetExtraDamage(UnitController target, int damage)
        {
			int extraDamage = 0;
			if (target.TheBuffMgr.HasBuffType(buffType) > 0)
			{
				extraDamage = this.damage;
				_skill?.Show(Vector3.zero);
			}

			return extraDamage;
		}
    }
}
