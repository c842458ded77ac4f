/*
 * Picks a charge target on the far side of a screen rectangle, turns the unit to face it, and
 * stores the target in StoredPosition during OnStart. OnUpdate then succeeds at once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("计算冲锋位置")]
    public class BDRobotQBumpPosition : Action
    {
        public SharedGameObject TriggeringUnit;
        public Rect ScreenRect;
        public SharedVector3 StoredPosition;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(TriggeringUnit.Value);
            // ScreenRect.x is used as the center. A unit left of it targets center + width/2 and
            // gets x scale -1. Any other unit targets center - width/2 with x scale 1. Both keep
            // their y and z.
            if (go.transform.position.x < ScreenRect.x)
            {
                StoredPosition.Value = new Vector3(ScreenRect.x+ ScreenRect.width/2, go.transform.position.y,
                    go.transform.position.z);
                go.transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                StoredPosition.Value = new Vector3(ScreenRect.x - ScreenRect.width/2, go.transform.position.y,
                    go.transform.position.z);
                go.transform.localScale = new Vector3(1, 1, 1);
            }
               
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
