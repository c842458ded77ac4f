/*
 * Starts or stops following by managing a BDRigidBodyFollowTargetInternal component on the
 * following unit, which does the actual following; the task itself succeeds on its first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using SCBInput;
using SeldaVan;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit"),
     TaskDescription("该单位跟随另一单位，并进行物理碰撞检测")]
    public class BDRigidBodyFollowTarget : Action
    {
        [Tooltip("triggeringUnit 跟随 TargetUnit")]
        public SharedGameObject TriggeringUnit;
        public SharedGameObject TargetUnit;
        public SharedVector3 Offset;

        public override void OnStart()
        {
            GameObject us = GetDefaultGameObject(TriggeringUnit.Value);
            GameObject target = TargetUnit.Value;

            var comp = us.GetComponent<BDRigidBodyFollowTargetInternal>();
            // An empty TargetUnit means stop following, so any existing component is removed and
            // nothing is added.
            if (target == null)
            {
                if (comp != null)
                {
                    GameObject.Destroy(comp);
                }
                return;
            }

            // An existing component is reused, so running the task again only updates Target and
            // Offset instead of stacking components.
            if (comp == null)
            {
                comp = us.AddComponent<BDRigidBodyFollowTargetInternal>();

            }
            comp.Target = target;
            comp.Offset = Offset.Value;

        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
