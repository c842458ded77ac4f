/*
 * Weapon skill that acts when the wielder hits a target that currently carries a BLEED buff.
 * BuffBleedSpecial is the editor component whose fields and BuffIndex pick one of four
 * configurations. BuffBleedSpecial_Handler copies those values in OnInitGrade or rolls its own,
 * and keeps them in protobuf-serialized fields. Description, CalDamageType and OnCalDamage all
 * switch on the same BuffIndex: 0 returns a damage multiplier, 1 heals the wielder, and 2 and 3
 * attach a periodic damage buff to the target.
 */
using System;
using ProtoBuf;
using UnityEngine;
using NorviLor;

namespace SeldaVan {
	[AddComponentMenu("武器技能/针对流血")]
    public class BuffBleedSpecial : BuffDataMonobehaviour
    {
        [Header("0 额外伤害; 1吸血")]
        public int BuffIndex = -1;
        public float BuffBleedSpecialDamage = 0;
        public float BuffBleedSpecialDamageLimit = 10f;
        public float BuffDamageDuration = 3f;
        public string DamageBuffType;
        protected override void Awake ()
        {
            // -1 means no index was set in the inspector; Random.Range with int arguments excludes
            // the upper bound, so the roll is 0 to 3.
            if (BuffIndex == -1)
            {
                BuffIndex = UnityEngine.Random.Range(0, ConfigCount);
            }
            base.Awake ();
        }
        public override bool DynamicBuff
        {
            get { return true; }
        }
        
        /// <summary>
        /// Exclusive upper bound for BuffIndex, used both by the roll in Awake and by the handler's
        /// range check.
        /// </summary>
        public const int ConfigCount = 4; //Config的数量，用于产生随机数
    }
    
	[ProtoContract]
	public class BuffBleedSpecial_Handler : WeaponBuffProperties <BuffBleedSpecial>
	{
		[ProtoMember(1)]
		private int BuffIndex =0;
		[ProtoMember(2)]
		private float BuffBleedSpecialDamage =0f;
		[ProtoMember(3)]
		private float BuffBleedSpecialDamageLimit =0f;
		[ProtoMember(4)]
		private float BuffDamageDuration =0f;
		[ProtoMember(5)]
		private BuffMgr.BuffEnum BuffDamageType;

		protected override void OnAwake()
		{

		}

		public override WeaponGradeEnum MinGrade {
			get { return WeaponGradeEnum.BLUE; }
		}

		protected override void OnInitGrade(WeaponGradeEnum grade)
		{
			base.OnInitGrade(grade);
			// Inspector values are taken only when _data is exactly this type and its index is
			// within 0 to ConfigCount-1; any other case rolls a fresh configuration.
			if (typeof(BuffBleedSpecial) == _data.GetType() && 
				_data.BuffIndex >= 0 &&
				_data.BuffIndex < BuffBleedSpecial.ConfigCount)
			{
				BuffIndex = _data.BuffIndex;
				BuffBleedSpecialDamage = _data.BuffBleedSpecialDamage;
				BuffBleedSpecialDamageLimit = _data.BuffBleedSpecialDamageLimit;
				BuffDamageDuration = _data.BuffDamageDuration;
				// With no DamageBuffType string, the handler's own BuffType is used instead.
				this.BuffDamageType = _data.DamageBuffType != null ? BuffMgr.BuffString2Enum(_data.DamageBuffType) : this.BuffType;
			}
			else
			{
				BuffIndex = RandomRange(0, BuffBleedSpecial.ConfigCount);
				switch (BuffIndex)
				{
				case 0:
					// Rounded to two decimals: a roll of 1.2345 becomes 123.45, rounds to 123, and
					// ends as 1.23.
					BuffBleedSpecialDamage = Mathf.Round(this.RandomRange(0.15f, 3f) * 100) / 100;
					break;
				case 1:
					BuffBleedSpecialDamage = 0.05f;
					break;
				case 2:
					BuffBleedSpecialDamage = 0.002f;
					BuffBleedSpecialDamageLimit = 10f;
					BuffDamageDuration = 3f;
					BuffDamageType = BuffMgr.BuffEnum.POISON;
					break;
				case 3:
					BuffBleedSpecialDamage = 3f;
					BuffDamageDuration = 3f;
					BuffDamageType = BuffMgr.BuffEnum.FIRE;
					break;
				default:

					break;
				}
			}
		}

		public override string Name
        {
			get { return "对出血敌人造成额外伤害"; }
        }

