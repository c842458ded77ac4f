/*
 * Weapon skill acting only on stunned targets, in one of four modes: a damage multiplier, a bleed,
 * a percent-based POISON damage buff with a per-hit limit, or a burn. The data component picks its
 * own mode in Awake when BuffIndex is left at -1. The handler copies that fixed configuration when
 * the data is exactly a BuffStunSpecial with an index in range; otherwise it rolls a mode and
 * fills its preset numbers. BuffIndex then selects the Description text, the CalDamageType, and
 * the effect OnCalDamage applies on each hit.
 */
using Mivador;
using UnityEngine;
using ProtoBuf;
using NorviLor;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System;
using System.Diagnostics;
using Object = UnityEngine.Object;
using Mivador;
using UnityEngine;

namespace SeldaVan {
[AddComponentMenu("武器技能/针对眩晕")]
public class BuffStunSpecial : BuffDataMonobehaviour {
    #region

    /// <summary>
    /// Fixed-mode settings, copied by the handler only when it accepts this component's BuffIndex.
    /// </summary>
    public float BuffStunSpecialDamage;
    public float BuffStunSpecialDamageLimit;
    public float BuffDamageDuration;
    /// <summary>
    /// A buff type name parsed by BuffMgr.BuffString2Enum. Null means the handler's own BuffType is
    /// used.
    /// </summary>
    public string DamageBuffType;

    public override bool DynamicBuff {
        get { return true; }
    }

    // 随机配置
    [Header("0 额外伤害; 1出血 2 HP毒 3燃烧")]
    public int BuffIndex = -1;    
    /// <summary>
    /// Number of modes. Both the random pick and the handler's range check use it as an exclusive
    /// upper bound.
    /// </summary>
    public const int ConfigCount = 4;

    protected override void Awake() {
        // When left at -1, the component picks mode 0 to 3 before base Awake runs. The handler
        // then finds a valid index and copies the fields above instead of rolling presets, so
        // those fields keep their inspector values.
        if(BuffIndex == -1) {
            BuffIndex = UnityEngine.Random.Range(0, BuffStunSpecial.ConfigCount);
        }
        base.Awake();
    }
    #endregion
}

[ProtoContract]
public class BuffStunSpecial_Handler : WeaponBuffProperties<BuffStunSpecial> {

    [ProtoMember(1)]
    int BuffIndex;
    [ProtoMember(2)]
    float BuffStunSpecialDamage;
    [ProtoMember(3)]
    float BuffStunSpecialDamageLimit;
    [ProtoMember(4)]
    float BuffDamageDuration;
    [ProtoMember(5)]
    BuffMgr.BuffEnum BuffDamageType;

    #region
    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.BLUE; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        base.OnInitGrade(grade);

        // The exact type match excludes subclasses. A non-matching type or an out-of-range index
        // falls through to the roll.
        if (typeof(BuffStunSpecial) == _data.GetType() &&
            _data.BuffIndex >= 0 && _data.BuffIndex < BuffStunSpecial.ConfigCount) {
            this.BuffIndex = _data.BuffIndex;
            this.BuffStunSpecialDamage = _data.BuffStunSpecialDamage;
            this.BuffStunSpecialDamageLimit = _data.BuffStunSpecialDamageLimit;
            this.BuffDamageDuration = _data.BuffDamageDuration;
            // A null DamageBuffType falls back to this handler's own BuffType.
            this.BuffDamageType = _data.DamageBuffType == null ? this.BuffType : BuffMgr.BuffString2Enum(_data.DamageBuffType);
            return;
        }

        this.BuffIndex = RandomRange(0, BuffStunSpecial.ConfigCount);
        switch (this.BuffIndex) {
            case 0:
                // Mode 0 rolls a multiplier bonus of 0.20 to 0.70 at two decimals.
                this.BuffStunSpecialDamage = Mathf.Round(this.RandomRange(0.2f, 0.7f) * 100f) / 100f;
                break;
            case 1:
                this.BuffStunSpecialDamage = 4f;
                this.BuffDamageDuration = 3;
                this.BuffDamageType = BuffMgr.BuffEnum.BLEED;
                break;
            case 2:
                // Mode 2 uses 0.006 per interval with a limit of 10 per hit, as POISON for 3.
                // Description shows the rate as 0.6 percent.
                this.BuffStunSpecialDamage = 0.006f;
                this.BuffStunSpecialDamageLimit = 10;
                this.BuffDamageDuration = 3;
                this.BuffDamageType = BuffMgr.BuffEnum.POISON;
                break;
            case 3:
                this.BuffStunSpecialDamage = 3;
                this.BuffDamageDuration = 3;
                this.BuffDamageType = BuffMgr.BuffEnum.FIRE;
                break;
        }
    }


