/*
 * Behavior Designer action that, on start, takes the buff data component on the task's own object
 * and adds its buff to the unit found under Unit. It then optionally shows a copy of the Sfx
 * prefab on that unit.
 */
using Mivador;
using System;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using UnityEngine;
using SeldaVan;

namespace SeldaVan
{
/// <summary>
/// 通过BD给敌人添加BUFF
/// </summary>
public class AddBuffToUnit : BehaviorDesigner.Runtime.Tasks.Action
{    
    public BehaviorDesigner.Runtime.SharedGameObject Unit;

    public BehaviorDesigner.Runtime.SharedGameObject Sfx;
    
    public override void OnStart()
    {
        var buff = gameObject.GetComponent<BuffDataMonobehaviour>();
        if (buff == null) {
            Debug.LogError("failed to get buff on gameObject", gameObject);
            return;
        }

        var unit = GetDefaultGameObject(Unit.Value).GetComponentInChildren<UnitController>();
        // Units without a buff manager get neither the buff nor the effect.
        if (unit && unit.TheBuffMgr)
        {
            unit.TheBuffMgr.AddBuff(buff.Buff);
            CreateSfx(unit);
        }
    }

    void CreateSfx(UnitController unit)
    {
        // An unset Sfx variable means no effect is spawned.
        if (Sfx.IsNone)
            return;
        var go = UnityEngine.Object.Instantiate(Sfx.Value);
        unit.ShowSfx(go, true, true);
    }
}
}
