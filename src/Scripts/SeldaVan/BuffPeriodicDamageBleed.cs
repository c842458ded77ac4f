/*
 * Defines a bleed damage-over-time skill. It pairs an empty inspector data component with a
 * handler that keeps the base periodic damage but forces the buff type to BLEED and describes the
 * damage as a per-second rate.
 */
using UnityEngine;
using ProtoBuf;
using NorviLor;

namespace SeldaVan
{
	[AddComponentMenu("武器技能/造成每秒 X 点出血伤害")]
    public class BuffPeriodicDamageBleed : BuffPeriodicDamage
    {
    }

    [ProtoContract]
	public class BuffPeriodicDamageBleed_Handler : BuffPeriodicDamage_Handler <BuffPeriodicDamageBleed>
    {
		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.BLUE; }
		}

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            base.OnInitGrade(grade);
            // This is set after base.OnInitGrade, so BLEED wins over any type the base call
            // assigned.
            BuffType = BuffMgr.BuffEnum.BLEED;
        }
        
		public override string Name
		{
			get { return "嗜血"; }
		}

		public override string Description
		{
            // The per-second rate is Damage divided by DamageInterval, shown with up to two
            // decimals. For example, 3 damage every 2 seconds reads 1.5.
            get { return string.Format(DescFormat(DescKey()), string.Format("{0:0.##}", (Damage / DamageInterval)), string.Format("{0}", Duration)); }
		}
    }
}
