/*
 * Keeps a shared Position set to the target point of the player's aim guide line while the task
 * runs. When the task ends, it turns the unit to face the aim direction and hides the damage
 * circle.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using SCBInput;
using SeldaVan;

namespace SeldaVan
{
    public class BDGetAimPosition : Action
    {
        public SharedVector3 Position;

        private PlayerAimGuideLine aimLine;

        public override void OnStart()
        {
            // Searching with includeInactive true finds the guide line even while it is hidden,
            // and the result is cached across runs.
            if (!aimLine)
            {
                aimLine = gameObject.GetComponentInChildren<PlayerAimGuideLine>(true);
            }
        }

        // Update is called once per frame
        public override TaskStatus OnUpdate()
        {
            if (Mathf.Abs(InputMgr.shared.Horizontal) > 0.5f || Mathf.Abs(InputMgr.shared.Vertical) > 0.5f)
            {
                //做个补丁， 压怪物发技能会把自动攻击攻击圈给隐藏了
                aimLine.ShowDamageCircle(true, 3f, 0.1f);
            }


            // Position is written only while the line is active, so it keeps its last value while
            // the line is hidden.
            if (aimLine.gameObject.activeInHierarchy)
            {
                Position.Value = aimLine.TargetPos;
            }

            // The task never finishes by itself; it runs until the tree ends it, which triggers
            // OnEnd.
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            if (aimLine && aimLine.gameObject.activeInHierarchy)
            {
                var orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(aimLine.AimDirection);
                var controller = GetComponent<UnitController>();
                if (controller)
                {
                    controller.Orientation = orientation;
                }
                aimLine.ShowDamageCircle(false, 0.01f, 1f);
            }
        }
    }
}
