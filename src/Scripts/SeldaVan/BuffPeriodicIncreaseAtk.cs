/*
 * Applies a temporary damage boost. When the buff starts, the handler multiplies Damage by
 * Percent, wraps the result in a property boost, and registers it on the parent unit under a fixed
 * key. When the buff ends, it removes that same boost by its id.
 */
using ProtoBuf;
using UnityEngine;
using NorviLor;

namespace SeldaVan {
	[AddComponentMenu("武器技能/增加 x% 伤害，持续 y 秒")]
    public class BuffPeriodicIncreaseAtk : BuffDataMonobehaviour
    {
        
    }

	[ProtoContract]
    public class BuffPeriodicIncreaseAtk_Handler : BuffProperties<BuffPeriodicIncreaseAtk>
    {
        private float property;
        private UnitPropBoost boost;

        protected override void OnAwake()
        {

        }

        protected override void OnInitGrade(WeaponGradeEnum grade)
        {

        }

        public override string Name
		{
			get { return "增加武器伤害"; }
		}
        
		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.CUSTOM; }
		}

		public override string Description
		{
			get { return string.Format(DescFormat(DescKey()), Percent); }
		}

        protected override void OnInterval ()
		{
        }
        
        protected override void OnBuffStart()
		{
            // Damage and Percent come from the base buff properties, and the product is taken
            // once, so the boost size stays fixed while the buff runs.
            this.property = Damage * Percent;
            this.boost = this.CreateBoost(this.property);
            this.Parent.UC.AddProperty("IncreaseBaseDamage", this.boost);
		}
        
        protected override void OnBuffEnd()
		{
            // This needs OnBuffStart to have run first, because boost is only assigned there. The
            // key must match the one used when adding the boost.
            this.Parent.UC.RemoveProperty("IncreaseBaseDamage", this.boost.Id);
		}
    }
}
