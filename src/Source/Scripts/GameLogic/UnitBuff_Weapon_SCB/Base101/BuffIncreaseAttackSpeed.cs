/*
 * Weapon skill granting a percentage attack-speed increase. The value is rolled once per grade
 * from an inspector range and applied as a property boost only between OnBuffStart and OnBuffEnd.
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
[AddComponentMenu("武器技能/增加攻击速度(百分比)")]
public class BuffIncreaseAttackSpeed : BuffDataMonobehaviour {
    #region
    [Header("武器技能/增加攻击速度(百分比)")]
    public float RandomSpeedIncMin = 0.15f;
    public float RandomSpeedIncMax = 0.4f;
    #endregion
}

[ProtoContract]
public class BuffIncreaseAttackSpeed_Handler : WeaponBuffProperties<BuffIncreaseAttackSpeed> {

    [ProtoMember(1)]
    protected float _AttackSpeedInc;
    #region
    private UnitPropBoost boost;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.GREEN; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        // Raises a max configured below the min up to the min, so the roll range is never
        // inverted. This writes back into the data component itself.
        _data.RandomSpeedIncMax = Mathf.Max(_data.RandomSpeedIncMax, _data.RandomSpeedIncMin);
        _AttackSpeedInc = RandomRange(_data.RandomSpeedIncMin, _data.RandomSpeedIncMax);
    }


    public override string Name {
        get { return "迅猛"; }
    }

    public override string Description {
        // Truncates to a whole percent: 0.257 shows as 25.
        get { return string.Format(DescFormat(DescKey()), (int)(_AttackSpeedInc * 100)); }
    }

    protected override void OnBuffStart() {
        boost = CreateBoost(_AttackSpeedInc);
        Parent.UC.AddProperty("IncreaseAttackSpeed", boost);
    }

    protected override void OnBuffEnd() {
        // Removes by the boost Id stored in OnBuffStart, so the start call must come first.
        Parent.UC.RemoveProperty("IncreaseAttackSpeed", boost.Id);
    }
    #endregion
}

}
