/*
 * Keeps the task's own unit performing its sustained action and lets player 0's stick steer it. On
 * each OnUpdate, if that action is not the last action of the active action group, the action is
 * requested again. Otherwise the group turns to the orientation derived from the stick. The task
 * never ends by itself; it fails only when the controller, action name or group is missing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using Rewired;
using SCBUtility;
using UnitSpawn;
using UnityEngine;

namespace SeldaVan
{
    public class UnitSustainedAction : Action
    {
        UnitController _uc;

        public override void OnStart()
        {
            // Passing null yields the GameObject that owns this behaviour tree.
            GameObject go = GetDefaultGameObject(null);
            _uc = go.GetComponent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (_uc == null|| string.IsNullOrEmpty(_uc.SustainedActionName))
                return TaskStatus.Failure;
            IUnitActionGroup actionCate = _uc.ActionMgr.ActiveActionCategory;
            if (actionCate == null)   return TaskStatus.Failure;
            
            // Orientation changes only while the sustained action is the current one. Otherwise
            // the action is requested again with its loop setting.
            if (actionCate.LastAction == _uc.SustainedActionName)
            {
                Vector2 direction;
                if (GetDirection(out direction))
                {
                    UnitOrientation orientation = UnitUtility.Direction2UnitOrientation(direction, actionCate.D2O);
                    actionCate.ChangeOrientation(orientation);
                }
            }
            else
            {
                _uc.DoAction(_uc.SustainedActionName,_uc.SustainedActionLoop);
            }
            
            return TaskStatus.Running;               
        }

        bool GetDirection(out Vector2 direction)
        {
            direction = Vector2.zero;
            Player p = ReInput.players.GetPlayer(0);
            if (p == null)
            {
                return false;
            }
            float horizontal = p.GetAxis("Horizontal");
            float vertical = p.GetAxis("Vertical");
            // A centered stick returns false, so the unit keeps its current orientation instead of
            // turning toward a zero vector.
            if (Mathf.Approximately( horizontal,0.0f) && Mathf.Approximately( vertical,0.0f) )
            {
                return false;
            }
                
            direction.x = horizontal;
            direction.y = vertical;
            return true;
        }
        
        public override void OnReset()
        {

        }
    }
}
