/*
 * Defines a fire damage-over-time skill. It pairs an empty inspector data component with a handler
 * that keeps the base periodic damage, marks the buff as FIRE, and describes the interval, the
 * damage per tick and the duration.
 */
using UnityEngine;
using ProtoBuf;
using NorviLor;

namespace SeldaVan
{
	[AddComponentMenu("武器技能/造成每秒 X 点燃烧伤害")]
    public class BuffPeriodicDamageFire : BuffPeriodicDamage
    {
    }

    [ProtoContract]
	public class BuffPeriodicDamageFire_Handler : BuffPeriodicDamage_Handler <BuffPeriodicDamageFire>
    {
		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.BLUE; }
		}

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            base.OnInitGrade(grade);
            // This is set after base.OnInitGrade, so FIRE replaces any type the base call
            // assigned.
            BuffType = BuffMgr.BuffEnum.FIRE;
        }

        public override string Name
		{
			get { return "火焰"; }
		}

		public override string Description
		{
            get { return string.Format(DescFormat(DescKey()), string.Format("{0:0.##}", this.DamageInterval), string.Format("{0:0.##}", Damage), string.Format("{0}", Duration)); }
		}
    }
}
