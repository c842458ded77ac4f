/*
 * Sets the time scale of a SkeletonAnimation once in OnStart and succeeds on its first update.
 * With no target the component is searched for among this object's children, otherwise on the
 * target only; if none is found nothing changes and the task still succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Spine.Unity;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation")]
    [TaskDescription("Play Spine Animation TimeScale")]
    public class BDPSetSpineTimeScale : Action
    {
        public SharedGameObject targetGameObject = null;
        public float AnimSpeed = 1f;

        public override void OnStart()
        {
            var go = GetDefaultGameObject(targetGameObject.Value);
            var spine = targetGameObject.Value == null
                ? gameObject.GetComponentInChildren<SkeletonAnimation>()
                : go.GetComponent<SkeletonAnimation>();
            if (spine == null)
            {
                return;
            }
            spine.timeScale = AnimSpeed;
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
        }
    }
}
