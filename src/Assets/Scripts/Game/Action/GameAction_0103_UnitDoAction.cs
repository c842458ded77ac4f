/*
 * Message 103 makes a unit trigger a named behavior-tree action with shared-variable parameters at
 * a scheduled time. The receiver drops its own messages and finds the unit by instance ID. Each
 * parameter is decoded through SharedValueParameterWrapper.Deserialize, and TriggerAction is then
 * scheduled on the unit's message center via ExecuteAtTime.
 */
using BehaviorDesigner.Runtime;
using Mivador;
using ProtoBuf;
using SeldaVan;
using System.Collections.Generic;
using UnityEngine;

[ProtoContract]
public class GameAction_0103_UnitDoAction : GameActionBase<GameAction_0103_UnitDoAction>
{
    [ProtoMember(1)]
    public int UnitInstanceID;
    [ProtoMember(2)]
    public string ActionName;
    [ProtoMember(3)]
    public int ExecuteTime;
    /// <summary>
    /// Each entry is a SharedValueParameterWrapper envelope produced by
    /// SharedValueParameterWrapper.Serialize.
    /// </summary>
    [ProtoMember(4)]
    public List<byte[]> Parameters = new List<byte[]>();

    protected override void Response(int playerID)
    {
        GameNetWorkMgr inst = GameNetWorkMgr.shared;
        //主机执行者
        if(playerID == inst.ClientIndex)
        {
            // A message whose sender index equals this client's own index is not replayed, so only
            // other clients run the action from it.
            return;
        }

        GameObject unit = UnitSpawn.UnitMgr.shared.GetUnit(UnitInstanceID);
        if (unit == null) return;        

        UnitBehaviorTreeMsgCenter center = unit.GetComponent<UnitBehaviorTreeMsgCenter>();
        if (center == null) return;

        // The list stays null when there are no parameters. Entries that fail to decode are
        // skipped, so positions shift: with three entries and the second undecodable, the action
        // gets a two-item list.
        List<object> listParameters = null;
        if (Parameters != null && Parameters.Count > 0)
        {
            listParameters = new List<object>();
            for (int i = 0; i < Parameters.Count; i++)
            {
                var shareValue = SharedValueParameterWrapper.Deserialize(Parameters[i]);
                if (shareValue != null)
                {
                    listParameters.Add(shareValue.GetValue());
                }
            }            
        }

        // Parameters are decoded at receipt, while the trigger itself runs at ExecuteTime on the
        // captured center.
        GameNetWorkMgr.shared.ExecuteAtTime(ExecuteTime, () =>
        {
            center.TriggerAction(ActionName, listParameters);
        }
        );
    }
}
