/*
 * Behavior Designer action for the roll-cut attack: OnStart launches a coroutine and broadcasts
 * the start and attack messages, and OnUpdate returns Running until the coroutine sets finished.
 * The coroutine dashes at full speed for Duration, decelerates from half speed to zero over
 * SlowDownDuration, then holds a short recovery that input can cut off.
 */
using System;
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    public class BDPlayerRollAttack : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedGameObject TargetGameObject;

        public SharedFloat Duration;
        public SharedFloat Speed = 10f;
        public SharedFloat SlowDownDuration = 0.2f;

        bool finished;

        public override void OnStart()
        {
            finished = false;
            StartCoroutine(CoRollCut());

            Share<MessageCenter>.shared.SendMessage("WM.PLAYER.ROLLCUT.START");
            Share<MessageCenter>.shared.SendMessage("PLAYER_ATTACK");
        }

        private IEnumerator CoRollCut()
        {

            var go = GetDefaultGameObject(TargetGameObject.Value);

            // Uses the UnitController under TargetGameObject when one resolves, otherwise this
            // object's own; without a usable action category the motion is skipped but the end
            // message is still sent.
            var uc = go == null ? GetComponent<UnitController>() : go.GetComponentInChildren<UnitController>();
            if (uc != null && uc.ActionMgr != null && uc.ActionMgr.ActiveActionCategory != null)
            {
                uc.ActionMgr.ActiveActionCategory.DoAction("attackrollcut", uc.Orientation, true);
                float timer = 0;

                // Captured once, so steering during the roll cut does not bend its path.
                Vector3 dir = uc.UnitMovementDirection;
                while (timer < Duration.Value)
                {
                    uc.UnitMove(Speed.Value * dir * Time.deltaTime, true);
                    timer += Time.deltaTime;
                    yield return null;
                }

                uc.ActionMgr.ActiveActionCategory.DoAction("attackrollcutend", uc.Orientation, false);

                float speed = Speed.Value * 0.5f;
                // Example: Speed 10 and SlowDownDuration 0.2 give a start speed of 5 and a
                // deceleration of 25 per second, reaching zero after about 0.2 seconds.
                float accel = speed / SlowDownDuration.Value;

                timer = 0;
                while ( speed > 0 )
                {
                    uc.UnitMove(speed * dir * Time.deltaTime, true);
                    speed -= accel * Time.deltaTime;
                    timer += Time.deltaTime;
                    yield return null;
                }

                // Recovery pads the move to 0.667 seconds: after a 0.2 slowdown it lasts 0.467,
                // and any button press skips the rest once under 0.4 remains.
                float wait = Mathf.Max(0.667f - SlowDownDuration.Value, 0f);
                while(wait > 0)
                {
                    wait -= Time.deltaTime;
                    yield return null;

                    if(wait < 0.4f && Singleton<InputMgr>.shared.GetAnyButton())
                    {
                        break;
                    }
                }
            }

            Share<MessageCenter>.shared.SendMessage("WM.PLAYER.ROLLCUT.END");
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
