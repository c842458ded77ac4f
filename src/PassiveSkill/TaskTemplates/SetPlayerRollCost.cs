/*
 * Sets the stamina cost of each roll on the PlayerRollController found among the tree object's
 * parents, with 1 as the default.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace PassiveSkill
{
    /// <summary>
    /// 修改翻滚消耗的疲劳值
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("修改翻滚消耗的体力，默认为1")]
    public class SetPlayerRollCost : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedFloat Cost = 1;

        private PlayerRollController roll;

        public override void OnAwake()
        {
            // Looked up once in OnAwake; if no controller exists, OnStart does nothing.
            roll = gameObject.GetComponentInParent<PlayerRollController>();
        }

        public override void OnStart()
        {
            if (roll)
            {
                roll.RollCost = Cost.Value;
            }
        }
    }
}
