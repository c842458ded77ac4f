/*
 * Adds buff kinds to, or removes them from, the Immune list of the first BuffMgr on the unit or
 * its children. All the work happens in OnStart, and the task succeeds on its first update. A
 * missing object or BuffMgr leaves everything unchanged.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("设置单位免疫属性(火，冰， 眩晕等)")]
    public class BDUnitImmuneSetting : Action
    {
        public SharedGameObject TriggeringUnit;

        public OperationEnum Operation;

        public List<BuffMgr.BuffEnum> buffs = new List<BuffMgr.BuffEnum>();

        [System.Serializable]
        public enum OperationEnum
        {
            Add,
            Remove
        }

        public override void OnStart()
        {
            var gameObj = GetDefaultGameObject(TriggeringUnit.Value);
            if (gameObj != null)
            {
                var buffMgr = gameObj.GetComponentInChildren<BuffMgr>();
                if (buffMgr != null)
                {
                    // ToList materialises the result before Immune is cleared. Union and Except
                    // are lazy and read Immune, so clearing first would lose the old entries. Both
                    // also drop duplicates, so the rewritten list holds each kind once.
                    List<BuffMgr.BuffEnum> leftBuffs = null;
                    if (Operation == OperationEnum.Add)
                    {
                        leftBuffs = buffMgr.Immune.Union(buffs).ToList();
                    }
                    else
                    {
                        leftBuffs = buffMgr.Immune.Except(buffs).ToList();
                    }

                    buffMgr.Immune.Clear();
                    if (leftBuffs != null)
                    {
                        buffMgr.Immune.AddRange(leftBuffs);
                    }
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
