/*
 * Message 101 asks the receiver to spawn a unit from the sent properties at the given execute
 * time. Messages with no properties, an empty type ID or a negative instance ID are dropped.
 */
using Mivador;
using ProtoBuf;
using SeldaVan;
using UnitSpawn;
using UnityEngine;

[ProtoContract]
public class GameAction_0101_SpawnUnit : GameActionBase<GameAction_0101_SpawnUnit>
{
    [ProtoMember(1)]
    public UnitProperty_Proto UnitProperty;
    [ProtoMember(2)]
    public int ExecuteTime;

    protected override void Response(int playerID)
    {
        if (UnitProperty == null || string.IsNullOrEmpty(UnitProperty.UnitTypeID) || UnitProperty.UnitInstanceID < 0)
        {
            return;
        }

        UnitMgr.shared.SpawnUnitOnClient(UnitProperty, ExecuteTime);
    }
}
