/*
 * Behavior Designer action that calls PlayerRollController.Decrease(true) on each update and
 * returns Success, so a single run decreases the roll count once. The controller is cached in
 * OnAwake; without it the task still succeeds.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("Decrease player's roll count")]
    public class BdPlayerRollCountDecrease : BehaviorDesigner.Runtime.Tasks.Action
    {
        private PlayerRollController _prc;

        public override void OnAwake()
        {
            _prc = GetComponent<PlayerRollController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (_prc != null)
            {
                _prc.Decrease(true);
            }
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
        }
    }
}
