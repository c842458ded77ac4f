/*
 * Starts a named animation through the unit's active action category, in the unit's current
 * orientation, and then runs until that category reports completion. OnStart finds the
 * UnitController, sets the category's TimeScale from Speed and calls DoAction. OnUpdate fails if
 * the controller, its ActionMgr or the active category is missing, and succeeds once IsComplete is
 * true.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Spine.Unity;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation")]
    [TaskDescription("Play Spine Animation")]
    [TaskIcon("Assets/Spine_Runtime/spine-unity/Editor/GUI/icon-spine.png")]
    public class BDPlaySpineAnimationOrientation : Action
    {
        public SharedGameObject targetGameObject = null;
        public SharedString AnimName = null;
        public SharedBool Loop = null;
        public SharedFloat Speed = 1.0f;

        private bool finished;

        UnitController _us;

        public override void OnStart()
        {
            var go = GetDefaultGameObject(targetGameObject.Value);
            // With no target, the component is looked up on this object only; with a target, on
            // the target and its children.
            _us = (go == null) ? GetComponent<UnitController>() : go.GetComponentInChildren<UnitController>();
            if (_us != null && _us.ActionMgr != null && _us.ActionMgr.ActiveActionCategory != null)
            {
                _us.ActionMgr.ActiveActionCategory.TimeScale = Speed.Value;
                _us.ActionMgr.ActiveActionCategory.DoAction(AnimName.Value, _us.Orientation, Loop.Value);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (_us == null || _us.ActionMgr == null || _us.ActionMgr.ActiveActionCategory == null)
            {
                return TaskStatus.Failure;
            }
            if (!_us.ActionMgr.ActiveActionCategory.IsComplete)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
