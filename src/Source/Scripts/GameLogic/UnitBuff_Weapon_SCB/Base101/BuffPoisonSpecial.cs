/*
 * Weapon skill that acts only on targets carrying POISON, in one of four modes chosen by
 * BuffIndex. Grade setup either copies a fixed configuration from a BuffPoisonSpecial data
 * component with a valid index, or rolls a mode and fills its preset numbers. The mode then drives
 * the Description text and whether CalDamageType marks the result as a multiplier. It also decides
 * what OnCalDamage does: extra damage, healing the holder, or adding a bleed or fire
 * damage-over-time buff to the target. All five settings are protobuf members, so the chosen mode
 * survives serialization.
 */
using Mivador;
using System.Linq;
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
[ProtoContract]
public class BuffPoisonSpecial_Handler : WeaponBuffProperties<BuffPoisonSpecial> {

    [ProtoMember(1)]
    int BuffIndex;
    [ProtoMember(2)]
    float BuffPoisonSpecialDamage;
    [ProtoMember(3)]
    float BuffPoisonSpecialDamageLimit;
    [ProtoMember(4)]
    float BuffDamageDuration;
    [ProtoMember(5)]
    BuffMgr.BuffEnum BuffDamageType;

    #region
    /// <summary>
    /// Used only by mode 1, which adds float healing amounts here and takes an integer from
    /// GetIntAndLeftFraction for CurrentHP.
    /// </summary>
    FloatRemainder _remainder = new FloatRemainder();

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get {
            return WeaponGradeEnum.BLUE;
        }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        base.OnInitGrade(grade);

        // The exact type check excludes subclasses of BuffPoisonSpecial. Any other data type, or
        // an index outside 0 to 3, falls through to the random roll.
        if (typeof(BuffPoisonSpecial) == _data.GetType() && 
            _data.BuffIndex >= 0 && _data.BuffIndex < 4) {
            this.BuffIndex = _data.BuffIndex;
            this.BuffPoisonSpecialDamage = _data.BuffPoisonSpecialDamage;
            this.BuffPoisonSpecialDamageLimit = _data.BuffPoisonSpecialDamageLimit;
            this.BuffDamageDuration = _data.BuffDamageDuration;
            // A null DamageBuffType name falls back to this handler's own BuffType.
            this.BuffDamageType = _data.DamageBuffType == null ? this.BuffType : BuffMgr.BuffString2Enum(_data.DamageBuffType);
            return;
        }

        // Rolls the mode. Modes 0 and 1 set only the damage value and leave duration and damage
        // type unset.
        this.BuffIndex = RandomRange(0, 4);
        switch(this.BuffIndex) {
            case 0:
                // The mode 0 value is a bonus multiplier from 0.30 to 1.00 at two decimals, shown
                // in Description as 30 to 100 percent.
                this.BuffPoisonSpecialDamage = Mathf.Round(this.RandomRange(0.3f, 1.0f) * 100f)/100f;
                break;
            case 1:                
                this.BuffPoisonSpecialDamage = 0.05f;
                break;
            case 2: 
                this.BuffPoisonSpecialDamage = 2f;
                this.BuffDamageDuration = 3;
                this.BuffDamageType = BuffMgr.BuffEnum.BLEED;
            break;
            case 3:
                this.BuffPoisonSpecialDamage = 8f;
                this.BuffDamageDuration = 3;
                this.BuffDamageType = BuffMgr.BuffEnum.FIRE;
            break;
        }
    }


    public override string Name {
        get { return "对中毒敌人造成额外伤害"; }
    }

    public override string Description {
        get {
            string str = "";
            switch(BuffIndex) {
                case 0:
                    str = string.Format(DescFormat(DescKey(0)), this.BuffPoisonSpecialDamage * 100);
                break;

                case 1:
                    str = string.Format(DescFormat(DescKey(1)), this.BuffPoisonSpecialDamage * 100);
                break;

                case 2:
                    // The bleed and fire texts truncate the damage to an int and format the
                    // duration separately.
                    str = string.Format(DescFormat(DescKey(2)), (int)this.BuffPoisonSpecialDamage, string.Format("{0}", BuffDamageDuration));
                break;

                case 3:
                    str = string.Format(DescFormat(DescKey(3)), (int)this.BuffPoisonSpecialDamage, string.Format("{0}", BuffDamageDuration));
                break;
            }
            return str;
        }
    }

    public override IBuffCalDamageType CalDamageType {
        get {
            switch(BuffIndex) {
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
        // Every mode is skipped unless the target has at least one POISON buff. The return value
        // is 0 in every mode but mode 0.
        if(null == target || null == target.TheBuffMgr || target.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.POISON) <= 0) { return 0f; }

        switch(BuffIndex)
        {
            case 0:
                return this.BuffPoisonSpecialDamage;

            case 1:
                int now_hp = Parent.UC.CurrentHP;
                int max_hp = Parent.UC.HPMAX;
                // Heals the holder by a share of missing HP, with a floor of 1. With the rolled
                // 0.05 rate, 100 max HP and 40 current HP give 60 * 0.05 = 3 HP. At full HP it
                // still adds 1 and is then clamped to max.
                _remainder.Add(Mathf.Max(1f, (max_hp - now_hp) * BuffPoisonSpecialDamage));
                now_hp = Mathf.Min(max_hp, now_hp + _remainder.GetIntAndLeftFraction());
                Parent.UC.CurrentHP = now_hp;
            break;

            case 2:
                if(null != target.TheBuffMgr) {
                    BuffPeriodicDamageBleed_Handler buff_pd = new BuffPeriodicDamageBleed_Handler();
                    // Each hit adds a bleed buff that deals damage every 1 interval for the
                    // configured duration, with MaxBuffCount 5.
                    buff_pd.MaxBuffCount = 5;
                    buff_pd.Duration = this.BuffDamageDuration;
                    buff_pd.DamageInterval = 1;
                    buff_pd.Damage = this.BuffPoisonSpecialDamage;
                    buff_pd.Target = IBuffTargetEnum.TARGET;
                    buff_pd.BuffType = this.BuffDamageType;
                    target.TheBuffMgr.AddBuff(buff_pd);
                }
                break;

            case 3:
                if (null != target.TheBuffMgr) {
                    // Same setup as mode 2 but with the fire handler. The rolled preset deals 8
                    // per interval for 3.
                    BuffPeriodicDamageFire_Handler buff_pd = new BuffPeriodicDamageFire_Handler();
                    buff_pd.MaxBuffCount = 5;
                    buff_pd.Duration = this.BuffDamageDuration;
                    buff_pd.DamageInterval = 1;
                    buff_pd.Damage = this.BuffPoisonSpecialDamage;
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
