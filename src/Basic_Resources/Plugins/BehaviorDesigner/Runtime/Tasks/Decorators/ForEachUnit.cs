/*
 * Decorator that runs its child once per FromUnitList entry and writes that entry into Unit before
 * each run; when endOnFailure is set, a child Failure ends the loop early.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription(
        " 从 FromUnitList 列表依次选取单位， 赋值给 Unit, 并执行相应的动作序列， 直到 FromUnitList 列表遍历完毕")]
    [TaskIcon("{SkinColor}RepeaterIcon.png")]
    public class ForEachUnit : Decorator
    {

        [SharedRequired] public SharedGameObjectList FromUnitList;

        public SharedGameObject Unit;

        [Tooltip("Should the task return if the child task returns a failure")]
        public SharedBool endOnFailure;

        /// <summary>
        /// Index of the next entry to hand out, which equals the number of child runs finished so
        /// far.
        /// </summary>
        private int executionCount;

        private TaskStatus executionStatus = TaskStatus.Inactive;

        /// <summary>
        /// A null or exhausted list returns false. E.g. with three entries after two runs: the
        /// count is 2, Unit gets entry 2 and the result is true; after the third run it is false
        /// and Unit keeps entry 2.
        /// </summary>
        public override bool CanExecute()
        {
            if (FromUnitList == null || FromUnitList.Value == null)
                return false;

            var canExecute = executionCount < FromUnitList.Value.Count &&
                             (!endOnFailure.Value || (endOnFailure.Value && executionStatus != TaskStatus.Failure));

            if (canExecute && executionCount < FromUnitList.Value.Count)
            {
                Unit.Value = FromUnitList.Value[executionCount];
            }

            return canExecute;
        }

        // Increment the execution count
        public override void OnChildExecuted(TaskStatus childStatus)
        {
            executionCount++;
            executionStatus = childStatus;
        }

        /// <summary>
        /// Resetting here makes the next activation start again from entry 0.
        /// </summary>
        public override void OnEnd()
        {
            executionCount = 0;
            executionStatus = TaskStatus.Inactive;
        }

        public override void OnReset()
        {
            endOnFailure = true;
        }

    }
}
