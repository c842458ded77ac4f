/*
 * Weapon skill raising maximum HP by a whole number of cells, each worth 20 HP. Unlike most skills
 * here it acts on pickup and drop rather than on buff start and end. Pickup adds a property boost
 * and an HpMaxEquipment bonus, and drop subtracts the same recorded amount.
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
[AddComponentMenu("武器技能/增加HP(格子数)")]
public class BuffIncreaseHP : BuffDataMonobehaviour {
    #region
    [Header("武器技能/增加HP(格子数 1格=20hp)")]
    public int RandomHPIncMin = 1;
    public int RandomHPIncMax = 1;
    #endregion
}

[ProtoContract]
public class BuffIncreaseHP_Handler : WeaponBuffProperties<BuffIncreaseHP> {

    [ProtoMember(1)]
    protected int _HPInc;
    #region
    private UnitPropBoost boost;
    private int hpMaxBoostValue;
    private int hpLostRecord;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.BLUE; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        // Adds one to the max, treating the upper integer bound as exclusive so the configured max
        // can be rolled.
        _HPInc = RandomRange(_data.RandomHPIncMin, _data.RandomHPIncMax + 1);
    }
    
    public override string Name {
        get { return "增加生命上限"; }
    }

    public override string Description {
        get { return string.Format(DescFormat(DescKey()), _HPInc); }
    }

    public override void OnPickUp() {
        boost = CreateBoost(_HPInc);
        Parent.UC.AddProperty("IncreaseHpMax", boost);
        // Example: 2 cells give 40 HP. The amount is stored so OnDropOff subtracts exactly what
        // was added.
        hpMaxBoostValue = _HPInc * 20;
        Parent.UC.HpMaxEquipment += hpMaxBoostValue;
    }

    public override void OnDropOff() {
        Parent.UC.RemoveProperty("IncreaseHpMax", boost.Id);
        Parent.UC.HpMaxEquipment -= hpMaxBoostValue;
    }

    protected override void OnBuffStart() {
    }

    protected override void OnBuffEnd() {
    }
    #endregion
}

}