		public override string Description
        {
			get
			{
				var desc = "";
				switch(BuffIndex)
				{
				case 0:
					// Shown as a percentage, so 0.15 appears as 15.
					desc = string.Format(DescFormat(DescKey(0)), BuffBleedSpecialDamage*100);
					break;
				case 1:
					desc = string.Format(DescFormat(DescKey(1)), BuffBleedSpecialDamage*100);
					break;
				case 2:
					desc = string.Format(DescFormat(DescKey(2)), BuffBleedSpecialDamage*100, BuffMgr.BuffTypeLocalizeName(BuffDamageType).ToLower(), string.Format("{0}", BuffDamageDuration), BuffBleedSpecialDamageLimit);
					break;
				case 3:
					// The cast to int truncates the shown damage, so 3f appears as 3.
					desc = string.Format(DescFormat(DescKey(3)), (int)BuffBleedSpecialDamage, string.Format("{0}", BuffDamageDuration));
					break;
				}
				return desc;
			}
        }

		public override IBuffCalDamageType CalDamageType
        {
			get
			{
				// Only index 0 is combined as a multiplier; the other indexes return 0 from
				// OnCalDamage and act only by side effect.
				switch(BuffIndex)
				{
				case 0:
					return IBuffCalDamageType.MULTIPLIER;
				case 1:
					return IBuffCalDamageType.DEFAULT;
				case 2:
					return IBuffCalDamageType.DEFAULT;
				case 3:
					return IBuffCalDamageType.DEFAULT;
				default:
					return IBuffCalDamageType.DEFAULT;
				}
			}
        }

		private FloatRemainder _remainder = new FloatRemainder();
		protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
		{
			if (target == null || target.TheBuffMgr == null)
			{
				return 0;
			}
			// Every configuration needs at least one BLEED buff on the target; without one there
			// is neither a bonus nor a side effect.
			if (target.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.BLEED) <= 0)
			{
				return 0;
			}
			switch (BuffIndex)
			{
			case 0:
				return BuffBleedSpecialDamage;
			case 1:
				int HP = Parent.UC.CurrentHP;
				int HPMAX = Parent.UC.HPMAX;
				// Heals a fraction of the wielder's missing HP, at least 1. With HPMAX 1000, HP
				// 400 and a factor of 0.05, the heal is 600 × 0.05 = 30, so HP becomes 430.
				// _remainder is a field, so it persists from hit to hit.
				_remainder.Add(Mathf.Max(1f, (HPMAX - HP) * BuffBleedSpecialDamage));
				// Clamped so that even the minimum heal of 1 never lifts HP above HPMAX.
				HP = Mathf.Min(HPMAX, HP + _remainder.GetIntAndLeftFraction());
				Parent.UC.CurrentHP = HP;
				break;
			case 2:
				// A new buff is built on every qualifying hit. With case 2's rolled values it has
				// DamagePercent 0.002, a per-hit limit of 10, a 1-second interval, a 3-second
				// Duration and a MaxBuffCount of 5.
				var buffAngryBoost = new BuffPeriodicDamageByHPWithLimit_Handler();
				buffAngryBoost.MaxBuffCount = 5;
				buffAngryBoost.Duration = BuffDamageDuration;
				buffAngryBoost.DamageInterval = 1;
				buffAngryBoost.DamagePercent = BuffBleedSpecialDamage;
				buffAngryBoost.DamageLimitPerHit = BuffBleedSpecialDamageLimit;
				buffAngryBoost.Target = IBuffTargetEnum.TARGET;
				buffAngryBoost.BuffType = BuffDamageType;
				if (target.TheBuffMgr != null)
				{
					target.TheBuffMgr.AddBuff(buffAngryBoost);
				}
				break;
			case 3:
				// Fire buff with a flat Damage per 1-second interval for BuffDamageDuration, which
				// is 3 damage for 3 seconds with the rolled values.
				var buffFireBoost = new BuffPeriodicDamageFire_Handler();
				buffFireBoost.MaxBuffCount = 5;
				buffFireBoost.Duration = BuffDamageDuration;
				buffFireBoost.DamageInterval = 1;
				buffFireBoost.Damage = BuffBleedSpecialDamage;
				buffFireBoost.Target = IBuffTargetEnum.TARGET;
				buffFireBoost.BuffType = BuffDamageType;

				if(target.TheBuffMgr != null)
				{
					target.TheBuffMgr.AddBuff(buffFireBoost);
				}
				break;
			default:
				break;
			}
			return 0;
		}

		public override void OnPickUp()
		{
		}
        
		public override void OnDropOff()
		{
		}

		protected override void OnBuffStart()
		{
		}

		protected override void OnBuffEnd()
		{
		}
    }
}
