/*
 * Works like the HP-based periodic damage, except each tick's damage is also capped. At grade init
 * the generic handler rolls DamagePercent from the data range and copies the cap. On each tick the
 * concrete handler recomputes Damage from max HP, clamps it, and then hands over to the shared
 * periodic logic.
 */
using UnityEngine;
using NorviLor;

namespace SeldaVan
{
	[AddComponentMenu("武器技能/造成每秒 X 点伤害, 伤害值根据HP百分比计算，单次伤害结算有上限")]
    public class BuffPeriodicDamageByHPWithLimit : BuffPeriodicDamage
    {
        [Header("单次伤害结算上限值")]
        public float DamageLimitPerHit = 10f;
    }
    
	public class BuffPeriodicDamageByHPWithLimit_Handler <T> : BuffPeriodicDamage_Handler <T> where T : BuffPeriodicDamageByHPWithLimit
    {
        /// <summary>
        /// These fields are public so that code which builds this handler directly can set the
        /// fraction and the cap itself; the bleed and ice special handlers do this.
        /// </summary>
        public float DamagePercent;
        public float DamageLimitPerHit;

        protected override void OnAwake ()
        {
            Target = IBuffTargetEnum.TARGET;
        }

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            base.OnInitGrade(grade);
            DamagePercent = this.RandomRange(this._data.DamageMin, this._data.DamageMax);
            DamageLimitPerHit = this._data.DamageLimitPerHit;
        }
    }
    
	public class BuffPeriodicDamageByHPWithLimit_Handler: BuffPeriodicDamageByHPWithLimit_Handler <BuffPeriodicDamageByHPWithLimit>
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
            // The description shows the percent per interval, the lower-cased localized buff type
            // name, the duration and the per-hit cap, in that order.
            get { return string.Format(DescFormat(DescKey()), string.Format("{0:0.##}", DamagePercent * 100 / DamageInterval), BuffMgr.BuffTypeLocalizeName(BuffType).ToLower(), string.Format("{0}", Duration), string.Format("{0}", DamageLimitPerHit)); }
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
                // The value is ceiled first and capped second. HPMAX 10000 at 0.002 gives 20,
                // which a cap of 10 cuts to 10. HPMAX 300 gives 0.6, which is ceiled to 1.
                this.Damage = Mathf.Min(Mathf.Ceil(Mathf.Max((float)this.Parent.UC.HPMAX * DamagePercent, 0)), DamageLimitPerHit);
            }

            base.OnInterval();
        }
	}
}
