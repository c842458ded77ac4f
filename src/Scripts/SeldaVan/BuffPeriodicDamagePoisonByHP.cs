/*
 * Deals poison damage over time that scales with max HP and is capped per tick. It builds on the
 * generic HP-based handler for the rolled fraction. It then overrides the buff type to POISON and
 * adds a per-hit cap copied from the data.
 */
using UnityEngine;
using ProtoBuf;
using NorviLor;

namespace SeldaVan
{
	[AddComponentMenu("武器技能/造成每秒 X 点 中毒 伤害, 伤害值根据HP百分比计算，伤害有上限")]
    public class BuffPeriodicDamagePoisonByHP : BuffPeriodicDamageByHP
    {
        public float DamageLimitPerHit = 10f;
    }

	public class BuffPeriodicDamagePoisonByHP_Handler : BuffPeriodicDamageByHP_Handler <BuffPeriodicDamagePoisonByHP>
    {
        public float DamageLimitPerHit;

        public override WeaponGradeEnum MinGrade
        {
            get { return WeaponGradeEnum.BLUE; }
        }

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            base.OnInitGrade(grade);
            // This overrides the type the base call read from the data, so after init the buff is
            // POISON whatever DamageBuffType says.
            this.BuffType = BuffMgr.BuffEnum.POISON;
            DamageLimitPerHit = _data.DamageLimitPerHit;
        }

        public override string Name
        {
            get { return "断肠"; }
        }

        public override string Description
        {
            get { return string.Format(DescFormat(DescKey()), string.Format("{0:0.##}", _damagePercent * 100 / DamageInterval), string.Format("{0}", Duration), string.Format("{0}", DamageLimitPerHit)); }
        }

        /// <summary>
        /// Here base is the shared periodic handler, not the uncapped
        /// BuffPeriodicDamageByHP_Handler, so only this capped value is applied. For example, HPMAX
        /// 8000 at 0.002 gives 16, which the default cap of 10 reduces to 10.
        /// </summary>
        protected override void OnInterval()
        {
            if (DamagePercent > 0)
            {
                this.Damage = Mathf.Min(Mathf.Ceil(Mathf.Max((float)this.Parent.UC.HPMAX * DamagePercent, 0)), DamageLimitPerHit);
            }

            base.OnInterval();
        }
	}
}
