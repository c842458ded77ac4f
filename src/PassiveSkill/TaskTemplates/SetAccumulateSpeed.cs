/*
 * Sets the PlayerAccumulator charge speed to Speed, where 1 is normal. The accumulator is searched
 * among the parent's children, including inactive ones, and nothing changes if none is found.
 */
using System;
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 调整蓄力速度
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("调整蓄力速度，正常值为1")]
    public class SetAccumulateSpeed : BehaviorDesigner.Runtime.Tasks.Action
    {
        /// <summary>
        /// Defaults to 1 through the implicit float conversion.
        /// </summary>
        public SharedFloat Speed = 1;

        public override void OnStart()
        {
            var accu = gameObject.transform.parent.GetComponentInChildren<PlayerAccumulator>(true);
            if (accu)
            {
                accu.Speed = Speed.Value;
            }
        }
    }
}
