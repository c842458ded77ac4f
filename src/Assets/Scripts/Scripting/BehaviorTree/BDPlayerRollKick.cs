/*
 * Behavior Designer action for the roll kick, run as a coroutine whose finished flag tells
 * OnUpdate when to stop returning Running. It only acts when the active action category is a
 * PlayerFootActionGroup; otherwise it finishes on the first frame.
 */
using System;
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    public class BDPlayerRollKick : BehaviorDesigner.Runtime.Tasks.Action
    {
        bool finished;

        public override void OnStart()
        {
            finished = false;
            StartCoroutine(CoRollKick());
        }

        private IEnumerator CoRollKick()
        {
            var player = GetComponent<UnitController>();

            PlayerFootActionGroup actionGroup = null;
            if(!(player.ActionMgr.ActiveActionCategory is PlayerFootActionGroup))
            {
                finished = true;
                yield break;
            }
            else
            {
                actionGroup = player.ActionMgr.ActiveActionCategory as PlayerFootActionGroup;
            }

            Vector2 dashTarget;
            actionGroup.FindTarget(player.Orientation, out dashTarget);

            // With a positive MoveDistance the kick plays attackpre, waits for the move to
            // dashTarget, then plays attack2 and slides; otherwise it ends without animating.
            if (actionGroup.MoveDistance > 0)
            {
                actionGroup.DoAction("attackpre", player.Orientation, false);
                yield return StartCoroutine(actionGroup.CoMoveTo(dashTarget));

                actionGroup.DoAction("attack2", player.Orientation, false);

                float duration = 0.3f;
                float minSpeed = 2f;
                float speedNow = minSpeed;
                // Example: starting at 2 with accel 2 / 0.3 ≈ 6.67 per second, speed reaches zero
                // in about 0.3 seconds, sliding roughly 0.3 units along the movement direction.
                float accel = Mathf.Min(minSpeed, 10f) / duration;

                while (speedNow > 0f)
                {
                    player.RigidBodyMove(Time.deltaTime * speedNow * player.UnitMovementDirection);
                    speedNow -= Time.deltaTime * accel;
                    yield return null;
                }
            }

            finished = true;
        }

        public override TaskStatus OnUpdate()
        {
            if (!finished)
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }
    }
}
