/*
 * Behavior Designer action that asks the triggering unit's PlayerDuelSystem to run a fightback and
 * waits for it, with timer serving as both state marker and countdown. A timer below Mathf.Epsilon
 * means the next update starts a new attempt; any larger value means one is in progress.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation")]
    [TaskDescription("Play Spine Animation")]
    public class BDPlayerDuelFightback : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedGameObject TriggeringUnit;
        public SharedFloat Duration;

        TaskStatus status;
        float timer;

        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            if (timer < Mathf.Epsilon) // begin
            {
                // Stays Failure with timer at 0 when there is no unit, no duel system or fightback
                // is disabled, so each update retries.
                status = TaskStatus.Failure;

                GameObject triggeringUnit = GetDefaultGameObject(TriggeringUnit.Value);
                if (triggeringUnit != null)
                {
                    PlayerDuelSystem duelSystem = triggeringUnit.GetComponentInChildren<PlayerDuelSystem>(true);
                    if (duelSystem != null)
                    {
                        if (PlayerDuelSystem.FightbackEnabled)
                        {
                            duelSystem.TriggerFightBack(OnPursueFinished);
                            // Example: from 0.8 the countdown ends once timer falls below 0.1,
                            // about 0.7 seconds later, returning Success and resetting timer to 0.
                            timer = 0.8f; // default duration 0.8 second
                            status = TaskStatus.Running;
                        }
                    }
                }
            }
            else
            {
                timer -= Time.deltaTime;
                if (timer < 0.1f) // Finished
                {
                    timer = 0f;
                    status = TaskStatus.Success;
                }
            }

            return status;
        }

        void OnPursueFinished()
        {
            // Ends the wait early: Epsilon is not below Epsilon, so the next update takes the
            // countdown branch and finishes at once.
            if (timer > 0f)
            {
                timer = Mathf.Epsilon;
            }
        }

        public override void OnReset()
        { }
    }
}
