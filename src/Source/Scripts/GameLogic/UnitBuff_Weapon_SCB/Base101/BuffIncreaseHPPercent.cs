/*
 * Weapon skill trading a percentage increase of maximum HP for a base-damage change, which is
 * negative by default. The HP part is applied on pickup and undone on drop using a recorded
 * amount. The damage part is a boost that exists only between buff start and end. Description
 * lists the HP percent, then a gain or loss line depending on the damage sign.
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
[AddComponentMenu("武器技能/增加HP(百分比),基础伤害")]
public class BuffIncreaseHPPercent : BuffDataMonobehaviour {
    #region
    [Header("武器技能/增加HP(百分比)")]
    public float RandomHPIncMin = .5f;
    public float RandomHPIncMax = .5f;

    public float RandomDamageIncMin = -.3f;
    public float RandomDamageIncMax = -.3f;
    #endregion
}

[ProtoContract]
public class BuffIncreaseHPPercent_Handler : WeaponBuffProperties<BuffIncreaseHPPercent> {

    [ProtoMember(1)]
    protected float _HPInc;

    [ProtoMember(2)]
    protected float _DamageInc;
    #region
    private UnitPropBoost boost, hpMaxBoost;
    private int hpMaxBoostValue;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.CUSTOM; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        _HPInc = RandomRange(_data.RandomHPIncMin, _data.RandomHPIncMax);
        // Damage is rounded to hundredths, while the HP roll is kept unrounded.
        _DamageInc = Mathf.Round(RandomRange(_data.RandomDamageIncMin, _data.RandomDamageIncMax) * 100f) / 100f;
    }


    public override string Name {
        get { return "增加生命上限"; }
    }

    public override string Description {
        get { 
            string dsc =  string.Format(DescFormat(DescKey(0)), _HPInc*100);
            // A zero damage change adds no second line. A negative value is shown as a positive
            // percent under its own key.
            if(_DamageInc > 0) {
                dsc += string.Format("\n " + DescFormat(DescKey(1)), _DamageInc * 100);
            } else if(_DamageInc < 0){
                dsc += string.Format("\n " + DescFormat(DescKey(2)), -_DamageInc * 100);
            }
            return dsc;

        }
    }

    public override void OnPickUp() {
        hpMaxBoost = CreateBoost(_HPInc);
        Parent.UC.AddProperty("IncreaseHpMax", hpMaxBoost);
        //当前背包中装备提升的部分
        hpMaxBoostValue = Mathf.RoundToInt(_HPInc * (Parent.UC.HPMAX - Parent.UC.HpMaxEquipment) / 20) * 20;
        // The bonus is computed from HPMAX minus existing equipment HP and rounded to whole 20-HP
        // cells. With HPMAX 200, 40 from equipment and 50%, 0.5 * 160 / 20 = 4 cells, so 80 is
        // added and later subtracted on drop.
        Parent.UC.HpMaxEquipment += hpMaxBoostValue;

    }

    public override void OnDropOff() {
        Parent.UC.RemoveProperty("IncreaseHpMax", hpMaxBoost.Id);
        Parent.UC.HpMaxEquipment -= hpMaxBoostValue;
    }

    protected override void OnBuffStart() {
        boost = CreateBoost(_DamageInc);
        Parent.UC.AddProperty("IncreaseBaseDamage", boost);
    }

    protected override void OnBuffEnd() {
        Parent.UC.RemoveProperty("IncreaseBaseDamage", boost.Id);
    }

    #endregion
}

}
