/*
 * Behavior Designer condition that stays Running until the helper's CollideWithOthers flag turns
 * true, then succeeds. OnStart finds a BDPlayerColliderOtherHelper among the children, including
 * inactive ones, or adds one to this object, and enables it; OnEnd disables it again, so the
 * helper is only active while the task runs, and OnUpdate relies on OnStart having set it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("determine whether player can do charge action")]
    public class BDPlayerColliderOther : Conditional
    {
        private BDPlayerColliderOtherHelper _helper;

        public override void OnAwake()
        {
        }

        public override void OnStart()
        {
            _helper = transform.GetComponentInChildren<BDPlayerColliderOtherHelper>(true);

            if (_helper == null)
            {
                _helper = transform.gameObject.AddComponent<BDPlayerColliderOtherHelper>();
            }
            _helper.enabled = true;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            if (_helper != null)
            {
                _helper.enabled = false;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!_helper.CollideWithOthers)
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }
    }
}
