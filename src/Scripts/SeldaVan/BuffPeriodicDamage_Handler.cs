/*
 * A non-generic periodic damage handler bound to the base data type and aimed at the target.
 * Unlike the max-HP variants, it can derive each tick's damage from the unit's current HP, with no
 * rounding and no cap.
 */
using System;
using UnityEngine;
using NorviLor;
using ProtoBuf;

namespace SeldaVan
{
    public class BuffPeriodicDamage_Handler : BuffPeriodicDamage_Handler<BuffPeriodicDamage> 
    {
        public float DamagePercent;

        protected override void OnAwake ()
        {
            Target = IBuffTargetEnum.TARGET;
        }
        
		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.CUSTOM; }
		}
        
		public override string Name
		{
			get { return "嗜血之徒"; }
		}

		public override string Description
		{
            get { return string.Format(DescFormat(DescKey()), Damage / DamageInterval, BuffMgr.BuffTypeLocalizeName(BuffType).ToLower(), string.Format("{0}", Duration)); }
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
                // Because this uses CurrentHP, damage shrinks as the unit loses health. For
                // example, 80 HP at 0.05 gives 4, and later 40 HP gives 2. With DamagePercent at
                // 0, the preset Damage is kept.
                Damage = Mathf.Max((float)Parent.UC.CurrentHP * DamagePercent, 0);
            }

            base.OnInterval();
        }
	}
}
