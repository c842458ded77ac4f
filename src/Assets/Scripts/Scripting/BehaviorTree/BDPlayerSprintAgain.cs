/*
 * Behavior Designer action that re-sprints from inside a running BDPlayerSprint: on each update,
 * when the sprint is near its end and the roll count reaches RollCost, it restarts the BDUnitMove,
 * shortens the sprint window by the returned time, posts the boot sprint sound and calls Decrease
 * on the roll controller. It always returns Failure.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    public class BDPlayerSprintAgain : BehaviorDesigner.Runtime.Tasks.Action
    {
        public BDPlayerSprint Sprint;
        public BDUnitMove Move;

        private bool callbackRegistered;

        UnitController uc;
        PlayerRollController rollCtrl;

        public override void OnStart()
        {
            uc = GetComponent<UnitController>();
            rollCtrl = GetComponent<PlayerRollController>();

            // The flag keeps restarts of this task from subscribing OnSlowDownFinished more than
            // once.
            if(!callbackRegistered)
            {
                callbackRegistered = true;
                Move.OnSlowDownFinished += OnSlowDownFinished;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (Sprint.ReadyToResprint && rollCtrl.CurRollCount >= rollCtrl.RollCost) {
                float duration = Move.SlowDownAndMoveAgain();
                Sprint.SetDuration(duration);

                AkSoundEngine.PostEvent("Play_Character_Boot_sprint", gameObject);
                rollCtrl.Decrease(true);
            }
            return TaskStatus.Failure;
        }

        private void OnSlowDownFinished()
        {
            Sprint.OnReset();
        }
    }
}
