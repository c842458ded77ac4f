/*
 * Behavior Designer action that, on start, calls ResetCharge on the unit's active action category
 * when it is a PlayerDefaultActionGroup, and does nothing for any other category or without a
 * UnitController.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using NorviLor;
using Spine.Unity.Modules;
using Rewired;

namespace SeldaVan
{
    public class BDPlayerStopSprint : BehaviorDesigner.Runtime.Tasks.Action
    {
        public override void OnStart()
        {
            var uc = GetComponent<UnitController>();

            if (uc)
            {
                var playerDefaultActionGroup = uc.ActionMgr.ActiveActionCategory as PlayerDefaultActionGroup;
                if(playerDefaultActionGroup != null)
                {
                    playerDefaultActionGroup.ResetCharge();
                }
            }
        }
    }
}
