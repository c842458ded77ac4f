/*
 * Behavior-tree condition that succeeds while the unit's active action group is a
 * PlayerBoomerangActionGroup reporting IsAccumulating, and fails otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace SeldaVan
{
    /// <summary>
    /// 累充返回true
    /// </summary>
    [TaskCategory("SCB/Unit")]
    public class BDBoomerangAccumulate : Conditional
    {
        PlayerBoomerangActionGroup actGroup;

        /// <summary>
        /// The group is looked up once when the task starts, so a group switched in later is not
        /// seen until the task starts again.
        /// </summary>
        public override void OnStart()
        {
            UnitController us = GetComponent<UnitController>();
            if (us.ActionMgr.ActiveActionCategory is PlayerBoomerangActionGroup)
                actGroup = us.ActionMgr.ActiveActionCategory as PlayerBoomerangActionGroup;
        }

        public override TaskStatus OnUpdate()
        {
            if (actGroup != null && actGroup.IsAccumulating) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
