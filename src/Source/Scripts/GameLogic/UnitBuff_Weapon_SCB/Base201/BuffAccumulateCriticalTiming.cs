/*
 * Weapon skill that multiplies damage after a critical arrow hit. On pickup the handler subscribes
 * to Player_Arrow_Hit, and on drop it unsubscribes. Each arrow hit sets or clears a critical flag,
 * and a PLAYER_ACCUMULATE_RESET message clears it. OnCalDamage reads the flag to return an extra
 * multiplier and to record the frame of the critical attack on the owner.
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
[AddComponentMenu("武器技能/蓄力暴击时间窗")]
public class BuffAccumulateCriticalTiming : BuffDataMonobehaviour {
    #region
    [Header("武器技能/蓄力暴击时间窗")]
    [HideInInspector]
    public float MinElapsePercent = 0.9f;
    [HideInInspector]
    public float MaxElapsePercent = 1.2f;
    public float TimesOfDamage = 1.5f;

    #endregion
}

public class BuffAccumulateCriticalTiming_Handler : WeaponBuffProperties<BuffAccumulateCriticalTiming> {

    #region
    private bool is_critical_timing;

    public override bool Critical {
        get {
            return is_critical_timing;
        }
    }

    public override string Name {
        get { return "暴击时间窗"; }
    }

    public override string Description {
        get {
            return string.Format(DescFormat(DescKey()), _data.TimesOfDamage);
        }
    }

    public override IBuffCalDamageType CalDamageType {
        get { return IBuffCalDamageType.MULTIPLIER; }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage) {
        float times = 0.0f;
        if (Critical) {
            // Returns the bonus beyond 1x: TimesOfDamage 1.5 gives 0.5, and a value below 1 gives
            // 0.
            times = Mathf.Max(0, _data.TimesOfDamage-1f);
            // The property holds a frame number, not a flag.
            owner.SetUnitProperty("CriticalAttack", Time.frameCount);
        }
        return times;
    }

    

    public override void OnPickUp() {
        //绑定事件
        MessageCenter.shared.Register("Player_Arrow_Hit", OnArrowHitEnemy);
    }

    public override void OnDropOff() {
        //解除事件
        MessageCenter.shared.UnRegister("Player_Arrow_Hit", OnArrowHitEnemy);
    }

    protected override void OnBuffStart() {        
    }

    protected override void OnBuffEnd() {
    }

    /// <summary>
    /// The parameters default to null so this handler can also be invoked without arguments.
    /// </summary>
    [OnMessage("PLAYER_ACCUMULATE_RESET")]
    void OnAccumulate(object w = null, object l = null) {
        this.is_critical_timing = false;
    }

    void OnArrowHitEnemy(object w, object l) {
        var arrow = w as RangeWeaponArrow;
        var target = l as UnitController;
        if(null == target || null == arrow) { return; }
        UnitController arrow_owner = arrow.ArrowUnitController;
        var hit = target.GetComponentInChildren<UnitHit>();        
        // The flag becomes true only when the target has a UnitHit child and the arrow was
        // critical. Any other valid hit clears it, while a null arrow or target leaves it
        // unchanged.
        if(hit && arrow.CriticalArrow) {            
            this.is_critical_timing = true;

        } else {            
            this.is_critical_timing = false;
        }
    }

    #endregion
}

}
