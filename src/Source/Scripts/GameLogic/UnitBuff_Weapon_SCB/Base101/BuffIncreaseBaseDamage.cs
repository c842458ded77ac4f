/*
 * Weapon skill adding a base-damage increase. The value is rolled within an inspector range,
 * rounded to two decimals, applied as an IncreaseBaseDamage boost while the buff runs, and removed
 * by Id when it ends.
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
[AddComponentMenu("武器技能/提升基础攻击力")]
public class BuffIncreaseBaseDamage : BuffDataMonobehaviour {
    #region
    [Header("武器技能/提升基础攻击力")]
    public float RandomDamageIncMin = 0.1f;
    public float RandomDamageIncMax = 0.3f;

    #endregion
}

[ProtoContract]
public class BuffIncreaseBaseDamage_Handler : WeaponBuffProperties<BuffIncreaseBaseDamage> {

    [ProtoMember(1)]
    protected float _DamageInc;
    #region
    private UnitPropBoost boost;

    protected override void OnAwake() {
    }

    public override WeaponGradeEnum MinGrade {
        get { return WeaponGradeEnum.GREEN; }
    }

    protected override void OnInitGrade(WeaponGradeEnum grade) {
        // Clamps the configured max up to the min so the roll range is never inverted.
        _data.RandomDamageIncMax = Mathf.Max(_data.RandomDamageIncMax, _data.RandomDamageIncMin);
        // Example: a roll of 0.2349 is stored as 0.23.
        _DamageInc = Mathf.Round(RandomRange(_data.RandomDamageIncMin, _data.RandomDamageIncMax)* 100f)/100f;
    }


    public override string Name {
        get { return "狂热"; }
    }

    public override string Description {
        // Passes the raw fraction, whereas the attack-speed skill multiplies by 100 before
        // formatting.
        get { return string.Format(DescFormat(DescKey()), _DamageInc); }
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
