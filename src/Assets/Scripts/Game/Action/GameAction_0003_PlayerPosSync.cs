/*
 * Message 3 carries only a position and a time and passes them to the sending player's sync
 * component. Unlike message 1, it does not clear that component first, and it does nothing when
 * the unit or the component is absent.
 */
using Mivador;
using ProtoBuf;
using UnitSpawn;
using UnityEngine;

[ProtoContract]
public class GameAction_0003_PlayerPosSync : GameActionBase<GameAction_0003_PlayerPosSync>
{
    [ProtoMember(1)]
    public Vector3_Proto pos = new Vector3_Proto();
    [ProtoMember(2)]
    public int Time;

    protected override void Response(int playerID)
    {
        GameObject go = UnitMgr.shared.GetUnit(playerID);
        
        if (go != null)
        {
            GameNetWorkPlayerSyncClient net = go.GetComponent<GameNetWorkPlayerSyncClient>();
            if (net != null)
            {
                net.SetNewPos(pos, Time);
            }
        }       
    }
}
