/*
 * Message 2 builds a local copy of a player's unit from the sent properties and registers it under
 * the sender's player ID. Senders that already have a unit here are ignored, so repeated messages
 * do not duplicate it.
 */
using Mivador;
using ProtoBuf;
using SeldaVan;
using UnitSpawn;
using UnityEngine;

[ProtoContract]
public class GameAction_0002_CreatePlayer : GameActionBase<GameAction_0002_CreatePlayer>
{
    [ProtoMember(1)]
    public UnitProperty_Proto Properties = new UnitProperty_Proto();

    protected override void Response(int playerID)
    {
        //如果列表中已有，在本机已有该玩家，则不响应
        if (UnitMgr.shared.GetUnit(playerID) != null)
        {
            return;
        }

        GameObject HeroRoot = UnitMgr.shared.SpawnUnitLocal(Properties);

        if (HeroRoot != null)
        {
            UnitMgr.shared.AddUnitToDict(playerID, HeroRoot);
            // A unit with type ID "A" and instance ID 7 is named "A-7".
            HeroRoot.name = Properties.UnitTypeID + "-" + Properties.UnitInstanceID;
        }
    }
}
