/*
 * Deals periodic damage scaled by the affected unit's maximum HP. At grade init the generic
 * handler rolls a fraction between the data's DamageMin and DamageMax and takes its buff type from
 * the data. On every tick the concrete handler turns that fraction into a whole Damage value, and
 * the shared periodic logic then runs with it.
 */
using UnityEngine;
using NorviLor;

namespace SeldaVan
{
	[AddComponentMenu("武器技能/造成每秒 X 点伤害, 伤害值根据HP百分比计算")]
    public class BuffPeriodicDamageByHP : BuffPeriodicDamage
    {
    }
    
	public class BuffPeriodicDamageByHP_Handler <T> : BuffPeriodicDamage_Handler <T> where T : BuffPeriodicDamageByHP
    {
        protected float _damagePercent;
        public float DamagePercent
        {
            get { return _damagePercent; }
            set { _damagePercent = value; }
        }

        protected override void OnAwake ()
        {
            Target = IBuffTargetEnum.TARGET;
        }

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            base.OnInitGrade(grade);
            // The fraction is rolled once per init, so each handler instance keeps its own value.
            _damagePercent = this.RandomRange(this._data.DamageMin, this._data.DamageMax);
            this.BuffType = this._data.DamageBuffType;
        }
	}

	public class BuffPeriodicDamageByHP_Handler: BuffPeriodicDamageByHP_Handler <BuffPeriodicDamageByHP>
    {
		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.CUSTOM; }
		}
        
		public override string Name
		{
			get { return "狡猾恶徒短剑"; }
		}

		public override string Description
		{
            // The fraction is shown as a percent per interval. For example, 0.01 with an interval
            // of 1 reads 1.
            get { return string.Format(DescFormat(DescKey()), string.Format("{0:0.##}", _damagePercent * 100 / DamageInterval), string.Format("{0}", Duration)); }
		}

		protected override void OnBuffStart()
		{
		}

		protected override void OnBuffEnd()
		{
		}

		protected override void OnInterval()
		{
            if (DamagePercent > 0)
            {
                // Damage is recomputed each tick from Parent.UC's HPMAX and rounded up. For
                // example, HPMAX 250 at 0.002 gives 0.5, which is ceiled to 1. A fraction of zero
                // or less leaves Damage as it was.
                this.Damage = Mathf.Ceil(Mathf.Max((float)this.Parent.UC.HPMAX * this.DamagePercent, 0));
            }
            
            base.OnInterval();
        }
    }
}
