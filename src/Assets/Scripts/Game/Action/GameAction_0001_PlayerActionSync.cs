/*
 * Message 1 carries a player's position, facing, movement direction and current animation. On
 * receipt it hands the position and time to the sender's network sync component after clearing it,
 * then sets orientation and direction on the unit's controller. The named action is started only
 * when it differs from the one already playing.
 */
using Mivador;
using ProtoBuf;
using SeldaVan;
using UnitSpawn;
using UnityEngine;

[ProtoContract]
public class GameAction_0001_PlayerActionSync : GameActionBase<GameAction_0001_PlayerActionSync>
{
    [ProtoMember(1)]
    public Vector3_Proto pos = new Vector3_Proto();
    [ProtoMember(2)]
    public string ActionName;
    [ProtoMember(3)]
    public int Orientation;
    [ProtoMember(4)]
    public Vector3_Proto MoveDirection = new Vector3_Proto();
    [ProtoMember(5)]
    public bool ActionLoop;
    [ProtoMember(6)]
    public int Time;

    protected override void Response(int playerID)
    {
        // The unit is looked up by the sending player's ID, not by a unit instance ID.
        GameObject go = UnitMgr.shared.GetUnit(playerID);

        if (go == null) return;

        GameNetWorkPlayerSyncClient net = go.GetComponent<GameNetWorkPlayerSyncClient>();
        if (net != null)
        {
            net.Clear();
            net.SetNewPos(pos, Time);
        }

        UnitController ctrl = go.GetComponent<UnitController>();

        if (ctrl == null) return;

        // The int travels as the underlying value of UnitOrientation and is cast back here.
        ctrl.Orientation = (UnitOrientation)Orientation;
        ctrl.UnitMovementDirection = MoveDirection;

        //播放动作
        if (ctrl.ActionMgr.ActiveActionCategory.CurAction != ActionName)
        {
            // Skipping an action that is already current keeps repeated sync messages from
            // restarting the same animation.
            ctrl.ActionMgr.ActiveActionCategory.DoAction(ActionName, ctrl.Orientation, ActionLoop);
        }        
    }
}
