/*
 * Arms a bonus multiplier when the owner is struck and keeps it for a short run of attacks.
 * Message handlers keep the shared bHit flag: a hit on the owner or PLAYER_RUBBING sets it,
 * attack-index messages count it down, and OnCalDamage returns the ratio only while it is set.
 */
using System.Linq;
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
/// <summary>
/// 武器技能 - 复仇者
/// </summary>
[AddComponentMenu("武器技能/复仇者")]
public class BuffSoubleHandleSword_Revenger : BuffDataMonobehaviour
{
    [Header("受到伤害后，下一击造成5倍伤害")]
    public float DamageRatio = 5.0f;
}

/// <summary>
/// 武器技能 - 复仇者
/// </summary>
public class BuffSoubleHandleSword_Revenger_Handler : WeaponBuffProperties<BuffSoubleHandleSword_Revenger>
{
    protected float _DamageRatio;
    protected bool bHit = false;
    private int _attackCount = 0;
    protected override void OnAwake()
    {

    }

    public override NorviLor.WeaponGradeEnum MinGrade { 
        get { 
            return NorviLor.WeaponGradeEnum.CUSTOM; 
        } }

    protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade)
    {
        // The ratio is stored minus one and floored at 0: 5 becomes 4, and Description adds 100
        // back to show 500.
        _DamageRatio = Mathf.Max(0, _data.DamageRatio - 1);
    }

    public override string Name {
        get {
            return ("复仇者");
        }}

    public override string Description {
        get {
            return string.Format(DescFormat(DescKey(null)),
                _DamageRatio * 100 + 100);
        }
    }

    public override IBuffCalDamageType CalDamageType { get { return IBuffCalDamageType.MULTIPLIER; } }
    public override IBuffCalSource CalSource { get { return IBuffCalSource.BASIC; } }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
        if (!bHit)
            return 0;
        return _DamageRatio;
    }

    public override void OnPickUp()
    {
    }

    public override void OnDropOff()
    {
    }

    protected override void OnBuffStart()
    {
        // Each buff start begins disarmed with a zeroed count.
        bHit = false;
        _attackCount = 0;
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
    void OnMsgAttack(object w, object l) {
        if (bHit) {
            // The post-increment compares the old count. The first attack message after arming
            // only bumps 0 to 1, and the second (1 >= 1) disarms, so the bonus spans attacks up to
            // the second message.
            if (_attackCount++ >= 1) {
                bHit = false;
                _attackCount = 0;
            }
        }
    }

    [Mivador.OnMessage("UnitABeatUnitB")]
    void OnMsgHit(object a, object l) {
        // Only hits whose second message argument is the owner's unit arm the bonus.
        if (Parent.UC != l as UnitController)
            return;
        bHit = true;
    }

    [Mivador.OnMessage("PLAYER_RUBBING")]
    void OnPlayerRubbing(object w, object l) {
        bHit = true;
    }

}

}
