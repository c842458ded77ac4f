/*
 * Knocks enemies back when an attack combo reaches its configured final hit. The handler stores
 * the index from each PLAYER_ATTACK_INDEX message. During damage calculation it asks KnockBackUnit
 * to push the target from the owner and adds no damage itself.
 */
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 最后一击击退敌人
    /// </summary>
    [AddComponentMenu("武器技能/最后一击击退敌人")]
    public class BuffKnockBack : BuffDataMonobehaviour
    {
        /// <summary>
        /// Used instead of Distance when above zero and the player is holding a direction.
        /// </summary>
        public float DistanceWithDirection;

        [Header("最后一击击退敌人")]
        public float LastAttackIndex = 3;

        public float Distance = 1f;
        public float Duration = 0.3f;
    }
}

namespace SeldaVan
{
/// <summary>
/// 武器技能 - 击退
/// </summary>
public class BuffKnockBack_Handler : WeaponBuffProperties<BuffKnockBack>
{
    protected override void OnAwake()
    {
        MaxBuffCount = 255;
    }

    public override NorviLor.WeaponGradeEnum MinGrade
    {
        get
        {
            return NorviLor.WeaponGradeEnum.CUSTOM;
        }
    }

    protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade)
    {

    }

    public override string Name
    {
        get
        {
            return ("击退");
        }
    }

    public override string Description
    {
        get
        {
            return string.Empty;
        }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
        int index = Mathf.RoundToInt(_data.LastAttackIndex);
        // Fires when no index has arrived yet (-1), on the exact final index, or past it outside
        // the karate group. With LastAttackIndex 3, index 3 knocks back, index 4 does too unless
        // karate is active, and index 2 does not.
        if (_lastAttackIndex == -1 || _lastAttackIndex == index ||
            (!(owner.ActionMgr.ActiveActionCategory is PlayerKarateActionGroup) && _lastAttackIndex > index))
        {
            float distance = _data.Distance;
            if (_data.DistanceWithDirection > 0f)
            {
                float h = SCBInput.InputMgr.shared.Horizontal;
                float v = SCBInput.InputMgr.shared.Vertical;
                if (new Vector2(h, v) != Vector2.zero)
                {
                    distance = _data.DistanceWithDirection;
                }
            }
            // Goes through the GameObject overload, which takes the direction from the owner's
            // orientation or from the owner's and target's positions.
            KnockBackUnit.KnockBack(owner.gameObject, target, distance, _data.Duration, false);
        }
        return 0;
    }

    protected override void OnBuffStart()
    {

    }

    protected override void OnBuffEnd()
    {
    }

    int _lastAttackIndex = -1;

    [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
    void OnMsgAtk(object w, object l)
    {
        try {
            // Unboxing needs a boxed int; any other payload throws, the catch ignores it, and the
            // previous index stays.
            _lastAttackIndex = (int)w;
        }
        catch { }
    }
}
}
