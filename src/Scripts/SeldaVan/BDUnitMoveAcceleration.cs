/*
 * Moves the target's UnitController along its stored movement direction, with speed starting at V0
 * and changing by Accel per second. The task succeeds once Duration has passed or a step leaves x
 * and y unchanged, and fails when the target has no UnitController.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;

using SCBInput;

namespace SeldaVan
{
    public class BDUnitMoveAcceleration : Action
    {
        public SharedGameObject Target;
        public SharedFloat V0;
        public SharedFloat Accel;
        public SharedFloat Duration;
        

        float timer;
        float speed;

        UnitController uc;

        public override void OnStart()
        {
            timer = 0;
            speed = V0.Value;
            var go = GetDefaultGameObject(Target.Value);
            // The component is looked up on the target object itself, not its children.
            uc = go.GetComponent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (!uc)
            {
                return TaskStatus.Failure;
            }
            if(timer >= Duration.Value)
            {
                return TaskStatus.Success;
            }
            // Speed is updated before moving, so the first frame moves at V0 plus Accel times
            // frame time.
            speed += Accel.Value * Time.deltaTime;
            Vector3 pc = uc.transform.position;
            uc.UnitMove(speed * uc.UnitMovementDirection * Time.deltaTime, true);
            Vector3 pc2 = uc.transform.position;
            // A step that changes neither x nor y, for example when the unit is blocked, ends the
            // task with Success early.
            if(Mathf.Approximately(pc.x,pc2.x)&&Mathf.Approximately(pc.y,pc2.y))
            {
                return TaskStatus.Success;
            }
            timer += Time.deltaTime;
            return TaskStatus.Running;
        }
    }
}
