/*
 * Adds extra damage for each buff type present on the target, with an optional extra amount per
 * stack. Showing the skill UI whenever the total is positive.
 */
using System;
using System.Linq;
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
	public class PassiveSkillAction_TakeExtraDamageByBuffCount : PassiveSkillActionBase, IExtraDamage
	{
		[SerializeField, Header("每种异常的额外伤害")]
		int damagePerBuff = 10;
		[SerializeField, Header("每层异常的额外伤害")]
		int damagePerStack;
		[SerializeField, Header("是否计入每种异常的第一层")]
		bool count_first_stack = true;

		public ExtraDamageStage Stage 
		{ 
			get
			{
				return ExtraDamageStage.Normal;
			} 
		}
		public int GetExtraDamage(UnitController target, int damage)
		{
			int extraDamage = 0;
			var buffMgr = target.TheBuffMgr;
			// Every value of BuffMgr.BuffEnum is checked in turn; HasBuffType returns the stack
			// count, and 0 means the buff is absent.
			foreach (var buffType in (BuffMgr.BuffEnum[])Enum.GetValues(typeof(BuffMgr.BuffEnum)))
			{
				int stack = buffMgr.HasBuffType(buffType);
				if (stack > 0)
				{
					extraDamage += damagePerBuff;
					// With damagePerBuff 10, damagePerStack 5 and two buffs at 3 and 1 stacks, the
					// result is 40 when counting first stacks and 30 when not (10+10 plus 10+0).
					if (count_first_stack)
					{
						extraDamage += Mathf.Max(stack, 0) * damagePerStack;
					}
					else
					{
						extraDamage += Mathf.Max(stack - 1, 0) * damagePerStack;
					}
				}
			}

			if (extraDamage > 0)
			{
				_skill?.Show(Vector3.zero);
			}
			return extraDamage;
		}
	}
}
