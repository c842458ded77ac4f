/*
 * Action that plays AnimName on the unit's active action group, announces PLAYER_ATTACK through
 * MessageCenter, and keeps Running until the animation completes and waitTime more seconds pass.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SeldaVan;
using Mivador;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    public class BDBoomerangAttack : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedString AnimName;
        public SharedString BtnName;
        public SharedFloat waitTime;
        public bool Loop;
        UnitController _us;
        float _Timer;
        public override void OnStart()
        {
            _Timer = 0f;
            _us = GetComponent<UnitController>();
            _us.ActionMgr.ActiveActionCategory.DoAction(AnimName.Value, _us.Orientation, Loop);

            Mivador.Share<MessageCenter>.shared.SendMessage("PLAYER_ATTACK", null, null);
        }

        public override TaskStatus OnUpdate()
        {
            if (_us.ActionMgr.ActiveActionCategory.IsComplete) {
                // The timer only grows on frames where IsComplete is true; with waitTime 0.2 the
                // task succeeds about 0.2 s after completion, and with waitTime 0 it succeeds on
                // the first complete frame.
                _Timer += Time.deltaTime;
                if (_Timer >= waitTime.Value) {
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Running;
        }
    }
}
