/*
 * Sorts each unit into the local player or a rival once the network reports a connection. The
 * local player sends a CreatePlayer message, publishes its weapons and items through
 * MessageCenter, and disables this component. A rival loses its PlayerProgrammableObstacle,
 * colliders and AI control, gains a GameNetWorkPlayerSyncClient to follow received positions, and
 * removes this component. Update sends a full action sync when the action, orientation or move
 * direction has changed since the last frame. Otherwise it sends a position-only sync. Both are
 * stamped with GameNetWorkMgr's clock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;
using Mivador;
using SeldaVan;
using UnityEngine;

public class GameNetWorkPlayerSyncServer : MonoBehaviour
{
    string _lastActionName = string.Empty;
    int _lastOrientation = -1;
    Vector3 _lastUnitMovementDirection = Vector3.zero;
    bool _ready = false;
    UnitController _uc;
    

    IEnumerator Start()
    {
        var gnw = GameNetWorkMgr.shared;
        // Waits one frame at a time until connected; until then _ready keeps Update idle.
        while (!gnw.IsConnected)
        {
            yield return null;
        }
        _ready = true;
        var controller = GetComponent<UnitController>();
        _uc = controller;
        if (controller != null)
        {
            // A unit is local when its instance id matches this client's index. A unit without a
            // UnitController falls through to the rival path.
            if (gnw.ClientIndex == controller.UnitInstanceID)
            {
                var message = new GameAction_0002_CreatePlayer();
                message.Properties.UnitTypeID = controller.gameObject.name;
                message.Properties.UnitInstanceID = controller.UnitInstanceID;
                message.Properties.Position = (Vector3_Proto)controller.transform.position;
                message.Properties.LocalScale = (Vector3_Proto)controller.transform.localScale;
                message.Send();
                Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_WEAPON", _uc.Weapons);
                Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_ITEM", _uc.Items);
                enabled = false;
                yield break;
            }
        }

        // for rivals, disable some components
        var colliders = GetComponents<Collider2D>();
        var pp = GetComponent<PlayerProgrammableObstacle>();
        if (pp != null)
        {
            Destroy(pp);
        }
        if (colliders != null)
        {
            // The colliders become disabled triggers, so the rival no longer collides locally.
            foreach (Collider2D i in colliders)
            {
                i.isTrigger = true;
                i.enabled = false;
            }
        }
        // A rival must carry a UnitBehaviorTreeMsgCenter; without one this line throws.
        GetComponent<UnitBehaviorTreeMsgCenter>().EnableAIController(false);
        gameObject.AddComponent<GameNetWorkPlayerSyncClient>();
        Destroy(this);
    }

    private void Update()
    {
        if (!_ready)
        {
            return;
        }

        if (_uc == null)
        {
            return;
        }

        // The stored values start as an empty name, -1 and a zero vector. The first frame
        // therefore sends an action sync unless the current values match all three.
        bool isCreatingNewRoom = false;
		var actionState = _uc.ActionMgr.ActiveActionCategory.CurAction;
        if (actionState != _lastActionName)
        {
            isCreatingNewRoom = true;
        }

		var orientation = (int)_uc.Orientation;
        if (orientation != _lastOrientation)
        {
            isCreatingNewRoom = true;
        }

		var unitMovementDirection = _uc.UnitMovementDirection;
        if (unitMovementDirection != _lastUnitMovementDirection)
        {
            isCreatingNewRoom = true;
        }
        
        // The stored values are updated every frame, so each change triggers one action sync and
        // later frames fall back to position syncs.
        _lastActionName = actionState;
        _lastOrientation = orientation;
        _lastUnitMovementDirection = unitMovementDirection;

        if (isCreatingNewRoom)
        {
            var action = new GameAction_0001_PlayerActionSync();
            action.pos = (Vector3_Proto)gameObject.transform.position;
            action.ActionName = _lastActionName;
            action.Orientation = _lastOrientation;
            action.MoveDirection = (Vector3_Proto)_lastUnitMovementDirection;
            action.ActionLoop = _uc.ActionMgr.ActiveActionCategory.IsActionLoop;
            action.Time = GameNetWorkMgr.shared.TimeSinceStart;

            action.Send();
        }
        else
        {
            var action = new GameAction_0003_PlayerPosSync();
            action.pos = (Vector3_Proto)gameObject.transform.position;
            action.Time = GameNetWorkMgr.shared.TimeSinceStart;
            action.Send();
        }
    }
}
