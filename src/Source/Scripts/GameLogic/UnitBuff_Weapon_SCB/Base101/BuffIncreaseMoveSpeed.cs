/*
 * Weapon skill adding a move-speed increase. The value is rolled once per grade, rounded to two
 * decimals, and applied as an IncreaseMoveSpeed boost only while the buff runs.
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
[AddComponentMenu("武器技能/增加移动速度(百分比)")]
public class BuffIncreaseMoveSpeed : BuffDataMonobehaviour {
    #region
    [Header("武器技能/增加移动速度(百分比)")]
    public float RandomSpeedIncMin = 0.15f;
    public float RandomSpeedIncMax = 0.4f;
    #endregion
}

[ProtoContract]
public class BuffIncreaseMoveSpeed_Handler : WeaponBuffProperties<BuffIncreaseMoveSpeed> {

    [ProtoMember(1)]
    protected float _MoveSpeedInc;
    #region
    private UnitPropBoost boost;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.GREEN; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        // Clamps the configured max up to the min in the data component so the roll range is never
        // inverted.
        _data.RandomSpeedIncMax = Mathf.Max(_data.RandomSpeedIncMax, _data.RandomSpeedIncMin);
        // Uses Unity's Random.Range directly, where the sibling skills call the handler's
        // RandomRange helper.
        float speed = Random.Range(_data.RandomSpeedIncMin, _data.RandomSpeedIncMax);
        // Example: 0.237 becomes 0.24. Description shows this fraction unscaled.
        _MoveSpeedInc = Mathf.Round(speed * 100f) / 100f;
    }

    public override string Name {
        get { return "追风者"; }
    }

    public override string Description {
        get { return string.Format(DescFormat(DescKey()), _MoveSpeedInc);  }
    }

    protected override void OnBuffStart() {
        boost = CreateBoost(_MoveSpeedInc);
        Parent.UC.AddProperty("IncreaseMoveSpeed", boost);
    }

    protected override void OnBuffEnd() {
        // Depends on the boost stored by OnBuffStart.
        Parent.UC.RemoveProperty("IncreaseMoveSpeed", boost.Id);
    }
    #endregion
}

}
