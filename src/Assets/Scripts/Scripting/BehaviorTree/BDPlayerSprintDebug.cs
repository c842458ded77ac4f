/*
 * Debug action that logs the linked BDPlayerSprint's remaining duration when it starts.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    public class BDPlayerSprintDebug : BehaviorDesigner.Runtime.Tasks.Action
    {
        public BDPlayerSprint Sprint;

        public override void OnStart()
        {
            Debug.Log(Sprint.Duration);
        }
    }
}
