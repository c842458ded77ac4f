/*
 * Behavior Designer action that, on start, plays the action named by ActionName on the unit's
 * active action category in the unit's current orientation.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    public class BDPlayerFlash : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedString ActionName;

        public override void OnStart()
        {
            var unit = GetComponent<UnitController>();

            if(unit)
            {
                unit.ActionMgr.ActiveActionCategory.DoAction(ActionName.Value, unit.Orientation, true);
            }
        }
    }
}
