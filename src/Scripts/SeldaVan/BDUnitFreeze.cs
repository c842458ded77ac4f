/*
 * Freezes the active action category of the target's UnitController in OnStart and succeeds on its
 * first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation")]
    [TaskDescription("Play Spine Animation TimeScale")]
    public class BDUnitFreeze : Action
    {
        public SharedGameObject targetGameObject = null;

        public override void OnStart()
        {
            var go = GetDefaultGameObject(targetGameObject.Value);
            // Any exception while looking up or freezing is swallowed, so the task succeeds
            // whether or not the freeze happened.
            try
            {
                UnitController u = go.GetComponent<UnitController>();
                if (u != null && u.ActionMgr != null && u.ActionMgr.ActiveActionCategory != null)
                {
                    u.ActionMgr.ActiveActionCategory.Freeze();
                }
            }
            catch
            {
            }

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
