/*
 * Gives a weapon a conditional damage multiplier. The data component holds an HP fraction and a
 * bonus, and the handler copies them at grade initialisation. On each damage calculation it
 * returns the bonus only while the owner's health is at or below the fraction. Its start, end,
 * pick-up and drop-off hooks do nothing.
 */
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
/// <summary>
/// 武器技能 - 狂暴巨刃
/// </summary>
[AddComponentMenu("武器技能/狂暴巨刃")]
public class BuffSoubleHandleSword_Frenzy : BuffDataMonobehaviour
{    
    [Header("生命低于50%时，增加100%伤害")]
    public float LifePercent = 0.5f;
    public float DamageIncPercent = 1.0f;
}

/// <summary>
/// 武器技能 - 狂暴巨刃
/// </summary>
public class BuffSoubleHandleSword_Frenzy_Handler : WeaponBuffProperties<BuffSoubleHandleSword_Frenzy>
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
        _DamageIncPercent = _data.DamageIncPercent;
    }

    public override string Name {
        get {
            return ("狂暴巨刃");
    }}

    public override string Description {
        get {
            // Both values are shown as percentages without rounding: 0.5 and 1.0 give 50 and 100.
            return string.Format(DescFormat(DescKey(null)),
                _LifePercent * 100, _DamageIncPercent * 100);
        }
    }

    public override IBuffCalDamageType CalDamageType { get { return IBuffCalDamageType.MULTIPLIER; } }
    public override IBuffCalSource CalSource { get { return IBuffCalSource.BASIC; } }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
        float ret = 0f;
        // The HPMAX check avoids dividing by zero; with no parent or unit the result stays 0,
        // meaning no bonus.
        if (Parent != null && Parent.UC != null && Parent.UC.HPMAX > 0) {
            // Example: 30 of 100 HP gives 0.3 <= 0.5 and returns 1.0; at 60 HP it returns 0.
            ret = (Parent.UC.CurrentHP * 1.0f / Parent.UC.HPMAX <= _LifePercent) ? _DamageIncPercent : 0f;
        }
        return ret;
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

    protected float _LifePercent = 0.5f;
    protected float _DamageIncPercent = 1.0f;
}

}
