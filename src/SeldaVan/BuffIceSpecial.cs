/*
 * Weapon skill that acts when the wielder hits a target that currently carries an ICE buff.
 * BuffIceSpecial holds the inspector values and an index that picks one of four configurations.
 * BuffIceSpecial_Handler copies those values in OnInitGrade or rolls its own, and stores them in
 * protobuf-serialized fields. Description, CalDamageType and OnCalDamage all read the same
 * BuffIndex. Index 0 returns a damage multiplier; indexes 1 to 3 return 0 and instead attach a
 * periodic bleed, HP-based or fire buff to the target.
 */
using System;
using ProtoBuf;
using UnityEngine;
using NorviLor;

namespace SeldaVan {
	[AddComponentMenu("武器技能/针对冰冻")]
	public class BuffIceSpecial : BuffDataMonobehaviour
	{
		[Header("0 额外伤害; 1出血 2 HP毒 3燃烧")]
		public int BuffIndex = -1;
		public float BuffIceSpecialDamage = 0;
		public float BuffIceSpecialDamageLimit = 10f;
		public float BuffDamageDuration = 3f;
		public string DamageBuffType;

		protected override void Awake ()
		{
			// -1 means the index was not set in the inspector; the int Random.Range excludes its
			// upper bound, so the result is 0 to 3.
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
		/// Exclusive upper bound shared by the roll in Awake and the handler's range check.
		/// </summary>
		public const int ConfigCount = 4; //Config的数量，用于产生随机数
	}

	[ProtoContract]
	public class BuffIceSpecial_Handler : WeaponBuffProperties <BuffIceSpecial>
	{
		[ProtoMember(1)]
		private int BuffIndex =0;
		[ProtoMember(2)]
		private float BuffIceSpecialDamage =0f;
		[ProtoMember(3)]
		private float BuffIceSpecialDamageLimit =0f;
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
			// The inspector configuration is used only for an exact BuffIceSpecial with an index
			// from 0 to ConfigCount-1; otherwise a configuration is rolled below.
			if (typeof(BuffIceSpecial) == _data.GetType() && 
				_data.BuffIndex >= 0 &&
				_data.BuffIndex < BuffIceSpecial.ConfigCount)
			{
				BuffIndex = _data.BuffIndex;
				BuffIceSpecialDamage = _data.BuffIceSpecialDamage;
				BuffIceSpecialDamageLimit = _data.BuffIceSpecialDamageLimit;
				BuffDamageDuration = _data.BuffDamageDuration;
				// Falls back to the handler's own BuffType when no DamageBuffType string is given.
				this.BuffDamageType = _data.DamageBuffType != null ? BuffMgr.BuffString2Enum(_data.DamageBuffType) : this.BuffType;
			}
			else
			{
				BuffIndex = RandomRange(0, BuffIceSpecial.ConfigCount);
				switch (BuffIndex)
				{
				case 0:
					BuffIceSpecialDamage = 2f;
					break;
				case 1:
					BuffIceSpecialDamage = 2f;
					BuffDamageDuration = 3f;
					BuffDamageType = BuffMgr.BuffEnum.BLEED;
					break;
				case 2:
					BuffIceSpecialDamage = 0.002f;
					BuffIceSpecialDamageLimit = 10f;
					BuffDamageDuration = 3f;
					BuffDamageType = BuffMgr.BuffEnum.POISON;
					break;
				case 3:
					BuffIceSpecialDamage = 5f;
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
			get { return "对冰冻敌人造成额外伤害"; }
		}

		public override string Description
		{
			get
			{
				var desc = "";
				switch(BuffIndex)
				{
				case 0:
					// Percentage display: 2f appears as 200.
					desc = string.Format(DescFormat(DescKey(0)), BuffIceSpecialDamage*100);
					break;
				case 1:
					// The cast truncates the shown bleed damage to a whole number.
					desc = string.Format(DescFormat(DescKey(1)), (int)BuffIceSpecialDamage, string.Format("{0}", BuffDamageDuration));
					break;
				case 2:
					desc = string.Format(DescFormat(DescKey(2)), BuffIceSpecialDamage*100, BuffMgr.BuffTypeLocalizeName(BuffDamageType).ToLower(), string.Format("{0}", BuffDamageDuration), BuffIceSpecialDamageLimit);
					break;
				case 3:
					desc = string.Format(DescFormat(DescKey(3)), (int)BuffIceSpecialDamage, string.Format("{0}", BuffDamageDuration));
					break;
				}
				return desc;
			}
		}

		public override IBuffCalDamageType CalDamageType
		{
			get
			{
				// Only index 0 uses MULTIPLIER, which matches case 0 being the only branch of
				// OnCalDamage that returns a non-zero value.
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

		protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
		{
			if (target == null || target.TheBuffMgr == null)
			{
				return 0;
			}
			// Nothing happens unless the target holds at least one ICE buff.
			if (target.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) <= 0)
			{
				return 0;
			}
			switch (BuffIndex)
			{
			case 0:
				// Returned unchanged, for example 2f from the rolled case 0, and combined with the
				// hit as a multiplier.
				return BuffIceSpecialDamage;
			case 1:
				if (target.TheBuffMgr != null)
				{
					// Each hit on a frozen target adds a fresh bleed buff. With the rolled values
					// it deals 2 damage per 1-second interval for 3 seconds, with a MaxBuffCount
					// of 5.
					var buff = new BuffPeriodicDamageBleed_Handler();
					buff.MaxBuffCount = 5;
					buff.Duration = BuffDamageDuration;
					buff.DamageInterval = 1;
					buff.Damage = BuffIceSpecialDamage;
					buff.Target = IBuffTargetEnum.TARGET;
					buff.BuffType = BuffDamageType;
					target.TheBuffMgr.AddBuff(buff);
				}
				break;
			case 2:
				if (target.TheBuffMgr != null)
				{
					// HP-based buff with DamagePercent 0.002 and a per-hit limit of 10, using the
					// rolled case 2 values.
					var buff = new BuffPeriodicDamageByHPWithLimit_Handler();
					buff.MaxBuffCount = 5;
					buff.Duration = BuffDamageDuration;
					buff.DamageInterval = 1;
					buff.DamagePercent = BuffIceSpecialDamage;
					buff.DamageLimitPerHit = BuffIceSpecialDamageLimit;
					buff.Target = IBuffTargetEnum.TARGET;
					buff.BuffType = BuffDamageType;
					target.TheBuffMgr.AddBuff(buff);
				}
				break;
			case 3:
				if (target.TheBuffMgr != null)
				{
					// Fire buff that deals 5 damage per 1-second interval for 3 seconds with the
					// rolled case 3 values.
					var buff = new BuffPeriodicDamageFire_Handler();
					buff.MaxBuffCount = 5;
					buff.Duration = BuffDamageDuration;
					buff.DamageInterval = 1;
					buff.Damage = BuffIceSpecialDamage;
					buff.Target = IBuffTargetEnum.TARGET;
					buff.BuffType = BuffDamageType;
					target.TheBuffMgr.AddBuff(buff);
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
