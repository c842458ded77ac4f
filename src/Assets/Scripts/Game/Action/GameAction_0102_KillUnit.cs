/*
 * Message 102 removes the unit with the sent instance ID locally; the sender's player ID is not
 * used.
 */
using Mivador;
using ProtoBuf;
using UnitSpawn;
using UnityEngine;

[ProtoContract]
public class GameAction_0102_KillUnit : GameActionBase<GameAction_0102_KillUnit>
{
    [ProtoMember(1)]
    public int UnitInstanceID;
  
    protected override void Response(int playerID)
    {
        UnitMgr.shared.KillUnitLocal(UnitInstanceID); 
    }
}
