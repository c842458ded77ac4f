/*
 * Weapon skill that raises the holder's base damage and also the damage the holder takes. The data
 * component supplies both ranges. OnInitGrade rolls each value once, rounded to two decimals, into
 * protobuf members. OnBuffStart applies them to the holder and OnBuffEnd undoes both.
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
[AddComponentMenu("武器技能/增加所有攻击力，额外承受伤害")]
public class BuffIncreaseAllAttackInjure : BuffDataMonobehaviour {
    #region
    public float DamageMin = 1.0f;
    public float DamageMax = 1.0f;

    public float InjureMin = 1.0f;
    public float InjureMax = 1.0f;
    #endregion
}

[ProtoContract]
public class BuffIncreaseAllAttackInjure_Handler : WeaponBuffProperties<BuffIncreaseAllAttackInjure> {

    [ProtoMember(1)]
    protected float _Damage;
    [ProtoMember(2)]
    protected float _Injure;
    #region
    /// <summary>
    /// Kept so OnBuffEnd can remove exactly this boost by its Id.
    /// </summary>
    private UnitPropBoost boost;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.BLUE; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        // Rounds to hundredths: a roll of 0.4567 becomes 0.46, which Description shows as 46.
        _Damage = Mathf.Round(RandomRange(_data.DamageMin, _data.DamageMax) * 100f) / 100f;
        _Injure = Mathf.Round(RandomRange(_data.InjureMin, _data.InjureMax) * 100f) / 100f;
    }


    public override string Name {
        get { return "增加攻击力,承担更多伤害"; }
    }

    public override string Description {
        get { return string.Format(DescFormat(DescKey()), _Damage * 100, _Injure*100); }
    }

    public override void OnPickUp() {
    }

    public override void OnDropOff() {
    }

    protected override void OnBuffStart() {
        boost = CreateBoost(_Damage);
        Parent.UC.AddProperty("IncreaseBaseDamage", boost);
        // This is added as a plain unit property rather than a boost, so OnBuffEnd cancels it by
        // adding the negated value.
        Parent.UC.AddUnitProperty("IncreaseAllInjure", _Injure);
    }

    protected override void OnBuffEnd() {
        Parent.UC.RemoveProperty("IncreaseBaseDamage", boost.Id);
        Parent.UC.AddUnitProperty("IncreaseAllInjure", -_Injure);

    }
    #endregion
}

}
