/*
 * Checks the player's charge. While the PlayerAccumulator object is active, the task waits until
 * the time and ratio thresholds are reached. After the charge ends, it succeeds only if the active
 * action recorded a heavy accumulation, and otherwise it fails.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 判断玩家是否在蓄力
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("玩家是否在蓄力")]
    public class IsPlayerAccumulating : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        [Tooltip("蓄力时长（秒）")]
        public SharedFloat Duration;
        [Tooltip("蓄力百分比（小数）")]
        public SharedFloat Percent;

        private UnitController uc;
        private PlayerAccumulator accu;

        public override void OnAwake()
        {
            uc = gameObject.GetComponentInParent<UnitController>();
            // The accumulator is searched among the parent's children, including inactive ones,
            // because its GameObject is active only while charging.
            accu = gameObject.transform.parent.GetComponentInChildren<PlayerAccumulator>(true);
        }
        
        public override TaskStatus OnUpdate()
        {
            TaskStatus re = TaskStatus.Success;

            if (accu.gameObject.activeInHierarchy) // 正在蓄力
            {
                // Both thresholds must pass when they are above zero. For example, Duration 1,
                // Percent 0.8, ShowTimeMax 2 and ShowTimeElapsed 1.5 give a ratio of 0.75, so the
                // task is still Running.
                if (Duration.Value > 0 && accu.ShowTimeElapsed < Duration.Value) // 时长未到
                {
                    re = TaskStatus.Running;
                }
                else if (Percent.Value > 0 && accu.ShowTimeElapsed / accu.ShowTimeMax < Percent.Value) // 蓄力比未到
                {
                    re = TaskStatus.Running;
                }
            }
            else if(uc && uc.ActionMgr.ActiveActionCategory.Accumulation > 0.1f) // 已经发动重击
            {
                // Percent also serves as an output here: it is overwritten with the accumulation,
                // which must exceed 0.1 to reach this branch.
                Percent.Value = uc.ActionMgr.ActiveActionCategory.Accumulation;
            }
            else // 发动了普通攻击
            {
                re = TaskStatus.Failure;
            }

            return re;
        }
    }
}
