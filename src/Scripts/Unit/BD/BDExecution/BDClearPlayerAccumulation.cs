/*
 * Action that calls ResetAccumulation on the unit's active action group and then succeeds.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SeldaVan;

namespace SeldaVan
{
    [TaskCategory("SCB/Player"), TaskDescription("clear player's accumulation value")]
    public class BDClearPlayerAccumulation : BehaviorDesigner.Runtime.Tasks.Action
    {
        private UnitController _uc;

        public override void OnStart()
        {
            _uc = GetComponent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (_uc != null) {
                _uc.ActionMgr.ActiveActionCategory.ResetAccumulation();
            }
            // Success is returned even without a UnitController, so a sequence continues either
            // way.
            return TaskStatus.Success;
        }
    }
}
