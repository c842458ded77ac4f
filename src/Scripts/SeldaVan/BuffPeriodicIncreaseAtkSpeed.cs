/*
 * Applies a temporary attack-speed boost. At grade init the handler rolls an attack-speed fraction
 * from the data's range and keeps it in a serialized field. On buff start it scales that fraction
 * by Percent and registers it as a property boost on the parent unit; on buff end it removes that
 * boost by its id.
 */
using System;
using ProtoBuf;
using UnityEngine;
using NorviLor;

namespace SeldaVan {
	[AddComponentMenu("武器技能/增加 x% 攻击速度，持续 y 秒")]
    public class BuffPeriodicIncreaseAtkSpeed : BuffDataMonobehaviour
    {
        public float AtkSpeedPercentMin = 0.1f;
        public float AtkSpeedPercentMax = 0.1f;
    }
    
	[ProtoContract]
    public class BuffPeriodicIncreaseAtkSpeed_Handler : BuffProperties<BuffPeriodicIncreaseAtkSpeed>
    {
        [ProtoMember(1)]
		public float atkSpeedPercent;
        private float property;
        private UnitPropBoost boost;

        protected override void OnAwake()
        {

        }

		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.CUSTOM; }
		}

		protected override void OnInitGrade(WeaponGradeEnum grade)
        {
            // Unity's float Random.Range includes both ends. With the defaults of 0.1 and 0.1, the
            // roll is exactly 0.1.
            this.atkSpeedPercent = UnityEngine.Random.Range(_data.AtkSpeedPercentMin, _data.AtkSpeedPercentMax);
        }
        
        public override string Name
		{
			get { return "增加武器速度"; }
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
            // For example, atkSpeedPercent 0.1 with Percent 1.5 registers a boost of 0.15.
            this.property = this.atkSpeedPercent * Percent;
            this.boost = this.CreateBoost(this.property);
            this.Parent.UC.AddProperty("IncreaseAttackSpeed", this.boost);
		}
        
        protected override void OnBuffEnd()
		{
            // This relies on boost having been set by OnBuffStart. The key must match the one used
            // in the add call.
            this.Parent.UC.RemoveProperty("IncreaseAttackSpeed", this.boost.Id);
		}
	}
}