    public override string Name {
        get { return "对眩晕敌人造成额外伤害"; }
    }

    public override string Description {
        get {
            string str = "";
            switch (BuffIndex) {
                case 0:
                    str = string.Format(DescFormat(DescKey(0)), this.BuffStunSpecialDamage * 100);
                    break;

                case 1:
                    str = string.Format(DescFormat(DescKey(1)), (int)this.BuffStunSpecialDamage, string.Format("{0}", this.BuffDamageDuration));
                    break;

                case 2:
                    // The mode 2 text also names the damage type, lowercased from its localized
                    // name, and shows the per-hit limit.
                    str = string.Format(DescFormat(DescKey(2)), 
                        this.BuffStunSpecialDamage * 100, 
                        BuffMgr.BuffTypeLocalizeName(this.BuffDamageType).ToLower(), 
                        string.Format("{0}", this.BuffDamageDuration),
                        this.BuffStunSpecialDamageLimit);
                    break;

                case 3:
                    str = string.Format(DescFormat(DescKey(3)), (int)this.BuffStunSpecialDamage, string.Format("{0}", this.BuffDamageDuration));
                    break;
            }
            return str;
        }
    }

    public override IBuffCalDamageType CalDamageType {
        get {
            switch (BuffIndex) {
                case 0:
                    return IBuffCalDamageType.MULTIPLIER;

                case 1:
                    return IBuffCalDamageType.DEFAULT;

                case 2:
                    return IBuffCalDamageType.DEFAULT;

                case 3:
                    return IBuffCalDamageType.DEFAULT;
            }
            return IBuffCalDamageType.DEFAULT;
        }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage) {
        // Nothing happens unless the target carries STUN. Only mode 0 returns a non-zero value,
        // and CalDamageType marks that value as a multiplier.
        if (null == target || null == target.TheBuffMgr || target.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN) <= 0) { return 0f; }

        switch (BuffIndex) {
            case 0:
                return this.BuffStunSpecialDamage;

            case 1:
                if (null != target.TheBuffMgr) {
                    BuffPeriodicDamageBleed_Handler buff_pd = new BuffPeriodicDamageBleed_Handler();
                    buff_pd.MaxBuffCount = 5;
                    // Mode 1 bleed: with the rolled preset this is 4 per 1 interval for 3, with
                    // MaxBuffCount 5.
                    buff_pd.Duration = this.BuffDamageDuration;                    
                    buff_pd.DamageInterval = 1;
                    buff_pd.Damage = this.BuffStunSpecialDamage;
                    buff_pd.Target = IBuffTargetEnum.TARGET;
                    buff_pd.BuffType = this.BuffDamageType;
                    target.TheBuffMgr.AddBuff(buff_pd);
                }
                break;

            case 2:
                if (null != target.TheBuffMgr) {
                    BuffPeriodicDamageByHPWithLimit_Handler buff_pd = new BuffPeriodicDamageByHPWithLimit_Handler();
                    buff_pd.MaxBuffCount = 5;
                    buff_pd.Duration = this.BuffDamageDuration;
                    buff_pd.DamageInterval = 1;
                    // Only this mode sets DamagePercent and DamageLimitPerHit; the bleed and fire
                    // modes set a flat Damage instead.
                    buff_pd.DamagePercent = this.BuffStunSpecialDamage;
                    buff_pd.DamageLimitPerHit = this.BuffStunSpecialDamageLimit;
                    buff_pd.Target = IBuffTargetEnum.TARGET;
                    buff_pd.BuffType = this.BuffDamageType;
                    target.TheBuffMgr.AddBuff(buff_pd);
                }
                break;

            case 3:
                if (null != target.TheBuffMgr) {
                    BuffPeriodicDamageFire_Handler buff_pd = new BuffPeriodicDamageFire_Handler();
                    buff_pd.MaxBuffCount = 5;
                    buff_pd.Duration = this.BuffDamageDuration;
                    buff_pd.DamageInterval = 1;
                    // The mode 3 burn uses a flat 3 per interval from the rolled preset.
                    buff_pd.Damage = this.BuffStunSpecialDamage;
                    buff_pd.Target = IBuffTargetEnum.TARGET;
                    buff_pd.BuffType = this.BuffDamageType;
                    target.TheBuffMgr.AddBuff(buff_pd);
                }
                break;

            default:
                break;
        }
        return 0;
    }

    public override void OnPickUp() {
    }

    public override void OnDropOff() {
    }

    protected override void OnBuffStart() {
    }

    protected override void OnBuffEnd() {
    }
    #endregion
}

}
