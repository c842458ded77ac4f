/*
 * Pairs an inspector data component (three effect prefabs and an HP fraction) with a weapon buff
 * handler that copies those values at grade initialisation. While the buff runs, the handler plugs
 * two callbacks into the owner's PlayerExecute child: one decides whether a unit may be executed,
 * the other picks the effect prefab for it. Damage passes through unchanged.
 */
using System;
using System.Linq;
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
/// <summary>
/// 武器技能 - 处决
/// </summary>
[AddComponentMenu("武器技能/处决")]
public class BuffSoubleHandleSword_Execution : BuffDataMonobehaviour
{    
    [Header("处决特效-小")]
    public GameObject EffectTiny;

    [Header("处决特效-中")]
    public GameObject EffectMiddle;

    [Header("处决特效-大")]
    public GameObject EffectHuge;

    [Header("生命低于50%时，处决敌人")]
    public float LifePercent = 0.5f;
}

/// <summary>
/// 武器技能 - 处决
/// </summary>
public class BuffSoubleHandleSword_Execution_Handler : WeaponBuffProperties<BuffSoubleHandleSword_Execution>
{
    protected override void OnAwake()
    {

    }

    public override NorviLor.WeaponGradeEnum MinGrade { 
        get { 
            return NorviLor.WeaponGradeEnum.CUSTOM; 
    } }

    protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade)
    {
        _LifePercent = _data.LifePercent;
        _EffectTiny = _data.EffectTiny;
        _EffectMiddle = _data.EffectMiddle;
        _EffectHuge = _data.EffectHuge;
    }

    public override string Name {
        get {
            return ("处决");
    }}

    public override string Description {
        get {
            // The fraction is shown as a truncated whole percentage: 0.5 gives 50.
            return string.Format(DescFormat(DescKey(null)),
                (int)(_LifePercent * 100));
        }
    }

    public override IBuffCalDamageType CalDamageType { get { return IBuffCalDamageType.EXTRA; } }
    public override IBuffCalSource CalSource { get { return IBuffCalSource.WITH_MULTIPLIER; } }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
        return orgDamage;
    }

    public override void OnPickUp()
    {
    }

    public override void OnDropOff()
    {
    }

    protected float _LifePercent = 0.5f;

    protected GameObject _EffectTiny;
    protected GameObject _EffectMiddle;
    protected GameObject _EffectHuge;

    protected override void OnBuffStart()
    {
        var execute = Parent.UC.GetComponentInChildren<PlayerExecute>();
        // OnBuffEnd finds PlayerExecute the same way and clears both delegates.
        execute.CanExecute += CanExecute;
        execute.Effect += Effect;
    }

    protected override void OnBuffEnd()
    {
        var execute = Parent.UC.GetComponentInChildren<PlayerExecute>();
        execute.CanExecute = null;
        execute.Effect = null;
    }

    GameObject Effect(UnitController uc)
    {
        // Tags are checked largest first, so a unit tagged both big and middle gets the huge
        // effect; untagged units get the tiny one.
        if (uc.SpecialProperties.Contains("big"))
            return _EffectHuge;
        else if (uc.SpecialProperties.Contains("middle"))
            return _EffectMiddle;
        else
            return _EffectTiny;
    }

    bool CanExecute(UnitController uc)
    {
        // Units tagged nonliving are never executable; otherwise the HP ratio must be at or below
        // the threshold, e.g. 40 of 100 HP gives 0.4 <= 0.5, so true. The 1.0f factor keeps the
        // division in floating point.
        if (uc.SpecialProperties.Contains("nonliving"))
            return false;
        else if (uc.CurrentHP * 1.0f / uc.HPMAX <= _LifePercent)
            return true;
        return false;
    }
}

}
